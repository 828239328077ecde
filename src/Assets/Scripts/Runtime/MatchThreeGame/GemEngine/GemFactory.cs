/*
 * Builds weighted spawn tables for a board at a given difficulty and draws gems from them. The
 * constructor fills five tables from the board's weight models: a normal table, the same gems
 * without droppers, and three alternative random tables. It then indexes bomb gem definitions by
 * bomb type and calls Reset to create the random source. Every draw method shares that one source,
 * so with a fixed seed the gems returned depend on the order in which the draw methods are called.
 */
using System.Collections.Generic;

using UnityEngine;

using static Quavinix.MatchThreeGame.Match3;

using System;

namespace Quavinix.MatchThreeGame
{
	public class GemFactory
    {
        #region Helper fields and methods

        public class ActiveGem
        {
            #region Properties and Methods

            public GemData Data { get; private set; }
            public float Weight { get; private set; }

            public ActiveGem(GemData data, float weight)
            {
                Data = data;
                Weight = weight;
            }
            #endregion
        }

        private class Table
        {
            #region Fields
            
            public float WeightSum = 0f;
            public List<ActiveGem> Gems = new List<ActiveGem>();

            #endregion

            #region Methods

            public void Add(ActiveGem gem)
            {
                Gems.Add(gem);
                WeightSum += gem.Weight;
            }

            /// <summary>
            /// Subtracts weights in table order from a threshold scaled by WeightSum until the
            /// remainder stops being positive. With weights 2, 3 and 5 and a threshold of 4, the
            /// remainder is 2 after the first gem, so i advances, then -1 after the second, so the
            /// second gem is returned.
            /// </summary>
            public GemData NextGem(IRandom random)
            {
                // An empty table, or one with no positive weight, returns the gem registered as
                // Red.
                if (Gems.Count == 0 || WeightSum <= 0.0f) { return Match3Data.Gems["Red"]; }

                int i = 0;
                float threshold = random.NextFloat(WeightSum);

                while (threshold > 0 && i < Gems.Count)
                {
                    threshold -= Gems[i].Weight;
                    if (threshold > 0) { i++; }
                }

                return Gems[i].Data;
            }
            
            #endregion
        }
        #endregion
        #region Fields

        // Table indicies
        private const int NORMAL = 0;
        private const int NO_DROPPERS = 1;
        private const int RANDOM1 = 2;
        private const int RANDOM2 = 3;
        private const int RANDOM3 = 4;

        // Data 
        protected int _seed;

        // Tables
        protected IRandom _random;
        /// <summary>
        /// Indexed by the NORMAL to RANDOM3 constants above, in that order.
        /// </summary>
        private Table[] _tables = new Table[] { new Table(), new Table(), new Table(), new Table(), new Table() };

        // Bombs
        private GemData[] _bombsByBombType = new GemData[4]; // One entry per bomb type
        #endregion

        #region Constructor

        public GemFactory(BoardModel board, Difficulty difficulty, int seed = -1)
        {
            _seed = seed;
            IsMalformed = false;
            ContainsDroppers = false;

            // Normal & no droppers
            foreach (WeightedGemModel model in board.GemWeights)
            {
                GemData data = Match3Data.Gems[model.Name];
                // Gems with zero weight at this difficulty, or flagged SpawnOnly or RandomStartup,
                // never enter the normal or no-dropper tables.
                if (model.GetWeight(difficulty) > 0f && !data.HasProperty(GemProperties.SpawnOnly) && !data.HasProperty(GemProperties.RandomStartup))
                {
                    // The same ActiveGem instance is shared by the normal and no-dropper tables.
                    ActiveGem gem = new ActiveGem(data, model.GetWeight(difficulty));
                    _tables[NORMAL].Add(gem);
                    ContainsDroppers |= data.IsDropper;

                    if (!data.IsDropper)
                    {
                        _tables[NO_DROPPERS].Add(gem);
                    }
                }
            }
            // Fewer than three spawnable gems only logs a warning, and construction continues.
            if (_tables[NORMAL].Gems.Count < 3) { Debug.LogWarning("Gem weights are malformed"); }
            if (ContainsDroppers && _tables[NO_DROPPERS].Gems.Count < 3) { Debug.LogWarning("Gem weights are malformed"); }

            // Random 1,2,3
            foreach (WeightedGemModel model in board.RandomGemWeights)
            {
                GemData data = Match3Data.Gems[model.Name];

                // Weight indices 0 to 2 feed RANDOM1 to RANDOM3, so one gem can appear in several
                // random tables with different weights.
                for (int i = 0; i < 3; i++)
                {
                    if (model.Weights[i] > 0f && !data.HasProperty(GemProperties.RandomStartup))
                    {
                        ActiveGem gem = new ActiveGem(data, model.Weights[i]);
                        _tables[RANDOM1 + i].Add(gem);
                    }
                }
            }

            // Bombs
            foreach (GemData data in (Match3Data.Gems.Values))
            {
                // If two gem definitions share a bomb color, the one enumerated last holds that
                // slot.
                switch (data.Color)
                {
                    case Match3.Color.HorzBomb:
                        _bombsByBombType[0] = data;
                        break;
                    case Match3.Color.VertBomb:
                        _bombsByBombType[1] = data;
                        break;
                    case Match3.Color.RadialBomb:
                        _bombsByBombType[2] = data;
                        break;
                    case Match3.Color.RainbowBomb:
                        _bombsByBombType[3] = data;
                        break;
                    default:
                        break;
                }
            }

            Reset();
        }

        #endregion

        #region Properties

        public bool ContainsDroppers { get; private set; }
        public bool IsMalformed { get; private set; }
        // Note: this is only the normal table
        public List<ActiveGem> Gems { get { return _tables[NORMAL].Gems; } } 

        #endregion
        
        #region Methods

        public void Reset()
        {
            // Any seed other than -1 replays the same sequence after every Reset, while -1 gets a
            // new unseeded source.
            if (_seed == -1)
            { 
                _random = RandomService.Inst.Create();
            } else
            {
                _random = RandomService.Inst.Create(_seed);
            }
        }

        public GemData NextGem() { return _tables[NORMAL].NextGem(_random); }
        public GemData NextGemNoDroppers() { return _tables[NO_DROPPERS].NextGem(_random); }
        public GemData NextGemRandom1() { return _tables[RANDOM1].NextGem(_random); }
        public GemData NextGemRandom2() { return _tables[RANDOM2].NextGem(_random); }
        public GemData NextGemRandom3() { return _tables[RANDOM3].NextGem(_random); }

        /// <summary>
        /// Uses the same walk as Table.NextGem, but sums the model's weights on each call. Weight
        /// index 0 to 3 maps to horizontal, vertical, radial and rainbow bombs. With weights 1, 1,
        /// 0, 2 and a threshold of 2.5, the remainders are 1.5, 0.5, 0.5 and -1.5, so the rainbow
        /// bomb is picked.
        /// </summary>
        public GemData NextWeightedBomb(WeightedBombModel weightedBombs)
        {
            float weightSum = 0f;
            foreach (float weight in weightedBombs.Weights) { weightSum += weight; }

            int i = 0;
            float threshold = _random.NextFloat(weightSum);
            while (threshold > 0 && i < weightedBombs.Weights.Length)
            {
                threshold -= weightedBombs.Weights[i];
                if (threshold > 0) { i++; }
            }

            return _bombsByBombType[i];
        }

        #endregion
    }
}
