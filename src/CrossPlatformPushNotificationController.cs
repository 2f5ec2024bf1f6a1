using UnityEngine;

/// <summary>
/// Push notification registration shared by the platforms. Push itself goes through OneSignal
/// (PushNotifications), which registers on its own, so there is nothing more to register here.
/// </summary>
public class CrossPlatformPushNotificationController : MonoBehaviour {

	public void Init() {
		Debug.Log("CrossPlatformPushNotificationController: nothing to register, push is handled by PushNotifications");
	}
}
