/*
 * Holds the heads-up state of one play session: score, stars, moves or time, booster counts,
 * finale coins and up to three goals, mostly as observable values for display. The constructor
 * maps each gem goal to its index by color and each relic or carpet goal by goal type. For a
 * carpet goal it overwrites the model's amount with the count of uncovered carpets. Gem goals are
 * counted twice: ReserveColorCollected lowers a reserved copy when gems are committed at swap
 * time, and NotifyColorCollected lowers the shown amount when they arrive. SimulationUpdate counts
 * the timer down, checks for a win, refreshes boosters and then declares a loss on zero time or
 * moves. The constructor subscribes to store purchase events, so CustomDispose must run to
 * unsubscribe.
 */
using static Quavinix.MatchThreeGame.Match3;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Quavinix.MatchThreeGame
{
	public class HudState : DisposableObject
	{
        #region Fields

        /// <summary>
        /// Goals past the third in the board model are ignored.
        /// </summary>
        private static readonly int MAX_GOALS = 3;
		public enum PlayState
		{
			Pregame,
			Running,
			Winner,
			OutOfMoves,
			OutOfTime,
			OutOfShuffles,
		}

		private float _timeLeft;

		#endregion
		
		#region Constructor

		public HudState(BoardState board)
		{
			Model = board.Model;

			State = PlayState.Pregame;
            Score = new ObservableValue<int>(0);
			Stars = new ObservableValue<int>(0);
            SlingshotBoosts = new ObservableValue<int>(0);
            ShuffleBoosts = new ObservableValue<int>(0);
            FinaleCoins = new ObservableValue<int>(0);

            // Timed levels keep Moves at zero and other levels keep Time at zero, so only one
            // counter is in play.
            Moves = new ObservableValue<int>(Model.UsesTimer ? 0 : Model.Moves);
			Time = new ObservableValue<int>(Model.UsesTimer ? Model.TimeSeconds : 0);

			// _timeLeft keeps the fractional seconds that the integer Time cannot hold.
			_timeLeft = (int)Time;

            // Goals
            GoalCount = Mathf.Min(MAX_GOALS, Model.Goals.Count); // cap of 3
			GoalAmounts = new ObservableValue<int>[GoalCount];
            ReservedGoalAmounts = new int[GoalCount];
            GoalColors = 0; // bit field for all colorGoals to contribute to

			ColorToGoalIndex = new Dictionary<int, int>();
            TypeToGoalIndex = new Dictionary<GoalType, int>();

            for (int i = 0; i < GoalCount; i++)
            {
                switch (Model.Goals[i].Type)
                {
                    case GoalType.CollectGems:
                    case GoalType.DropGems:
                    case GoalType.DestroyGems:
                        int color = (int)Match3Data.Gems[Model.Goals[i].Name].Model.Color;
                        GoalColors |= color;
                        // Dictionary.Add throws on a duplicate key, so two gem goals of one color,
                        // or two goals of one type below, stop construction.
                        ColorToGoalIndex.Add(color, i);
                        break;
                    case GoalType.CollectRelics:
                        TypeToGoalIndex.Add(Model.Goals[i].Type, i);
                        break;
                    case GoalType.Carpet:
                        TypeToGoalIndex.Add(Model.Goals[i].Type, i);
                        // The computed count is written back into the board model, so the goal
                        // amount set below starts from it.
                        Model.Goals[i].Amount = CalculateCarpetGoal(board);
                        break;
                    default:
                        break;
                }

			    GoalAmounts[i] = new ObservableValue<int>(Model.Goals[i].Amount);
                ReservedGoalAmounts[i] = GoalAmounts[i]; // Tracks amounts reserved but not collected yet.
            }

            ForceWinSet = false;
            
            // Booster counts stay at zero when the player data manager is not of this type.
            HugoPlayerDataManager dataManager = PlayerDataManager.Instance as HugoPlayerDataManager;
            if (dataManager != null)
            {
                SlingshotBoosts.Value = Convert.ToInt32(dataManager.GetPlayerModel().Amount(InventoryDataModel.InventoryItemType.Slingshot_Boost));
                ShuffleBoosts.Value = Convert.ToInt32(dataManager.GetPlayerModel().Amount(InventoryDataModel.InventoryItemType.Shuffle_Boost));
            }
            HugoStoreManager.OnAnyPurchaseFinalized += HugoStoreManager_OnAnyPurchaseFinalized;
		}
        #endregion

        #region Properties

        public BoardModel Model { get; private set; }
        public PlayState State { get; private set; }
        public ObservableValue<int> Score { get; private set; }
		public ObservableValue<int> Stars { get; private set; }
		public ObservableValue<int> Moves { get; private set; }
		public ObservableValue<int> Time { get; private set; }
        public ObservableValue<int> SlingshotBoosts { get; private set; }
        public ObservableValue<int> ShuffleBoosts { get; private set; }
        public ObservableValue<int> FinaleCoins { get; private set; }

        public int GoalCount { get; private set; }
        public ObservableValue<int>[] GoalAmounts { get; private set; }
        public int GoalColors { get; private set; }
		public Dictionary<int, int> ColorToGoalIndex { get; private set; }
        public Dictionary<GoalType, int> TypeToGoalIndex { get; private set; }
        public bool ForceWinSet { get; private set; }
        public int[] ReservedGoalAmounts { get; private set; }

        #endregion

        #region Event handlers

        /// <summary>
        /// Re-reads both booster counts from the player's inventory after any finalized purchase.
        /// </summary>
        private void HugoStoreManager_OnAnyPurchaseFinalized(StoreProductModel arg1, HugoStoreManager.StorePurchasedFinalizedResult arg2)
        {
            HugoPlayerDataManager playerDataManager = PlayerDataManager.Instance as HugoPlayerDataManager;
            SlingshotBoosts.Value = Convert.ToInt32(playerDataManager.GetPlayerModel().Amount(InventoryDataModel.InventoryItemType.Slingshot_Boost));
            ShuffleBoosts.Value = Convert.ToInt32(playerDataManager.GetPlayerModel().Amount(InventoryDataModel.InventoryItemType.Shuffle_Boost));
        }
        #endregion

        #region DisposableObject Methods

        protected override void CustomDispose()
        {
            HugoStoreManager.OnAnyPurchaseFinalized -= HugoStoreManager_OnAnyPurchaseFinalized;
            Model = null;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Expects another HudState with at least as many goals. Booster counts, finale coins and
        /// ForceWinSet are left unchanged.
        /// </summary>
        public void CopyData(HudState that)
		{
			State = that.State;
            Score.Value = that.Score.Value;
			Moves.Value = that.Moves.Value;
			Time.Value = that.Time.Value;
			Stars.Value = that.Stars.Value;
			_timeLeft = that._timeLeft;
			for (int i = 0; i < GoalAmounts.Length; i++)
			{
				GoalAmounts[i].Value = that.GoalAmounts[i].Value;
                ReservedGoalAmounts[i] = that.ReservedGoalAmounts[i];
			}
		}
		
		public bool IsRunning { get { return State == PlayState.Running; } }
		public bool IsEndOfGame { get { return State == PlayState.Winner || State == PlayState.OutOfTime || State == PlayState.OutOfMoves || State == PlayState.OutOfShuffles; } }
		public bool Won { get { return State == PlayState.Winner; } }
		public bool Lost { get { return State == PlayState.OutOfMoves || State == PlayState.OutOfTime || State == PlayState.OutOfShuffles; } }

        public bool MidGame { get { return State == PlayState.Running; } }

		public void BeginSimulation()
		{
			State = PlayState.Running;
		}
		
		/// <summary>
		/// Adds at most one star per call, because only the threshold for the current star count is
		/// tested and the score must exceed it. With bronze at 100 and silver at 200, one award
		/// taking the score from 0 to 250 gives one star, and the second star waits for the next
		/// award.
		/// </summary>
		public void AwardPoints(int points)
		{
			Score.Value += points;
			switch (Stars.Value)
			{
				case 0:
					if (Score.Value > Model.BronzeScore)
					{
						Stars.Value += 1;
					}
					break;
				case 1:
					if (Score.Value > Model.SilverScore)
					{
						Stars.Value += 1;
					}
					break;
				case 2:
					if (Score.Value > Model.GoldScore)
					{
						Stars.Value += 1;
					}
					break;
			}
		}

		public bool HasColorGoal(int color)
		{
			return ColorToGoalIndex.ContainsKey(color);
		}

		/// <summary>
		/// A gem color is accepted only while its goal still has amount left that is not yet
		/// reserved.
		/// </summary>
		public bool IsAcceptingColor(int color)
		{
			if (HasColorGoal(color))
			{
				int index = ColorToGoalIndex[color];
                return ReservedGoalAmounts[index] > 0;
			}

			return false;
		}

		// Note: this is for the reservation at the time of SwapEvent
		public void ReserveColorCollected(int color, int amount = 1)
		{
			if (HasColorGoal(color))
			{
				int index = ColorToGoalIndex[color];
				// Clamped at zero, so reserving more than remains never goes negative.
				ReservedGoalAmounts[index] = Mathf.Max(0, ReservedGoalAmounts[index] - amount);
			}
		}

        public void NotifyOutOfShuffles()
        {
            State = PlayState.OutOfShuffles;
        }

		// Note: this is for actual collections of gems!
		public void NotifyColorCollected(int color, int amount = 1)
		{
			if (HasColorGoal(color))
			{
				int index = ColorToGoalIndex[color];
				// GoalAmounts[index] converts implicitly to its int value in this subtraction.
				GoalAmounts[index].Value = Mathf.Max(0, GoalAmounts[index] - amount);
			}
		}

        public void NotifyExtraMovesCollected(int amount)
        {
            NotifyContinueGame(amount);
        }

        /// <summary>
        /// Resumes play from any end state, including a win.
        /// </summary>
        public void NotifyContinueGame(int extraMoves)
        {
            Moves.Value += extraMoves;
            State = PlayState.Running;
        }

        public bool HasGoal(GoalType goalType)
        {
            return TypeToGoalIndex.ContainsKey(goalType);
        }

        public void NotifyCollected(GoalType goalType, int amount = 1)
        {
            if (HasGoal(goalType))
            {
                int index = TypeToGoalIndex[goalType];
                GoalAmounts[index].Value = Mathf.Max(0, GoalAmounts[index] - amount);
            }
        }

        public void NotifyFinaleCoinCollected()
        {
            FinaleCoins.Value += 1;
        }
        
		/// <summary>
		/// Does nothing unless running. With 10.0 seconds left, a delta of 0.3 leaves 9.7, which
		/// floors to 9, so Time changes only when a whole-second boundary is crossed.
		/// </summary>
		public void SimulationUpdate(float timeDelta)
		{
			if (State != PlayState.Running) { return; }
			
			if (Model.UsesTimer)
			{
				_timeLeft -= timeDelta;
				int time = (int)Mathf.Floor(_timeLeft);
				time = Mathf.Max(time, 0);
				if (time != Time)
				{
					Time.Value = time;
				}
			}

            // Pre-check for won
            if (CheckForWin()) { return; }

            // Still check for boosts every frame
            HugoPlayerDataManager dataManager = PlayerDataManager.Instance as HugoPlayerDataManager;
            if (dataManager != null)
            {
                SlingshotBoosts.Value = Convert.ToInt32(dataManager.GetPlayerModel().Amount(InventoryDataModel.InventoryItemType.Slingshot_Boost));
                ShuffleBoosts.Value = Convert.ToInt32(dataManager.GetPlayerModel().Amount(InventoryDataModel.InventoryItemType.Shuffle_Boost));
            }

            // Then check for loss
            if (Model.UsesTimer)
			{
				// The loss is declared on the same update that floors the time to zero.
				if (Time == 0)
				{
					State = PlayState.OutOfTime;
					Debug.Log("HUD: LOSER - OUT OF TIME");
				}
			}
			else
			{
				if (Moves == 0)
				{
					State = PlayState.OutOfMoves;
					Debug.Log("HUD: LOSER - OUT OF MOVES");
				}
			}
		}

		/// <summary>
		/// A win needs every goal amount at zero. With no goals the loop is empty and the first
		/// running update wins.
		/// </summary>
		public bool CheckForWin()
		{
            // Sets state and returns true if win is found
			bool won = true;
			for (int i = 0; i < GoalCount; i++)
			{
				won &= GoalAmounts[i] == 0;
			}

			if (won)
			{
				State = PlayState.Winner;
				Debug.Log("HUD: WINNER");

                FinaleCoins.ChangeValue(FinaleCoins.Value);
                return true;
            }

            return false;
		}

		/// <summary>
		/// Zeroes every goal so the next SimulationUpdate reports a win, and sets score and stars
		/// directly instead of going through AwardPoints.
		/// </summary>
		public void DevOnlyForceWin()
		{
			for (int i = 0; i < GoalCount; i++)
			{
				GoalAmounts[i].Value = 0;
			}

            ForceWinSet = true;
			Score.Value = 1000;
			Stars.Value = 3;
		}

		/// <summary>
		/// Only non-timed levels lose on the next update, because timed levels check Time instead
		/// of Moves.
		/// </summary>
		public void DevOnlyForceLose()
		{
			Moves.Value = 0;
		}

		/// <summary>
		/// Counts cells holding a carpet that is not yet covered, giving the amount for a carpet
		/// goal.
		/// </summary>
		private int CalculateCarpetGoal(BoardState board)
		{
			int numCarpet = 0;
			for (int r = 0; r < board.Rows; r++)
			{
				for (int c = 0; c < board.Columns; c++)
				{
					if (board.Carpets[r, c] != null && !board.Carpets[r, c].IsCovered)
					{
						numCarpet++;
					}
				}
			}
			return numCarpet;
		}
		#endregion
	}
}
