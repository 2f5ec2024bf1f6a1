// Stand-in for the AppsFlyer attribution components (global namespace): no install data here, so there is nothing to send.
using UnityEngine;

public class AppsFlyerTrackerCallbacks : MonoBehaviour {
}

public class AppsFlyerTracker : MonoBehaviour {
    public static AppsFlyerTracker instance;

    void Awake() {
        instance = this;
        Debug.Log("[AppsFlyer] tracker started");
    }

    public void SendConversionDataToServer() { Debug.Log("[AppsFlyer] no conversion data to send"); }

    public static void RestoreUserFromAppsflyer(string uid, string utoken) { Debug.Log("[AppsFlyer] restore user " + uid + " (token " + utoken + ")"); }
}
