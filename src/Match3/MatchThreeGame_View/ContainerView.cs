/*
 * Shows up to two blockers over a cell, a chain and a box, and passes their events on to the gems
 * they cover. Each blocker is built by the board's factory under the Blockers object. Box events
 * unbox the chain and reveal or unlock the boxed gem, and chain events unlock the chained gem.
 * When a blocker reports it is destroyed, its disposal is put off to the next frame. Setting a box
 * deactivates any chain already set.
 */
using Quavinix.MatchThreeGame;
using UnityEngine;

namespace Quavinix.MatchThreeGame
{
    public class ContainerView : BaseCellView
    {
        /// <summary>
        /// Parent transform for the blocker views made by SetChain and SetBox; it is moved back to
        /// local origin on each factory initialize.
        /// </summary>
        public GameObject Blockers;

        public ContainerView()
        {
        }

        public BlockerView Box { get; private set; }
        public GemView BoxedGem { get; private set; }
        /// <summary>
        /// Set true by SetBox and false only when the box raises its mobilize event.
        /// </summary>
        public bool IsBoxImmobilized { get; private set; }

        public BlockerView Chain { get; private set; }
        public GemView ChainedGem { get; private set; }
        /// <summary>
        /// Set true by SetChain and false when the chain raises BoxMobilizeContentsEvent, which the
        /// chain uses as its unlock signal.
        /// </summary>
        public bool IsChainLocked { get; private set; }

        public void SetChain(GemView chainedGem, BlockerElement chain)
        {
            ChainedGem = chainedGem;

            Chain = Board.Parent.Factory.CreateBlockerView(Board, chain, Blockers.transform);
            Chain.BoxMobilizeContentsEvent += OnChainUnlockContents;
            Chain.DestroyedEvent += OnChainDestroyed;
            IsChainLocked = true;
        }

        public void SetBox(GemView boxedGem, BlockerElement box)
        {
            BoxedGem = boxedGem;

            Box = Board.Parent.Factory.CreateBlockerView(Board, box, Blockers.transform);
            Box.BoxRevealContentsEvent += OnBoxRevealContents;
            Box.BoxMobilizeContentsEvent += OnBoxMobilizeContents;
            Box.DestroyedEvent += OnBoxDestroyed;
            IsBoxImmobilized = true;

            // Here the chain view is deactivated under the box; box reveal and mobilize later call
            // UnboxBlocker on it.
            if(Chain != null)
                Chain.gameObject.SetActive(false);
        }

        public void TriggerHighlight()
        {
            Animator.SetTrigger("activate");
        }


        /// <summary>
        /// Box first, then chain; both are null-guarded, so a container with neither blocker
        /// disposes as a no-op.
        /// </summary>
        protected override void InternalDispose()
        {
            DestroyBox();
            DestroyChain();
        }

        /// <summary>
        /// Only the flags are reset here; Box and Chain are cleared by InternalDispose.
        /// </summary>
        protected override void InternalFactoryInitialize()
        {
            IsBoxImmobilized = false;
            IsChainLocked = false;

            Blockers.transform.localPosition = new Vector3(0, 0, 0);
        }

        protected void OnChainUnlockContents(BlockerView blocker)
        {
            IsChainLocked = false;

            if (ChainedGem != null)
            {
                ChainedGem.UnlockChainedContents();
            }
        }

        protected void OnChainDestroyed(BlockerView blocker)
        {
            // Disposal is deferred to the next frame instead of running inside the chain's own
            // destroyed event.
            Updater.ExecuteNextFrame(DestroyChain);
        }

        /// <summary>
        /// Null-guarded, so the deferred call and InternalDispose can both run without disposing
        /// twice; also drops the chained gem reference.
        /// </summary>
        protected void DestroyChain()
        {
            if (Chain != null)
            {
                Chain.Dispose();
                Chain = null;
                ChainedGem = null;
            }
        }

        /// <summary>
        /// The chain is unboxed even when no gem is boxed.
        /// </summary>
        protected void OnBoxRevealContents(BlockerView blocker)
        {
            if (Chain != null)
            {
                Chain.UnboxBlocker();
            }

            if (BoxedGem != null)
            {
                BoxedGem.RevealBoxedContents();
            }
        }

        /// <summary>
        /// Unlike reveal, the chain is unboxed only when a boxed gem exists; the immobilized flag
        /// clears either way.
        /// </summary>
        protected void OnBoxMobilizeContents(BlockerView blocker)
        {
            IsBoxImmobilized = false;

            if (BoxedGem != null)
            {
                if (Chain != null)
                {
                    Chain.UnboxBlocker();
                }

                BoxedGem.UnlockBoxedContents();
            }
        }

        protected void OnBoxDestroyed(BlockerView blocker)
        {
            Updater.ExecuteNextFrame(DestroyBox);
        }

        protected void DestroyBox()
        {
            if (Box != null)
            {
                Box.Dispose();
                Box = null;
                BoxedGem = null;
            }
        }
    }
}
