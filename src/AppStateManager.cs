using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// App lifecycle: a reboot starts the game over from the boot scene. WaitForReboot marks that one
/// is coming, so network retries and failure prompts hold off until the player confirms it.
/// </summary>
public class AppStateManager : Singleton<AppStateManager> {
	private const string BootSceneName = "boot";

	private bool m_waitingForReboot;
	private bool m_paused;
	private bool m_rebootOnResume = true;

	/// <summary>
	/// Turned off while the app leaves the game on purpose (an ad, the store page), so coming back
	/// from there keeps the session; on by default.
	/// </summary>
	public bool rebootOnResume {
		get { return m_rebootOnResume; }
		set { m_rebootOnResume = value; }
	}

	public bool waitingForReboot {
		get { return m_waitingForReboot; }
	}

	public bool IsInBootScreen {
		get { return SceneManager.GetActiveScene().name == BootSceneName; }
	}

	public void Init() {
		m_waitingForReboot = false;
		m_paused = false;
		m_rebootOnResume = true;
	}

	public void WaitForReboot() {
		m_waitingForReboot = true;
	}

	/// <summary>
	/// Drops every pending request, so no reply from the old session reaches the new one, and
	/// loads the boot scene.
	/// </summary>
	public void Reboot() {
		Debug.Log("AppStateManager: reboot");

		Singleton<NetworkManager>.Instance.AbortAllPendingRequests();

		m_waitingForReboot = false;
		m_paused = false;

		SceneManager.LoadScene(BootSceneName);
	}

	/// <summary>
	/// Leaving the game schedules its local notifications. Coming back to the app reboots it, unless
	/// it is still on the boot screen or rebootOnResume was turned off before leaving.
	/// </summary>
	void OnApplicationPause(bool pauseStatus) {
		if (pauseStatus) {
			m_paused = true;

			if (!IsInBootScreen) {
				ScheduleNotifications();
			}
		}
		else if (m_paused) {
			m_paused = false;

			if (rebootOnResume && !IsInBootScreen) {
				Reboot();
			}
		}
	}

	/// <summary>
	/// The spins' notification comes when the last refill fills them (only while they are below the
	/// full count); the come-back one a day later.
	/// </summary>
	private void ScheduleNotifications() {
		UserState player = UserState.CurrentPlayer;
		GameConfig config = GameConfig.Instance;
		if (player.spinsBalance < player.SpinsMax) {
			int refills = (player.SpinsMax - player.spinsBalance + config.spinsRefillAmount - 1) / config.spinsRefillAmount;
			int delay = player.spinsRefillTime - GameState.Instance.EstimatedServerTime + (refills - 1) * config.spinsRefillInterval;
			Singleton<PushNotifications>.Instance.ScheduleNotification(PushNotifications.SPINS_REFILL_ID,
				Localize.Get("spins_full_notification_title"), Localize.Get("spins_full_notification_body"), Mathf.Max(0, delay));
		}
		Singleton<PushNotifications>.Instance.ScheduleNotification(PushNotifications.COME_BACK_24H_ID,
			Localize.Get("come_back_notification_title"), Localize.Get("come_back_notification_body"), 24 * 3600);
	}
}
