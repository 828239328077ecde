namespace Quavinix.MatchThreeGame.Monte {

	using System.IO;
	using UnityEngine;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;

	// structure holding file info
	public class FileInfo {

		public string SimulationFolder;

		private OutputInfo _outputInfo;
		private InputInfo _inputInfo;

		/// <summary>
		/// Field names must match the keys of the "Output" JSON section, since Initialize
		/// deserializes into them by name.
		/// </summary>
		[System.Serializable]
		private struct OutputInfo {
			public string DebugLogFolder;
			public string StratLogFile;
			public string GameLogFile;
			public string ResultsFile;
			public string RegressionResultsFile;

			public OutputInfo(string d, string s, string g, string r, string rr) {
				DebugLogFolder = d;
				StratLogFile = s;
				GameLogFile = g;
				ResultsFile = r;
				RegressionResultsFile = rr;
			}

		};

		[System.Serializable]
		private struct InputInfo {
			public string BoardsPath;
			public string RegressionFolder;
			public string StratDetailsFolder;
			public string StratLevelsFolder;
			public string TopLevelStratFile;
			public string StratDetailsFile;
			public string RelicFile;
			public string DropperFile;
			public string CarpetFile;
			public string DropperDestroyFile;
			public string BoxFile;
			public string VineFile;
			public string AmberFile;
			public string MergeParamsFile;

			/// <summary>
			/// Parameters follow field order except the carpet file, which comes last as cf.
			/// </summary>
			public InputInfo(
				string b,
				string rf,
				string sd,
				string sl,
				string tl,
				string sdf,
				string r,
				string d,
				string dd,
				string bf,
				string v,
				string a,
				string mp,
				string cf) {

				BoardsPath = b;
				RegressionFolder = rf;
				StratDetailsFolder = sd;
				StratLevelsFolder = sl;
				TopLevelStratFile = tl;
				StratDetailsFile = sdf;
				RelicFile = r;
				DropperFile = d;
				DropperDestroyFile = dd;
				BoxFile = bf;
				VineFile = v;
				AmberFile = a;
				MergeParamsFile = mp;
				CarpetFile = cf;
			}
		};

		// singleton
		private static FileInfo _inst = null;

		// private constructor
		private FileInfo() { }

		// singleton instance
		public static FileInfo Inst {
			// Created on first access; all callers share this one instance.
			get {
				if (_inst == null) {
					_inst = new FileInfo();
				}

				return _inst;
			}
		}

		// get sim path
		public string SimPath {

			get {
				// Relative to the folder above Application.dataPath; before Initialize,
				// SimulationFolder is unset and this points at that folder itself.
				return Application.dataPath + "/../" + SimulationFolder;
			}

		}

		//////////////// Output ////////////////////

		// get files and handles

		// get strat log path
		private string StratLogFile {

			get {
				// All three output logs live in DebugLogFolder, which must already exist under
				// SimPath.
				return (SimPath + '/' + _outputInfo.DebugLogFolder + '/' + _outputInfo.StratLogFile);
			}

		}

		// get game log path
		private string GameLogFile {

			get {
				return (SimPath + '/' + _outputInfo.DebugLogFolder + '/' + _outputInfo.GameLogFile);
			}

		}

		// get results log path
		private string ResultsFile {

			get {
				return (SimPath + '/' + _outputInfo.DebugLogFolder + '/' + _outputInfo.ResultsFile);
			}

		}

		public int StratLogHandle { get; private set; }
		public int GameLogHandle { get; private set; }
		public int ResultsLogHandle { get; private set; }
		public int RegressionResultsLogHandle { get; private set; }

		//////////////////// Input /////////////////

		// boards path
		public string BoardsPath {

			get {
				return _inputInfo.BoardsPath;
			}

		}

		// regression folder
		public string RegressionFolder {

			get {
				return _inputInfo.RegressionFolder;
			}

		}

		// strat details folder
		public string StratDetailsFolder {

			get {
				return _inputInfo.StratDetailsFolder;
			}

		}

		// top level strat file
		public string TopLevelStratFile {

			get {
				return _inputInfo.TopLevelStratFile;
			}

		}

		// strat levels folder
		public string StratLevelsFolder {

			get {
				return _inputInfo.StratLevelsFolder;
			}

		}

		// strat details file
		public string StratDetailsFile {

			get {
				return _inputInfo.StratDetailsFile;
			}

		}

		///////////////////// Definitions /////////////////////

		// relic file
		public string RelicFile {

			get {
				return _inputInfo.RelicFile;
			}

		}

		// carpet file
		public string CarpetFile {

			get {
				return _inputInfo.CarpetFile;
			}

		}

		// dropper file
		public string DropperFile {

			get {
				return _inputInfo.DropperFile;
			}

		}

		// dropper destroy file
		public string DropperDestroyFile {

			get {
				return _inputInfo.DropperDestroyFile;
			}

		}

		// box file
		public string BoxFile {

			get {
				return _inputInfo.BoxFile;
			}

		}

		// vine file
		public string VineFile {

			get {
				return _inputInfo.VineFile;
			}

		}


		// amber file
		public string AmberFile {

			get {
				return _inputInfo.AmberFile;
			}

		}


		// merge params file
		public string MergeParamsFile {

			get {
				return _inputInfo.MergeParamsFile;
			}

		}

		///////////////////// Extra //////////////////

		// score hist bounds (array of len 2 with min and max values for write to csv)
		public int[] ScoreHistBounds { get; private set; }

		// ready
		public bool Initialized { get; private set; }

		public void Initialize(JObject obj, string simulationFolder) {

			// ready up
			if (Initialized) {
				// Re-initializing: the Logger is tidied up before the new files are registered
				// below.
				Logger.Inst.tidyUp();
			}

			// read info from JSON file
			var settings = new JsonSerializerSettings {
				TypeNameHandling = TypeNameHandling.None
			};

			// Both "Output" and "Input" sections are required; a missing key yields null and
			// ToString throws. TypeNameHandling.None stops $type entries from choosing the type.
			_outputInfo = JsonConvert.DeserializeObject<OutputInfo>(obj["Output"].ToString(), settings);
			_inputInfo = JsonConvert.DeserializeObject<InputInfo>(obj["Input"].ToString(), settings);

			// set sim folder
			SimulationFolder = simulationFolder;

			// create empty files
			// create results file and thereby establish a file
			File.WriteAllText(ResultsFile, string.Empty);
			// WriteAllText above creates or empties the file and throws if the folder is missing;
			// SimulationFolder is set first because every path depends on it.
			ResultsLogHandle = Logger.Inst.addNewFile(ResultsFile);

			// create game log file and thereby establish a file
			File.WriteAllText(GameLogFile, string.Empty);
			GameLogHandle = Logger.Inst.addNewFile(GameLogFile);

			// create strat log file and thereby establish a file
			File.WriteAllText(StratLogFile, string.Empty);
			StratLogHandle = Logger.Inst.addNewFile(StratLogFile);

			// Set only after all three handles exist; an exception above leaves it unchanged.
			Initialized = true;
		}

	}

}
