/*
 * Loads every asset bundle listed under a bundle context key, finishing the task right after
 * issuing the loads.
 */
using Quavinix;
using UnityEngine;
using static Quavinix.CommonDataModel;
namespace Quavinix
{
    public class LoadBundlesTask : Task
    {
        public string BundleContextKey = string.Empty;

        public LoadBundlesTask(string name, string bundleContextKey) : base(name)
        {
            BundleContextKey = bundleContextKey;
        }

        private BundleContextModel _bundleContext;
        protected override void CustomExecute()
        {
            _bundleContext = GlobalGameDataManager.GlobalCommonData.GetBundleContextModel(BundleContextKey);
            if (_bundleContext != null)
            {
                foreach (var bundle in _bundleContext.BundleNames)
                {
                    AssetManager.LoadBundle(bundle);
                }
                MarkAsFinished();
            }
            else
            {
                // A missing context with an empty key counts as nothing to load and succeeds; a
                // missing context for a named key fails the task.
                if (BundleContextKey == string.Empty)
                {
                    MarkAsFinished();
                }
                else
                {
                    Fail( "Load Bundle Task contains no bundles to load" );
                }
            }
        }
    }
}
