/*
 * Schedules a list of local notifications through a push notification bridge, each near 10 a.m. a
 * given number of days ahead.
 */
using System;
using System.Collections.Generic;
using Quavinix;
using UnityEngine;

public class LocalPushNotificationModel {
    public string Title;
    public string Message;
    public int NumDaysDelayed;
}

public class PushNotificationScheduler {

    public static void ScheduleStartupNotifications(BasePlayerModel playerModel, IPushNotificationBridge argLocalPushNotificationProvider, List<LocalPushNotificationModel> argNotificationToSchedule) {
        // Cancelling first keeps repeated startup calls from stacking duplicates. It also means
        // that disabled notifications or a null model still clear any pending ones before the
        // early return.
        argLocalPushNotificationProvider.CancelAllNotifications();

        if (playerModel == null || playerModel.NotifsEnabled == false) {
            return;
        }

        for(int i = 0; i < argNotificationToSchedule.Count; ++i) {
            LocalPushNotificationModel currModel = argNotificationToSchedule[i];

            DateTime scheduledTime = Get10AmDateTimeInFuture(currModel.NumDaysDelayed);
            TimeSpan delayDuration = scheduledTime - DateTime.Now;

            argLocalPushNotificationProvider.ScheduleLocalNotification((float)delayDuration.TotalSeconds, currModel.Title, currModel.Message);
        }
    }

    /// <summary>
    /// Shifts only the hour and keeps minutes and seconds. At 14:37 with a one-day delay, hour 14
    /// gives -4 hours, so the result is 10:37 the next day. With zero days, from 11:00 on the time
    /// is already past and the delay passed to the bridge is negative.
    /// </summary>
    private static DateTime Get10AmDateTimeInFuture(int numDaysInFuture) {
        DateTime dateNow = DateTime.Now + TimeSpan.FromDays(numDaysInFuture);
        int numHoursUntil10AM = 10 - dateNow.Hour;
        DateTime scheduledTime = dateNow.AddHours(numHoursUntil10AM);

        return scheduledTime;
    }
}
