// Stand-in for Firebase Analytics (Firebase.Analytics): the calls are logged.
using UnityEngine;

namespace Firebase.Analytics {
    public static class FirebaseAnalytics {
        public static void SetAnalyticsCollectionEnabled(bool enabled) { Debug.Log("[Firebase] analytics collection " + (enabled ? "enabled" : "disabled")); }
    }
}
