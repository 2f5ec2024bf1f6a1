// Stand-in for the OneSignal push SDK (global namespace): a stand-in player id and push token, the same for the whole process.
using System;
using UnityEngine;

public static class OneSignal {
    public delegate void IdsAvailableCallback(string playerID, string pushToken);
    static readonly string playerId = Guid.NewGuid().ToString();
    static readonly string pushToken = Guid.NewGuid().ToString("N");

    /// <summary>Answers on the main thread with the player id and the push token.</summary>
    public static void IdsAvailable(IdsAvailableCallback inIdsAvailableDelegate) {
        Debug.Log("[OneSignal] IdsAvailable");
        Engine.Post(() => inIdsAvailableDelegate(playerId, pushToken));
    }

    public static void ClearOneSignalNotifications() { Debug.Log("[OneSignal] notifications cleared"); }
}
