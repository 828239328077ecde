/*
 * Loads the prefabs that one decorator meta scene needs from its asset bundles and hands out one
 * live instance per key. Construct builds the bundle name from the scene key, then fills ten
 * prefab maps from the scene's camera, movement and dynamic anchor models and its scene objects.
 * The public Request methods route through RequestAnchor or RequestGameObject. These instantiate a
 * prefab on first use and cache the instance by key, so later calls return the same object and may
 * only reparent it. Create must run before any request, and Dispose destroys every cached instance
 * and empties all maps. Text, sprite, texture, animation and audio controller lookups bypass the
 * caches and load straight from the bundles.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Quavinix.DecoratorMetaGame
{
    public class DecoratorMetaSceneAssetFactory : MonoBehaviour
    {
        /// <summary>
        /// Prefab maps keyed by model Key. Construct fills them once from the scene bundle, and the
        /// Get helpers at the end of the class read them. A key whose asset the bundle lacked is
        /// never added, so requests for it yield null.
        /// </summary>
        private Dictionary<string, GameObject> _audioPrefabMap;
        private Dictionary<string, GameObject> _cameraAnchorPrefabMap;
        private Dictionary<string, GameObject> _movementAnchorPrefabMap;
        private Dictionary<string, GameObject> _dynamicAnchorPrefabMap;
        private Dictionary<string, GameObject> _characterPrefabMap;
        private Dictionary<string, GameObject> _zonePrefabMap;
        private Dictionary<string, GameObject> _zoneDynamicObjectPrefabMap;
        private Dictionary<string, GameObject> _lightPrefabMap;
        private Dictionary<string, GameObject> _miscObjectPrefabMap;
        private Dictionary<string, GameObject> _cameraPrefabMap;

        /// <summary>
        /// Inactive parent for instances requested without a parent, so they exist but stay hidden
        /// until reparented.
        /// </summary>
        private GameObject _poolAnchor;

        /// <summary>
        /// Owning scene view. Its Scene supplies the models read in Construct and the key from
        /// which every per-call bundle name is rebuilt.
        /// </summary>
        public DecoratorMetaSceneView Parent { get; private set; }

        /// <summary>
        /// Live anchor instances by key, shared by all three anchor types. A key maps to one
        /// instance whichever type first created it.
        /// </summary>
        private Dictionary<string, GameObject> _anchorGameObjectInstanceMap;
        /// <summary>
        /// Live object instances by key for all seven object types, kept apart from the anchor map,
        /// so the same key can hold an anchor and an object at once.
        /// </summary>
        private Dictionary<string, GameObject> _generalGameObjectInstanceMap;

        /// <summary>
        /// Only entry point that initialises the maps. A factory added any other way has null maps
        /// until Construct runs, and every request would throw.
        /// </summary>
        public static DecoratorMetaSceneAssetFactory Create(DecoratorMetaSceneView parent)
        {
            var factory = ObjectUtil.CreateObjectWithComponent<DecoratorMetaSceneAssetFactory>("AssetFactory", parent.transform);

            factory.Construct(parent);

            return factory;
        }

        private void Construct(DecoratorMetaSceneView parent)
        {
            Parent = parent;

            _audioPrefabMap = new Dictionary<string, GameObject>();
            _cameraAnchorPrefabMap = new Dictionary<string, GameObject>();
            _dynamicAnchorPrefabMap = new Dictionary<string, GameObject>();
            _movementAnchorPrefabMap = new Dictionary<string, GameObject>();
            _zoneDynamicObjectPrefabMap = new Dictionary<string, GameObject>();
            _zonePrefabMap = new Dictionary<string, GameObject>();
            _cameraPrefabMap = new Dictionary<string, GameObject>();
            _characterPrefabMap = new Dictionary<string, GameObject>();
            _lightPrefabMap = new Dictionary<string, GameObject>();
            _miscObjectPrefabMap = new Dictionary<string, GameObject>();

            // Scene bundle name: "meta" plus the scene key with underscores removed, lowercased. A
            // key of "Beach_House" gives "metabeachhouse". RequestText, RequestSprite,
            // RequestTexture and the other direct loaders rebuild the same name on every call.
            var scenebundleName = "meta" + parent.Scene.Key.Replace("_", string.Empty).ToLower();
            
            foreach (var camAnchorModel in parent.Scene.CameraAnchors)
            {
                // Models whose prefab is absent from the bundle are skipped silently, and later
                // requests for their key return null.
                var containsAsset = AssetManager.DoesBundleContainAsset(scenebundleName, camAnchorModel.PrefabName);
                if (containsAsset)
                {
                    var prefab = AssetManager.LoadAsset<GameObject>(scenebundleName, camAnchorModel.PrefabName);
                   
                    // Dictionary.Add throws ArgumentException if two anchor models of the same
                    // kind share a Key. The scene-object loop below guards against that; these
                    // three anchor loops do not.
                    _cameraAnchorPrefabMap.Add(camAnchorModel.Key, prefab);
                }
            }

            foreach (var movAnchorModel in parent.Scene.MovementAnchors)
            {
                var containsAsset = AssetManager.DoesBundleContainAsset(scenebundleName, movAnchorModel.PrefabName);
                if (containsAsset)
                {
                    var prefab = AssetManager.LoadAsset<GameObject>(scenebundleName, movAnchorModel.PrefabName);

                    _movementAnchorPrefabMap.Add(movAnchorModel.Key, prefab);
                }
            }

            foreach (var dynAnchorModel in parent.Scene.DynamicAnchors)
            {
                var containsAsset = AssetManager.DoesBundleContainAsset(scenebundleName, dynAnchorModel.PrefabName);
                if (containsAsset)
                {
                    var prefab = AssetManager.LoadAsset<GameObject>(scenebundleName, dynAnchorModel.PrefabName);

                    _dynamicAnchorPrefabMap.Add(dynAnchorModel.Key, prefab);
                }
            }

            // Each scene object goes to the map for its Type. Audio prefabs also come from a
            // separate bundle, so for "metabeachhouse" they are read from "metabeachhouseaudio".
            foreach (var objModel in parent.Scene.SceneObjects)
            {
                var bundleName = scenebundleName;
                // Zone is the fallback map, so a Type not listed in the switch is stored as a zone
                // prefab.
                var dictionary = _zonePrefabMap;
                switch (objModel.Type)
                {
                    case ZoneObjectModel.ObjectType.Audio:
                        dictionary = _audioPrefabMap;
                        bundleName = scenebundleName + "audio";
                        break;
                    case ZoneObjectModel.ObjectType.Camera:
                        dictionary = _cameraPrefabMap;
                        break;
                    case ZoneObjectModel.ObjectType.Character:
                        dictionary = _characterPrefabMap;
                        break;
                    case ZoneObjectModel.ObjectType.Dynamic:
                        dictionary = _zoneDynamicObjectPrefabMap;
                        break;
                    case ZoneObjectModel.ObjectType.Light:
                        dictionary = _lightPrefabMap;
                        break;
                    case ZoneObjectModel.ObjectType.Misc:
                        dictionary = _miscObjectPrefabMap;
                        break;
                    case ZoneObjectModel.ObjectType.Zone:
                        dictionary = _zonePrefabMap;
                        break;
                }

                var containsAsset = AssetManager.DoesBundleContainAsset(bundleName, objModel.PrefabName);

                if (containsAsset)
                {
                    // The first model with a given Key wins. Later duplicates are skipped before
                    // their prefab is loaded.
                    if (!dictionary.ContainsKey(objModel.Key))
                    {
                        var prefab = AssetManager.LoadAsset<GameObject>(bundleName, objModel.PrefabName);
                        dictionary.Add(objModel.Key, prefab);
                    }
                }
            }

            // The pool is created last and deactivated at once, so anything instantiated under it
            // is inactive in the hierarchy.
            _poolAnchor = ObjectUtil.CreateEmptyObject("Pool", transform);
            _poolAnchor.SetActive(false);
            _anchorGameObjectInstanceMap = new Dictionary<string, GameObject>();
            _generalGameObjectInstanceMap = new Dictionary<string, GameObject>();
        }

        /// <summary>
        /// Destroys every instance handed out and clears all maps, which leaves the factory empty
        /// but usable. Callers holding references get destroyed objects, and prefabs are only
        /// dropped from the maps here.
        /// </summary>
        public void Dispose()
        {
            foreach (var anchorGo in _anchorGameObjectInstanceMap.Values)
            {
                Destroy(anchorGo);
            }
            
            foreach (var generalGo in _generalGameObjectInstanceMap.Values)
            {
                // Audio instances detach their BundledAudioItem before being destroyed. Plain
                // Destroy runs at the end of the frame, and the detach is done right away.
                var audioItem = generalGo.GetComponent<BundledAudioItem>();
                if (audioItem != null)
                {
                    audioItem.RemoveAudioItem();
                }
                
                Destroy(generalGo);
            }
            
            _audioPrefabMap.Clear();
            _cameraAnchorPrefabMap.Clear();
            _dynamicAnchorPrefabMap.Clear();
            _movementAnchorPrefabMap.Clear();
            _zoneDynamicObjectPrefabMap.Clear();
            _zonePrefabMap.Clear();
            _cameraPrefabMap.Clear();
            _characterPrefabMap.Clear();
            _lightPrefabMap.Clear();
            _miscObjectPrefabMap.Clear();
            _anchorGameObjectInstanceMap.Clear();
            _generalGameObjectInstanceMap.Clear();
        }
        
        /// <summary>
        /// Looks a key up across every category in a fixed order: camera, character, misc, light,
        /// zone, dynamic and audio objects, then camera, checkpoint and dynamic anchors. The first
        /// non-null result wins. A key already in the object cache returns from the first probe
        /// whatever its type. A null key is not caught by the empty check and reaches
        /// Dictionary.ContainsKey, which throws ArgumentNullException.
        /// </summary>
        public GameObject RequestAsset(string key, ZoneObjectModel model = null, Transform parent = null, string name = "")
        {
            GameObject go = null;

            if (key == string.Empty)
            {
                return go;
            }
            // model is only used if the match is a character or dynamic prefab being instantiated
            // for the first time.
            go = RequestGameObject(key, ZoneObjectModel.ObjectType.Camera, model, parent, name);
            if (go != null)
            {
                return go;
            }
            go = RequestGameObject(key, ZoneObjectModel.ObjectType.Character, model, parent, name);
            if (go != null)
            {
                return go;
            }
            go = RequestGameObject(key, ZoneObjectModel.ObjectType.Misc, model, parent, name);
            if (go != null)
            {
                return go;
            }
            go = RequestGameObject(key, ZoneObjectModel.ObjectType.Light, model, parent, name);
            if (go != null)
            {
                return go;
            }
            go = RequestGameObject(key, ZoneObjectModel.ObjectType.Zone, model, parent, name);
            if (go != null)
            {
                return go;
            }
            go = RequestGameObject(key, ZoneObjectModel.ObjectType.Dynamic, model, parent, name);
            if (go != null)
            {
                return go;
            }
            go = RequestGameObject(key, ZoneObjectModel.ObjectType.Audio, model, parent, name);
            if (go != null)
            {
                return go;
            }
            
            // Anchors are tried only after all seven object types return null, so a key present in
            // both an object map and an anchor map resolves to the object.
            go = RequestAnchor(key, AnchorModel.CheckpointType.Camera, parent, name);
            if (go != null)
            {
                return go;
            }
            go = RequestAnchor(key, AnchorModel.CheckpointType.Checkpoint, parent, name);
            if (go != null)
            {
                return go;
            }
            go = RequestAnchor(key, AnchorModel.CheckpointType.DynamicObjects, parent, name);
            if (go != null)
            {
                return go;
            }
            
            return go;
        }
        
        /// <summary>
        /// Only reads the anchor cache, whatever the anchor type. It never instantiates, so it
        /// returns null until RequestAnchor has created that key.
        /// </summary>
        public GameObject RequestCameraAnchorGoInstance(string key)
        {
            GameObject go = null;
            if (_anchorGameObjectInstanceMap.ContainsKey(key))
            {
                go = _anchorGameObjectInstanceMap[key];
            }
            return go;
        }

        public GameObject RequestCameraAnchor(string key, Transform parent = null, string name = "")
        {
            return RequestAnchor(key, AnchorModel.CheckpointType.Camera, parent, name);
        }

        public GameObject RequestCheckpointAnchor(string key, Transform parent = null, string name = "")
        {
            return RequestAnchor(key, AnchorModel.CheckpointType.Checkpoint, parent, name);
        }

        public GameObject RequestDynamicObjectAnchor(string key, Transform parent = null, string name = "")
        {
            return RequestAnchor(key, AnchorModel.CheckpointType.DynamicObjects, parent, name);
        }

        /// <summary>
        /// On a cache hit the type is ignored. With no parent given, SetParent targets the current
        /// parent, so the object stays in place. With worldPositionStays false, a new parent keeps
        /// the instance's local position, rotation and scale. The name is applied only when the
        /// instance is first created.
        /// </summary>
        private GameObject RequestAnchor(string key, AnchorModel.CheckpointType type, Transform parent = null, string name = "")
        {
            
            if (_anchorGameObjectInstanceMap.ContainsKey(key))
            {
                _anchorGameObjectInstanceMap[key].transform.SetParent(parent != null ? parent : _anchorGameObjectInstanceMap[key].transform.parent, false);
                return _anchorGameObjectInstanceMap[key];
            }
            
            GameObject prefab = null;
            
            switch (type)
            {
                case AnchorModel.CheckpointType.Camera:
                    prefab = GetCameraAnchor(key);
                    break;
                case AnchorModel.CheckpointType.Checkpoint:
                    prefab = GetMovementAnchor(key);
                    break;
                case AnchorModel.CheckpointType.DynamicObjects:
                    prefab = GetDynamicAnchor(key);
                    break;
            }


            if (prefab != null)
            {
                // Unparented requests go under the inactive pool, so the anchor exists but stays
                // hidden until a later call passes a parent.
                var go = Instantiate(prefab, parent != null ? parent : _poolAnchor.transform);
                go.name = name;
                
                // Unity's bool conversion on the component makes this false both when no
                // CheckpointHandler exists and when it was destroyed. Initialize runs once per
                // key, at creation.
                var handler = go.GetComponent<CheckpointHandler>();
                if(handler)
                {
                    handler.Initialize();
                }
                
                _anchorGameObjectInstanceMap.Add(key, go);
                return go;
            }

            return null;
        }

        /// <summary>
        /// Instances are kept in the cache until Dispose, so returning one has no effect.
        /// </summary>
        public void ReturnAnchor(GameObject anchor)
        {
            // do on dispose
        }

        public GameObject RequestCameraObject(string key, ZoneObjectModel model, Transform parent = null, string name = "")
        {
            return RequestGameObject(key, ZoneObjectModel.ObjectType.Camera, model, parent, name);
        }
        
        public GameObject RequestCharacterObject(string key, ZoneObjectModel model, Transform parent = null, string name = "")
        {
            return RequestGameObject(key, ZoneObjectModel.ObjectType.Character, model, parent, name);
        }

        public GameObject RequestDynamicObject(string key, ZoneObjectModel model, Transform parent = null, string name = "")
        {
            return RequestGameObject(key, ZoneObjectModel.ObjectType.Dynamic , model, parent, name);
        }

        public GameObject RequestLightObject(string key, ZoneObjectModel model, Transform parent = null, string name = "")
        {
            return RequestGameObject(key, ZoneObjectModel.ObjectType.Light, model, parent, name);
        }

        public GameObject RequestMiscObject(string key, ZoneObjectModel model, Transform parent = null, string name = "")
        {
            return RequestGameObject(key, ZoneObjectModel.ObjectType.Misc, model, parent, name);
        }

        public GameObject RequestZoneObject(string key, ZoneObjectModel model, Transform parent = null, string name = "")
        {
            return RequestGameObject(key, ZoneObjectModel.ObjectType.Zone, model, parent, name);
        }
        
        public GameObject RequestAudioObject(string key, ZoneObjectModel model, Transform parent = null, string name = "")
        {
            return RequestGameObject(key, ZoneObjectModel.ObjectType.Audio, model, parent, name);
        }
        
        /// <summary>
        /// Same caching pattern as RequestAnchor, but over the object map. Unity's overloaded ==
        /// treats a destroyed instance as null. A key whose cached object was destroyed therefore
        /// returns null here and is never re-instantiated, since the stale entry stays in the map
        /// until Dispose.
        /// </summary>
        private GameObject RequestGameObject(string key, ZoneObjectModel.ObjectType type, ZoneObjectModel model = null, Transform parent = null, string name = "")
        {
            if (_generalGameObjectInstanceMap.ContainsKey(key) && _generalGameObjectInstanceMap[key] == null)
            {
                return null;
            }
            
            if (_generalGameObjectInstanceMap.ContainsKey(key))
            {
                _generalGameObjectInstanceMap[key].transform.SetParent(parent != null ? parent : _generalGameObjectInstanceMap[key].transform.parent, false);
                return _generalGameObjectInstanceMap[key];
            }

            GameObject prefab = null;
            switch (type)
            {
                case ZoneObjectModel.ObjectType.Audio:
                    prefab = GetAudioObject(key);
                    break;
                case ZoneObjectModel.ObjectType.Camera:
                    prefab = GetCameraObject(key);
                    break;
                case ZoneObjectModel.ObjectType.Character:
                    prefab = GetCharacterObject(key);
                    break;
                case ZoneObjectModel.ObjectType.Dynamic:
                    prefab = GetDynamicObject(key);
                    break;
                case ZoneObjectModel.ObjectType.Light:
                    prefab = GetLightObject(key);
                    break;
                case ZoneObjectModel.ObjectType.Zone:
                    prefab = GetZoneObject(key);
                    break;
                case ZoneObjectModel.ObjectType.Misc:
                    prefab = GetMiscObject(key);
                    break;
            }

            if (prefab != null)
            {
                var go = Instantiate(prefab, parent != null ? parent : _poolAnchor.transform);
                go.name = name;

                // Only the Character and Dynamic types get a view component, and only when a model
                // is passed on the first request. Later cache hits never add one.
                if (model != null)
                {
                    switch (type)
                    {
                        case ZoneObjectModel.ObjectType.Character:
                            go.AddComponent<CharacterObjectView>().Initialize(model);
                            break;
                        case ZoneObjectModel.ObjectType.Dynamic:
                            go.AddComponent<DynamicObjectView>().Initialize(model);
                            break;
                    }
                }

                // The instance is cached before returning, so a second request with this key takes
                // the cache branch above.
                _generalGameObjectInstanceMap.Add(key, go);
                return go;
            }

            // prefab is null here, so this returns null when no map holds the key for the
            // requested type.
            return prefab;
        }

        public void ReturnObject(GameObject obj)
        {
            // do on dispose
        }

        /// <summary>
        /// Loads only from the scene bundle, with no shared fallback. The result is the bundle's
        /// asset itself, not a copy, and nothing is cached here.
        /// </summary>
        public TextAsset RequestText(string assetName)
        {
            var sceneBundleName = "meta" + Parent.Scene.Key.Replace("_", string.Empty).ToLower();
            
            TextAsset asset = null;
            var containsAsset = AssetManager.DoesBundleContainAsset(sceneBundleName, assetName);
            if (containsAsset)
            {
                asset = AssetManager.LoadAsset<TextAsset>(sceneBundleName, assetName);
            }
            return asset;
        }
        
        /// <summary>
        /// Tries the scene bundle first, then the shared "meta" bundle. The fallback also runs when
        /// the scene bundle lists the asset but loading returns null.
        /// </summary>
        public Sprite RequestSprite(string assetName, string textureSheetAssetName = "")
        {
            var sceneBundleName = "meta" + Parent.Scene.Key.Replace("_", string.Empty).ToLower();
            
            Sprite asset = null;

            if (AssetManager.DoesBundleContainAsset(sceneBundleName, assetName))
            {
                asset = AssetManager.LoadAsset<Sprite>(sceneBundleName, assetName);
            }

            if (asset == null)
            {
                var containsAsset = AssetManager.DoesBundleContainAsset("meta", assetName);
                
                if (containsAsset)
                {
                    asset = AssetManager.LoadAsset<Sprite>("meta", assetName);
                }
            }
            
            return asset;
        }
        
        /// <summary>
        /// Scene bundle only, like RequestText. Returns null when the bundle lacks the asset.
        /// </summary>
        public Texture2D RequestTexture(string assetName)
        {
            var sceneBundleName = "meta" + Parent.Scene.Key.Replace("_", string.Empty).ToLower();
            
            Texture2D asset = null;
            var containsAsset = AssetManager.DoesBundleContainAsset(sceneBundleName, assetName);
            if (containsAsset)
            {
                asset = AssetManager.LoadAsset<Texture2D>(sceneBundleName, assetName);
            }
            return asset;
        }
        
        /// <summary>
        /// Scene bundle first, then the shared "meta" bundle, the same two-step lookup as
        /// RequestSprite.
        /// </summary>
        public AnimationClip RequestAnimationClip(string assetName, string folder = "")
        {
            var sceneBundleName = "meta" + Parent.Scene.Key.Replace("_", string.Empty).ToLower();

            AnimationClip asset = null;
            
            if (AssetManager.DoesBundleContainAsset(sceneBundleName, assetName))
            {
                asset = AssetManager.LoadAsset<AnimationClip>(sceneBundleName, assetName);
            }

            if (asset == null)
            {
                var containsAsset = AssetManager.DoesBundleContainAsset("meta", assetName);
                
                if (containsAsset)
                {
                    asset = AssetManager.LoadAsset<AnimationClip>("meta", assetName);
                }
            }


            return asset;
        }
        
        /// <summary>
        /// Same scene-then-"meta" lookup as RequestAnimationClip, typed as
        /// AnimatorOverrideController.
        /// </summary>
        public AnimatorOverrideController RequestAnimatorOverrideController(string assetName, string folder = "")
        {
            var sceneBundleName = "meta" + Parent.Scene.Key.Replace("_", string.Empty).ToLower();

            AnimatorOverrideController asset = null;
            
            if (AssetManager.DoesBundleContainAsset(sceneBundleName, assetName))
            {
                asset = AssetManager.LoadAsset<AnimatorOverrideController>(sceneBundleName, assetName);
            }

            if (asset == null)
            {
                var containsAsset = AssetManager.DoesBundleContainAsset("meta", assetName);
                
                if (containsAsset)
                {
                    asset = AssetManager.LoadAsset<AnimatorOverrideController>("meta", assetName);
                }
            }


            return asset;
        }
        
        /// <summary>
        /// Falls back to "metaaudio" rather than "meta". Returns the prefab asset itself, which is
        /// neither instantiated nor recorded in the instance maps, so Dispose does not destroy
        /// copies a caller makes from it.
        /// </summary>
        public GameObject RequestAudioControllerPrefab(string assetName, string folder = "")
        {
            var sceneBundleName = "meta" + Parent.Scene.Key.Replace("_", string.Empty).ToLower();

            GameObject asset = null;
            
            if (AssetManager.DoesBundleContainAsset(sceneBundleName, assetName))
            {
                asset = AssetManager.LoadAsset<GameObject>(sceneBundleName, assetName);
            }

            if (asset == null)
            {
                var containsAsset = AssetManager.DoesBundleContainAsset("metaaudio", assetName);
                
                if (containsAsset)
                {
                    asset = AssetManager.LoadAsset<GameObject>("metaaudio", assetName);
                }
            }


            return asset;
        }
        
        /// <summary>
        /// Each Get helper returns null for a key missing from its map instead of throwing, which
        /// lets the Request methods fall through to their null result.
        /// </summary>
        private GameObject GetCameraAnchor(string key)
        {
            return _cameraAnchorPrefabMap.ContainsKey(key) ? _cameraAnchorPrefabMap[key] : null;
        }

        private GameObject GetDynamicAnchor(string key)
        {
            return _dynamicAnchorPrefabMap.ContainsKey(key) ? _dynamicAnchorPrefabMap[key] : null;
        }

        private GameObject GetMovementAnchor(string key)
        {
            return _movementAnchorPrefabMap.ContainsKey(key) ? _movementAnchorPrefabMap[key] : null;
        }
        
        private GameObject GetAudioObject(string key)
        {
            return _audioPrefabMap.ContainsKey(key) ? _audioPrefabMap[key] : null;
        }

        private GameObject GetCameraObject(string key)
        {
            return _cameraPrefabMap.ContainsKey(key) ? _cameraPrefabMap[key] : null;
        }

        private GameObject GetZoneObject(string key)
        {
            return _zonePrefabMap.ContainsKey(key) ? _zonePrefabMap[key] : null;
        }

        private GameObject GetDynamicObject(string key)
        {
            return _zoneDynamicObjectPrefabMap.ContainsKey(key) ? _zoneDynamicObjectPrefabMap[key] : null;
        }

        private GameObject GetCharacterObject(string key)
        {
            return _characterPrefabMap.ContainsKey(key) ? _characterPrefabMap[key] : null;
        }

        private GameObject GetLightObject(string key)
        {
            return _lightPrefabMap.ContainsKey(key) ? _lightPrefabMap[key] : null;
        }
        /// <summary>
        /// The last of the ten per-map lookups, each reading only the map Construct filled for that
        /// category.
        /// </summary>
        private GameObject GetMiscObject(string key)
        {
            return _miscObjectPrefabMap.ContainsKey(key) ? _miscObjectPrefabMap[key] : null;
        }
    }
}
