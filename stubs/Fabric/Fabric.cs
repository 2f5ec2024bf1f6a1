// Stand-in for the Fabric and Crashlytics init components (Fabric.Internal): they log that crash reporting started.
using UnityEngine;

namespace Fabric.Internal {
    public class FabricInit : MonoBehaviour {
        void Awake() { Debug.Log("[Fabric] initialized"); }
    }
}

namespace Fabric.Internal.Crashlytics {
    public class CrashlyticsInit : MonoBehaviour {
        void Awake() { Debug.Log("[Crashlytics] initialized"); }
    }
}
