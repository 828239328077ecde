/*
 * Describes the outcome of one match, detonation or merge: its kind, effect, color, point
 * multiplier, optional spawned gem name and spawn point, and the board cells it affects. Instances
 * come from a static pool through the Create factories and go back through ReturnToPool, while the
 * copy constructor builds a separate object outside the pool. Targets is a fixed array filled in
 * order by AddTarget, and the lock methods act on exactly those cells.
 */
using System.Text;
using UnityEngine;

namespace Quavinix.MatchThreeGame {
    public class MoveResult {
        private const int INITIAL_POOL_SIZE = 8;

        /// <summary>
        /// Sets the size of Targets. AddTarget does not check it, so an eleventh target throws
        /// IndexOutOfRangeException.
        /// </summary>
        public const int MAX_GEMS_IN_A_MATCH = 10;


        public MoveResult() {
            Targets = new CellCoord[MAX_GEMS_IN_A_MATCH];
        }

        /// <summary>
        /// Copies every field and the first TargetCount targets into a new array, so later changes
        /// to the copy's targets do not reach the source.
        /// </summary>
        public MoveResult(MoveResult that) {
            Type = that.Type;
            Effect = that.Effect;
            SpawnPoint.Row = that.SpawnPoint.Row;
            SpawnPoint.Col = that.SpawnPoint.Col;
            SpawnName = that.SpawnName;
            Color = that.Color;
            PointMultiplier = that.PointMultiplier;
            RainbowTargetGemName = that.RainbowTargetGemName;
            Targets = new CellCoord[MAX_GEMS_IN_A_MATCH];
            TargetCount = that.TargetCount;

            for (int i = 0; i < that.TargetCount; i++) {
                Targets[i].Row = that.Targets[i].Row;
                Targets[i].Col = that.Targets[i].Col;
            }
        }

        public Match3.MatchType Type { get; private set; }
        public Match3.GemEffect Effect { get; private set; }
        public CellCoord SpawnPoint;
        public string SpawnName { get; private set; }
        public int Color { get; private set; }
        public int PointMultiplier = 1;
        public string RainbowTargetGemName = string.Empty;
        public int TargetCount { get; private set; }
        public CellCoord[] Targets { get; private set; }
        /// <summary>
        /// True for every kind except Removal and Spawn, so both Bomb and Merge results count as
        /// bombs.
        /// </summary>
        public bool IsBomb { get { return ((Type != Match3.MatchType.Removal) && (Type != Match3.MatchType.Spawn)); } }

        #region Factory and Object Pool ................
        static SimpleObjectPool<MoveResult> _pool = new SimpleObjectPool<MoveResult>(INITIAL_POOL_SIZE);

        /// <summary>
        /// Pooled objects keep their old values, so every factory starts here: type Removal, no
        /// effect, spawn point (-1, -1), an empty spawn name and no targets.
        /// </summary>
        public static MoveResult Create(int color, int pointMultiplier) {
            if (_pool == null)
                _pool = new SimpleObjectPool<MoveResult>(INITIAL_POOL_SIZE);

            MoveResult result = _pool.Request();
            result.Type = Match3.MatchType.Removal;
            result.Effect = Match3.GemEffect.None;
            result.Color = color;
            result.PointMultiplier = pointMultiplier;
            result.SpawnPoint.Row = -1;
            result.SpawnPoint.Col = -1;
            result.SpawnName = string.Empty;
            result.TargetCount = 0;
            return result;
        }

        /// <summary>
        /// Same as Create but of kind Spawn; the spawn point stays (-1, -1) until SetSpawnCoord is
        /// called.
        /// </summary>
        public static MoveResult CreateWithSpawn(int color, string spawnName, int pointMultiplier) {
            MoveResult result = Create(color, pointMultiplier);
            result.Type = Match3.MatchType.Spawn;
            result.SpawnName = spawnName;
            return result;
        }

        /// <summary>
        /// The bomb's own cell is the only target.
        /// </summary>
        public static MoveResult CreateBombDetonation(int bombRow, int bombCol, Match3.GemEffect effect, int pointMultiplier) {
            MoveResult result = Create(1024, pointMultiplier);
            result.Type = Match3.MatchType.Bomb;
            result.Effect = effect;
            result.AddTarget(bombRow, bombCol);
            return result;
        }

        /// <summary>
        /// The single target is the cell of the gem the rainbow was swapped with, and
        /// RainbowTargetGemName records that gem's name.
        /// </summary>
        public static MoveResult CreateRainbowDetonation(string targetGemName, int row, int col, int pointMultiplier) {
            MoveResult result = Create(4096, pointMultiplier);
            result.Type = Match3.MatchType.Bomb;
            result.Effect = Match3.GemEffect.RainbowBomb;
            result.AddTarget(row, col);
            result.RainbowTargetGemName = targetGemName;
            return result;
        }

        public static MoveResult LegacyCreateDoubleRainbow(int row1, int col1, int row2, int col2, int pointMultiplier) {
            MoveResult result = Create(512, pointMultiplier);
            result.Type = Match3.MatchType.Bomb;
            result.Effect = Match3.GemEffect.SuperBomb;
            result.AddTarget(row1, col1);
            result.AddTarget(row2, col2);
            return result;
        }

        /// <summary>
        /// A merge scores with multiplier 0 and takes its effect from the gem data of the gem the
        /// rule spawns. The two swapped cells are the targets in swap order, so Targets[0] is the
        /// first cell.
        /// </summary>
        public static MoveResult CreateBombMerge(int row1, int col1, int row2, int col2, RuleModel rule) {
            MoveResult result = Create(1024, 0);
            result.Type = Match3.MatchType.Merge;
            result.SpawnName = rule.SpawnName;
            result.Effect = Match3Data.Gems[rule.SpawnName].Effect;
            result.AddTarget(row1, col1);
            result.AddTarget(row2, col2);
            return result;
        }

        public static void ReturnToPool(MoveResult result) {
            _pool.Return(result);
        }
        #endregion

        /// <summary>
        /// Keeps the targets but drops the spawn, so the matched cells are only cleared.
        /// </summary>
        public void ConvertSpawnResultToNormal() {
            Type = Match3.MatchType.Removal;
            SpawnName = string.Empty;
        }

        public void SetSpawnCoord(int spawnRow, int spawnCol) {
            SpawnPoint.Row = spawnRow;
            SpawnPoint.Col = spawnCol;
        }

        #region Target .................................

        /// <summary>
        /// TargetCount is the next free slot and grows by one on each call.
        /// </summary>
        public void AddTarget(CellCoord coord) {
            Targets[TargetCount] = coord;
            TargetCount++;
        }

        public void AddTarget(int row, int col) {
            Targets[TargetCount].Row = row;
            Targets[TargetCount].Col = col;
            TargetCount++;
        }

        #endregion Target ...........................

        #region Lock for Swaps

        /// <summary>
        /// Locks every target cell; UnlockForSwap releases the same set of cells.
        /// </summary>
        public void LockForSwap(BoardState board) {
            for (int i = 0; i < TargetCount; i++) {
                board.Cells[Targets[i].Row, Targets[i].Col].LockForSwapping();
            }
        }

        public void UnlockForSwap(BoardState board) {
            for (int i = 0; i < TargetCount; i++) {
                board.Cells[Targets[i].Row, Targets[i].Col].UnlockForSwapping();
            }
        }
        #endregion Lock for Swaps

        #region Debug ...............................

        /// <summary>
        /// Lists the type followed by each target as [row,col], built in the builder that
        /// Core.SharedStringBuilder returns.
        /// </summary>
        public string ToDebugString() {
            string s = string.Format("Match: {0} ", Type.ToString());
            StringBuilder builder = Core.SharedStringBuilder(s);
            for (int i = 0; i < TargetCount; i++) {
                builder.Append(string.Format("[{0},{1}], ", Targets[i].Row, Targets[i].Col));
            }
            return builder.ToString();
        }
        #endregion ...................................

    }
}
