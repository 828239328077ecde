using System;
using UnityEngine;
using UnityEngine.UI;

namespace Quavinix
{
    /// <summary>
    /// Sits in the IntroLoadScene. Once the app has finished loading (OnLoadComplete) its Play button is live:
    /// pressing it raises OnPlayAction, which the app answers by starting the game.
    /// </summary>
    public class IntroSceneHandler : MonoBehaviour
    {
        public Button PlayButton;

        public event Action OnPlayAction;

        public void OnLoadComplete()
        {
            // The button is wired and shown only once loading is complete.
            PlayButton.onClick.AddListener(OnPlayClicked);
            PlayButton.gameObject.SetActive(true);
        }

        private void OnPlayClicked()
        {
            // Removed on the first click so that repeated taps raise OnPlayAction only once.
            PlayButton.onClick.RemoveListener(OnPlayClicked);

            // the funnel's step between loading the meta (00400/00500) and starting it (00700); a player who has
            // seen it is asked before a conflicting server save replaces the device's (SessionRESTFactory)
            FunnelAnalyticsManager.FireFunnelEvent(FunnelAnalyticsManager.FUNNEL_EVENT_INTRO_CLICK);

            // No subscriber means the click does nothing beyond the funnel event.
            if (OnPlayAction != null)
            {
                OnPlayAction();
            }
        }
    }
}
