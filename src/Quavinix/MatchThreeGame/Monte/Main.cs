/*
 * Entry points for running Monte Carlo play-throughs of match-three levels. SingleLevelMain takes
 * its settings from the command line or from a MonteCarloRoot in the scene, initializes the
 * FileInfo singleton, and dispatches on the mode. Simulate plays many games with one Player,
 * tallies outcomes in the Record singleton, prints statistics and can write a JSON summary.
 * RegressionMain reads regression files and calls Simulate for every enabled zone, level and
 * strat. FileInfo must be initialized before any of these run, since all paths and log handles
 * come from it, and Record must be cleared between simulations.
 */
namespace Quavinix.MatchThreeGame.Monte {

	using System.Collections.Generic;
	using System.IO;
    using System.Linq;
    using static Quavinix.MatchThreeGame.Match3;
    using UnityEngine;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    // main run site
    public static class Main {

        // parameterized mode
        public static void SingleLevelMain() {

            // command line args
            var args = System.Environment.GetCommandLineArgs();

            // default input params
            var boardRelPath = string.Empty;
            var stratFileName = string.Empty;
            var simFilePath = string.Empty;
            var zoneFolder = string.Empty;
            var levelFolder = string.Empty;
            var stratLevel = Strat.StratLevel.Expert;

            // gem file path
            var gemListFile = string.Empty;

            // file info file
            var fileInfoFile = "FileInfo.json";

            // sim folder
            var simFolder = "Simulation";

            // number of simulations default
            var numSims = 0;

            // play until win
            var playUntilWin = false;

            // play until win max moves
            var playUntilWinMaxMoves = 50;

            // mode default
            var mode = MonteCarloRoot.Mode.simulate;

            // More than three arguments, counting the program name, selects command-line mode.
            // Here mode stays simulate, the file info name stays FileInfo.json, no gem list is
            // used and the play-until-win move cap stays at 50.
            if (args.Length > 3) {
                try {
                    boardRelPath = ArgsParser.GetArgParam(args, "-boardFileName", true);
                    simFilePath = ArgsParser.GetArgParam(args, "-simFilePath", true);
                    zoneFolder = ArgsParser.GetArgParam(args, "-zoneFolder", true);
                    levelFolder = ArgsParser.GetArgParam(args, "-levelFolder", true);
                    // Enum.Parse is case-sensitive and throws for an unknown level name; the catch
                    // below rewraps it with the usage text.
                    stratLevel = (Strat.StratLevel)System.Enum.Parse(typeof(Strat.StratLevel), ArgsParser.GetArgParam(args, "-stratLevel", true));
                    stratFileName = ArgsParser.GetArgParam(args, "-stratFileName", true);
                    numSims = int.Parse(ArgsParser.GetArgParam(args, "-numSims", true));
                    // The flag only has to be present; it takes no value.
                    playUntilWin = ArgsParser.ArgExists(args, "-playUntilWin") ? true : false;
                } catch (System.Exception e) {
                    throw new System.Exception(e.Message + "\nIncorrect arguments. Usage: -boardFileName <boardFileName>" +
                        "-simFilePath <simFilePath>" +
                        "-zoneFolder <zoneFolder>" +
                        "-levelFolder <levelFolder>" +
                        "-stratLevel <stratLevel>" +
                        "-defaultStratFolder <defaultStratFolder>" +
                        "-stratFileName <stratFileName>" +
                        "-logDetailsFileName <logDetailsFileName>" +
                        "-numSims <numSims>" +
                        "[-playUntilWin]");
                }

            } else {
                // Without enough arguments, every setting comes from the MonteCarloRoot component
                // in the loaded scene.
                var montecarloroot = Object.FindObjectOfType<MonteCarloRoot>();

                mode = montecarloroot.mode;

                // Builds a path relative to the boards folder; for a zone Z1 and level L3 this
                // gives $Z1/Export/L3.json.
                boardRelPath = System.IO.Path.Combine(System.IO.Path.Combine("$" + montecarloroot.Zone, "Export"), montecarloroot.Level + ".json");

                zoneFolder = montecarloroot.Zone;
                levelFolder = montecarloroot.Level;

                stratLevel = montecarloroot.StratLevel;
                numSims = montecarloroot.NumSims;
                playUntilWin = montecarloroot.PlayUntilWin;
                playUntilWinMaxMoves = montecarloroot.PlayUntilWinMaxMoves;

                fileInfoFile = montecarloroot.fileInfoFile;

                Logger.Inst.setMode(montecarloroot.DebugMode);

            }

            // The settings file is read from the Simulation folder beside the data folder, the
            // same place FileInfo.SimPath points to.
            var jsonText = File.ReadAllText(Application.dataPath + "/../" + simFolder + '/' + fileInfoFile);
            var fileInfoJson = JObject.Parse(jsonText);

            // Must precede every mode below, because they read paths and log handles from
            // FileInfo; a second call tidies the Logger before reopening files.
            FileInfo.Inst.Initialize(fileInfoJson, simFolder);

            switch (mode) {
                case MonteCarloRoot.Mode.simulate: {
                        // The board path is the data folder, then the configured boards folder,
                        // then the relative board path.
                        Simulate(System.IO.Path.Combine(Path.Combine(Application.dataPath, 
                                FileInfo.Inst.BoardsPath), 
                                boardRelPath), 
                            zoneFolder,
                            levelFolder,
                            stratLevel, 
                            numSims, 
                            playUntilWin, 
                            playUntilWinMaxMoves, writeRegressionResults: false, gemListFile:gemListFile);
                    }
                    break;
                case MonteCarloRoot.Mode.fall: {
                        // The debug modes take the relative path and join it with the boards
                        // folder themselves in loadDebugState.
                        FallDebug(boardRelPath, stratFileName);
                    }
                    break;
                case MonteCarloRoot.Mode.findMoves: {
                        FindMoveDebug(boardRelPath, stratFileName);
                    }
                    break;
                case MonteCarloRoot.Mode.checkDynamicMatches: {
                        CheckDynamicMatchesDebug(boardRelPath, simFilePath, stratFileName);
                    }
                    break;
                case MonteCarloRoot.Mode.playMove: {
                        PlayMoveDebug(boardRelPath, simFilePath, stratFileName);
                    }
                    break;
            }

            // The Logger is tidied once, after whichever mode ran has returned.
            Logger.Inst.tidyUp();
        }

        // run single simulation
        // this is broken out of SingleLevelMain so it can be called by regression for multiple levels simulations
        // keep in mind changes to this method must also cascade to the RegressionMain

        public static void Simulate(string boardFileName, 
            string zoneFolder, 
            string levelFolder,
            Strat.StratLevel stratLevel, 
            int numSims, 
            bool playUntilWin=false, 
            int playUntilWinMaxMoves=50, 
            bool writeRegressionResults=false, 
            string gemListFile ="") {

            // shorthand for sim zone/level path
            var boardPath = Path.Combine(FileInfo.Inst.SimPath, System.IO.Path.Combine(zoneFolder, levelFolder));
            
            // names of records
            var winRecord = "Wins";
            // Per-goal records are named as the prefix, the goal key and the suffix, giving names
            // of the form P(<goal>GoalCompletion|Loss).
            var lossRecord = "Losses";
            var moveWinRecord = "Moves|Win";
            var moveWinDistRecord = "Moves|WinDistribution";
            var scoreWinRecord = "Score|WinDistribution";
            var goalWinPrefix = "P(";
            var goalWinSuffix = "GoalCompletion|Loss)";
            var goalsRemainingRecord = "GoalsRemainingLossHist";

            // initialize necessary map records
            Record.Inst.InitMapRecord(moveWinDistRecord);
            // Map records hold distributions keyed by an integer (moves, score, goals remaining),
            // while plain records hold counts or sums.
            Record.Inst.InitMapRecord(scoreWinRecord);
            Record.Inst.InitMapRecord(goalsRemainingRecord);

            // initialize necessary record
            Record.Inst.InitRecord(winRecord);
            Record.Inst.InitRecord(lossRecord);
            Record.Inst.InitRecord(moveWinRecord);

            // main state containing board and decision maker objects
            // create initial state
            GemList gemList = null;

            // An empty file name means no scripted gem list.
            if (gemListFile == string.Empty) {
                gemList = null;
            } else {
                gemList = new GemList(gemListFile);
            }


            // The strat folder is the same zone/level folder under SimPath as boardPath.
            var state = new MCPlayerModel(boardFileName, Path.Combine(FileInfo.Inst.SimPath, System.IO.Path.Combine(zoneFolder, levelFolder)), stratLevel, playUntilWin, gemList);

            // initialize player
            var player = new Player(state);

            // initialize goal HUD records
            foreach (var colorGoal in player.CurrState.Board.Hud.ColorToGoalIndex) {
                // One loss-completion record per color goal and per typed goal, so the increments
                // inside the game loop find an existing record.
                Record.Inst.InitRecord(goalWinPrefix + ((Match3.Color)colorGoal.Key).ToString() + goalWinSuffix);
            }

            foreach (var goalIndex in player.CurrState.Board.Hud.TypeToGoalIndex) {
                Record.Inst.InitRecord(goalWinPrefix + goalIndex.Key.ToString() + goalWinSuffix);
            }

            // log info
            Logger.Inst.Write("Simulating with board: " + boardFileName + '\n' + "using strat: " + stratLevel.ToString() + '\n', FileInfo.Inst.ResultsLogHandle);
            Logger.Inst.Write("Play until win: " + playUntilWin + '\n', FileInfo.Inst.ResultsLogHandle);
            if (playUntilWin) {
                Logger.Inst.Write("Play until win max moves: " + playUntilWinMaxMoves + '\n', FileInfo.Inst.ResultsLogHandle);
            }

            Logger.Inst.Write("Strat Params:\n" + 
                "Skill Percentile: " + player.SkillPercentile + '\n' + 
                "Depth: " + player.MaxDepth + '\n' + 
                "Skill Noise: " + player.SkillNoise + '\n', 
                FileInfo.Inst.ResultsLogHandle);

            Logger.Inst.Write("Num Sims: " + numSims + '\n', FileInfo.Inst.ResultsLogHandle);
            Logger.Inst.Write("Start Moves: " + player.PlayerModel.ModelBoard.Moves + '\n', FileInfo.Inst.ResultsLogHandle);

            // Handle -2 is the same default logBoard uses.
            Logger.Inst.Write("\n", -2);

            // play a bunch of games
            for (int i = 0; i < numSims; ++i) {

                // log game index to output file
                Logger.Inst.DebugWrite("Game " + i + ":\n\n", FileInfo.Inst.GameLogHandle);

                // notify user of progress every tenth of the sims, or every sim if fewer than ten
                if (numSims < 10 || i % (numSims / 10) == 0) {
                    // Progress is printed every numSims/10 games, e.g. every 25 games for 250
                    // sims. Below ten sims it prints every game, which also keeps the modulo from
                    // dividing by zero. Each line shows the running P(Win) over the i games played
                    // so far.
                    Logger.Inst.Write("Sim: " + i + "\t", FileInfo.Inst.ResultsLogHandle);
                    Record.Inst.PrintRecord(winRecord, FileInfo.Inst.ResultsLogHandle, i, "P(Win)");
                }

                // reset
                player.Reset();

                // playCount caps moves per game; playFailed marks a move the player could not
                // make.
                var playCount = 0;
                var playFailed = false;

                // play game prior to final finale
                while (true) {
                    // In normal mode the game ends at IsEndOfGame; with playUntilWin that test is
                    // skipped, so only a win or passing the move cap ends it. The cap compares the
                    // board's start moves minus the HUD move value: with 20 start moves and a HUD
                    // value of -31 the difference is 51, which exceeds the default 50.
                    if (
                        (!playUntilWin && player.IsEndOfGame) ||        // no finale
                        player.CurrState.Board.Hud.CheckForWin() ||     
                        player.CurrState.Board.Model.Moves - player.CurrState.Board.Hud.Moves.Value > playUntilWinMaxMoves) {

                        break;
                    }

                    // After more than 100 moves in one game, statistics for the i games completed
                    // so far are printed, then the whole simulation is aborted by the throw.
                    if (playCount > 100) {
                        Logger.Inst.Write("Infinite Loop Exception!", FileInfo.Inst.ResultsLogHandle);
                        PrintStats(i, 
                            player, 
                            winRecord, 
                            lossRecord,
                            moveWinRecord, 
                            moveWinDistRecord, 
                            scoreWinRecord, 
                            goalWinPrefix,
                            goalWinSuffix, 
                            goalsRemainingRecord);

                        throw new System.Exception("infinite loop in main simulate function.");
                    }

                    // play the move
                    if (!player.PlayMove()) {
                        // A failed move ends the game and is counted as a loss below.
                        playFailed = true;
                        break;
                    }

                    ++playCount;

                }

                // record whether or not the player lost the board or ran out of moves
                if ((!playUntilWin && player.Lost) || 
                    playFailed || 
                    player.CurrState.Board.Model.Moves - player.CurrState.Board.Hud.Moves.Value > playUntilWinMaxMoves) {

                    // The loss test repeats the loop's exit reasons and runs before the win test,
                    // so a game that went over the move cap counts as lost.
                    Record.Inst.IncrRecord(lossRecord);

                    // log loss
                    Logger.Inst.DebugWrite("Lost Game " + i + "\n\n", FileInfo.Inst.GameLogHandle);

                    // proportion of losses in which each goal was completed
                    foreach (var colorGoal in player.CurrState.Board.Hud.ColorToGoalIndex) {

                        // player completed this goal by end of game
                        if ((int)player.CurrState.Board.Hud.GoalAmounts[colorGoal.Value] <= 0) {
                            // A goal counts as completed when its remaining amount has reached
                            // zero or below.
                            Record.Inst.IncrRecord(goalWinPrefix + ((Match3.Color)colorGoal.Key).ToString() + goalWinSuffix);
                        }

                    }

                    foreach (var goalIndex in player.CurrState.Board.Hud.TypeToGoalIndex) {

                        // player completed this goal by end of game
                        if ((int)player.CurrState.Board.Hud.GoalAmounts[goalIndex.Value] <= 0) {
                            Record.Inst.IncrRecord(goalWinPrefix + goalIndex.Key.ToString() + goalWinSuffix);
                        }

                    }

                    // Only typed goals are summed here; color goals do not enter the
                    // goals-remaining histogram.
                    int goalsRemaining = 0;
                    foreach (var goalIndex in player.CurrState.Board.Hud.TypeToGoalIndex) {
                        goalsRemaining += (int)player.CurrState.Board.Hud.GoalAmounts[goalIndex.Value];
                    }

                    Record.Inst.IncrMapRecord(goalsRemainingRecord, goalsRemaining);

                }


                // record whether or not player won
                else if (player.Won) {


                    // finale
                    var beforeFinaleMoves = player.CurrState.Board.Hud.Moves.Value;
                    // Moves left on the HUD are captured before the finale so that numMoves counts
                    // only moves spent before it; with 25 start moves and 7 left this records 18.
                    player.doFinale();

                    // log win
                    Logger.Inst.DebugWrite("Won Game " + i + "\n\n", FileInfo.Inst.GameLogHandle);

                    var numMoves = player.CurrState.Board.Model.Moves - beforeFinaleMoves;

                    // expected number of moves
                    Record.Inst.IncrRecord(moveWinRecord, numMoves);

                    // proportion of wins
                    Record.Inst.IncrRecord(winRecord);

                    // distribution of moves
                    Record.Inst.IncrMapRecord(moveWinDistRecord, numMoves);

                    // distribution of scores
                    Record.Inst.IncrMapRecord(scoreWinRecord, (int)player.CurrState.Board.Hud.Score);

                }

                // just in case
                else {
                    // Reached when a game is neither lost nor won.
                    throw new System.Exception("unidentified game result");

                }

            }

            // displays regular stats but sends to the main log file
            PrintStats(numSims, 
                player, 
                winRecord, 
                lossRecord,
                moveWinRecord, 
                moveWinDistRecord, 
                scoreWinRecord, 
                goalWinPrefix,
                goalWinSuffix, 
                goalsRemainingRecord);

            // Only regression runs write the JSON summary, into the level's simulation folder.
            if (writeRegressionResults) {

                //write json
                PrintJson(boardPath, 
                    zoneFolder, 
                    levelFolder,
                    stratLevel, 
                    numSims, 
                    player, 
                    winRecord, 
                    lossRecord,
                    moveWinRecord, 
                    moveWinDistRecord, 
                    scoreWinRecord, 
                    goalsRemainingRecord);
            }

            // delete all records
            player.Dispose();
            // Records are deleted so the next Simulate call starts from fresh counters after
            // re-initializing them.
            state.Strat.Dispose();
            state.State.Dispose(); 
            Record.Inst.DeleteAll();
        }

        /// <summary>
        /// Writes the win rate, expected moves, distributions and per-goal completion rates to the
        /// results log. numSims is the number of games the figures cover, which is fewer than
        /// requested when called from the infinite-loop guard.
        /// </summary>
        public static void PrintStats(int numSims, 
            Player player, 
            string winRecord, 
            string lossRecord,
            string moveWinRecord,
            string moveWinDistRecord, 
            string scoreWinRecord, 
            string goalWinPrefix, 
            string goalWinSuffix,
            string goalsRemainingRecord) {

            Logger.Inst.Write("\n", FileInfo.Inst.ResultsLogHandle);

            Record.Inst.PrintRecord(winRecord, FileInfo.Inst.ResultsLogHandle, numSims, "P(Win)");
            Record.Inst.PrintRecord(moveWinRecord, FileInfo.Inst.ResultsLogHandle, Record.Inst.getRecord(winRecord), "E[Moves]");

            // Normal-approximation 95% interval for the win rate: the standard error is
            // sqrt(p(1-p)/n) and the half-width is 1.96 times that. For 600 wins in 1000 games, p
            // = 0.6, s = 0.24, the standard error is about 0.0155 and the interval is about
            // (0.570, 0.630).
            var p = Record.Inst.getRecord(winRecord) / (double)numSims;
            var s = p * (1.0 - p);
            var z = 1.96 * System.Math.Sqrt(s / numSims);

            Logger.Inst.Write("SD: " + System.Math.Sqrt(s / numSims) + '\n', FileInfo.Inst.ResultsLogHandle);
            Logger.Inst.Write("95% Confidence Interval: (" + (p - z) + ", " + (p + z) + ")\n", FileInfo.Inst.ResultsLogHandle);
            Logger.Inst.Write("\n", FileInfo.Inst.ResultsLogHandle);

            Record.Inst.PrintMapRecord(moveWinDistRecord, FileInfo.Inst.ResultsLogHandle);

            // Completion rates for goals are reported relative to the number of lost games, not
            // all games.
            foreach (var colorGoal in player.CurrState.Board.Hud.ColorToGoalIndex) {

                // P(goal finished | loss)
                Record.Inst.PrintRecord(goalWinPrefix + ((Match3.Color)colorGoal.Key).ToString() + goalWinSuffix,
                    FileInfo.Inst.ResultsLogHandle,
                    Record.Inst.getRecord(lossRecord));

            }

            foreach (var goalIndex in player.CurrState.Board.Hud.TypeToGoalIndex) {
                Record.Inst.PrintRecord(goalWinPrefix + goalIndex.Key.ToString() + goalWinSuffix,
                    FileInfo.Inst.ResultsLogHandle,
                    Record.Inst.getRecord(lossRecord));
            }

            Record.Inst.PrintMapRecord(goalsRemainingRecord, FileInfo.Inst.ResultsLogHandle);

            Logger.Inst.Write("\n\n", FileInfo.Inst.ResultsLogHandle);

        }

        /// <summary>
        /// Builds a JSON summary of one simulated level and strat and writes it into outputPath.
        /// </summary>
        public static void PrintJson(string outputPath, 
            string zone,
            string level, 
            Strat.StratLevel stratLevel, 
            int numSims, 
            Player player, 
            string winRecord, 
            string lossRecord,
            string moveWinRecord, 
            string moveWinDistRecord, 
            string scoreWinRecord, 
            string goalsRemainingRecord) {

            //write json
            var obj = new JObject();

            obj.Add("Zone", zone);
            obj.Add("Level", level);

            obj.Add("StratLevel", stratLevel.ToString());
            obj.Add("SkillPercentile", player.SkillPercentile);
            obj.Add("Depth", player.MaxDepth);
            obj.Add("SkillNoise", player.SkillNoise);
            obj.Add("NumSims", numSims);
            obj.Add("StartMoves", player.PlayerModel.ModelBoard.Moves);

            obj.Add("WinProb", Record.Inst.getRecord(winRecord) / (double)numSims);
            // Expected moves is the summed moves over wins divided by the win count; with no wins
            // this is 0/0 in double arithmetic and yields NaN.
            obj.Add("ExpectedMoves", Record.Inst.getRecord(moveWinRecord) / (double)Record.Inst.getRecord(winRecord));

            var movesGivenWinDist = Record.Inst.getMapRecordAsJObject(moveWinDistRecord);
            obj.Add("MovesGivenWinDist", movesGivenWinDist);

            var scoreGivenWinDist = Record.Inst.getMapRecordAsJObject(scoreWinRecord);
            obj.Add("ScoreGivenWinDist", scoreGivenWinDist);

            var goalsRemainingDist = Record.Inst.getMapRecordAsJObject(goalsRemainingRecord);
            obj.Add("GoalsRemainingDist", goalsRemainingDist);

            // The file is named after the strat level, e.g. ExpertResults.json, and is overwritten
            // on each run.
            File.WriteAllText(System.IO.Path.Combine(outputPath, stratLevel.ToString() + "Results.json"), obj.ToString());

        }

        // regression simulation
        public static void RegressionMain() {

            // command line args
            var args = System.Environment.GetCommandLineArgs();

            var regressionFiles = new List<string>();

            var fileInfoFile = "FileInfo.json";

            var simFolder = "Simulation";

            // play until win
            bool playUntilWin = false;

            // play until win max moves
            int playUntilWinMaxMoves = 50;

            // With any argument beyond the program name, only -regressionFile pairs are collected
            // and other arguments are ignored; playUntilWin and its cap keep their defaults.
            if (args.Length > 1) {
                try {

                    // simulation ends up going through a lot of arguments

                    // clear reads
                    regressionFiles.Capacity = args.Length - 1;

                    // start at 1 to ignore first argument from terminal
                    for (var i = 1; i < args.Length; ++i) {
                        // A trailing -regressionFile with no value after it is skipped by the
                        // bounds check.
                        if (args[i] == "-regressionFile" && i + 1 < args.Length) {
                            regressionFiles.Add(args[++i]);
                        }
                    }

                } catch (System.Exception e) {
                    throw new System.Exception(e.Message + "\nIncorrect arguments. Usage: -regressionFile <regressionFile>");
                }

            } else {
                // Otherwise the list and settings come from the TestingRoot in the scene, and
                // debug logging is switched off.
                var testingroot = Object.FindObjectOfType<TestingRoot>();

                regressionFiles = testingroot.RegressionFiles;
                fileInfoFile = testingroot.fileInfoFile;
                playUntilWin = testingroot.PlayUntilWin;
                playUntilWinMaxMoves = testingroot.PlayUntilWinMaxMoves;

                Logger.Inst.setMode(false);
            }

            var jsonText = File.ReadAllText(Application.dataPath + "/../" + simFolder + '/' + fileInfoFile);
            var fileInfoJson = JObject.Parse(jsonText);

            FileInfo.Inst.Initialize(fileInfoJson, simFolder);

            // read all of regression files' info from JSON
            var regressionInfo = new List<RegressionInfo>(regressionFiles.Count);

            // Auto type handling is allowed only because each file passes checkTypeNames against
            // the RegressionInfo assembly first.
            var settings = new JsonSerializerSettings {
                TypeNameHandling = TypeNameHandling.Auto
            };

            // Every regression file is read and parsed before any simulation starts, so a
            // malformed file stops the run before any games are played.
            for (int i = 0; i < regressionFiles.Count; ++i) {
                jsonText = 
                    File.ReadAllText(Path.Combine(
                        Path.Combine(FileInfo.Inst.SimPath, FileInfo.Inst.RegressionFolder), 
                        regressionFiles[i]));

                var m_object = JObject.Parse(jsonText);
                checkTypeNames(m_object, typeof(RegressionInfo).Assembly);
                regressionInfo.Add(JsonConvert.DeserializeObject<RegressionInfo>(m_object.ToString(), settings));
            }

            // for each regression file
            for (int i = 0; i < regressionInfo.Count; ++i) {

                Logger.Inst.Write("Simulating with regression file: " + regressionInfo[i].Name + "\n\n", FileInfo.Inst.ResultsLogHandle);

                // for each zone
                for (int j = 0; j < regressionInfo[i].Zones.Count; ++j) {
                     var zoneInfo = regressionInfo[i].Zones[j];

                    // skip zone if marked don't simulate
                    if (!zoneInfo.Simulate) {
                        // Each Simulate flag at zone, level or strat level skips that whole
                        // subtree, logging what was skipped.
                        Logger.Inst.Write("Skipping zone: " + zoneInfo.Name + "\n\n", FileInfo.Inst.ResultsLogHandle);
                        continue;
                    }

                
                    // for each level
                    for (int k = 0; k < regressionInfo[i].Zones[j].Levels.Count; ++k)
                    {
                        var levelInfo = zoneInfo.Levels[k];

                        if (!levelInfo.Simulate) {
                            Logger.Inst.Write("Skipping zone: " + zoneInfo.Name + ", level: " + levelInfo.Name + "\n\n", FileInfo.Inst.ResultsLogHandle);
                            continue;
                        }

                        // for each strat
                        for (int l = 0; l < regressionInfo[i].Zones[j].Levels[k].Strats.Count; ++l)
                        {
                            var stratInfo = levelInfo.Strats[l];

                            if (!stratInfo.Simulate) {
                                Logger.Inst.Write("Skipping zone: " + zoneInfo.Name + ", level: " + levelInfo.Name + ", strat: " + stratInfo.Name + "\n\n", FileInfo.Inst.ResultsLogHandle);
                                continue;
                            }

                            try {

                                // The board path uses the same $Zone/Export/Level.json layout as
                                // the scene-driven single-level run; results are written to JSON
                                // for each strat.
                                Simulate(
                                    Path.Combine(Path.Combine(Path.Combine(Application.dataPath,
                                        FileInfo.Inst.BoardsPath), "$" + zoneInfo.Name), Path.Combine("Export", levelInfo.Name + ".json")),
                                    zoneInfo.Name,
                                    levelInfo.Name,
                                    stratInfo.Name,
                                    stratInfo.NumSims,
                                    playUntilWin,
                                    playUntilWinMaxMoves,
                                    writeRegressionResults: true,
                                    gemListFile: "");

                            } catch (System.Exception e) {

                                // A failure in one strat is logged to the Unity console and the
                                // results log, and the loop continues with the next strat.
                                var msg = "In zone " + zoneInfo.Name +
                                    ", level: " + levelInfo.Name +
                                    ", strat: " + stratInfo.Name +
                                    ": " + e.ToString() + " \n\n";

                                Debug.Log(msg);
                                Logger.Inst.Write("Error: " + msg, FileInfo.Inst.ResultsLogHandle);

                                // Records left by the failed run are cleared here because
                                // Simulate's own DeleteAll is skipped when it throws.
                                Record.Inst.DeleteAll();
                            }

                        }

                    }

                }

            }

            // The Logger is tidied after every regression file has been processed.
            Logger.Inst.tidyUp();

        }

        // only allow $type entries that name types of the given assembly
        private static void checkTypeNames(JContainer container, System.Reflection.Assembly assembly) {
            // Walks every property at any depth and rejects $type values that do not resolve, or
            // that resolve to a type outside the given assembly, before any deserialization
            // happens.
            foreach (var property in container.DescendantsAndSelf().OfType<JProperty>()) {
                if (property.Name != "$type") {
                    continue;
                }

                var typeName = (string)property.Value;
                var type = System.Type.GetType(typeName, false);
                if (type == null || type.Assembly != assembly) {
                    throw new JsonSerializationException("Type not allowed: " + typeName);
                }
            }
        }

        //////////// debug methods ///////////
        // state of a board file (relative to the boards folder), as MCPlayerModel loads it
        private static MCState loadDebugState(string boardFileName) {
            // Loads a board the same way MCPlayerModel does, with the same type check, but with no
            // gem list and no strategy.
            var jsonText = File.ReadAllText(Path.Combine(Path.Combine(Application.dataPath, FileInfo.Inst.BoardsPath), boardFileName));
            checkTypeNames(JObject.Parse(jsonText), typeof(BoardModel).Assembly);
            var model = JsonConvert.DeserializeObject<BoardModel>(jsonText, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto });
            return new MCState(model, Difficulty.Normal, null);
        }

        public static void FallDebug(string boardFileName, string stratFileName) {
            var state = loadDebugState(boardFileName);
            state.FallDebug();
            state.Dispose();
        }

        public static void CheckDynamicMatchesDebug(string boardFileName, string stratFilePath, string stratFileName) {
            var state = loadDebugState(boardFileName);
            state.CheckDynamicMatchesDebug();
            state.Dispose();
        }

        public static void PlayMoveDebug(string boardFileName, string stratFilePath, string stratFileName) {
            var state = loadDebugState(boardFileName);
            // Only the first valid move is played, and only when the move list is non-null; before
            // and after boards go to the game log.
            var moveList = state.FindValidMoves();
            state.logBoard("Initial Board", FileInfo.Inst.GameLogHandle, true);
            if (moveList.Moves != null) {
                state.logMove(moveList.Moves[0], "Move", FileInfo.Inst.GameLogHandle);
                state.PlayMove(moveList.Moves[0]);
            }
            state.logBoard("End Board", FileInfo.Inst.GameLogHandle, true);
            state.logHud("End Hud", FileInfo.Inst.GameLogHandle);
            // The move list is disposed before the state it was found on.
            moveList.Dispose();
            state.Dispose();
        }

        public static void FindMoveDebug(string boardFileName, string stratFileName) {
            var state = loadDebugState(boardFileName);
            var moveList = state.FindValidMoves();
            state.logBoard("Board", FileInfo.Inst.ResultsLogHandle, true);
            // A null move list is reported as zero available moves.
            Logger.Inst.DebugWrite("Num Available Moves: " + (moveList.Moves == null ? 0 : moveList.Moves.Count) + "\n", FileInfo.Inst.ResultsLogHandle);
            if (moveList.Moves != null) {
                MCState.logMoves(moveList, state.Board, 10, FileInfo.Inst.ResultsLogHandle);
            }
            moveList.Dispose();
            state.Dispose();
        }

    }

}
