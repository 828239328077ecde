/*
 * Builds the two lists of evaluation schemes that Strat sums when scoring a position: goal schemes
 * from the "GoalParams" node and board schemes from the "BoardParams" node. Each optional scheme
 * is created only when its key is present, and for flag keys only when the flag reads true. The
 * scheme is then loaded from that node, a path and the board model, and appended in a fixed order.
 * Strat.load calls both methods on its parsed details file.
 */
using System.IO;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Runtime.Versioning;

namespace Quavinix.MatchThreeGame.Monte
{
    // loads and returns a strategy
    public class StratLoader
    {
      
        private const string boardNodeName = "BoardParams";
        private const string goalNodeName = "GoalParams";

        public StratLoader()
        {
        }

        /// <summary>
        /// The result may be empty when none of the four goal keys apply. If obj has no
        /// "GoalParams" entry, goalNode is null and the first lookup throws a
        /// NullReferenceException.
        /// </summary>
        public List<EvaluationScheme> loadGoalSchemes(JObject obj, string filePath, BoardModel model)
        {
            List<EvaluationScheme> retList = new List<EvaluationScheme>(5);
            JObject goalNode =(JObject) obj[goalNodeName];
            
            // Only the presence of "CollectionParams" is checked, not its value, so even an empty
            // or false entry adds a CollectionScheme.
            if(goalNode["CollectionParams"] != null) {
                CollectionScheme collectScheme = new CollectionScheme();
                collectScheme.Load(goalNode, filePath, model);
                retList.Add(collectScheme);
            }
          
            // The null check comes first so that a missing key skips the scheme instead of calling
            // ToObject on null. The same pattern guards Relics and Carpet.
            if(goalNode["Droppers"] != null && goalNode["Droppers"].ToObject<bool>()) {
                DropperScheme dropScheme = new DropperScheme();
                dropScheme.Load(goalNode, filePath, model);
                retList.Add(dropScheme);
            }
            if(goalNode["Relics"] != null && goalNode["Relics"].ToObject<bool>()) {
                RelicScheme relicScheme = new RelicScheme();
                relicScheme.Load(goalNode, filePath, model);
                retList.Add(relicScheme);
            }
            
            if(goalNode["Carpet"] != null && goalNode["Carpet"].ToObject<bool>()) {
                CarpetScheme carpetScheme = new CarpetScheme();
                carpetScheme.Load(goalNode, filePath, model);
                retList.Add(carpetScheme);
            }
            
            
            return retList;
        }

        /// <summary>
        /// Unlike the goal list, this list is never empty, because a StandardBoardScheme is always
        /// added first.
        /// </summary>
        public List<EvaluationScheme> loadBoardSchemes(JObject obj, string filePath, BoardModel model)
        {
            List<EvaluationScheme> retList = new List<EvaluationScheme>();
            JObject boardNode = (JObject)obj[boardNodeName];
           
            StandardBoardScheme boardScheme = new StandardBoardScheme();
            boardScheme.Load(boardNode, filePath, model);
            retList.Add(boardScheme);
            {
                // Box, vine and amber schemes get the path of their own data file inside the
                // strategy's details folder. The widget and incrementor schemes below receive the
                // strategy root path instead.
                if (boardNode["Boxes"] != null && boardNode["Boxes"].ToObject<bool>())
                {
                    BoxScheme cageScheme = new BoxScheme();
                    string cagePath = Path.Combine(filePath, Path.Combine(FileInfo.Inst.StratDetailsFolder, FileInfo.Inst.BoxFile));
                    cageScheme.Load(boardNode, cagePath, model);
                    retList.Add(cageScheme);
                }
                if (boardNode["Vines"] != null && boardNode["Vines"].ToObject<bool>())
                {
                    VineScheme vineScheme = new VineScheme();
                    string vinePath = Path.Combine(filePath, Path.Combine(FileInfo.Inst.StratDetailsFolder, FileInfo.Inst.VineFile));
                    vineScheme.Load(boardNode, vinePath, model);
                    retList.Add(vineScheme);
                }
                if (boardNode["Amber"] != null && boardNode["Amber"].ToObject<bool>())
                {
                    AmberScheme amberScheme = new AmberScheme();
                    string amberPath = Path.Combine(filePath, Path.Combine(FileInfo.Inst.StratDetailsFolder, FileInfo.Inst.AmberFile));
                    amberScheme.Load(boardNode, amberPath, model);
                    retList.Add(amberScheme);
                }
                // As with CollectionParams, only the presence of these keys matters, not their
                // value.
                if(boardNode["WidgetParams"] != null) {
                    WidgetScheme widgetScheme = new WidgetScheme();
                    widgetScheme.Load(boardNode, filePath, model);
                    retList.Add(widgetScheme);
                }
                if(boardNode["IncrementorValue"] != null) {
                    IncrementorScheme increScheme = new IncrementorScheme();
                    increScheme.Load(boardNode, filePath, model);
                    retList.Add(increScheme);
                }
            }
            
            return retList;
        }

    }
}
