// Stand-in for the local-notification plugin's NotificationManager: nothing is posted; each call is logged.
using UnityEngine;

public static class NotificationManager
{
    public static void RequestPermissions()
    {
        Debug.Log("Notifications: permission requested");
    }

    public static void ScheduleLocalNotification(string id, string title, string message, int delaySeconds)
    {
        Debug.Log(string.Format("Notifications: scheduled {0} in {1} s: {2} / {3}", id, delaySeconds, title, message));
    }

    public static void CancelAllLocalNotifications()
    {
        Debug.Log("Notifications: all cancelled");
    }
}
