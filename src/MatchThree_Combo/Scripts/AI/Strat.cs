using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Quavinix.MatchThreeGame.Monte
{
	/// <summary>
	/// Strat.
	/// </summary>
	public class Strat : DisposableObject
	{
		#region data structures

		/// <summary>
		/// Top level params for the strategy.  These are loaded
		/// from the strategy level's top level file in load.
		/// </summary>
		[Serializable]
		private struct TopLevelParams
		{
			/// <summary>
			/// How many moves to predicitvely depth, goes to floor(MaxDepth) with probability
			/// 1 - (MaxDepth - floor(MaxDepth)) and goes to floor(MaxDepth) + 1 with
			/// probability (MaxDepth - floor(MaxDepth)).
			/// </summary>
			public float MaxDepth;

			/// <summary>
			/// SkillPercentile for difficulty of strategy.  This the percentile
			/// of the move that will be used, with the moves ordered from the
			/// lowest to the highest evaluation.  It must be at least 0 and
			/// below 100 or the strategy will crash.
			/// </summary>
			public int SkillPercentile;

			/// <summary>
			/// The noise percentage the strategy uses when choosing a move.  Values are
			/// between 0 and 100.  A SkillPercentile of 50 with a SkillNoise of 20 means that
			/// the strategy will choose a percentile from 40 up to, but not including, 60.
			/// A base strategy should probably have a noise of around 0.
			/// Obviously percentile shouldn't go below 0 or above 100, otherwise the
			/// strategy will throw an exception.
			/// </summary>
			public int SkillNoise;

			/// <summary>
			/// This is an extra "hidden" parameter for move depth.  It's computed
			/// from a strategy's MaxDepth
			/// </summary>
			public int MoveMaxDepth; // floor(MaxDepth), but MaxDepth
			// can become floor(MaxDepth) with probability
			// 1 - MaxDepth + floor(MaxDepth), and floor(MaxDepth) + 1
			// with probability MaxDepth - floor(MaxDepth).

			public float ProbHigherDepth;

			/// <summary>
			/// Returns a new TopLevelParameters struct.
			/// </summary>
			/// <param name="depth">Predictive Move depth.</param>
			/// <param name="percentile">Percentile.</param>
			/// <param name="noise">Noise.</param>
			public TopLevelParams(
				int depth,
				int percentile,
				int noise)
			{
				MaxDepth = depth;
				SkillPercentile = percentile;
				SkillNoise = noise;
				MoveMaxDepth = 0;
				ProbHigherDepth = 0f;
			}
		}

		[Serializable]
		private struct BoardGoalRelationshipParams
		{
			public int InitBoardWeight;
			public int EndBoardWeight;

			/// <summary>
			/// How much the strat thinks about boardwork (and its
			/// effect on goals) at the beginning of the level.
			/// </summary>
			public BoardGoalRelationshipParams(int beginWeight,
				int endWeight)
			{
				InitBoardWeight = beginWeight;
				EndBoardWeight = endWeight;
			}
		}

		#endregion data structures

		public enum StratLevel
		{
			Random,
			Idiot,
			Awful,
			Bad,
			MediumMinus,
			Medium,
			MediumPlus,
			Good,
			GoodPlus,
			VeryGood,
			Expert,
			ExpertPlus,
			SuperExpert
		}

		/// <summary>
		/// The pool copies the model, difficulty and gem list of the given state, and load runs
		/// after it because loading reads _statePool.Model.
		/// </summary>
		public Strat(string filePath, StratLevel stratLevel, MCState state, bool playUntilWin = false)
		{
			_playUntilWin = playUntilWin;
			_statePool = new StatePool(state.Model, state.Difficulty, state.Board.GemList);
			load(filePath, stratLevel);
		}

		public float MaxDepth { get { return _topLevelParams.MaxDepth; } }

		public int SkillPercentile { get { return _topLevelParams.SkillPercentile; } }

		public int SkillNoise { get { return _topLevelParams.SkillNoise; } }

		/// <summary>
		/// The pool is cleared before it is dropped so every pooled state is disposed.
		/// </summary>
		protected override void CustomDispose()
		{
			_statePool.clearPool();
			_statePool = null;
			_colorValues.Clear();
			_colorValues = null;
			_widgetIdxCollectValueMap.Clear();
			_widgetIdxCollectValueMap = null;
			_widgetIdxTriggerValueMap.Clear();
			_widgetIdxTriggerValueMap = null;
		}

		private void load(string filePath, StratLevel stratLevel)
		{
			_stratLevel = stratLevel;
			// The level's enum name is the folder name, giving
			// SimPath/StratLevelsFolder/<level>/TopLevelStratFile, so renaming a StratLevel member
			// changes which folder is read.
			string path = Path.Combine(
							  Path.Combine(FileInfo.Inst.SimPath, FileInfo.Inst.StratLevelsFolder),
							  Path.Combine(_stratLevel.ToString(), FileInfo.Inst.TopLevelStratFile));
			JObject topLevelObj = JObject.Parse(File.ReadAllText(path));
			var settings = new JsonSerializerSettings();
			settings.TypeNameHandling = TypeNameHandling.Auto;

			_topLevelParams = JsonConvert.DeserializeObject<TopLevelParams>(topLevelObj.ToString(), settings);
			// Keeps the fractional part of MaxDepth, e.g. MaxDepth 2.3 gives 0.3, so FindMove
			// searches 3 plies about 30% of the time and 2 plies otherwise.
			_topLevelParams.ProbHigherDepth = _topLevelParams.MaxDepth - (float)Math.Floor(_topLevelParams.MaxDepth);

			path = Path.Combine(filePath, Path.Combine(FileInfo.Inst.StratDetailsFolder, FileInfo.Inst.StratDetailsFile));
			JObject obj = JObject.Parse(File.ReadAllText(path));

			// The details file must contain a "BoardGoalRelationshipParams" object, or the indexer
			// yields null and this line throws.
			_boardGoalRelationshipParams = JsonConvert.DeserializeObject<BoardGoalRelationshipParams>(obj["BoardGoalRelationshipParams"].ToString(), settings);

			// Schemes are built against the pool's model, so they share the board size the pool
			// was created with.
			_boardSchemes = _stratLoader.loadBoardSchemes(obj, filePath, _statePool.Model);
			_goalSchemes = _stratLoader.loadGoalSchemes(obj, filePath, _statePool.Model);
		}

		public void clearPool()
		{
			_statePool.clearPool();
		}

		/// <summary>
		/// A rows or cols of -1 means the model's Rows or Columns. Returns false if the file is
		/// missing, with the row arrays left null. Lines split on '\n' and tokens on single spaces
		/// or tabs, so doubled delimiters give empty tokens that int.Parse rejects; extra lines and
		/// tokens are ignored.
		/// </summary>
		private bool loadIntMatrix(out int[][] matrix, string fileName, int rows = -1, int cols = -1)
		{
			matrix = new int[rows == -1 ? _statePool.Model.Rows : rows][];

			if (File.Exists(fileName))
			{
				for (int i = 0; i < matrix.Length; i++)
				{
					matrix[i] = new int[cols == -1 ? _statePool.Model.Columns : cols];
				}
				string fileText = File.ReadAllText(fileName);
				string[] lines = fileText.Split(new char[] { '\n' });
				char[] delim = new char[] { ' ', '\t' };

				for (int i = 0; i < matrix.Length; i++)
				{
					String[] tokens = lines[i].Split(delim);
					for (int j = 0; j < matrix[i].Length; j++)
					{
						matrix[i][j] = int.Parse(tokens[j]);
					}
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Plays the move on a pooled copy so stateToPlay is never changed. The copy goes back to
		/// the pool only after evaluateState, which recurses and requests more states, so up to
		/// MoveMaxDepth states are out at once.
		/// </summary>
		private double playAndEvaluate(ValidMoveList moveList, int moveNum, MCState origState, MCState stateToPlay, int stateDepth)
		{
			var newState = _statePool.Request(stateToPlay.Board.RelicSetIdx);
			newState.CopyData(stateToPlay);
			newState.logMove(moveList.Moves[moveNum], "Predictive Move " + moveNum +
						 " At Depth " + stateDepth + " for move number: " + origState.Board.Hud.Moves.Value,
						 FileInfo.Inst.StratLogHandle);
			newState.PlayMove(moveList.Moves[moveNum]);
			newState.logHud("Predictive Hud After Move ", FileInfo.Inst.StratLogHandle);
			newState.logBoard("Predictive Board After Move Attempt " + moveNum + " At Depth " + stateDepth,
							  FileInfo.Inst.StratLogHandle, true);
			double newStateValue = evaluateState(origState, newState, stateDepth, moveList.Moves[moveNum]);
			_statePool.Return(newState);
			return newStateValue;
		}

		// selects the best move
		public int FindMove(ValidMoveList moveList, MCState state)
		{
			// Ratings and indices are parallel arrays, so Array.Sort can reorder the original move
			// indices together with their ratings.
			double[] alteredMoveRatings = new double[moveList.Moves.Count];
			int[] origIndices = new int[moveList.Moves.Count];
			// init origIndices array
			{
				for (int i = 0; i < origIndices.Length; ++i)
				{
					origIndices[i] = i;
				}
			}

			state.logBoard("Board Before Move Attempts ", FileInfo.Inst.StratLogHandle, true);
			state.logHud("Hud before Move Attempts.", FileInfo.Inst.StratLogHandle);
			Logger.Inst.DebugWrite("Num Available Moves: " +
								   moveList.Moves.Count + "\n", FileInfo.Inst.StratLogHandle);
			MCState.logMoves(moveList, state.Board, 10, FileInfo.Inst.StratLogHandle);


			// Depth is redrawn on every call. Random.value lies in [0, 1], so rand > 1 - p holds
			// with probability about p.
			if (_topLevelParams.ProbHigherDepth > 0f)
			{
				float rand = UnityEngine.Random.value;
				_topLevelParams.MoveMaxDepth = rand > (1.0f -
											   _topLevelParams.ProbHigherDepth) ?
											   (int)Math.Floor(_topLevelParams.MaxDepth) + 1 : (int)Math.Floor(_topLevelParams.MaxDepth);
			}
			else
			{
				_topLevelParams.MoveMaxDepth = (int)Math.Floor(_topLevelParams.MaxDepth);
			}

			for (int i = 0; i < moveList.Moves.Count; ++i)
			// for each available move, evaluate its worth
			{
				alteredMoveRatings[i] = playAndEvaluate(moveList, i, state, state, 1);
				// Only a win at depth 1 returns exactly WON_SIGNAL (WON_SIGNAL / 1). Deeper wins
				// are smaller and go through percentile selection. This return comes before
				// sorting, so origIndices[i] is still i.
				if (alteredMoveRatings[i] == WON_SIGNAL)
				{
					return origIndices[i];
				}
			}
			// sort moves in increasing order of value
			Array.Sort(alteredMoveRatings, origIndices);
			//  find in the appropriate percentile

			int percentile = _topLevelParams.SkillPercentile;
			if (_topLevelParams.SkillNoise != 0)
			{
				// Random.Range with int arguments excludes the maximum, e.g. percentile 50 and
				// noise 20 give 40 to 59. Odd noise loses its half unit, so 21 gives the same
				// range.
				percentile = UnityEngine.Random.Range(_topLevelParams.SkillPercentile - _topLevelParams.SkillNoise / 2,
					_topLevelParams.SkillPercentile + _topLevelParams.SkillNoise / 2);

			}

			// The percentile must be in [0, 100), and the list must be non-empty, or the lookup
			// indexes outside the array and throws.
			int actualIdx = findActualIdxStandardMethod(origIndices, percentile);
			Logger.Inst.DebugWrite("Chosen Move Index: " + actualIdx + "\n",
								   FileInfo.Inst.StratLogHandle);
			// actualIdx is an original index, so it still addresses moveList.Moves after the sort.
			state.logMove(moveList.Moves[actualIdx], "Chosen Move ", FileInfo.Inst.StratLogHandle);
			return actualIdx;
		}

		// this finds the index of the correct value acording to the
		// range method (value is the percentile * the difference
		// between the max and the min of the evaluations)
		private int findActualIdxRangeMethod(double[] moveRatings,
											 int[] indices,
											 int actualPercentile)
		{
			// function value method:
			double moveValue = actualPercentile * (moveRatings[moveRatings.Length - 1] -
															 moveRatings[0]) / 100.0;
			int valueIdx = Array.BinarySearch(moveRatings, moveValue);
			if (valueIdx < 0)
			{
				valueIdx = ~valueIdx;
			}
			if (valueIdx == moveRatings.Length)
			{
				valueIdx = moveRatings.Length - 1;
			}
			int actualIdx = indices[valueIdx];
			return actualIdx;
		}

		// simply puts the move in the actual Percentile such
		// that the actualPercentile% of moves are before it
		private int findActualIdxStandardMethod(int[] indices,
												int actualPercentile)
		{
			// actualPercentile * indices.Length is integer math before the division, e.g. 12 moves
			// at percentile 50 gives floor(600 / 100.0) = 6, the seventh lowest rated move.
			int actualIdx = indices[(int)Math.Floor(actualPercentile *
				  indices.Length / 100.0)];
			return actualIdx;
		}

		// simply evaluates state, based only on
		// its value and the value of states efter it.
		// Takes into account the number of moves left
		// until state.  Needs to be re-thought
		// once possible moves are taken into
		// account.
		private double evaluateState(MCState origState,
									 MCState newState,
									 int stateDepth,
									 ValidMove move)
		{
			// Dividing by depth ranks a win found sooner above a later one and a loss found sooner
			// below a later one. With _playUntilWin, lost states are scored by the heuristic
			// instead.
			if (newState.Won)
			{
				Logger.Inst.DebugWrite("Heuristic Value (Win): " +
									   WON_SIGNAL / stateDepth + "\n\n\n", FileInfo.Inst.StratLogHandle);
				return WON_SIGNAL / stateDepth;
			}
			else if (!_playUntilWin && newState.Lost)
			{
				Logger.Inst.DebugWrite("Heuristic Value (Loss): " +
									   LOST_SIGNAL / stateDepth + "\n\n\n", FileInfo.Inst.StratLogHandle);
				return LOST_SIGNAL / stateDepth;
			}
			// returns expected value based just on the state,
			// divided by depth, to disincentivize more moves
			double value = HeuristicValue(origState, newState, move);
			// A heuristic value of 40 at depth 2 gives 20.
			double ret = value / stateDepth;
			// ret is overkill
			// terminal state
			if (stateDepth >= _topLevelParams.MoveMaxDepth)
			{
				return ret;
			}
			// dead end (can't make moves):  should be same as terminal state
			ValidMoveList moves = newState.FindValidMoves();
			// An empty but non-null list also returns ret, since the loop below never runs.
			if (moves.Moves == null)
			{
				return ret;
			}
			// recursive call
			Logger.Inst.DebugWrite("--------------------------Begin Moves at State Depth " +
								   stateDepth + " for move number: " + origState.Board.Hud.Moves.Value +
								   "--------------\n", FileInfo.Inst.StratLogHandle);
			MCState.logMoves(moves, newState.Board, 10, FileInfo.Inst.StratLogHandle);

			// Starting from ret makes the state's own value a floor: a node scores the higher of
			// its value and its best child, so lookahead can only raise a move's score.
			double bestValue = ret;
			for (int i = 0; i < moves.Moves.Count; ++i)
			{
				double currentValue = playAndEvaluate(moves, i, origState, newState, stateDepth + 1);
				bestValue = currentValue > bestValue ? currentValue : bestValue;
			}
			Logger.Inst.DebugWrite("--------------------------End Moves at State Depth " +
								   stateDepth + " for move number: " + origState.Board.Hud.Moves.Value +
								   "--------------\n", FileInfo.Inst.StratLogHandle);
			return bestValue;
		}

		// this is the meat of the ai, it determines the importance
		// of the board vs goals at any given point
		private double HeuristicValue(MCState oldState, MCState newState, ValidMove move)
		{
			const int BIG_NUM = 99;
			// Negative remaining moves are treated as 0, so the end weight applies in full.
			double num_moves = Math.Max(newState.Board.Hud.Moves.Value, 0);

			// Blends linearly from InitBoardWeight with all moves left to EndBoardWeight with
			// none, then clamps to [0, 99]. For example, Init 80 and End 20 with 15 of 30 moves
			// left give 80*0.5 + 20*0.5 = 50.
			double boardWork = Math.Min(_boardGoalRelationshipParams.InitBoardWeight * (num_moves /
									   newState.Board.Hud.Model.Moves) +
									   _boardGoalRelationshipParams.EndBoardWeight * (1 -
									   num_moves / newState.Board.Hud.Model.Moves), BIG_NUM);
			boardWork = Math.Max(boardWork, 0);
			double boardVal = boardValue(oldState, newState, move);
			// boardWork is a percentage and the two weights always sum to 1. The cap of 99 leaves
			// goals at least 1%.
			double actualBoardVal = (boardWork / 100.0) * boardVal;

			double goalVal = goalValue(oldState, newState, move);
			double actualGoalVal = (1 - (boardWork / 100.0)) * goalVal;

			Logger.Inst.DebugWrite("Board Value: " + boardVal + ", BoardWeight: " + boardWork +
								   ", GoalValue: " + goalVal + ", Goal Weight: " + (1.0 - (boardWork / 100.0)) +
								   "\n", FileInfo.Inst.StratLogHandle);
			double retVal = actualBoardVal + actualGoalVal;
			Logger.Inst.DebugWrite("Heuristic Value: " + retVal + "\n\n\n", FileInfo.Inst.StratLogHandle);
			return retVal;
		}

		// evaluates the value of a board
		private double boardValue(MCState oldState, MCState newState, ValidMove move)
		{
			double retVal = 0;
			// Board schemes are summed with no extra weighting; any scaling must happen inside
			// each scheme.
			for (int i = 0; i < _boardSchemes.Count; ++i)
			{
				retVal += _boardSchemes[i].Evaluate(oldState, newState, move);
			}

			return retVal;
		}

		// Evaluates the value of a set of goals
		private double goalValue(MCState oldState, MCState newState, ValidMove move)
		{
			double retVal = 0;
			for (int i = 0; i < _goalSchemes.Count; ++i)
			{
				retVal += _goalSchemes[i].Evaluate(oldState, newState, move);
			}
			return retVal;
		}

		// determines if any dig in a relic is unlocked.
		// This needs to get more sophisticated once
		// the dropper stuff is implemented, I think.
		private bool relicVisible(RelicElement relic)
		{
			for (int i = 0; i < relic.Digs.Length; ++i)
			{
				if (relic.Digs[i].CurrentHP < 2)
				{
					return true;
				}
			}
			return false;
		}

		// Values
		private List<EvaluationScheme> _boardSchemes;
		private List<EvaluationScheme> _goalSchemes;

		// private fields
		private StratLoader _stratLoader = new StratLoader();
		/// <summary>
		/// Overwritten by load in the constructor.
		/// </summary>
		private StratLevel _stratLevel = StratLevel.Expert;
		private bool _playUntilWin;
		private StatePool _statePool;

		// these are really just handy variables to have at 
		// the hand that don't change much, right?
		private TopLevelParams _topLevelParams;
		private BoardGoalRelationshipParams _boardGoalRelationshipParams;

		// these derived class should probably extend strat
		// or maybe not.  Maybe these values could be 
		// chosen via "read only a subset" of the ai file
		private double WON_SIGNAL = 1000000013;
		private double LOST_SIGNAL = -1000000013;

		private Dictionary<int, double> _colorValues = new Dictionary<int, double>();
		private Dictionary<int, int> _widgetIdxCollectValueMap = new Dictionary<int, int>();
		private Dictionary<int, int> _widgetIdxTriggerValueMap = new Dictionary<int, int>();

		private Dictionary<Match3.Color, int> _bombMergeIndices = new Dictionary<Match3.Color, int>();
	}
}
