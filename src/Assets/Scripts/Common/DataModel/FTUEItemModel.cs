/// <summary>
/// Serializable pair that names an asset bundle and an asset inside it.
/// </summary>
[System.Serializable]
public class FTUEItemModel
{
	public string BundleID;
	public string AssetName;
}
