/*
 * One board goal: a goal type, the gem name it targets, the amount needed and how its icon is
 * chosen. GetIconName either returns a custom icon or derives one from the gem definitions or the
 * board.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Quavinix.MatchThreeGame
{
    [System.Serializable]
    public class GoalModel
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public Match3.GoalType Type;

        public string Name = "Red";
        public int Amount = 10;

        public bool UseDefaultIcon = true;
        public string IconName = string.Empty;

        public GoalModel()
        { }


        /// <summary>
        /// A custom IconName wins whenever UseDefaultIcon is false, whatever the Type. The three
        /// gem goal types read GoalImage from the gem stored under Name in Match3Data.Gems. board
        /// is read only for relic and carpet goals; for example, CarpetName "DefaultCarpet" gives
        /// "DefaultCarpetIcon". A Type outside the five defined values yields "MissingIcon".
        /// </summary>
        public string GetIconName(BoardModel board)
        {
            if (UseDefaultIcon == false)
                return IconName;

            switch(Type)
            {
                case Match3.GoalType.CollectGems:
                case Match3.GoalType.DropGems:
                case Match3.GoalType.DestroyGems:
                    return Match3Data.Gems[Name].Model.GoalImage;
                case Match3.GoalType.CollectRelics:
                    return board.RelicGoalIcon;
                case Match3.GoalType.Carpet:
                    return board.CarpetName + "Icon";
                default:
                    return "MissingIcon";
            }
        }
    }
}
