/*
 * Loads a board JSON file into a BoardModel and builds the Monte Carlo state from it at Normal
 * difficulty with the given gem list. It then creates the strategy over that state.
 */
namespace Quavinix.MatchThreeGame.Monte {

    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System.IO;
    using System.Linq;

    public class MCPlayerModel {

		public MCPlayerModel(string boardFileName, 
				string stratFilePath,
				Strat.StratLevel stratLevel, 
				bool playUntilWin,
                GemList gemList) {
			
			var jsonText = File.ReadAllText(boardFileName);

			// Every $type entry is checked against the BoardModel assembly before deserializing,
			// because TypeNameHandling.Auto lets the JSON choose which types are created.
			checkTypeNames(JObject.Parse(jsonText), typeof(BoardModel).Assembly);

            GemList=gemList;

			ModelBoard = JsonConvert.DeserializeObject<BoardModel>(jsonText,
				new JsonSerializerSettings {
					TypeNameHandling = TypeNameHandling.Auto
				});

			State=new MCState(ModelBoard, 
                    Match3.Difficulty.Normal,
				    gemList,
					-1);

			// Built last because the strategy takes the already constructed state.
			Strat = new Strat(stratFilePath, stratLevel, State, playUntilWin);

		}

		public BoardModel ModelBoard { get; private set; }
		public Strat Strat { get; private set; }
		public MCState State { get; private set; }

        public GemList GemList { get; private set; }

		// only allow $type entries that name types of the given assembly
		private static void checkTypeNames(JContainer container, System.Reflection.Assembly assembly) {
			foreach (var property in container.DescendantsAndSelf().OfType<JProperty>()) {
				if (property.Name != "$type") {
					continue;
				}

				var typeName = (string)property.Value;
				// GetType with false returns null instead of throwing, so unknown names fall into
				// the same rejection.
				var type = System.Type.GetType(typeName, false);
				if (type == null || type.Assembly != assembly) {
					throw new JsonSerializationException("Type not allowed: " + typeName);
				}
			}
		}
	}

}
