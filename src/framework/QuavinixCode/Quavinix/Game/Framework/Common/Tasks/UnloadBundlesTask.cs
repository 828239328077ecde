/*
 * Task that, when executed, looks up a bundle context by key in the global common data and unloads
 * each bundle it names through AssetManager. It finishes with the pending state Start set; a
 * missing context is only logged and finishes the same way.
 */
namespace Quavinix {
public class UnloadBundlesTask  : Task {

	public string BundleContextKey = string.Empty;

	private CommonDataModel.BundleContextModel _bundleContext;

	public UnloadBundlesTask(string name, string bundleContextKey) : base(name)
	{
		BundleContextKey = bundleContextKey;
	}

	protected override void CustomExecute()
	{
		// The lookup happens at execution, so a change to BundleContextKey made before then is
		// used.
		_bundleContext = GlobalGameDataManager.GlobalCommonData.GetBundleContextModel(BundleContextKey);
		if (_bundleContext != null)
		{
			foreach (string bundle in _bundleContext.BundleNames)
			{
				AssetManager.UnloadBundle(bundle);
			}

			MarkAsFinished();
		}
		else
		{
			Log.Show("UnloadBundlesTask", "Unload Bundle Task contains no bundles to unload", null, Log.LogChannelColor.White, Log.LogChannelColor.Grey);
			MarkAsFinished();
		}
	}
}
}
