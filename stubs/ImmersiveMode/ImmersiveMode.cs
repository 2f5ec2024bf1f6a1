// Stand-in for the Android immersive-mode plug-in: off Android it only logs.
using UnityEngine;

public static class ImmersiveMode {
    public static void AddCurrentActivity() { Debug.Log("ImmersiveMode.AddCurrentActivity"); }
}
