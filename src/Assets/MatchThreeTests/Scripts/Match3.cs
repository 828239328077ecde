/*
 * Shared vocabulary for the match-three code: enums for cells, blockers, gems, rules, widgets,
 * directions, goals and difficulty, plus flag enums whose values are single bits. It also holds
 * lazily created converters for those flags, depth constants and combined color masks. Helper
 * methods classify gem effects by their numeric position in the GemEffect declaration and work out
 * the grid direction between two cell coordinates. LightSettings is a small copyable light
 * description.
 */
using UnityEngine;

namespace Quavinix.MatchThreeGame
{
    public static class Match3
    {
        // types
        public enum CellType { Container, Solid, Emitter, Consumer, Import, Export }
        public enum BlockerType { Ice, Chain, Box }

        /// <summary>
        /// None is 0 and every other value is its own bit, so several properties combine into one
        /// int with bitwise OR.
        /// </summary>
        [System.FlagsAttribute]
        public enum CellProperties
        {
            None = 0,
            HideGrass = 1 << 0
        }

        public enum FrameEdgeType { Full, TruncatedStart, TruncatedEnd, Truncated }
        public enum FrameCornerType { Inner, Outer, Diagonal }

        // the colors are actually bit positions
        [System.FlagsAttribute]
        public enum Color
        {
            /// <summary>
            /// Values run from Red 1 up to Random3 32768, so one int can hold any mix of colors,
            /// bombs and special markers.
            /// </summary>
            Red = 1 << 0,
            Orange = 1 << 1,
            Yellow = 1 << 2,
            Green =1 << 3,
            Blue = 1 << 4,
            Purple = 1 << 5,
            HorzBomb = 1 << 6,
            VertBomb = 1 << 7,
            RadialBomb = 1 << 8,
            RainbowBomb = 1 << 9,
            Inert = 1 << 10,
            Dropper = 1 << 11,
            None = 1 << 12,
            Random1 = 1 << 13,
            Random2 = 1 << 14,
            Random3 = 1 << 15
        }

        /// <summary>
        /// Created on first access and reused on every later call. The other flag converters in
        /// this class follow the same pattern.
        /// </summary>
        public static EnumFlagListHelper<Color> ColorConverter
        {
            get
            {
                if (_colorConverter == null)
                    _colorConverter = new EnumFlagListHelper<Color>();
                return _colorConverter;
            }
        }
        public static EnumFlagListHelper<CellProperties> CellPropertiesConverter
        {
            get
            {
                if (_cellPropertiesConverter == null)
                    _cellPropertiesConverter = new EnumFlagListHelper<CellProperties>();
                return _cellPropertiesConverter;
            }
        }

        static EnumFlagListHelper<Color> _colorConverter = null;
        static EnumFlagListHelper<CellProperties> _cellPropertiesConverter = null;

        /// <summary>
        /// These range checks depend on GemEffect's declaration order: HorzBomb to RainbowBomb are
        /// 1 to 4, the merged bombs LinearLinear to SuperBomb are 5 to 10, and ExtraMove1 to
        /// ExtraMove9 are 11 to 19. For example, LinearRadial (6) is a merge bomb and an any-bomb,
        /// but not a normal bomb. Inserting or reordering members shifts these ranges.
        /// </summary>
        public static bool IsNormalBombEffect(GemEffect effect)
        {
            return (effect >= GemEffect.HorzBomb) && (effect <= GemEffect.RainbowBomb);
        }

        public static bool IsMergeBombEffect(GemEffect effect)
        {
            return (effect >= GemEffect.LinearLinear) && (effect <= GemEffect.SuperBomb);
        }

        /// <summary>
        /// Covers both the normal and the merged ranges, 1 to 10, so None and the extra-move
        /// effects return false.
        /// </summary>
        public static bool IsAnyBombEffect(GemEffect effect)
        {
            return (effect >= GemEffect.HorzBomb) && (effect <= GemEffect.SuperBomb);
        }

        public static bool IsExtraMoveEffect(GemEffect effect)
        {
            return (effect >= GemEffect.ExtraMove1) && (effect <= GemEffect.ExtraMove9);
        }

        /// <summary>
        /// Order matters: the Is...Effect helpers above compare these values as numbers.
        /// </summary>
        public enum GemEffect { None, HorzBomb, VertBomb, RadialBomb, RainbowBomb, LinearLinear, LinearRadial, RadialRadial,
                                RainbowLinear, RainbowRadial, SuperBomb, ExtraMove1, ExtraMove2, ExtraMove3, ExtraMove4, ExtraMove5,
                                ExtraMove6, ExtraMove7, ExtraMove8, ExtraMove9 }

        /// <summary>
        /// Single-bit flags like the other property enums, converted through GemPropertiesConverter
        /// below.
        /// </summary>
        [System.FlagsAttribute]
        public enum GemProperties
        {
            SpawnOnly           = 1 << 0,
            NotShuffled         = 1 << 1,
            Fatigable           = 1 << 2,
            Unswapable          = 1 << 3,
            DoubleTappable      = 1 << 4,
            RainbowPairable     = 1 << 5,
            ImmuneToBombs       = 1 << 6,
            RandomStartup        = 1 << 7,
            Dud                 = 1 << 8,
            ImmuneToSlingShot   = 1 << 9
        }

        public static EnumFlagListHelper<GemProperties> GemPropertiesConverter
        {
            get
            {
                if (_gemPropertiesConverter == null)
                    _gemPropertiesConverter = new EnumFlagListHelper<GemProperties>();
                return _gemPropertiesConverter;
            }
        }

        static EnumFlagListHelper<GemProperties> _gemPropertiesConverter = null;

        [System.FlagsAttribute]
        public enum BlockerProperties
        {
            Matchable           = 1 << 0,
            ImmuneToBombs       = 1 << 1,
            ImmuneToFatigue     = 1 << 2
        }

        public static EnumFlagListHelper<BlockerProperties> BlockerPropertiesConverter
        {
            get
            {
                if (_blockerPropertiesConverter == null)
                    _blockerPropertiesConverter = new EnumFlagListHelper<BlockerProperties>();
                return _blockerPropertiesConverter;
            }
        }

        static EnumFlagListHelper<BlockerProperties> _blockerPropertiesConverter = null;

        // pattern types
        public enum RulePattern { Linear3, Linear4, Linear5, LShape5, TShape5, TShape6, TShape7, TShape8, Cross5, Cross6,
                                  Cross7, Cross8, Singleton, Merge }
        public enum RuleEffect { Clear, SpawnLinearBomb, SpawnRadialBomb, SpawnRainbowBomb, DetonateBomb, DetonateMerged }
        public enum SpawnVisualEffect { Match, Pregame, Widget }
        public enum MatchType { Removal, Spawn, Bomb, Merge }

        public enum Rotation { None, Rot90, Rot180, Rot270 }
        public enum CornerPosition { UpperLeft, UpperRight, LowerLeft, LowerRight}

        public enum Direction { Left, Right, Up, Down }

        /// <summary>
        /// Maps each direction to its reverse. The default branch applies only to values outside
        /// the four defined ones, and returns Left.
        /// </summary>
        public static Direction OppositeDirection(Direction dir)
        {
            switch (dir)
            {
                case Direction.Left: return Direction.Right;
                case Direction.Right: return Direction.Left;
                case Direction.Up: return Direction.Down;
                case Direction.Down: return Direction.Up;
                default: return Direction.Left;
            }
        }

        /// <summary>
        /// On the same row, only columns are compared: a second cell to the right gives Right, and
        /// anything else, including the same cell, gives Left. Otherwise only rows are compared and
        /// columns are ignored, so with first at row 3, a second cell at row 2 gives Up and one at
        /// row 4 gives Down, even if the columns differ.
        /// </summary>
        public static Direction FindDirection(CellCoord first, CellCoord second)
        {
            if (first.Row == second.Row)
                return (first.Col < second.Col) ? Direction.Right : Direction.Left;

            return (first.Row > second.Row) ? Direction.Up : Direction.Down;
        }

        /// <summary>
        /// Unity's LayerMask converts from an int, so this mask selects layer 8 only.
        /// </summary>
        public static LayerMask GemLayerMask = 1 << 8;

        public enum WidgetEffect { SpawnGems, SpawnWeightedBombs, TransformGems, DestroyGems, RemoveUndesirables, SpawnBlockers }
        public enum DestroyVisualEffect { Match, Bomb, Flame, Rainbow }
        public enum WidgetVisualTrigger { Particle, CatchFire }

        public const string NOT_NAMED = "NotNamed";

        /// <summary>
        /// Z_FRAME and Z_DIRT below share the value 0.1, while Z_EXTRACTED is the only negative
        /// depth here.
        /// </summary>
        public const float Z_FRAME = 0.1f;

        /// <summary>
        /// Bit masks built from the Color values: BombColors = 64|128|256|512 = 960 and BasicColors
        /// = 1|2|4|8|16|32 = 63. A color set can be tested against either with a bitwise AND.
        /// </summary>
        public static readonly int BombColors = (int)Color.HorzBomb | (int)Color.VertBomb | (int)Color.RadialBomb | (int)Color.RainbowBomb;
        public static readonly int BasicColors = (int)Color.Red | (int)Color.Orange | (int)Color.Yellow | (int)Color.Green | (int)Color.Blue | (int)Color.Purple;

        // gems
        public const float Z_GEM = 0f;

        // dirt
        public const float Z_DIRT = 0.1f;

        // relic
        public const float Z_RELIC = 0.3f;
        
        // extracted
        public const float Z_EXTRACTED = - 0.2f;

        /// <summary>
        /// Easy, Normal and Hard are 0, 1 and 2, the indexes WeightedGemModel.GetWeight uses into
        /// its three weights.
        /// </summary>
        public enum Difficulty { Easy, Normal, Hard }

        /// <summary>
        /// GoalModel.GetIconName switches on these five values.
        /// </summary>
        public enum GoalType { CollectGems, DropGems, CollectRelics, DestroyGems, Carpet }

        /// <summary>
        /// Vector3 and Color are structs, so the copy constructor gives a fully independent copy of
        /// every field.
        /// </summary>
        [System.Serializable]
        public class LightSettings
        {
            public Vector3 Rotation;
            public UnityEngine.Color Color;
            public float Intensity;

            public LightSettings() { }

            public LightSettings(LightSettings clone)
            {
                Rotation = clone.Rotation;
                Color = clone.Color;
                Intensity = clone.Intensity;
            }
        }

        public enum MobilityModifier { Immobilize, Unswappable, NoChange }
    }
}
