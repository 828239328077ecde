/*
 * Derives four bundle names from a zone key and loads them, finishing as soon as the loads are
 * issued; an empty key fails the task.
 */
using UnityEngine.SceneManagement;

namespace Quavinix
{
    public class LoadMetaZoneTask : Task
    {
        public LoadMetaZoneTask(string name, string zoneKey) : base(name)
        {
            _zoneKey = zoneKey;
        }

        // -------------------- PROPERTIES --------------------

        public string SceneName { get; private set; }

        // -------------------------- PROTECTED METHODS --------------------------

        protected override void CustomExecute()
        {
            if (_zoneKey != string.Empty)
            {
                // The key must contain '_', since the part after the first underscore is taken as
                // the zone number; a key without one makes index 1 out of range and throws.
                _zoneNumber = _zoneKey.Split('_')[1];
                _sceneModelBundleId = string.Format("metascene{0}", _zoneNumber);
                // Example: key "Zone_3" gives zone number "3" and bundles "metascene3", "zone3",
                // "metazone3" and "metazone3audio".
                _sceneBundleId = _zoneKey.Replace("_", string.Empty).ToLower();
                _zoneBundleId = string.Format("metazone{0}", _zoneNumber);
                _zoneAudioBundleId = string.Format("metazone{0}audio", _zoneNumber);

                AssetManager.LoadBundle(_sceneModelBundleId);
                AssetManager.LoadBundle(_sceneBundleId);
                AssetManager.LoadBundle(_zoneBundleId);
                AssetManager.LoadBundle(_zoneAudioBundleId);
                MarkAsFinished();
            }
            else
            {
                Fail(string.Format("Load Zone Task failed Zone Key:{0}", _zoneKey));
            }
        }

        private string _zoneKey = string.Empty;
        private string _zoneNumber = string.Empty;
        private string _sceneModelBundleId = string.Empty;
        private string _sceneBundleId = string.Empty;
        private string _zoneBundleId = string.Empty;
        private string _zoneAudioBundleId = string.Empty;
    }
}
