/*
 * Decides at each session start whether a daily bonus is earned, using the session's creation time
 * and the player's saved streak. It keeps NumConsecutiveDailyBonusCheckIns and
 * LastDailyBonusRewardTimestamp on the player model and raises OnDailyBonusRewarded.
 * DailyBonusRewardCache turns that event into a pending reward, using the streak minus one as the
 * day index.
 */
using System;
using Quavinix;

public class DailyBonusTimeChecker
{
    public const double ONE_DAY_IN_SECONDS = 86400.0;
    /// <summary>
    /// Equal to 2 × 86400.
    /// </summary>
    public const double TWO_DAYS_IN_SECONDS = 172800;

    public event Action<DailyBonusTimeChecker> OnDailyBonusRewarded;
    public event Action<DailyBonusTimeChecker> OnDailyBonusExpired;

    /// <summary>
    /// Equal to the number of configured days, so the streak restarts after the last day.
    /// </summary>
    int MaxConsecutiveBonusCounter;

    /// <summary>
    /// Both defaults are replaced by the constructor arguments.
    /// </summary>
    private double minWaitTimeForReward = ONE_DAY_IN_SECONDS;

    private double maxWaitTimeForReward = TWO_DAYS_IN_SECONDS;

    public DailyBonusTimeChecker(
        double argMinRewardWaitTime,
        double argMaxRewardWaitTime,
        DailyBonusRewardModel argRewardModel)
    {
        minWaitTimeForReward = argMinRewardWaitTime;
        maxWaitTimeForReward = argMaxRewardWaitTime;

        MaxConsecutiveBonusCounter = argRewardModel.dailyRewardList.Count;

        // Runs the check on every user session start for as long as this instance lives.
        SessionEndpointModel.OnAnyUserSessionStarted += HandleOnAnyUserSessionStarted;
    }

    private void HandleOnAnyUserSessionStarted(SessionEndpointModel.Response sessionPayload)
    {
        HugoPlayerModel hugoPlayerModel = PlayerDataManager.PlayerModel as HugoPlayerModel;

        // Get current time.
        string dateTimeString = sessionPayload.created;
        // DateTime.Parse throws FormatException if the created string cannot be parsed.
        DateTime currentTimeDataPoint = DateTime.Parse(dateTimeString);

        // Check for reward and adjust counter accordingly
        CheckForRewardAndIncrementCounter(currentTimeDataPoint, hugoPlayerModel);

    }

    public int GetCurrentRewardIndex(HugoPlayerModel argHugoPlayerModel)
    {
        // Turns the streak into a zero-based day: a count of 1 gives index 0, and the new-player
        // value -1 gives -2.
        return argHugoPlayerModel.NumConsecutiveDailyBonusCheckIns - 1;
    }

    /// <summary>
    /// The branches are tried in order, and only the first match runs. A gap of no more than the
    /// minimum, or one exactly equal to the maximum, matches none, so nothing happens.
    /// </summary>
    private void CheckForRewardAndIncrementCounter(DateTime argCurrentTimestamp, HugoPlayerModel argHugoPlayerModel)
    {
        // If new player, set counter to 1, and update timestamp
        if (argHugoPlayerModel.NumConsecutiveDailyBonusCheckIns == -1)
        {
            // A new player starts on day 1 and is rewarded at once.
            ResetCounter(argCurrentTimestamp, argHugoPlayerModel);
            FireOnDailyBonusRewarded();
        }
        // Condition to check if counter reached max
        else if (argHugoPlayerModel.NumConsecutiveDailyBonusCheckIns >= MaxConsecutiveBonusCounter && ShouldRewardPlayerWithDailyBonus(argCurrentTimestamp, argHugoPlayerModel))
        {
            // At the last day, a gap inside the window wraps the streak back to 1.
            ResetCounter(argCurrentTimestamp, argHugoPlayerModel);
            FireOnDailyBonusRewarded();
        }
        // Condition to check if counter can be incremented and it's time to give out reward
        else if (ShouldRewardPlayerWithDailyBonus(argCurrentTimestamp, argHugoPlayerModel))
        {
            // Update timestamp to 1AM
            argHugoPlayerModel.LastDailyBonusRewardTimestamp = GetTimestampAt1AM(argCurrentTimestamp);

            // Example: last stamp at 01:00 on day 1 and a session at 03:00 on day 2 give 26 hours,
            // inside the window between 24 and 48 hours, so the streak grows by one.
            argHugoPlayerModel.NumConsecutiveDailyBonusCheckIns++;
            //Fire event to say the player receive reward
            FireOnDailyBonusRewarded();
        }
        // Condition to check if it's been too long since last reward, reset to 1
        else if (HasRewardExpired(argCurrentTimestamp, argHugoPlayerModel))
        {
            // A gap longer than the maximum, such as 49 hours, restarts at 1 but still grants the
            // day-1 reward.
            ResetCounter(argCurrentTimestamp, argHugoPlayerModel);
            FireOnDailyBonusRewarded();
        }
    }

    private DateTime GetTimestampAt1AM(DateTime otherTimestamp)
    {
        DateTime timestampTo1am = otherTimestamp;
        // Only the hour is moved to 1, and minutes and seconds stay. For example, 15:42 moves by
        // -14 hours to 01:42, and 00:30 moves by +1 to 01:30.
        int hourAdjustment = 1 - timestampTo1am.Hour;
        timestampTo1am = timestampTo1am.AddHours(hourAdjustment);

        return timestampTo1am;
    }

    private void ResetCounter(DateTime argCurrentTimestamp, HugoPlayerModel argHugoPlayerModel)
    {
        argHugoPlayerModel.NumConsecutiveDailyBonusCheckIns = 1;
        argHugoPlayerModel.LastDailyBonusRewardTimestamp = GetTimestampAt1AM(argCurrentTimestamp);
    }

    private bool HasRewardExpired(DateTime argCurrentTimestamp, HugoPlayerModel argHugoPlayerModel)
    {
        // Strictly greater, so a gap of exactly maxWaitTimeForReward is not expired.
        return (argCurrentTimestamp - argHugoPlayerModel.LastDailyBonusRewardTimestamp).TotalSeconds > maxWaitTimeForReward;
    }

    private bool ShouldRewardPlayerWithDailyBonus(DateTime argCurrentTimestamp, HugoPlayerModel argHugoPlayerModel)
    {
        bool shouldReward = false;

        TimeSpan Delta = argCurrentTimestamp - argHugoPlayerModel.LastDailyBonusRewardTimestamp;

        // Both bounds are exclusive.
        if(Delta.TotalSeconds > minWaitTimeForReward && Delta.TotalSeconds < maxWaitTimeForReward)
        {
            shouldReward = true;
        }

        return shouldReward;
    }

    private void FireOnDailyBonusExpired()
    {
        if (OnDailyBonusExpired != null)
        {
            OnDailyBonusExpired(this);
        }
    }
    private void FireOnDailyBonusRewarded()
    {
        if (OnDailyBonusRewarded != null)
        {
            OnDailyBonusRewarded(this);
        }
    }
}
