/*
 * Holds the moves found for the current board and looks them up by cell. The list is created on
 * the first AddMove and dropped by Reset or Dispose, which return every move and its results to
 * their pools, so a null Moves means nothing has been added since the last reset. FindHint picks a
 * move to suggest, DebugDump logs the list in editor builds, and MCSetMerges adds a mirrored copy
 * of each merge.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Quavinix.MatchThreeGame {
    public class ValidMoveList : DisposableObject {
        public List<ValidMove> Moves;

        public ValidMoveList() {
        }

        public bool HasMoves {
            get { return ((Moves != null) && (Moves.Count > 0)); }
        }

        /// <summary>
        /// Returns each move to the pool before clearing, then nulls the list so HasMoves reads
        /// false and the next AddMove starts a new list.
        /// </summary>
        protected override void CustomDispose() {
            if (Moves == null) return;
            for (int i = 0; i < Moves.Count; i++) {
                ValidMove.Return(Moves[i]);
            }
            Moves.Clear();
            Moves = null;
        }

        public void Reset() {
            CustomDispose();
        }

        public void AddMove(ValidMove move) {
            if (Moves == null) {
                Moves = new List<ValidMove>();
            }
            Moves.Add(move);
        }

        /// <summary>
        /// Moves must be non-null here: after a Reset with no new move, reading Count throws
        /// NullReferenceException.
        /// </summary>
        public ValidMove FindDoubleTapMove(CellCoord coord) {
            for (int i = 0; i < Moves.Count; i++) {
                ValidMove move = Moves[i];
                if ((move.Style == ValidMove.MatchStyle.DoubleTap) && (move.First == coord)) {
                    return move;
                }
            }
            return null;
        }

        /// <summary>
        /// Matches the pair in either order, so looking up (a, b) finds a move stored as (b, a);
        /// the same non-null precondition applies.
        /// </summary>
        public ValidMove FindMove(CellCoord coord1, CellCoord coord2) {
            for (int i = 0; i < Moves.Count; i++) {
                ValidMove move = Moves[i];
                if (((move.First == coord1) && (move.Second == coord2)) ||
                    ((move.First == coord2) && (move.Second == coord1))) {
                    return move;
                }
            }
            return null;
        }

        /// <summary>
        /// Prefers the move whose primary result has the most targets, skipping moves whose results
        /// are all bombs. Ties keep the earlier move because the comparison is strict: target
        /// counts 3, 5, 5 pick the second move. If every move is all-bomb, the first move is
        /// returned.
        /// </summary>
        public ValidMove FindHint() {
            if (Moves == null) return null;

            ValidMove result = null;
            int hintCount = -1;
            foreach (ValidMove move in Moves) {
                // Note: these hints aren't necessarily "good" its just an arbitrary sort order
                // which doesn't require any tweaking.
                if (!move.ContainsOnlyBombResults()) {
                    int count = move.Result.TargetCount;
                    if (count > hintCount) {
                        hintCount = count;
                        result = move;
                    }
                }
            }

            if (result == null) {
                result = Moves[0];
            }

            return result;
        }

        /// <summary>
        /// Calls are removed at compile time unless UNITY_EDITOR is defined, so this logging has no
        /// cost in other builds.
        /// </summary>
        [Conditional("UNITY_EDITOR")]
        public void DebugDump(BoardState state) {
            if (Moves.Count == 0) {
                Debug.Log("=================================");
                Debug.Log("Move Count: NO MOVES FOUND");
                Debug.Log("=================================");
                return;
            }

            Debug.Log("=================================");
            Debug.Log("Move Count: " + Moves.Count);
            Debug.Log("=================================");

            for (int i = 0; i < Moves.Count; i++) {
                ValidMove move = Moves[i];
                string s = string.Format("{0} {1} {2}",
                    move.Style, 
                    move.Result.Type.ToString(), 
                    (move.Style == ValidMove.MatchStyle.Combo) ? move.Combo.Type.ToString() : string.Empty);

                StringBuilder targetCoords = Core.SharedStringBuilder(null);
                for (int j = 0; j < move.Result.TargetCount; j++) {
                    targetCoords.Append(string.Format("[{0},{1}], ", move.Result.Targets[j].Row, move.Result.Targets[j].Col));
                }

                if (move.Combo != null) {
                    targetCoords.Append("  COMBO: ");
                    for (int j = 0; j < move.Combo.TargetCount; j++) {
                        targetCoords.Append(string.Format("[{0},{1}], ", move.Combo.Targets[j].Row, move.Combo.Targets[j].Col));
                    }
                }

                // Equal rows mean a horizontal swap, logged by row with the two columns; otherwise
                // the move is logged by column with the two rows.
                if (move.First.Row == move.Second.Row) {
                    Debug.LogFormat("HORZ[Row:{0}] {1}({2})<-->{3}({4}) : {5}  {6}",
                        move.First.Row, 
                        move.First.Col, 
                        state.TryGetGemAt(move.First.Row, move.First.Col).Name,
                        move.Second.Col, 
                        state.TryGetGemAt(move.Second.Row, move.Second.Col).Name, s, 
                        targetCoords.ToString());
                }
                else {
                    Debug.LogFormat("VERT[Col:{0}] {1}({2})<-->{3}({4}) : {5}  {6}",
                        move.First.Col, 
                        move.First.Row, 
                        state.TryGetGemAt(move.First.Row, move.First.Col).Name, 
                        move.Second.Row,
                        state.TryGetGemAt(move.Second.Row, move.Second.Col).Name, s, 
                        targetCoords.ToString());
                }
            }
        }

        /// <summary>
        /// For each single merge move, the original spawns at its First cell (Targets[0]), and a
        /// copy with First and Second exchanged spawns at Targets[1], which is the copy's First.
        /// Example: a merge (2,3)-&gt;(2,4) spawns at (2,3), and the added (2,4)-&gt;(2,3) spawns
        /// at (2,4). count is read once, so the appended copies are not revisited.
        /// </summary>
        public void MCSetMerges() {
            if (Moves == null) return;

            int count = Moves.Count;
            for (int i = 0; i < count; i++) {
                if ((Moves[i].Style == ValidMove.MatchStyle.Single) && (Moves[i].Result.Type == Match3.MatchType.Merge)) {
                    Moves[i].Result.SpawnPoint = Moves[i].Result.Targets[0];
                    // The copy constructor copies the results as well, so setting the copy's spawn
                    // point leaves the original's untouched.
                    ValidMove swapMove = new ValidMove(Moves[i]);
                    CellCoord coord = CellCoord.Create(swapMove.First.Row, swapMove.First.Col);
                    swapMove.First.Row = swapMove.Second.Row;
                    swapMove.First.Col = swapMove.Second.Col;
                    swapMove.Second.Row = coord.Row;
                    swapMove.Second.Col = coord.Col;
                    swapMove.Result.SpawnPoint = Moves[i].Result.Targets[1];
                    AddMove(swapMove);
                }
            }
        }
    }
}
