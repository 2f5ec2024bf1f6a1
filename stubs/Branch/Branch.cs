// Stand-in for the Branch deep-link SDK (global namespace): every session starts without a link.
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

public static class Branch {
    public delegate void BranchCallbackWithBranchUniversalObject(BranchUniversalObject universalObject, BranchLinkProperties linkProperties, string error);

    /// <summary>Answers on the main thread with an empty universal object and link properties and no error.</summary>
    public static void initSession(BranchCallbackWithBranchUniversalObject callback) {
        Debug.Log("[Branch] initSession");
        Engine.Post(() => callback(new BranchUniversalObject(), new BranchLinkProperties(), null));
    }
}

public class BranchUniversalObject {
    public Dictionary<string, string> metadata = new Dictionary<string, string>();
    public string ToJsonString() { return JsonSerializer.Serialize(new Dictionary<string, object> { ["metadata"] = metadata }); }
}

public class BranchLinkProperties {
    public Dictionary<string, string> controlParams = new Dictionary<string, string>();
    public string ToJsonString() { return JsonSerializer.Serialize(new Dictionary<string, object> { ["control_params"] = controlParams }); }
}
