// Stand-in for Area730's Android local notifications (Area730.Notifications): scheduled notifications are kept in a list and logged; none is shown.
using System.Collections.Generic;
using UnityEngine;

namespace Area730.Notifications {
    public class AndroidNotification {
        internal int id, delayMs, number;
        internal string title, body, smallIcon, largeIcon;
        internal bool autoCancel;
    }

    public class NotificationBuilder {
        readonly AndroidNotification notification;
        public NotificationBuilder(int id, string title, string body) { notification = new AndroidNotification { id = id, title = title, body = body }; }
        public NotificationBuilder setDelay(int delayMilliseconds) { notification.delayMs = delayMilliseconds; return this; }
        public NotificationBuilder setNumber(int number) { notification.number = number; return this; }
        public NotificationBuilder setSmallIcon(string iconName) { notification.smallIcon = iconName; return this; }
        public NotificationBuilder setLargeIcon(string iconName) { notification.largeIcon = iconName; return this; }
        public NotificationBuilder setAutoCancel(bool autoCancel) { notification.autoCancel = autoCancel; return this; }
        public AndroidNotification build() {
            AndroidNotification n = notification;
            return new AndroidNotification { id = n.id, delayMs = n.delayMs, number = n.number, title = n.title, body = n.body, smallIcon = n.smallIcon, largeIcon = n.largeIcon, autoCancel = n.autoCancel };
        }
    }

    public static class AndroidNotifications {
        static readonly List<AndroidNotification> scheduled = new List<AndroidNotification>();

        static AndroidNotifications() { Engine.Resetting += () => scheduled.Clear(); }

        /// <summary>
        /// This stub only stores and logs the notification, whereas Area730's plugin hands it to
        /// Android, which shows it after the delay.
        /// </summary>
        public static void scheduleNotification(AndroidNotification notification) {
            scheduled.Add(notification);
            Debug.Log("[Notifications] scheduled #" + notification.id + " in " + notification.delayMs / 1000 + " s: \"" + notification.title + "\" \"" + notification.body + "\" (" + scheduled.Count + " pending)");
        }

        public static void cancelNotification(int id) {
            int removed = scheduled.RemoveAll(n => n.id == id);
            Debug.Log("[Notifications] cancelled #" + id + (removed > 0 ? "" : " (none pending)"));
        }

        public static void cancelAll() {
            scheduled.Clear();
            Debug.Log("[Notifications] cancelled all");
        }

        /// <summary>
        /// This stub only logs, whereas the plugin removes the app's already shown notifications
        /// from Android's notification area.
        /// </summary>
        public static void clearAll() { Debug.Log("[Notifications] cleared the shown notifications (none)"); }
    }
}
