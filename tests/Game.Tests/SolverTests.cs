// The level solver's jobs (S1-S3) run from their roots, as the solver player runs them: the root built from its
// stand-in prefab, its Start on the first frame, the player's command line given to Environment.GetCommandLineArgs().
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Quavinix.MatchThreeGame.Monte;
using UnityEngine;
using Xunit;
using IOFile = System.IO.File;
using IOPath = System.IO.Path;
using IODirectory = System.IO.Directory;

namespace Game.Tests
{
    /// <summary>
    /// Shares the engine collection, so it never runs in parallel with the other engine tests.
    /// </summary>
    [Collection("engine")]
    public class SolverTests : IDisposable
    {
        static readonly string Repo = TestHost.Repo;
        /// <summary>
        /// The Simulation folder inside the repository; the tests read the results log and the
        /// result files from under it.
        /// </summary>
        static readonly string Sim = IOPath.Combine(Repo, "Simulation");
        readonly string _temp = IOPath.Combine(IOPath.GetTempPath(), "solver-tests-" + Guid.NewGuid().ToString("N"));

        public SolverTests()
        {
            // Each test resets the engine with the repository's Assets and a persistent folder
            // inside its own temp folder, which Dispose deletes.
            EngineHost.Reset(IOPath.Combine(Repo, "Assets"), IOPath.Combine(_temp, "persistent"));
        }

        public void Dispose()
        {
            // Sets the solver Logger's mode back to false before the next test.
            Quavinix.MatchThreeGame.Monte.Logger.Inst.setMode(false);
            IODirectory.Delete(_temp, true);
        }

        // The player's command line: the program, then the arguments (the runtime keeps it in Environment's
        // s_commandLineArgs, which GetCommandLineArgs hands out; set here as a launcher would set it).
        static void RunPlayer(string root, string[] args, Action<GameObject> setFields = null)
        {
            // A private static field of Environment, read by reflection; if the runtime has no
            // such field, GetField returns null and the next line throws.
            FieldInfo field = typeof(Environment).GetField("s_commandLineArgs", BindingFlags.Static | BindingFlags.NonPublic);
            object saved = field.GetValue(null);
            // Entry 0 stands for the program, so for example args {"-numSims", "3"} become
            // {"solver", "-numSims", "3"}.
            field.SetValue(null, new[] { "solver" }.Concat(args).ToArray());
            // The finally puts back the saved arguments even if building the root or its frame
            // throws, so later tests see the process's own command line.
            try
            {
                // The root is built from Assets/<root>.prefab, for example
                // Assets/MonteCarloRoot.prefab.
                GameObject go = EngineHost.CreateSceneObjectFromPrefab(IOPath.Combine(Repo, "Assets", root + ".prefab"));
                // Fields are set before the frame runs, so Start reads them.
                setFields?.Invoke(go);
                EngineHost.RunFrame();
            }
            finally { field.SetValue(null, saved); }
        }

        /// <summary>
        /// The results log lives in the repository, not in the temp folder, and is not deleted
        /// between tests.
        /// </summary>
        static string ResultsLog() { return IOFile.ReadAllText(IOPath.Combine(Sim, "Logs", "results.txt")); }

        [Fact]
        public void S1_SimulatesALevelFromTheCommandLine()
        {
            RunPlayer("MonteCarloRoot", new[] { "-boardFileName", "$Zone01/Export/Level02.json", "-simFilePath", "Simulation",
                "-zoneFolder", "Zone01", "-levelFolder", "Level02", "-stratLevel", "Medium", "-stratFileName", "details.json", "-numSims", "3" });

            Assert.Empty(EngineHost.ErrorLog);
            string log = ResultsLog();
            Assert.Contains("Num Sims: 3", log);
            // Takes the last P(Win): line, so earlier lines in the log don't count, and the text
            // after its first tab; Last throws if there is none.
            string pWin = log.Split('\n').Last(l => l.StartsWith("P(Win):")).Split('\t')[1];
            // Invariant culture, so a value such as 0.73 parses the same under any machine locale.
            double p = double.Parse(pWin, CultureInfo.InvariantCulture);
            Assert.InRange(p, 0.0, 1.0);
            foreach (string line in new[] { "E[Moves]:", "SD: ", "95% Confidence Interval: (", "Moves|WinDistribution:",
                                             "P(GreenGoalCompletion|Loss):", "P(PurpleGoalCompletion|Loss):" })
                Assert.Contains(line, log);
        }

        [Fact]
        public void S1_AnUnknownStratLevelEndsWithTheUsage()
        {
            // Wizard is not a known strat level, so the run must log the usage text as an error.
            RunPlayer("MonteCarloRoot", new[] { "-boardFileName", "$Zone01/Export/Level01.json", "-simFilePath", "Simulation",
                "-zoneFolder", "Zone01", "-levelFolder", "Level01", "-stratLevel", "Wizard", "-stratFileName", "details.json", "-numSims", "3" });

            Assert.Contains(EngineHost.ErrorLog, e => e.Contains("Incorrect arguments. Usage: -boardFileName"));
        }

        [Fact]
        public void S2_RegressionWritesResultsOfMarkedLevelsSkipsTheOthersAndGoesOnAfterAnError()
        {
            string file = IOPath.Combine(_temp, "regression.json");
            // One marked zone: Level01 unmarked, then Level09 and Level02 marked; the checks below
            // expect Level09 to log an error and Level02's results still to be written.
            IOFile.WriteAllText(file, @"{""Name"": ""Test"", ""Zones"": [{""Name"": ""Zone01"", ""Simulate"": true, ""Levels"": [
                {""Name"": ""Level01"", ""Simulate"": false, ""Strats"": [{""Name"": ""Medium"", ""Simulate"": true, ""NumSims"": 2}]},
                {""Name"": ""Level09"", ""Simulate"": true, ""Strats"": [{""Name"": ""Medium"", ""Simulate"": true, ""NumSims"": 2}]},
                {""Name"": ""Level02"", ""Simulate"": true, ""Strats"": [{""Name"": ""Medium"", ""Simulate"": true, ""NumSims"": 2}]}]}]}");
            string results = IOPath.Combine(Sim, "Zone01", "Level02", "MediumResults.json");
            string skipped = IOPath.Combine(Sim, "Zone01", "Level01", "MediumResults.json");
            // One second back, so a file written in the same second as the start still counts as
            // written by this run.
            DateTime start = DateTime.Now.AddSeconds(-1);
            // The finally deletes Level02's results, so the repository keeps no file from this
            // run.
            try
            {
                RunPlayer("TestingRoot", new[] { "-regressionFile", file });

                Assert.Empty(EngineHost.ErrorLog);
                JObject json = JObject.Parse(IOFile.ReadAllText(results));
                Assert.True(IOFile.GetLastWriteTime(results) >= start);
                Assert.Equal("Level02", (string)json["Level"]);
                Assert.Equal(2, (int)json["NumSims"]);
                Assert.InRange((double)json["WinProb"], 0.0, 1.0);
                Assert.NotNull(json["MovesGivenWinDist"]);
                Assert.NotNull(json["GoalsRemainingDist"]);
                Assert.Contains("Skipping zone: Zone01, level: Level01", ResultsLog());
                Assert.Contains("Error: In zone Zone01, level: Level09, strat: Medium", ResultsLog());
                // Level01's file may exist from before; it fails the test only if it was written
                // during this run.
                Assert.False(IOFile.Exists(skipped) && IOFile.GetLastWriteTime(skipped) >= start);
            }
            finally { IOFile.Delete(results); }
        }

        [Fact]
        public void S3_FindMovesModeLogsTheValidMovesOfTheBoard()
        {
            // No arguments; mode and DebugMode are set on the component before its Start runs.
            RunPlayer("MonteCarloRoot", new string[0], go =>
            {
                MonteCarloRoot root = go.GetComponent<MonteCarloRoot>();
                root.mode = MonteCarloRoot.Mode.findMoves;
                root.DebugMode = true;
            });

            Assert.Empty(EngineHost.ErrorLog);
            string log = ResultsLog();
            // Single requires exactly one such line in the log, and the count after the prefix
            // must be positive.
            string count = log.Split('\n').Single(l => l.StartsWith("Num Available Moves: ")).Substring("Num Available Moves: ".Length);
            Assert.True(int.Parse(count) > 0);
            Assert.Contains("AvailableMoves:", log);
            Assert.Contains("0: [", log);
        }
    }
}
