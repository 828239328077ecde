// Stand-in for the Simple Android Notifications plugin (Assets.SimpleAndroidNotifications): logs the local
// notifications it is asked to schedule or cancel; none is shown.
using System;
using UnityEngine;

namespace Assets.SimpleAndroidNotifications
{
    public enum NotificationIcon { Bell, Clock, Event, Heart, Message, Star }

    public static class NotificationManager
    {
        static int s_lastId;

        // the id that Cancel takes back
        public static int SendWithAppIcon(TimeSpan delay, string title, string message, Color smallIconColor, NotificationIcon smallIcon = NotificationIcon.Bell)
        {
            int id = ++s_lastId;
            Debug.Log("[NotificationManager] SendWithAppIcon #" + id + " in " + delay.TotalSeconds + " s: " + title + " - " + message + " (" + smallIcon + ")");
            return id;
        }

        public static void Cancel(int id)
        {
            Debug.Log("[NotificationManager] Cancel #" + id);
        }

        public static void CancelAll()
        {
            Debug.Log("[NotificationManager] CancelAll");
        }
    }
}
