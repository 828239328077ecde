/*
 * Builds the scene's GameObjects from a SceneModel and tears them down again. Initialize stores
 * the scene and play state, creates the asset factory, runs BuildScene for the fixed content (root
 * containers, anchors, lights and misc objects, cameras, audio) and then listens for phase
 * changes. LoadScene and ResetDynamicObjects later place the player, dynamic objects and other
 * characters, passing player data to each view through Setup on the first pass or Reset on later
 * ones. Every object is requested from Factory and parented under one of ten root containers
 * beneath the factory's transform, so the factory and roots must exist before any later Build
 * step.
 */
using System;
using UnityEngine;
using UnityEngine.AI;

namespace Quavinix.DecoratorMetaGame
{
    public class DecoratorMetaSceneView : MonoBehaviour
    {
        /// <summary>
        /// Replaced with a new toggle each time the phase switches to GameStart; see
        /// Phase_ChangedEvent.
        /// </summary>
        BoolToggle _startupComplete;

        // Properties

        public DecoratorMetaSceneView Parent { get; private set; }
        /// <summary>
        /// Set only by Initialize; every Build method reads Scene, so none of them can run before
        /// Initialize.
        /// </summary>
        public DecoratorMetaSceneState State { get; private set; }
        public SceneModel Scene { get; private set; }
        /// <summary>
        /// Set only in BuildCameraData, from the scene object whose key equals
        /// Scene.CameraPrefabKey; it stays null if no such entry exists.
        /// </summary>
        public Camera GameCamera { get; private set; }
        public DecoratorMetaSceneAssetFactory Factory { get; private set; }

        /// <summary>
        /// Containers made by BuildRootAnchors under the factory's transform; each Build step
        /// parents its objects under the matching one.
        /// </summary>
        public GameObject CameraAnchorsRoot { get; private set; }
        public GameObject MovementAnchorsRoot { get; private set; }
        public GameObject DynamicAnchorsRoot { get; private set; }
        public GameObject CharacterObjectsRoot { get; private set; }
        public GameObject ZoneObjectsRoot { get; private set; }
        public GameObject DynamicObjectsRoot { get; private set; }
        public GameObject LightObjectsRoot { get; private set; }
        public GameObject CameraObjectsRoot { get; private set; }
        public GameObject AudioObjectsRoot { get; private set; }
        public GameObject MiscObjectsRoot { get; private set; }

        /// <summary>
        /// Makes a new GameObject named GameView under parent with this component attached;
        /// Initialize must follow before any other call.
        /// </summary>
        public static DecoratorMetaSceneView Create(Transform parent)
        {
            return ObjectUtil.CreateObjectWithComponent<DecoratorMetaSceneView>("GameView", parent);
        }

        public void Initialize(SceneModel scene, DecoratorMetaSceneState state)
        {
            Scene = scene;
            State = state;
            // The factory is created before BuildScene because every build step requests objects
            // from it and the roots are placed under its transform.
            Factory = DecoratorMetaSceneAssetFactory.Create(this);
            BuildScene();
            State.Phase.ChangedEvent += Phase_ChangedEvent;
        }

        /// <summary>
        /// First placement pass: the player, then dynamic objects, then the other characters, each
        /// view getting setupInfo through Setup.
        /// </summary>
        public void LoadScene(HugoPlayerModel setupInfo)
        {
            BuildPlayerData(setupInfo, false);
            BuildDynamicObjectData(setupInfo, false);
            BuildCharacterObjectData(setupInfo, false);
        }

        /// <summary>
        /// Same pass as LoadScene, but each view gets Reset instead of Setup, and afterwards the
        /// camera controller refreshes its preset.
        /// </summary>
        public void ResetDynamicObjects(HugoPlayerModel setupInfo)
        {
            BuildPlayerData(setupInfo, true);
            BuildDynamicObjectData(setupInfo, true);
            BuildCharacterObjectData(setupInfo, true);

            // Relies on BuildCameraData having set GameCamera.
            var cameraController = GameCamera.GetComponent<CameraController>();
            if (cameraController != null)
            {
                cameraController.UpdatePreset();
            }
        }

        /// <summary>
        /// BuildRootAnchors must come before the anchor, zone, camera and audio steps, which all
        /// parent into the roots it creates. Zone-type objects are not built here;
        /// BuildZoneObjectData is a separate public call.
        /// </summary>
        public void BuildScene()
        {
            BuildLightingData();
            BuildRootAnchors();
            BuildAnchorData();
            BuildZoneData();
            BuildCameraData();
            BuildAudioObjectData();
        }

        void BuildLightingData()
        {
        }

        void BuildRootAnchors()
        {
            CameraAnchorsRoot = ObjectUtil.CreateEmptyObject("Camera_Anchor_Root", Factory.transform);
            MovementAnchorsRoot = ObjectUtil.CreateEmptyObject("Movement_Anchor_Root", Factory.transform);
            DynamicAnchorsRoot = ObjectUtil.CreateEmptyObject("Dynamic_Anchor_Root", Factory.transform);
            CameraObjectsRoot = ObjectUtil.CreateEmptyObject("Camera_Objects_Root", Factory.transform);
            AudioObjectsRoot = ObjectUtil.CreateEmptyObject("Audio_Objects_Root", Factory.transform);
            ZoneObjectsRoot = ObjectUtil.CreateEmptyObject("Zone_Objects_Root", Factory.transform);
            DynamicObjectsRoot = ObjectUtil.CreateEmptyObject("Dynamic_Objects_Root", Factory.transform);
            LightObjectsRoot = ObjectUtil.CreateEmptyObject("Light_Objects_Root", Factory.transform);
            CharacterObjectsRoot = ObjectUtil.CreateEmptyObject("Character_Objects_Root", Factory.transform);
            MiscObjectsRoot = ObjectUtil.CreateEmptyObject("Misc_Objects_Root", Factory.transform);
        }

        /// <summary>
        /// Creates only Light and Misc entries; other types are skipped here and handled by their
        /// own Build methods.
        /// </summary>
        void BuildZoneData()
        {
            foreach (ZoneObjectModel zoneObject in Scene.SceneObjects)
            {
                switch (zoneObject.Type)
                {
                    case ZoneObjectModel.ObjectType.Light:
                        Factory.RequestLightObject(zoneObject.Key, zoneObject, LightObjectsRoot.transform, zoneObject.PrefabName);
                        break;

                    case ZoneObjectModel.ObjectType.Misc:
                        Factory.RequestMiscObject(zoneObject.Key, zoneObject, MiscObjectsRoot.transform, zoneObject.PrefabName);
                        break;
                }
            }
        }

        /// <summary>
        /// Builds the Zone-type entries that BuildScene leaves out; the roots from BuildScene must
        /// already exist.
        /// </summary>
        public void BuildZoneObjectData()
        {
            foreach (ZoneObjectModel zoneObject in Scene.SceneObjects)
            {
                if (zoneObject.Type == ZoneObjectModel.ObjectType.Zone)
                {
                    Factory.RequestZoneObject(zoneObject.Key, zoneObject, ZoneObjectsRoot.transform, zoneObject.PrefabName);
                }
            }
        }

        /// <summary>
        /// Movement anchors made here are the ones InitCharacterTransform later requests by name to
        /// place characters.
        /// </summary>
        void BuildAnchorData()
        {
            foreach (AnchorModel anchor in Scene.CameraAnchors)
            {
                Factory.RequestCameraAnchor(anchor.Key, CameraAnchorsRoot.transform, anchor.PrefabName);
            }

            foreach (AnchorModel anchor in Scene.MovementAnchors)
            {
                Factory.RequestCheckpointAnchor(anchor.Key, MovementAnchorsRoot.transform, anchor.PrefabName);
            }

            foreach (AnchorModel anchor in Scene.DynamicAnchors)
            {
                Factory.RequestDynamicObjectAnchor(anchor.Key, DynamicAnchorsRoot.transform, anchor.PrefabName);
            }
        }

        /// <summary>
        /// Only two Camera-type keys are used. The entry matching CameraPrefabKey becomes
        /// GameCamera and gets its preset applied. The entry matching CameraCollisionPrefabKey is
        /// created with no further setup. Both are requested with the scene key as key and prefab
        /// name, not the entry's PrefabName. Any other Camera entry is ignored.
        /// </summary>
        void BuildCameraData()
        {
            foreach (ZoneObjectModel zoneObject in Scene.SceneObjects)
            {
                if (zoneObject.Type != ZoneObjectModel.ObjectType.Camera)
                {
                    continue;
                }

                if (zoneObject.Key == Scene.CameraPrefabKey)
                {
                    var cameraGO = Factory.RequestCameraObject(Scene.CameraPrefabKey, zoneObject, CameraObjectsRoot.transform, Scene.CameraPrefabKey);
                    GameCamera = cameraGO.GetComponent<Camera>();

                    var cameraController = cameraGO.GetComponent<CameraController>();
                    if (cameraController != null)
                    {
                        cameraController.UpdatePreset();
                    }
                }
                else if (zoneObject.Key == Scene.CameraCollisionPrefabKey)
                {
                    Factory.RequestCameraObject(Scene.CameraCollisionPrefabKey, zoneObject, CameraObjectsRoot.transform, Scene.CameraCollisionPrefabKey);
                }
            }
        }

        /// <summary>
        /// Places one player: the first Character entry whose key equals PlayerPrefabKey and whose
        /// request returns an object. The break sits inside the success branch, so a failed request
        /// moves on to the next matching entry. PlayerSpawnKey is the fallback anchor when the
        /// model names none.
        /// </summary>
        void BuildPlayerData(HugoPlayerModel setupInfo, bool reset = false)
        {
            foreach (ZoneObjectModel zoneObject in Scene.SceneObjects)
            {
                if (zoneObject.Type != ZoneObjectModel.ObjectType.Character || zoneObject.Key != Scene.PlayerPrefabKey)
                {
                    continue;
                }

                var playerGO = Factory.RequestCharacterObject(Scene.PlayerPrefabKey, zoneObject, CharacterObjectsRoot.transform, Scene.PlayerPrefabKey);
                if (playerGO)
                {
                    // The view may be on a child. Without a view the player is neither set up nor
                    // moved.
                    var view = playerGO.GetComponentInChildren<ZoneObjectView>();
                    if (view != null)
                    {
                        if (reset)
                        {
                            view.Reset(setupInfo);
                        }
                        else
                        {
                            view.Setup(setupInfo);
                        }

                        InitCharacterTransform(zoneObject, playerGO, Scene.PlayerSpawnKey);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Places every Character entry except the player, using each entry's Key as both factory
        /// key and prefab name, with no fallback anchor.
        /// </summary>
        void BuildCharacterObjectData(HugoPlayerModel setupInfo, bool reset = false)
        {
            foreach (ZoneObjectModel zoneObject in Scene.SceneObjects)
            {
                if (zoneObject.Type != ZoneObjectModel.ObjectType.Character || zoneObject.Key == Scene.PlayerPrefabKey)
                {
                    continue;
                }

                var characterGO = Factory.RequestCharacterObject(zoneObject.Key, zoneObject, CharacterObjectsRoot.transform, zoneObject.Key);
                if (characterGO)
                {
                    var view = characterGO.GetComponentInChildren<ZoneObjectView>();
                    if (view != null)
                    {
                        if (reset)
                        {
                            view.Reset(setupInfo);
                        }
                        else
                        {
                            view.Setup(setupInfo);
                        }

                        InitCharacterTransform(zoneObject, characterGO, string.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the anchor named by the model's current state, or fallbackAnchor when that name is
        /// null or empty. If the anchor request returns null the character keeps its transform.
        /// </summary>
        void InitCharacterTransform(ZoneObjectModel model, GameObject character, string fallbackAnchor = "")
        {
            string anchorName = model.GetCurrentStateAnchorName();
            if (string.IsNullOrEmpty(anchorName))
            {
                anchorName = fallbackAnchor;
            }

            var anchor = Factory.RequestCheckpointAnchor(anchorName, MovementAnchorsRoot.transform, anchorName);
            if (anchor != null)
            {
                character.transform.SetPositionAndRotation(anchor.transform.position, anchor.transform.rotation);

                // A NavMeshAgent keeps its own navmesh position, so setting the transform alone
                // would leave the agent where it was; Warp moves it too.
                var agent = character.GetComponentInChildren<NavMeshAgent>();
                if (agent)
                {
                    agent.Warp(anchor.transform.position);
                }
            }
        }

        /// <summary>
        /// For each Dynamic entry, a reference transform is chosen: the dynamic anchor when
        /// AnchorKey is non-empty and the request succeeds, otherwise DynamicObjectsRoot. The
        /// object itself is always parented under DynamicObjectsRoot; the reference only supplies
        /// the values copied by the Inherit flags.
        /// </summary>
        void BuildDynamicObjectData(HugoPlayerModel setupInfo, bool reset = false)
        {
            foreach (ZoneObjectModel zoneObject in Scene.SceneObjects)
            {
                if (zoneObject.Type != ZoneObjectModel.ObjectType.Dynamic)
                {
                    continue;
                }

                Transform parentTransform = DynamicObjectsRoot.transform;
                if (zoneObject.AnchorKey != string.Empty)
                {
                    var anchor = Factory.RequestDynamicObjectAnchor(zoneObject.AnchorKey, DynamicAnchorsRoot.transform, zoneObject.AnchorKey);
                    if (anchor)
                    {
                        parentTransform = anchor.transform;
                    }
                }

                var dynamicGO = Factory.RequestDynamicObject(zoneObject.Key, zoneObject, DynamicObjectsRoot.transform, zoneObject.PrefabName);
                if (dynamicGO)
                {
                    // Unlike characters, the view is looked up on the root object only.
                    var view = dynamicGO.GetComponent<ZoneObjectView>();
                    if (view != null)
                    {
                        if (reset)
                        {
                            view.Reset(setupInfo);
                        }
                        else
                        {
                            view.Setup(setupInfo);
                        }
                    }

                    // Position and rotation are copied in world space; scale copies the
                    // reference's localScale.
                    if (zoneObject.InheritParentTransform)
                    {
                        dynamicGO.transform.position = parentTransform.position;
                    }

                    if (zoneObject.InheritParentRotation)
                    {
                        dynamicGO.transform.rotation = parentTransform.rotation;
                    }

                    if (zoneObject.InheritParentScale)
                    {
                        dynamicGO.transform.localScale = parentTransform.localScale;
                    }
                }
            }
        }

        /// <summary>
        /// Registers each Audio entry's BundledAudioItem with its category. For the entry whose key
        /// equals BackgroundMusicKey, the item's name is written back into the shared SceneModel,
        /// so BackgroundMusicName is filled only after this step.
        /// </summary>
        void BuildAudioObjectData()
        {
            foreach (ZoneObjectModel zoneObject in Scene.SceneObjects)
            {
                if (zoneObject.Type != ZoneObjectModel.ObjectType.Audio)
                {
                    continue;
                }

                var audioGO = Factory.RequestAudioObject(zoneObject.Key, zoneObject, AudioObjectsRoot.transform, zoneObject.PrefabName);
                if (audioGO)
                {
                    var audioItem = audioGO.GetComponent<BundledAudioItem>();
                    audioItem.AddToCategory();

                    if (zoneObject.Key == Scene.BackgroundMusicKey)
                    {
                        Scene.BackgroundMusicName = audioItem.AudioItem.Name;
                    }
                }
            }
        }

        ~DecoratorMetaSceneView()
        {
            Dispose();
        }

        /// <summary>
        /// Factory is nulled after disposal, so a second call skips that block. Each root is
        /// null-checked, so Dispose also works when BuildRootAnchors never ran.
        /// </summary>
        public void Dispose()
        {
            if (Factory != null)
            {
                Factory.Dispose();
                ObjectUtil.DestroyAllChildren(Factory.transform, true);
                UnityEngine.Object.DestroyObject(Factory.gameObject);
                Factory = null;
            }

            if (CameraAnchorsRoot != null)
            {
                ObjectUtil.DestroyAllChildren(CameraAnchorsRoot.transform, true);
            }

            if (MovementAnchorsRoot != null)
            {
                ObjectUtil.DestroyAllChildren(MovementAnchorsRoot.transform, true);
            }

            if (DynamicAnchorsRoot != null)
            {
                ObjectUtil.DestroyAllChildren(DynamicAnchorsRoot.transform, true);
            }

            if (CharacterObjectsRoot != null)
            {
                ObjectUtil.DestroyAllChildren(CharacterObjectsRoot.transform, true);
            }

            if (ZoneObjectsRoot != null)
            {
                ObjectUtil.DestroyAllChildren(ZoneObjectsRoot.transform, true);
            }

            if (DynamicObjectsRoot != null)
            {
                ObjectUtil.DestroyAllChildren(DynamicObjectsRoot.transform, true);
            }

            if (LightObjectsRoot != null)
            {
                ObjectUtil.DestroyAllChildren(LightObjectsRoot.transform, true);
            }

            if (CameraObjectsRoot != null)
            {
                ObjectUtil.DestroyAllChildren(CameraObjectsRoot.transform, true);
            }

            if (AudioObjectsRoot != null)
            {
                ObjectUtil.DestroyAllChildren(AudioObjectsRoot.transform, true);
            }

            if (MiscObjectsRoot != null)
            {
                ObjectUtil.DestroyAllChildren(MiscObjectsRoot.transform, true);
            }
        }

        void Phase_ChangedEvent(DecoratorMetaSceneState.PlayPhase newValue, DecoratorMetaSceneState.PlayPhase oldValue)
        {
            // Only GameStart acts: it creates a toggle that starts false and then sets it true.
            // WaitingToStart and any other phase do nothing.
            switch (newValue)
            {
                case DecoratorMetaSceneState.PlayPhase.WaitingToStart:
                    break;

                case DecoratorMetaSceneState.PlayPhase.GameStart:
                    _startupComplete = new BoolToggle(false);
                    _startupComplete.SetValue(true);
                    break;
            }
        }

        /// <summary>
        /// State is notified before the caller's callback runs.
        /// </summary>
        void StartupComplete(Action callback)
        {
            State.OnGameStartComplete();
            callback();
        }
    }
}
