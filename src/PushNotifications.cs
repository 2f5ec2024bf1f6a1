/*
 * Manages Android local notifications and OneSignal push notifications. Init cancels and clears
 * pending notifications, then registers a callback that stores the push token once OneSignal
 * supplies it. Each time the app resumes, notifications already shown are cleared.
 * ScheduleNotification replaces any notification with the same id.
 */
using UnityEngine;
using Area730.Notifications;
using Area730;

public class PushNotifications : Singleton<PushNotifications>
{
    private string pushToken;
    /// <summary>
    /// These constants serve as notification ids, so scheduling one again replaces the earlier one.
    /// </summary>
    public static int SPINS_REFILL_ID = 1;
    public static int COME_BACK_24H_ID = 2;
    public static int RESOURCE_IS_READY = 3;

    public void Init()
    {
        CancelAll();
        ClearAll();
        
        OneSignal.IdsAvailable(IdsAvailable);

        CancelLocalNotification(COME_BACK_24H_ID);
        CancelLocalNotification(SPINS_REFILL_ID);
    }

    void OnApplicationPause(bool pauseStatus)
    {
        // Runs only on resume, since pauseStatus is false then.
        if(!pauseStatus)
        {
            ClearAll();
        }
    }

    public void ClearAll()
    {
        AndroidNotifications.clearAll();
        OneSignal.ClearOneSignalNotifications();
    }

    public void CancelAll()
    {
        AndroidNotifications.cancelAll();
    }

    public void ScheduleNotification(int id, string title, string body, int delaySeconds)
    {
        // When the player has notifications disabled, nothing is scheduled and no existing
        // notification is cancelled.
        if(!UserState.CurrentPlayer.IsGeneralNotificationsEnabled)
        {
            return;
        }

        CancelLocalNotification(id);

        NotificationBuilder builder = new NotificationBuilder(id, title, body);

        // The delay is given in milliseconds, so 60 seconds becomes 60000.
        builder.setDelay(delaySeconds * 1000)
               .setNumber(1)
               .setSmallIcon("ic_stat_onesignal_default")
               .setLargeIcon("ic_onesignal_large_icon_default")
               .setAutoCancel(true)
               ;

        AndroidNotifications.scheduleNotification(builder.build());
    }

    public void CancelLocalNotification(int id)
    {
        AndroidNotifications.cancelNotification(id);
    }

    public string GetPushToken()
    {
        // Returns null until the IdsAvailable callback has run.
        return pushToken;
    }

    void IdsAvailable(string oneSignalUserId, string pushToken)
    {
        this.pushToken = pushToken;
        print("UserID:" + oneSignalUserId);
        print("pushToken:" + pushToken);
    }
}
