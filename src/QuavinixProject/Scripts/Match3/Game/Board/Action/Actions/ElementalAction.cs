/*
 * Shared base for pooled board actions that collect ActionElements into a fixed-size array whose
 * size each subclass chooses. A subclass's Evaluate appends elements through AddElement or through
 * the dig, blast and adjacent-fatigue helpers, which build elements from BoardState; ElementCount
 * tracks the filled prefix. ReturnToPool hands each remaining element back to its pool and empties
 * the array, and ExtractElement lets a caller take one element out so that this return skips it.
 * The fatigue helper uses the board's per-cell marks to visit each neighbour once.
 */
namespace Quavinix.MatchThreeGame
{
    using UnityEngine;

    public abstract class ElementalAction : IAction
    {
        public ElementalAction(int MAX_ELEMENTS)
        {
            // Capacity is fixed here, and AddElement has no bounds check, so a subclass must never
            // add more elements than the count it passes in.
            Elements = new ActionElement[MAX_ELEMENTS];
            ElementCount = 0;
        }

        public int ElementCount { get; protected set; }

        public ActionElement[] Elements { get; protected set; }

        public virtual void ReturnToPool()
        {
            // Only the first ElementCount slots were filled; slots nulled by ExtractElement are
            // skipped, so an extracted element is not returned to its pool by this action.
            for (int i = 0; i < ElementCount; i++)
            {
                if (Elements[i] != null)
                {
                    Elements[i].ReturnToPool();
                    Elements[i] = null;
                }
            }

            ElementCount = 0;
        }

        /// <summary>
        /// Nulls the matching slot by reference but leaves ElementCount unchanged, so later
        /// elements keep their indices; returns null when the element is absent. The caller then
        /// owns the returned element.
        /// </summary>
        public ActionElement ExtractElement(ActionElement element)
        {
            for (int i = 0; i < ElementCount; i++)
            {
                if (Elements[i] == element)
                {
                    Elements[i] = null;
                    return element;
                }
            }

            return null;
        }

        protected void AddElement(ActionElement element)
        {
            // A null element from a factory is dropped without using a slot.
            if (element == null) { return; }

            Elements[ElementCount] = element;
            ElementCount++;
        }

        protected int AddBlastWave(
            BoardState state,
            int row,
            int col,
            float delay,
            int bombRuid)
        {
            if (row == -1 || col == -1 || bombRuid == -1)
            {
                Debug.LogError($"error in AddBlastWave: row: {row}, col: {col}, trigger ruid: {bombRuid}");
            }

            ActionElement element =
                ActionElement.CreateBombBlast(
                    state,
                    row,
                    col,
                    delay,
                    bombRuid);
            AddElement(element);

            // Returns the new blast's target ruid so callers can pass it on as the trigger of
            // follow-up elements.
            return element.TargetRuid;
        }

        protected void TryAddDig(
            BoardState state, 
            int row, 
            int col, 
            float delay, 
            int triggerRuid)
        {
            if (row == -1 || col == -1 || triggerRuid == -1)
            {
                Debug.LogError($"error in tryAddDig: row: {row}, col: {col}, trigger ruid: {triggerRuid}");
            }

            DigElement digElement = state.Digs[row, col];

            // A dig element is added only while the dig at this cell still has pending hit points;
            // a cell whose dig has none adds nothing.
            if (digElement.PendingHP > 0)
            {
                AddElement(
                    ActionElement.CreateDig(
                        state,
                        row,
                        col,
                        delay,
                        triggerRuid));
            }
        }

        protected void TryAddAdjacentFatigue(
            BoardState state, 
            int row, 
            int col, 
            int triggerRuid)
        {
            // All four orthogonal neighbours are tried with no delay; off-board ones are dropped
            // inside TryAddFatigueAt.
            TryAddFatigueAt(state, row, col + 1, 0f, triggerRuid);
            TryAddFatigueAt(state, row, col - 1, 0f, triggerRuid);
            TryAddFatigueAt(state, row + 1, col, 0f, triggerRuid);
            TryAddFatigueAt(state, row - 1, col, 0f, triggerRuid);
        }

        private void TryAddFatigueAt(
            BoardState state,
            int row,
            int col,
            float delay,
            int triggerRuid)
        {
            // The mark is set before any other check, so a neighbour shared by several triggers is
            // handled once even when it ends up adding nothing.
            if (state.IsOnBoard(row, col) == false || state.IsMarked(row, col)) { return; }
            state.Mark(row, col, true);

            GemElement gem = state.TryGetGemAt(row, col);
            if (gem == null || gem.IsPendingDestruction) { return; }

            BlockerElement nextBlocker = gem.TryGetNextBlocker();
            if (nextBlocker == null)
            {
                // An unblocked gem is destroyed, and its dig hit, only when the gem itself allows
                // adjacent fatigue.
                if (gem.IsDestroyableByAdjacentFatigue())
                {
                    AddElement(
                        ActionElement.CreateRemoveGemDestroy(
                            state,
                            row,
                            col,
                            gem.Data.Points,
                            Match3.DestroyVisualEffect.Match,
                            triggerRuid));
                    
                    TryAddDig(
                        state,
                        row,
                        col,
                        0f,
                        triggerRuid);
                }
            }
            else
            {
                // A blocked gem loses a layer only through the blocker
                // GetBlockerFatiguableByAdjacentMatch picks; when that returns null the gem is
                // left alone.
                nextBlocker = gem.GetBlockerFatiguableByAdjacentMatch();
                if (nextBlocker == null) { return; }

                AddElement(
                    ActionElement.CreateFatigueBlocker(
                        state,
                        nextBlocker,
                        row,
                        col,
                        delay,
                        triggerRuid));
            }
        }
    }
}
