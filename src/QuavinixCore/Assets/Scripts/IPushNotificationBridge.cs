/// <summary>
/// The platform's local push notifications: schedule (returns the notification id), cancel, and registration.
/// </summary>
public interface IPushNotificationBridge {

    int ScheduleLocalNotification(float delayInSeconds, string title, string message);

    void RegisterForNotifications();

    void CancelAllNotifications();

    void CancelNotifications(int notificationId);

    bool HasRegisteredForNotifications();
}
