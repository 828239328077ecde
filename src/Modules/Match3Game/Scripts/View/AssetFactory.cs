/*
 * Loads the match-3 prefabs once and turns board state elements into scene objects. Create adds
 * the component under the parent view and runs Construct. Construct reads Parent.State.Board and
 * fills caches keyed by name or frame piece type: ground, optional carpet, frame pieces, gems and
 * cells. It also instantiates and registers the audio items and sets up effect pools under an
 * inactive anchor. The cached Create methods and RequestGemView can only serve names and types
 * loaded then, while blocker, widget, relic, HUD, background and sprite assets load on each call.
 * Effects are lent and returned through EffectFactoryPool by concrete type.
 */
using System;
using System.Collections.Generic;
using static Quavinix.MatchThreeGame.Match3;
using UnityEngine;

namespace Quavinix.MatchThreeGame
{
    /// <summary>
    /// Manages the instantiation of all assets from bundles. Handles the creation of views
    /// from the game state elements.
    /// </summary>
    public class AssetFactory : DisposableBehaviour
    {
        /// <summary>
        /// Inactive parent handed to every effect pool. Because it is deactivated, anything placed
        /// under it is inactive in the hierarchy until moved out.
        /// </summary>
        private GameObject _poolAnchor;
        /// <summary>
        /// Keyed by CellData.Name and filled only with the cell types found on the board during
        /// Construct. A cell whose data name was not present then has no entry, and
        /// CreateCellObject's lookup throws.
        /// </summary>
        private Dictionary<string, GameObject> _prefabCells;
        /// <summary>
        /// Keyed by gem data name and filled from Match3Data.Gems, leaving out gems with the
        /// RandomStartup property. RequestGemView indexes this by element name, so those gems
        /// cannot be requested.
        /// </summary>
        private Dictionary<string, GameObject> _prefabGems;
        private GameObject _prefabGround;
        private GameObject _prefabCarpet;
        private GameObject _prefabFinaleCoin;
        private GameObject _prefabRainbowBeam;
        /// <summary>
        /// One prefab per FrameCornerType value, looked up by CreateBoardCornerFrame.
        /// </summary>
        private Dictionary<FrameCornerType, GameObject> _prefabCorners;
        /// <summary>
        /// One prefab per FrameEdgeType value, looked up by CreateBoardEdgeFrame.
        /// </summary>
        private Dictionary<FrameEdgeType, GameObject> _prefabEdges;
        /// <summary>
        /// Keyed by the audio asset names configured in Match3Data.Global. Two settings naming the
        /// same asset share one entry.
        /// </summary>
        private Dictionary<string, GameObject> _prefabAudio;

        public Match3View Parent { get; private set; }
        /// <summary>
        /// Shortcut to the board state. Every load in Construct goes through it, so Parent must be
        /// set before it is read.
        /// </summary>
        private BoardState State { get { return this.Parent.State.Board; } }
        private BoardVisualsModel VisualModel { get { return this.Parent.State.Board.Model.Visuals; } }

        // Public Methods -----------------------------------------------------------------

        /// <summary>
        /// Creates an asset factory. 
        /// </summary>
        public static AssetFactory Create(Match3View parent)
        {
            // The factory lives on its own GameObject under the parent view. Construct runs right
            // away so the caches are full before Create returns.
            var inst = ObjectUtil.CreateObjectWithComponent<AssetFactory>("AssetFactory", parent.transform);
            inst.Construct(parent);
            return inst;
        }

        private void Construct(Match3View parent)
        {
            // Parent is assigned first because the State property used by every load below reads
            // through it.
            this.Parent = parent;
            // The ground prefab is always loaded. The carpet prefab is loaded only when the board
            // model sets UseCarpet, so CreateCarpetView depends on that flag being set.
            this._prefabGround = AssetManager.LoadAsset("match3", this.State.Model.GroundName);

            if (this.State.Model.UseCarpet)
            {
                this._prefabCarpet = AssetManager.LoadAsset("match3", this.State.Model.CarpetName);
            }

            this._prefabFinaleCoin = AssetManager.LoadAsset("match3", "FinaleCoin");
            this._prefabRainbowBeam = AssetManager.LoadAsset("match3", "RainbowBeam");

            { // Board frame...
                this._prefabEdges = new Dictionary<FrameEdgeType, GameObject>(4);
                // Each enum value maps to an asset named FrameDir + "Frame" + value name + "Edge".
                // For example, Truncated ends in "FrameTruncatedEdge".
                foreach (FrameEdgeType type in Enum.GetValues(typeof(FrameEdgeType)))
                {
                    this._prefabEdges.Add(type, AssetManager.LoadAsset<GameObject>("match3", this.State.Model.FrameDir + "Frame" + type.ToString() + "Edge"));
                }

                this._prefabCorners = new Dictionary<FrameCornerType, GameObject>(3);
                foreach (FrameCornerType type in Enum.GetValues(typeof(FrameCornerType)))
                {
                    // Corner assets follow the same pattern with a "Corner" suffix. For example,
                    // Outer ends in "FrameOuterCorner".
                    this._prefabCorners.Add(type, AssetManager.LoadAsset<GameObject>("match3", this.State.Model.FrameDir + "Frame" + type.ToString() + "Corner"));
                }
            }// scope


            { // Bulk load the gems...
                this._prefabGems = new Dictionary<string, GameObject>();

                foreach (var data in Match3Data.Gems.Values)
                {
                    // Gems flagged RandomStartup get no prefab entry.
                    if (!data.HasProperty(GemProperties.RandomStartup))
                    {
                        this._prefabGems.Add(data.Name, AssetManager.LoadAsset("match3", data.Model.Asset));
                    }
                }
            }

            { // Bulk load the cells...
                this._prefabCells = new Dictionary<string, GameObject>();
                // Scans every board cell but loads each distinct cell data name once. The
                // ContainsKey check keeps Add from throwing when many cells share a type.
                for (int row = 0; row < this.State.Rows; ++row)
                {
                    for (int col = 0; col < this.State.Columns; ++col)
                    {
                        CellData data = this.State.Cells[row, col].Data;

                        if (!this._prefabCells.ContainsKey(data.Name))
                        {
                            this._prefabCells.Add(data.Name, AssetManager.LoadAsset("match3", data.Model.Asset));
                        }
                    }
                }
            }

            { // Bulk load audio items...
                this._prefabAudio = new Dictionary<string, GameObject>();
                // Indexer assignment rather than Add, so two settings naming the same asset
                // overwrite each other instead of throwing. Audio comes from the "match3audio"
                // bundle, not "match3".
                this._prefabAudio[Match3Data.Global.BackgroundMusic] = AssetManager.LoadAsset("match3audio", Match3Data.Global.BackgroundMusic);
                this._prefabAudio[Match3Data.Global.SwapSFX] = AssetManager.LoadAsset("match3audio", Match3Data.Global.SwapSFX);
                this._prefabAudio[Match3Data.Global.DropSFX] = AssetManager.LoadAsset("match3audio", Match3Data.Global.DropSFX);
                this._prefabAudio[Match3Data.Global.MatchSFX] = AssetManager.LoadAsset("match3audio", Match3Data.Global.MatchSFX);
                this._prefabAudio[Match3Data.Global.CollectSFX] = AssetManager.LoadAsset("match3audio", Match3Data.Global.CollectSFX);

                // Each cached audio prefab is instantiated once under the factory. Only instances
                // carrying a BundledAudioItem are added to their category and get an entry in
                // AudioItemNames. That entry maps the configured asset name to the audio item's
                // own name.
                foreach (var item in _prefabAudio)
                {
                    GameObject go = GameObject.Instantiate(item.Value, this.transform);
                    BundledAudioItem bai = go.GetComponent<BundledAudioItem>();

                    if (bai != null)
                    {
                        bai.AddToCategory();
                        Match3Data.Global.AudioItemNames[item.Key] = bai.AudioItem.Name;
                    }
                }

            }

            { // Factory pools...
                // The pool anchor sits under the factory, so it shares the factory's lifetime in
                // the hierarchy.
                this._poolAnchor = ObjectUtil.CreateEmptyObject("Pool", this.transform);
                this._poolAnchor.SetActive(false);

                // Every effect pool below is created under the shared anchor with the same initial
                // count of 10.
                const int initialCount = 10;
                EffectPool<BeamEffect>.Create(this._poolAnchor, initialCount);
                EffectPool<BezierEffect>.Create(this._poolAnchor, initialCount);
                EffectPool<BlockerFatigueEffect>.Create(this._poolAnchor, initialCount);
                EffectPool<BombBlastEffect>.Create(this._poolAnchor, initialCount);
                EffectPool<CarpetSpawnEffect>.Create(this._poolAnchor, initialCount);
                EffectPool<DigEffect>.Create(this._poolAnchor, initialCount);
                EffectPool<ExplodeRainbowBombEffect>.Create(this._poolAnchor, initialCount);
                EffectPool<ExplodeStandardBombEffect>.Create(this._poolAnchor, initialCount);
                EffectPool<FinaleCoinEffect>.Create(this._poolAnchor, initialCount);
                EffectPool<FinaleTransformEffect>.Create(this._poolAnchor, initialCount);
                EffectPool<GemCollapseEffect>.Create(this._poolAnchor, initialCount);
                EffectPool<GemCollectConsumeEffect>.Create(this._poolAnchor, initialCount);
                EffectPool<GemCollectHudEffect>.Create(this._poolAnchor, initialCount);
                EffectPool<GemCollectOneUpEffect>.Create(this._poolAnchor, initialCount);
                EffectPool<GemCollectWidgetEffect>.Create(this._poolAnchor, initialCount);
                EffectPool<GemDestroyEffect>.Create(this._poolAnchor, initialCount);
                EffectPool<GemMatchSpawnEffect>.Create(this._poolAnchor, initialCount);
                EffectPool<MergedNonRainbowBombEffect>.Create(this._poolAnchor, initialCount);
                EffectPool<MergedRainbowBombEffect>.Create(this._poolAnchor, initialCount);
                EffectPool<GemTransformationEffect>.Create(this._poolAnchor, initialCount);
                EffectPool<RainbowGemCollectHudEffect>.Create(this._poolAnchor, initialCount);
                EffectPool<RainbowGemCollectWidgetEffect>.Create(this._poolAnchor, initialCount);
                EffectPool<RainbowGemDestroyEffect>.Create(this._poolAnchor, initialCount);
                EffectPool<RainbowSequenceEffect>.Create(this._poolAnchor, initialCount);
                EffectPool<RainbowTransformBombEffect>.Create(this._poolAnchor, initialCount);
                EffectPool<WidgetTriggerEffect>.Create(this._poolAnchor, initialCount);
                EffectPool<WidgetSpawnGemEffect>.Create(this._poolAnchor, initialCount);

            }// scope

        }


        /// <summary>
        /// Disposal goes through the static EffectFactoryPool registry rather than any field of
        /// this factory.
        /// </summary>
        protected override void CustomDispose()
        {
            EffectFactoryPool.DisposeAll();
        }

        public BaseEffect RequestEffect(Type type, EffectsView fxv, ActionElement element)
        {
            // The pool is found by the exact type passed in, so that type must have a pool
            // registered in EffectFactoryPool.PoolsByType.
            return EffectFactoryPool.PoolsByType[type].Request(fxv, element);
        }

        public void ReturnEffect(BaseEffect effect)
        {
            // Uses the effect's runtime type, so an effect goes back to the pool of its concrete
            // class, which matches the type used in RequestEffect.
            EffectFactoryPool.PoolsByType[effect.GetType()].Return(effect);
        }

        /// <summary>
        /// Instantiates and returns the Hud view.
        /// </summary>
        public HudView CreateHudView(Transform parent)
        {
            // The HUD prefab is loaded from the bundle on every call. SetParent without a second
            // argument keeps the instance's world transform.
            var view = AssetManager.CreateInstanceFromPrefabWithComponent<HudView>("match3", "Hud", null);
            view.transform.SetParent(parent);
            return view;
        }

        /// <summary>
        /// Instantiates and returns the view for the given instance state.
        /// </summary>
        public WidgetView CreateWidgetView(BoardView view, WidgetElement element, Transform parent)
        {
            // The widget asset comes from the widget model, and the object is named "Widget " plus
            // the widget name. FactoryInitialize runs after parenting so the view is already
            // placed.
            var widget = AssetManager.CreateInstanceFromPrefabWithComponent<WidgetView>("match3", element.Widget.Model.Asset, "Widget " + element.Widget.Name);
            widget.transform.SetParent(parent);
            widget.FactoryInitialize(view, element);

            return widget;
        }

        /// <summary>
        /// Instantiates and returns the view for the given instance state.
        /// </summary>
        public BlockerView CreateBlockerView(BoardView view, BlockerElement element, Transform parent)
        {
            // Blocker prefabs are loaded per call rather than cached. After parenting, the local
            // position is zeroed so the blocker sits on its parent's origin.
            GameObject prefab = AssetManager.LoadAsset<GameObject>("match3", element.Data.Model.Asset);
            GameObject go = GameObject.Instantiate(prefab);
            go.transform.SetParent(parent);
            go.transform.localPosition = Vector3.zero;
            go.name = "Blocker " + element.Data.Name;

            BlockerView item = go.GetComponent<BlockerView>();
            item.FactoryInitialize(view, element);

            return item;
        }

        /// <summary>
        /// Instantiates and returns the view for the given instance state.
        /// </summary>
        public DigElementView CreateDigElementView(BoardView view, DigElement element, Transform parent)
        {
            // The local position is set before SetParent with worldPositionStays false, so it
            // survives as the local offset. Column maps to x and row to negative y, so rows run
            // downward at z 0.1; row 2, column 3 gives (3, -2, 0.1).
            GameObject go = GameObject.Instantiate(this._prefabGround.gameObject);
            go.name = "Ground [" + element.Row + "," + element.Col + "]";
            go.transform.localPosition = new Vector3(element.Col, -element.Row, 0.1f);
            go.transform.SetParent(parent.transform, false);
            var diggable = go.GetComponent<DigElementView>();
            diggable.FactoryInitialize(view, element);

            return diggable;
        }

        /// <summary>
        /// Instantiates and returns the view for the given instance state.
        /// </summary>
        public CarpetView CreateCarpetView(BoardView view, CarpetElement element, Transform parent)
        {
            // Uses the carpet prefab, which Construct loads only when UseCarpet is set. Placement
            // follows the same rule as the ground: (col, -row, 0.1).
            GameObject go = GameObject.Instantiate(this._prefabCarpet.gameObject);
            go.name = "Carpet [" + element.Row + "," + element.Col + "]";
            go.transform.localPosition = new Vector3(element.Col, -element.Row, 0.1f);
            go.transform.SetParent(parent.transform, false);

            var cview = go.GetComponent<CarpetView>();
            cview.FactoryInitialize(view, element);

            return cview;
        }

        /// <summary>
        /// Instantiates and returns the finale coin effect.
        /// </summary>
        public GameObject CreateFinaleCoin(Transform parent)
        {
            // The coin is placed at its parent's origin.
            GameObject go = GameObject.Instantiate(this._prefabFinaleCoin.gameObject);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = Vector3.zero;
            return go;
        }

        public BeamView CreateRainbowBeam(Transform parent)
        {
            // Returns the BeamView component of the new instance rather than the GameObject.
            GameObject go = GameObject.Instantiate(this._prefabRainbowBeam.gameObject);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = Vector3.zero;
            return go.GetComponent<BeamView>();
        }

        /// <summary>
        /// Instantiates and initializes a frame piece
        /// </summary>
        public void CreateBoardCornerFrame(int visualRow, int visualCol, FrameCornerType type, Match3.Rotation rot, Transform parent)
        {
            // An empty anchor marks the corner point, and the prefab instance named "Rotation"
            // under it carries the turn. That way rotating the piece does not move its position.
            string name = "Corner[" + type.ToString() + "]";
            GameObject anchor = ObjectUtil.CreateEmptyObject(name, parent.transform);

            GameObject prefab = this._prefabCorners[type];
            GameObject go = GameObject.Instantiate(prefab);
            go.name = "Rotation";
            go.transform.SetParent(anchor.transform, false);
            // Puts the anchor on the top-left corner of cell (visualRow, visualCol) on the
            // one-unit grid. For example, row 1, column 2 gives (1.5, -0.5, 0).
            anchor.transform.localPosition = new Vector3(visualCol - 0.5f, (-visualRow + 0.5f), 0.0f);

            switch (rot)
            {
                // Rotation.None keeps the prefab's own orientation. The other cases set a z angle
                // of 90, 180 or 270 degrees.
                case Rotation.None: break;
                case Rotation.Rot90: go.transform.eulerAngles = new Vector3(0.0f, 0.0f, 90.0f); break;
                case Rotation.Rot180: go.transform.eulerAngles = new Vector3(0.0f, 0.0f, 180.0f); break;
                case Rotation.Rot270: go.transform.eulerAngles = new Vector3(0.0f, 0.0f, 270.0f); break;
            }

        }

        public void CreateBoardEdgeFrame(int visualRow, int visualCol, FrameEdgeType type, Match3.Rotation rot, Transform parent)
        {
            // Same anchor-and-child layout as the corners. Here each rotation also picks which
            // side of the cell the anchor sits on.
            string name = "Edge[" + type.ToString() + "]";
            GameObject anchor = ObjectUtil.CreateEmptyObject(name, parent.transform);

            var prefab = this._prefabEdges[type];
            GameObject go = GameObject.Instantiate(prefab);
            go.name = "Rotation";
            go.transform.SetParent(anchor.transform, false);

            switch (rot)
            {
                case Rotation.None:
                    // None places the edge on the bottom side of the cell, half a unit below its
                    // centre at (col, -row).
                    anchor.transform.localPosition = new Vector3(visualCol, -visualRow - 0.5f, 0.0f);
                    break;
                case Rotation.Rot90:
                    // Rot90 places the edge on the right side of the cell.
                    anchor.transform.localPosition = new Vector3(visualCol + 0.5f, -visualRow, 0.0f);
                    go.transform.eulerAngles = new Vector3(0.0f, 0.0f, 90.0f);
                    break;
                case Rotation.Rot180:
                    // Rot180 places the edge on the top side of the cell.
                    anchor.transform.localPosition = new Vector3(visualCol, -visualRow + 0.5f, 0.0f);
                    go.transform.eulerAngles = new Vector3(0.0f, 0.0f, 180.0f);
                    break;
                case Rotation.Rot270:
                    // Rot270 places the edge on the left side of the cell.
                    anchor.transform.localPosition = new Vector3(visualCol - 0.5f, -visualRow, 0.0f);
                    go.transform.eulerAngles = new Vector3(0.0f, 0.0f, 270.0f);
                    break;
            }

        }

        /// <summary>
        /// Instantiates and returns the view for the given instance state.
        /// </summary>
        public BaseCellView CreateCellObject(BoardView view, CellElement state, int visualRow, int visualCol, Transform parent)
        {
            // The prefab is chosen by the cell's data name, and the object is named with that name
            // plus its row and column. The position is set before SetParent with
            // worldPositionStays false, so (visualCol, -visualRow) stays as the local offset.
            GameObject go = GameObject.Instantiate(this._prefabCells[state.Data.Name].gameObject);
            go.name = state.Data.Name + " [" + state.Row + ", " + state.Col + "]";
            go.transform.localPosition = new Vector3(visualCol, -visualRow);
            go.transform.SetParent(parent.transform, false);
            var baseView = go.GetComponent<BaseCellView>();
            baseView.FactoryInitialize(view, state);

            return baseView;
        }

        /// <summary>
        /// Instantiates and returns the view for the given instance state.
        /// </summary>
        public RelicElementView CreateRelic(BoardView view, RelicElement element, Transform parent)
        {
            // The relic prefab is loaded per call and named with its state name and coordinates.
            string debugName = "Relic " + element.Name + " [" + element.Row + ", " + element.Col + "]";
            RelicElementView go = AssetManager.CreateInstanceFromPrefabWithComponent<RelicElementView>("match3", element.Data.Model.Asset, debugName);
            go.transform.SetParent(parent);
            // Relics sit at z 0.3, behind ground and carpet at 0.1.
            go.transform.localPosition = new Vector3(element.Col, -element.Row, 0.3f);
            // The rotation value is cast to int and multiplied by 90 degrees; a value of 2 gives
            // 180.
            go.transform.eulerAngles = new Vector3(0.0f, 0.0f, (int)element.Rotation * 90);
            // SetParent above keeps the world transform and may change the local scale, so it is
            // reset to one here.
            go.transform.localScale = Vector3.one;
            go.FactoryInitialize(view, element);

            return go;
        }

        public BackgroundView CreateBackground(Transform parent)
        {
            // The zone number is zero-padded to two digits, so zone 3 reads "m3zone03" and zone 12
            // reads "m3zone12".
            string zonePackage = "m3zone" + State.Model.Zone.ToString("D2");
            BackgroundView instance = null;

            // If the zone bundle lacks the board's background asset, the shared
            // "DefaultBackground" from "m3global" is used instead.
            if (AssetManager.DoesBundleContainAsset(zonePackage, this.State.Model.Background))
            {
                instance = AssetManager.CreateInstanceFromPrefabWithComponent<BackgroundView>(zonePackage, State.Model.Background, null);
                instance.transform.SetParent(parent, false);
            }
            else
            {
                instance = AssetManager.CreateInstanceFromPrefabWithComponent<BackgroundView>("m3global", "DefaultBackground", null);
                instance.transform.SetParent(parent, false);
            }

            return instance;
        }

        // Gem Factory ------------------------------------------------------------------------------

        public GemView RequestGemView(BoardView view, GemElement element)
        {
            GemView gemView = null;
            // Gem views are instantiated fresh on each request and returned without a parent.
            GameObject go = GameObject.Instantiate(this._prefabGems[element.Name].gameObject) as GameObject;
            gemView = go.GetComponent<GemView>();
            gemView.FactoryInitialize(view, element);

            return gemView;
        }

        public void ReturnGemView(GemView gem)
        {
            // A null gem is ignored. Dispose runs before the GameObject is destroyed so the view
            // releases its state first.
            if (gem != null)
            {
                gem.Dispose();
                UnityEngine.Object.DestroyObject(gem.gameObject);
            }
        }

        // UI -----------------------------------------------------------------------------------------

        public Sprite CreateGoalSprite(GoalModel model)
        {
            // The goal model picks its icon name from the board model, and the sprite is loaded
            // from "match3".
            var iconName = model.GetIconName(this.State.Model);
            return AssetManager.LoadAsset<Sprite>("match3", iconName);
        }

        public Sprite CreateGoalSprite(string iconName)
        {
            Sprite sprite = null;

            // The name is checked as a gem name first, then as a blocker name, and otherwise used
            // directly as a sprite asset name. A name that is both a gem and a blocker resolves to
            // the gem's GoalImage.
            if (Match3Data.Gems.ContainsKey(iconName))
            {
                GemModel gemModel = Match3Data.Gems[iconName].Model;
                sprite = AssetManager.LoadAsset<Sprite>("match3", gemModel.GoalImage);
            }
            else if (Match3Data.Blockers.ContainsKey(iconName))
            {
                sprite = AssetManager.LoadAsset<Sprite>("match3", Match3Data.Blockers[iconName].Model.BlockerImage);
            }
            else
            {
                sprite = AssetManager.LoadAsset<Sprite>("match3", iconName);
            }

            return sprite;
        }
    }
}
