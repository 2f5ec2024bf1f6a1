using UnityEngine;

/// <summary>
/// The island's worshipper. Each mood is a trigger of the same name on its Animator; WaveWhenIdle
/// is a bool parameter that lets the idle state wave.
/// </summary>
public class Worshipper : MonoBehaviour {
	private Animator animator;

	public bool WaveWhenIdle {
		set { Animator.SetBool("WaveWhenIdle", value); }
	}

	private Animator Animator {
		get {
			if (animator == null) {
				animator = GetComponent<Animator>();
			}
			return animator;
		}
	}

	public void Upgraded() {
		Animator.SetTrigger("Upgraded");
	}

	public void Happy() {
		Animator.SetTrigger("Happy");
	}

	public void HappyLong() {
		Animator.SetTrigger("HappyLong");
	}

	public void Sad() {
		Animator.SetTrigger("Sad");
	}
}
