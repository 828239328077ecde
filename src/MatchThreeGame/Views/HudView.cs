/*
 * Binds the in-game HUD to the match-3 state. It shows score, star progress, moves or time, boost
 * counts, finale coins and up to two goal counters, and it gates boost buttons on whether the
 * board is waiting for a move. Populate subscribes to change events on the HUD state and the play
 * phase and pushes the initial values. CustomDispose removes those subscriptions and disposes the
 * goal views. Phase changes drive the HUD animator's Lock, Unlock, GameOver and finale triggers
 * and update the Interactive flag that the boost handlers check. Gem goals are indexed by colour
 * and the remaining goals by type, so collection notifications can reach the right counter.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

namespace Quavinix.MatchThreeGame
{

    public class HudView : DisposableBehaviour
    {
        public Match3View Parent                { get; set; }
        public Match3GlobalModel Global         { get { return Match3Data.Global; } }
        public HudState HudState              { get { return Parent.State.Board.Hud; } }
        public BoardModel Model                 { get { return Parent.State.Model; } }

        public RectTransform HudTransform        { get; private set; }

        public HudGoalView[] Goals              { get; private set; }
        public Dictionary<int, HudGoalView> GoalByColor { get; private set; } // basic goals (collect gems, drop gems, destroy gems)
        public Dictionary<Match3.GoalType, HudGoalView> GoalByType { get; private set; } // complex goals (collect relics)

        public bool Interactive                 { get { return _isInteractive; } }

        //////////////////////////////////////////////////////////////////////////////////// HUD progress

        public Image BronzeProgress;
        public Image SilverProgress;
        public Image GoldProgress;
        public Animator BronzeStar;
        public Animator SilverStar;
        public Animator GoldStar;
        public TextMeshProUGUI ScoreText;
        //////////////////////////////////////////////////////////////////////////////////// Moves or time bar

        public GameObject MovesBar;
        public TextMeshProUGUI MovesText;

        //////////////////////////////////////////////////////////////////////////////////// Time Based Timer

        public GameObject TimeBar;
        public TextMeshProUGUI TimeText;

        public Image FinaleCoinIcon;
        public TextMeshProUGUI FinaleCoinText;
        public Animator FinaleCoinAnimator;

        public Animator Animator                { get; private set; }
        public TextMeshProUGUI LevelNumber;

        public HudGoalView HudGoal1a;

        public HudGoalView HudGoal2a;
        public HudGoalView HudGoal2b;

        public Animator BoostAnimator;

        public TextMeshProUGUI SlingshotCount;
        public TextMeshProUGUI ShuffleCount;

        public GameObject BoardButton;

        public Animator CountdownAnimator;

        public bool AtEndOfGame             { get; private set; }
        public float CoinGemScale           { get; private set; }
        public Vector3 CoinCollectionWorldPosition       { get; private set; }
        public Vector3 OneUpCollectionWorldPosition      { get; private set; }

        private bool _isInteractive = false;

        public void Populate(Match3View parent)
        {
            Parent = parent;
            name = "HudView";
            gameObject.SetActive(true);

            Animator = gameObject.GetComponent<Animator>();

            AtEndOfGame = false;

            ScoreText.text = "0";

            // The level number shown is the board's index in the global list plus one, so index 0
            // displays as "1".
            int levelNumber = Global.FindBoardIndex(Model.GUID) + 1;
            LevelNumber.text = levelNumber.ToString();

            // Each subscription made here has a matching removal in CustomDispose. Adding one here
            // means adding its removal there too.
            HudState.Score.ChangedEvent += Score_ChangedEvent;
            HudState.Stars.ChangedEvent += Stars_ChangedEvent;

            HudState.SlingshotBoosts.ChangedEvent += Slingshot_ChangedEvent;
            HudState.ShuffleBoosts.ChangedEvent += Shuffle_ChangedEvent;
            HudState.FinaleCoins.ChangedEvent += FinaleCoins_ChangedEvent;

            Parent.State.Phase.ChangedEvent += Phase_ChangedEvent;

            // Only one of the moves bar and the time bar is shown. The handler is called once
            // straight away so the text is correct before the first change event.
            if (Model.UsesTimer)
            {
                MovesBar.SetActive(false);
                TimeBar.SetActive(true);
                HudState.Time.ChangedEvent += Time_ChangedEvent;
                Time_ChangedEvent(HudState.Time.Value, 0);
            }
            else
            {
                MovesBar.SetActive(true);
                TimeBar.SetActive(false);
                HudState.Moves.ChangedEvent += Moves_ChangedEvent;
                Moves_ChangedEvent(HudState.Moves.Value, 0);
            }

            // Coin and extra-move target positions are taken once, at populate time, from the
            // current layout.
            Vector3 center = FinaleCoinIcon.GetComponent<RectTransform>().TransformPoint(Vector3.zero);
            CoinGemScale = FinaleCoinIcon.rectTransform.rect.width * Match3Data.Global.HudCoinScale;

            CoinCollectionWorldPosition = center;
            OneUpCollectionWorldPosition = MovesText.transform.TransformPoint(Vector3.zero);


            Goals = new HudGoalView[HudState.GoalCount];
            GoalByColor = new Dictionary<int, HudGoalView>();
            GoalByType = new Dictionary<Match3.GoalType, HudGoalView>();

            HudGoal1a.gameObject.SetActive(false);
            HudGoal2a.gameObject.SetActive(false);
            HudGoal2b.gameObject.SetActive(false);

            // One goal uses the single-goal slot and two goals use the paired slots. Three goals
            // only log an error and leave Goals unfilled, and any other count places no goal.
            switch (HudState.GoalCount)
            {
                case 1:
                    SetGoal(0, HudGoal1a);
                    break;
                case 2:
                    SetGoal(0, HudGoal2a);
                    SetGoal(1, HudGoal2b);
                    break;
                case 3:
                    Debug.LogError("THREE GOAL SUPPORT WAS REMOVED AS PART OF HUD REFACTOR.");
                    break;
            }
            
            BronzeProgress.fillAmount = 0;
            SilverProgress.fillAmount = 0;
            GoldProgress.fillAmount = 0;
            // Called with oldValue 0, these fill in the boost counts. If the player already holds
            // boosts, the add animation also fires.
            Slingshot_ChangedEvent(0, 0);
            Shuffle_ChangedEvent(0, 0);
            Disposed = false;

            
        }




        /// <summary>
        /// Removes the same handlers that Populate added, then disposes the goal views and drops
        /// the lookups.
        /// </summary>
        protected override void CustomDispose()
        {
            gameObject.SetActive(false);

            HudState.Score.ChangedEvent                 -= Score_ChangedEvent;
            HudState.Stars.ChangedEvent                 -= Stars_ChangedEvent;
            HudState.SlingshotBoosts.ChangedEvent       -= Slingshot_ChangedEvent;
            HudState.ShuffleBoosts.ChangedEvent         -= Shuffle_ChangedEvent;
            HudState.FinaleCoins.ChangedEvent           -= FinaleCoins_ChangedEvent;
            Parent.State.Phase.ChangedEvent             -= Phase_ChangedEvent;

            if (HudGoal1a != null)
                HudGoal1a.Dispose();

            if (HudGoal2a != null)
                HudGoal2a.Dispose();
            if (HudGoal2b != null)
                HudGoal2b.Dispose();

            foreach (HudGoalView goal in Goals)
                goal.Dispose();

            Parent = null;
            Goals = null;
            GoalByColor.Clear();
            GoalByColor = null;
            GoalByType.Clear();
            GoalByType = null;
        }





        /// <summary>
        /// Reaches only goals indexed by type, such as relic collection. Colour-keyed gem goals
        /// ignore this call.
        /// </summary>
        public void NotifyCollected(Match3.GoalType type)
        {
            if (GoalByType.ContainsKey(type))
                GoalByType[type].NotifyCollected();
        }



        public void NotifyMovesAwarded()
        {
            CountdownAnimator.SetTrigger("MovesAwarded");
        }

        public void NotifyFinaleBombAwarded()
        {
            CountdownAnimator.SetTrigger("FinaleBomb");
        }

        //////////////////////////////////////////////////////////////////////////////////// GUI WIRES

        /// 
        /// BOOSTS
        ///

        public void _slingshotPressed()
        {
            // Ignored unless the HUD is interactive, moves are not restricted and no tutorial step
            // dialog is open. With boosts in hand the slingshot starts and input locks; with none,
            // the store opens for slingshots when a dialog manager exists.
            if (!Interactive || Parent.State.AreMovesRestricted || UIDialogManager.IsDialogShowing("FTUEStepDialog"))
                return;
            if (HudState.SlingshotBoosts.Value > 0)
            {
                BoostAnimator.SetTrigger("slingshotBoost");
                Parent.State.StartSlingshotBoost();
                SetInteractive(false);
            }
            else if (BaseManager<UIDialogManager>.Instance != null)
            {
                 HugoStoreManager.Show( HugoStoreManager.Context.Slingshots, "ingame_dialog" );
            }
        }


        public void _shufflePressed()
        {
            // The same guards as the slingshot apply. A shuffle does not lock input here; instead
            // it shows the board button, and the tap on the board in _boardTapped carries out the
            // shuffle.
            if (!Interactive || Parent.State.AreMovesRestricted || UIDialogManager.IsDialogShowing("FTUEStepDialog"))
                return;
            if (HudState.ShuffleBoosts.Value > 0)
            {
                BoostAnimator.SetTrigger("shuffleBoost");
                BoardButton.SetActive(true);
                Parent.State.StartShuffleBoost();
            }
            else if (BaseManager<UIDialogManager>.Instance != null)
            {
                HugoStoreManager.Show( HugoStoreManager.Context.Shuffles, "ingame_dialog" );
            }
        }

        public void _boardTapped()
        {
            // Completes the shuffle started by _shufflePressed, hides the board button and locks
            // HUD input.
            Parent.State.ExecuteBoostShuffle();
            BoardButton.SetActive(false);
            BoostAnimator.SetTrigger("ExitBoost");
            SetInteractive(false);
        } 

        public void _cancelPowerup()
        {
            // Leaves the boost state without changing the Interactive flag.
            BoardButton.SetActive(false);
            BoostAnimator.SetTrigger("ExitBoost");
            Parent.State.CancelBoost();
        } 

        //////////////////////////////////////////////////////////////////////////////////// STATE UPDATES

        private void Score_ChangedEvent(int newValue, int oldValue)
        {
            // Bars fill in sequence, and each tier's bar covers the span from the previous
            // threshold to its own. For example, with bronze at 1000, silver at 3000 and gold at
            // 6000, a score of 2000 sets bronze to 1 and silver to (2000-1000)/(3000-1000) = 0.5.
            int curScore = HudState.Score.Value;
            ScoreText.text = curScore.ToString();

            if (curScore < HudState.Model.BronzeScore)
            {
                BronzeProgress.fillAmount = ((float)curScore / HudState.Model.BronzeScore);
            }
            else if (curScore < HudState.Model.SilverScore)
            {
                BronzeProgress.fillAmount = 1;
                // The integer difference is divided by a float denominator, so the division is
                // done in floating point.
                SilverProgress.fillAmount = ((curScore - HudState.Model.BronzeScore) / (HudState.Model.SilverScore - (float)HudState.Model.BronzeScore));
            }
            else if (curScore < HudState.Model.GoldScore)
            {
                BronzeProgress.fillAmount = 1;
                SilverProgress.fillAmount = 1;
                GoldProgress.fillAmount = ((curScore - HudState.Model.SilverScore) / (HudState.Model.GoldScore - (float)HudState.Model.SilverScore));
            }
            else if (curScore >= HudState.Model.GoldScore)
            {
                BronzeProgress.fillAmount = 1;
                SilverProgress.fillAmount = 1;
                GoldProgress.fillAmount = 1;
            }
        }

        private void Stars_ChangedEvent(int newValue, int oldValue)
        {
            // Each star count fires the fill animation of its own star only. A count of 0 or above
            // 3 does nothing.
            switch (newValue)
            {
                case 0:
                    break;
                case 1:
                    BronzeStar.GetComponent<Animator>().SetTrigger("fillComplete");
                    break;
                case 2:
                    SilverStar.GetComponent<Animator>().SetTrigger("fillComplete");
                    break;
                case 3:
                    GoldStar.GetComponent<Animator>().SetTrigger("fillComplete");
                    break;
                default:
                    break;
            }
        }

        private void Slingshot_ChangedEvent(int newValue, int oldValue)
        {
            // Reads the live boost count rather than newValue. At zero it shows an enlarged "+";
            // otherwise it shows the count and plays the add animation when the count has risen.
            if (HudState.SlingshotBoosts.Value == 0)
            {
                SlingshotCount.text = "+";
                SlingshotCount.transform.localScale = new Vector3(1.75f, 1.75f, 1);
            }
            else
            {
                SlingshotCount.SetText(HudState.SlingshotBoosts.Value.ToString());
                SlingshotCount.transform.localScale = Vector3.one;
                if (HudState.SlingshotBoosts.Value > oldValue)
                {
                    BoostAnimator.SetTrigger("addSlingshot");
                }
            }
        }

        private void Shuffle_ChangedEvent(int newValue, int oldValue)
        {
            if (HudState.ShuffleBoosts.Value == 0)
            {
                ShuffleCount.text = "+";
                ShuffleCount.transform.localScale = new Vector3(1.75f, 1.75f, 1);
            }
            else
            {
                ShuffleCount.SetText(HudState.ShuffleBoosts.Value.ToString());
                ShuffleCount.transform.localScale = Vector3.one;
                if (HudState.ShuffleBoosts.Value > oldValue)
                {
                    BoostAnimator.SetTrigger("addShuffle");
                }
            }
        }

        private void FinaleCoins_ChangedEvent(int newValue, int oldValue)
        {
            // The displayed coins include the coins the current star count is worth, on top of
            // those already collected.
            FinaleCoinText.SetText((HudState.FinaleCoins.Value + Parent.State.CalculateCoinsFromStars()).ToString());
            FinaleCoinAnimator.SetTrigger("coinsHit");
        }
            
        private void Phase_ChangedEvent(Match3State.PlayPhase newValue, Match3State.PlayPhase oldValue)
        {
            // Once out of moves, only the switch to purchased extra moves is handled. It reopens
            // the HUD and clears the end-of-game flag.
            if (oldValue == Match3State.PlayPhase.EndLoseOutOfMoves)
            {
                if (newValue == Match3State.PlayPhase.ExtraMovesPurchased)
                {
                    Animator.SetTrigger("Continue");
                    AtEndOfGame = false;
                }
            }
            else
            {
                // The HUD accepts boost input only while the board waits for a static move and the
                // game has not ended.
                bool interactive = newValue == Match3State.PlayPhase.WaitingForStaticMove && !Parent.State.Board.Hud.IsEndOfGame;
                if (newValue == Match3State.PlayPhase.ReadyForEndgame)
                {
                    SetInteractive(false);
                    Animator.SetTrigger("Unlock");
                    // Running out of moves, shuffles or time all play the same GameOver trigger.
                    switch (Parent.State.Board.Hud.State)
                    {
                        case HudState.PlayState.OutOfMoves:
                            Animator.SetTrigger("GameOver");
                            break;
                        case HudState.PlayState.OutOfShuffles:
                            Animator.SetTrigger("GameOver");
                            break;
                        case HudState.PlayState.OutOfTime:
                            Animator.SetTrigger("GameOver");
                            break;
                        default:
                            break;
                    }
                }
                else if (newValue == Match3State.PlayPhase.ShowOutroBanner)
                {
                    SetInteractive(false);
                    AtEndOfGame = true;
                    switch (Parent.State.Board.Hud.State)
                    {
                        case HudState.PlayState.OutOfMoves:
                            break;
                        case HudState.PlayState.Winner:
                            Animator.SetTrigger("Unlock");
                            // A winner sees the coin finale only on a level not beaten before.
                            if (Parent.State.PreviouslyBeaten)
                                Animator.SetTrigger("FinaleNoCoins");
                            else
                                Animator.SetTrigger("FinaleWithCoins");
                            break;
                        default:
                            break;
                    }
                }
                else if (interactive != Interactive)
                {
                    if (interactive)
                        Animator.SetTrigger("Unlock");
                    else
                        Animator.SetTrigger("Lock");

                    SetInteractive(interactive);
                }
            }

        }

        private void Time_ChangedEvent(int newValue, int oldValue)
        {
            // Seconds are shown as minutes and zero-padded seconds; for example, 125 becomes
            // "2:05".
            TimeText.text = (newValue / 60) + ":" + ((newValue % 60)).ToString("00");
        }

        private void Moves_ChangedEvent(int newValue, int oldValue)
        {
            MovesText.text = newValue.ToString();
        }


        private void SetGoal(int index, HudGoalView view)
        {
            Goals[index] = view;
            view.Populate(this, index);
            switch (view.Model.Type)
            {
                case Match3.GoalType.CollectGems:
                case Match3.GoalType.DropGems:
                case Match3.GoalType.DestroyGems:
                    // Dictionary.Add throws if two gem goals share a colour, or if two other goals
                    // share a type.
                    GoalByColor.Add(view.Color, view);
                    break;
                default:
                    GoalByType.Add(view.Model.Type, view);
                    break;
            }
        }

        private void SetInteractive( bool active )
        {
            _isInteractive = active;
        }
    }

}
