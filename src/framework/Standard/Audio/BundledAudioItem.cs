using UnityEngine;

//An audio item that comes in an asset bundle prefab:
// added to its AudioController category when it is used,
// taken out of it again when the bundle's objects go away
public class BundledAudioItem : MonoBehaviour
{
	public string CategoryName = string.Empty;
	public AudioItem AudioItem = new AudioItem();

	public void AddToCategory()
	{
		AudioCategory category = AudioController.GetCategory(CategoryName);
		AudioController.AddToCategory(category, AudioItem);
	}

	public void RemoveAudioItem()
	{
		if (AudioItem.category != null)
		{
			AudioItem.category.AudioItems.Remove(AudioItem);
		}
	}
}
