/*
 * Pools reusable effect components by type and sets the lifecycle shared by all effects.
 * EffectPool<T>.Create registers one pool per type in the static PoolsByType map. Request pops or
 * builds an item and binds it to an EffectsView and ActionElement. Return deactivates the item,
 * parks it under the anchor, pushes it and calls FactoryReturn, which runs the subclass cleanup
 * and returns the element to its own pool. Subclasses implement StartEffect and OnReturnToFactory
 * and use the helpers to either pull an existing gem into the effect or spawn a new one.
 */
using System;
using System.Collections.Generic;
using Quavinix.MatchThreeGame;
using UnityEngine;

namespace Quavinix.MatchThreeGame
{
    public abstract class EffectFactoryPool
    {
        /// <summary>
        /// Keyed by concrete effect type; since Dictionary.Add throws on an existing key, each type
        /// can be created only once until DisposeAll.
        /// </summary>
        public static Dictionary<Type, EffectFactoryPool> PoolsByType = new Dictionary<Type, EffectFactoryPool>();

        public abstract BaseEffect Request(EffectsView fxv, ActionElement element);
        public abstract void Return(BaseEffect item);
        public abstract void Dispose();

        protected EffectFactoryPool()
        {
        }

        /// <summary>
        /// Disposes each registered pool, then empties the map so types can be registered again.
        /// </summary>
        public static void DisposeAll()
        {
            foreach (EffectFactoryPool pool in PoolsByType.Values)
            {
                pool.Dispose();
            }
            PoolsByType.Clear();
        }
    }

    public class EffectPool<T> : EffectFactoryPool where T : BaseEffect
    {
        private Stack<T> _pool;
        private GameObject _poolAnchor;
        private string _itemName;

        /// <summary>
        /// Builds precacheCount idle items under the anchor up front, e.g. the default of 10 leaves
        /// a stack of 10 ready items.
        /// </summary>
        public EffectPool(string itemName, GameObject anchor, int precacheCount)
        {
            _pool = new Stack<T>();
            _poolAnchor = anchor;
            _itemName = itemName;

            for (int i=0; i<precacheCount; i++)
            {
                _pool.Push(ObjectUtil.CreateObjectWithComponent<T>(_itemName, _poolAnchor.transform));
            }
        }

        /// <summary>
        /// Items are named after the type's full name from ToString.
        /// </summary>
        public static void Create(GameObject anchor, int precacheCount = 10)
        {
            PoolsByType.Add(typeof(T), new EffectPool<T>(typeof(T).ToString(), anchor, precacheCount));
        }

        /// <summary>
        /// Destroys only items waiting in the stack; items handed out by Request are not tracked
        /// here.
        /// </summary>
        public override void Dispose()
        {
            while(_pool.Count>0)
            {
                UnityEngine.MonoBehaviour.DestroyObject(_pool.Pop());
            }
            _pool.Clear();
        }

        /// <summary>
        /// An empty stack does not fail: a new item is built, so the pool grows with demand.
        /// </summary>
        public override BaseEffect Request(EffectsView fxv, ActionElement element)
        {
            T item = null;
            if (_pool.Count > 0)
            {
                item = _pool.Pop();
            }
            else
            {
                item = ObjectUtil.CreateObjectWithComponent<T>(_itemName, _poolAnchor.transform);
            }

            item.FactoryInitialize(fxv, element);
            return item;
        }

        /// <summary>
        /// The item is deactivated, parked and pushed before FactoryReturn clears its Parent and
        /// Element.
        /// </summary>
        public override void Return(BaseEffect item)
        {
            item.gameObject.SetActive(false);
            item.transform.SetParent(_poolAnchor.transform);
            _pool.Push(item as T);
            item.FactoryReturn();
        }
    }

    public abstract class BaseEffect : MonoBehaviour
    {
        public EffectsView Parent { get; private set; }
        /// <summary>
        /// These shortcuts need Parent, which is set only between FactoryInitialize and
        /// FactoryReturn or Dispose.
        /// </summary>
        public Match3State State { get { return Parent.Parent.State; } }
        public HudView Hud { get { return Parent.Parent.Hud; } }
        public BoardView Board { get { return Parent.Parent.Board; } }
        public GemLayerView GemLayer { get { return Parent.Board.GemLayerView; } }
        public DigLayerView DigLayer { get { return Parent.Board.DigLayerView; } }
        public ActionElement Element { get; protected set; }

        private bool _disposed = false;

        protected BaseEffect()
        {
        }

        public void Dispose()
        {
            if (_disposed)
                return;

            OnReturnToFactory();
            Parent = null;
        }

        /// <summary>
        /// Called by the pool on each Request and replaces any earlier binding.
        /// </summary>
        public void FactoryInitialize(EffectsView parent, ActionElement element)
        {
            Parent = parent;
            Element = element;
        }

        /// <summary>
        /// The subclass cleanup runs while Parent is still set; after that the element goes back to
        /// its pool.
        /// </summary>
        public void FactoryReturn()
        {
            OnReturnToFactory();
            Parent = null;
            if (Element != null)
            {
                Element.ReturnToPool();
                Element = null;
            }
        }

        protected abstract void OnReturnToFactory();

        public abstract void StartEffect(ElementalAction action, float delay);

        /// <summary>
        /// Takes the gem at the cell out of the gem layer and puts it under this effect. The effect
        /// is moved to the gem's world position and the gem's local offset is zeroed, so the gem
        /// stays where it was on screen.
        /// </summary>
        protected GemView ExtractElementGem(int row, int col)
        {
            GemView gem = null;
            gameObject.SetActive(true);
            transform.SetParent(Parent.transform);

            gem = GemLayer.TryGetGemAt(row, col);
            gem.ExtractFromGemLayer(transform);
            transform.position = gem.transform.position;
            gem.transform.localPosition = Vector3.zero;
            gem.TriggerReset();

            return gem;
        }

        /// <summary>
        /// Spawns a gem and starts the entry animation chosen by spawnEffect; other values get no
        /// animation, and onSpawnComplete is then not passed on.
        /// </summary>
        protected GemView SpawnElementGem(GemView.GemActionHandler onSpawnComplete, Match3.SpawnVisualEffect spawnEffect)
        {
            GemView gem = SpawnGemElementWithoutAnim();

            switch (spawnEffect)
            {
                case Match3.SpawnVisualEffect.Match:
                    gem.TriggerSpawnViaMatch(onSpawnComplete);
                    break;
                case Match3.SpawnVisualEffect.Pregame:
                    gem.TriggerSpawnViaPregameBoost(onSpawnComplete);
                    break;
                case Match3.SpawnVisualEffect.Widget:
                    gem.TriggerSpawnViaWidget(onSpawnComplete);
                    break;
            }

            return gem;
        }

        /// <summary>
        /// Places the effect at the anchor of the element's cell and asks the factory for a gem
        /// view of Element.Gem. It then scales the effect to the board scale and centres the gem on
        /// it.
        /// </summary>
        protected GemView SpawnGemElementWithoutAnim()
        {
            GemView gem = null;
            gameObject.SetActive(true);
            transform.SetParent(Parent.transform);

            transform.position = GemLayer.AnchorsWorldCoords[Element.Row, Element.Col];
            gem = Parent.Parent.Factory.RequestGemView(Board, Element.Gem);
            gem.transform.SetParent(transform);
            transform.localScale = Parent.Parent.Layout.BoardScaleVector;
            gem.transform.localPosition = Vector3.zero;
            gem.gameObject.SetActive(true);

            return gem;
        }
    }
}
