/*
 * Plays the character's reaction at the end of a level. Construct takes data[0] as a bool for win
 * and data[1] as an int star count, and casting throws if either has another type. Opening the
 * dialog sets the win or lose animation, and on a win it also sets the star count and the reaction
 * text. PlayOutro and ExtraMovesPurchased fire their animation and then close the dialog by its
 * key. LifeLost only animates.
 */
using System;
using UnityEngine;
using TMPro;

namespace Quavinix.MatchThreeGame
{
    public class M3FinaleHugo : OverlayUIDialog
    {
        /// <summary>
        /// Names of animator parameters, set in the inspector. StarIntTrigger names an integer
        /// parameter, not a trigger.
        /// </summary>
        public string StarIntTrigger = string.Empty;
        public string LevelWinTrigger = string.Empty;
        public string LevelLoseTrigger = string.Empty;
        public string PlayOnTrigger = string.Empty;
        public string LoseLifeTrigger = string.Empty;
        public string OutroTrigger = string.Empty;

        public Animator HugoAnimator;
        public TextMeshPro ReactionText;

        private bool _win;
        private int _stars;
        Action _callback;

        public override void Construct(params object[] data)
        {
            _win = (bool)data[0];
            _stars = (int)data[1];
        }

        protected override void InternalShowDialog()
        {
            // With no animator assigned, opening the dialog does nothing. Star counts other than
            // 1, 2 or 3 leave the reaction text unchanged.
            if (HugoAnimator != null)
            {
                if (_win)
                {
                    HugoAnimator.SetTrigger(LevelWinTrigger);
                    HugoAnimator.SetInteger(StarIntTrigger, _stars);
                    if (_stars == 1)
                    {
                        ReactionText.text = "Nice!";
                    }
                    if (_stars == 2)
                    {
                        ReactionText.text = "Great Job!";
                    }
                    if (_stars == 3)
                    {
                        ReactionText.text = "Outstanding!";
                    }
                }
                else
                {
                    HugoAnimator.SetTrigger(LevelLoseTrigger);
                }
            }
        }

        protected override void InternalCloseDialog()
        {

        }

        public void PlayOutro()
        {
            HugoAnimator.SetTrigger(OutroTrigger);
            UIDialogManager.CloseDialog(DialogKey);
        }

        public void ExtraMovesPurchased()
        {
            HugoAnimator.SetTrigger(PlayOnTrigger);
            UIDialogManager.CloseDialog(DialogKey);
        }

        public void LifeLost()
        {
            // Unlike the other two actions, this leaves the dialog open.
            HugoAnimator.SetTrigger(LoseLifeTrigger);
        }

    }
}
