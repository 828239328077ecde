using System;
using Quavinix;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Component to handle opening the Watch To Earn dialog
/// </summary>
public class WatchToEarnView : MonoBehaviour
{
    public Button PlayButton;
    public TextMeshProUGUI CoinRewardText;

    public void Initialize()
    {
        EnablePlayButton();

        // Show the amount of coins the player is rewarded on finishing an ad
        CoinRewardText.text = AdsManager.Instance.GetAdWatchReward().ToString();
    }

    /// <summary>
    /// The listener and the button's visibility are always switched together, so a hidden button
    /// holds no handler.
    /// </summary>
    private void EnablePlayButton()
    {
        PlayButton.onClick.AddListener(OnPlayButtonPressed);
        PlayButton.gameObject.SetActive(true);
    }

    private void DisablePlayButton()
    {
        PlayButton.onClick.RemoveListener(OnPlayButtonPressed);
        PlayButton.gameObject.SetActive(false);
    }

    public void OnPlayButtonPressed()
    {
        // The button stays hidden until OnAdComplete reports a result. Only a skipped or failed ad
        // brings it back.
        AdsManager.Instance.ShowAd(OnAdComplete);
        DisablePlayButton();
    }

    /// <summary>
    /// Handles Ad Callback, passes ad result value as an arg
    /// </summary>
    /// <param name="result">The result fo watching the video</param>
    private void OnAdComplete(AdsManager.WatchResult result)
    {
        switch (result)
        {
            // Only a fully watched ad counts toward AdsWatched, stamps the local watch time, pays
            // the reward and plays the outro.
            case AdsManager.WatchResult.Watched:
                HugoPlayerDataManager instance = PlayerDataManager.Instance as HugoPlayerDataManager;
                HugoPlayerModel model = instance.GetPlayerModel();
                model.AdsWatched += 1;
                model.AdWatchTimestamp = DateTime.Now;

                instance.AddCoins(AdsManager.Instance.GetAdWatchReward());

                Hide();
                break;
            case AdsManager.WatchResult.Skipped:
                EnablePlayButton();
                break;
            case AdsManager.WatchResult.Failed:
                EnablePlayButton();
                break;
        }
    }

    private void Refresh()
    {
        Animator animator = GetComponent<Animator>();
        if (animator)
        {
            animator.SetTrigger("Outro");
            animator.SetTrigger("Intro");
        }
    }

    private void Hide()
    {
        Animator animator = GetComponent<Animator>();
        if (animator)
        {
            animator.SetTrigger("Outro");
        }
    }
}
