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
	/// Coming back to the app reboots it, unless it is still on the boot screen or rebootOnResume
	/// was turned off before leaving.
	/// </summary>
	void OnApplicationPause(bool pauseStatus) {
		if (pauseStatus) {
			m_paused = true;
		}
		else if (m_paused) {
			m_paused = false;

			if (rebootOnResume && !IsInBootScreen) {
				Reboot();
			}
		}
	}
}
