/*
 * Tracks whether a daily bonus is waiting for the current player and which reward it is. Events
 * from DailyBonusTimeChecker set or clear the HasPendingDailyBonusToConsume flag on the player
 * model. The current day index from the checker selects an entry of
 * DailyBonusRewardModel.dailyRewardList.
 */
using System;
using Quavinix;
using UnityEngine;

public class DailyBonusRewardCache
{

    /// <summary>
    /// The event is static, so subscribers hear updates from every cache instance.
    /// </summary>
    public static event Action<DailyBonusRewardCache> OnCacheUpdated;

    DailyBonusTimeChecker rewardChecker;
    DailyBonusRewardModel rewardModel;

    public DailyBonusRewardCache(DailyBonusTimeChecker argTimeChecker, DailyBonusRewardModel argRewardModel)
    {
        rewardChecker = argTimeChecker;
        rewardModel = argRewardModel;

        rewardChecker.OnDailyBonusRewarded += HandleOnDailyBonusRewarded;
        rewardChecker.OnDailyBonusExpired += HandleOnDailyBonusExpired;
    }

    /// <summary>
    /// The HugoPlayerModel cast may produce null, and no null check is made before passing it on.
    /// </summary>
    public int GetRewardIndex()
    {
        HugoPlayerModel hugoPlayerModel = PlayerDataManager.PlayerModel as HugoPlayerModel;

        return rewardChecker.GetCurrentRewardIndex(hugoPlayerModel);
    }
    public DailyBonusReward GetReward()
    {
        DailyBonusReward reward = null;

        HugoPlayerModel hugoPlayerModel = PlayerDataManager.PlayerModel as HugoPlayerModel;
        if (hugoPlayerModel != null)
        {
            int index = rewardChecker.GetCurrentRewardIndex(hugoPlayerModel);
            // A day index outside the list, such as -1 before the first check-in, yields null.
            if (index > -1 && index < rewardModel.dailyRewardList.Count)
            {
                reward = rewardModel.dailyRewardList[index];
            }
        }
        return reward;
    }

    public bool HasRewardToDisply()
    {
        bool isReward = false;

        HugoPlayerModel hugoPlayerModel = PlayerDataManager.PlayerModel as HugoPlayerModel;
        if (hugoPlayerModel != null)
        {
            // With no HugoPlayerModel, this reports that there is no reward.
            isReward = hugoPlayerModel.HasPendingDailyBonusToConsume;
        }

        return isReward;
    }

    public void ClearReward()
    {
        HugoPlayerModel hugoPlayerModel = PlayerDataManager.PlayerModel as HugoPlayerModel;
        if (hugoPlayerModel != null)
        {
            // The cleared flag is saved locally at once, so the bonus stays consumed even without
            // a later full save.
            hugoPlayerModel.HasPendingDailyBonusToConsume = false;
            hugoPlayerModel.SaveToLocal();
        }

        FireOnCacheUpdated();
    }


    private void HandleOnDailyBonusRewarded(DailyBonusTimeChecker obj)
    {

        HugoPlayerModel hugoPlayerModel = PlayerDataManager.PlayerModel as HugoPlayerModel;
        
        int index = rewardChecker.GetCurrentRewardIndex(hugoPlayerModel);
        // The flag is set only when the index maps to a configured day, but the update event fires
        // in every case.
        if (index > -1 && index < rewardModel.dailyRewardList.Count)
        {
            hugoPlayerModel.HasPendingDailyBonusToConsume = true;
        }
        FireOnCacheUpdated();
    }

    private void HandleOnDailyBonusExpired(DailyBonusTimeChecker obj)
    {
        // Expiry reuses ClearReward, so it clears the pending flag, saves and notifies.
        ClearReward();
    }

    private void FireOnCacheUpdated()
    {
        if (OnCacheUpdated != null)
        {
            OnCacheUpdated(this);
        }
    }

}
