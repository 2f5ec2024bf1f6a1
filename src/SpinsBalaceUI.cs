/*
 * Shows the spin balance against its cap and the time to the next refill. It opens the spins shop
 * from the roulette's plus button when the wheel is idle or out of spins. Init sets the cap and
 * shows the player's balance. SpinsCount and NextRefill rewrite their text only when their value
 * changes.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class SpinsBalaceUI : MonoBehaviour {
	TextMeshProUGUI spinsCount;
	TextMeshProUGUI maxSpins;
	Button plusButton;
	TextMeshProUGUI spinsRefill;

	int currNextRefill = 0;
	int currSpinsCount = 0;
	int defaultMaxSpins = 0;

	void Awake() {
		spinsCount = transform.Find("Canvas/SpinsCount").GetComponent<TextMeshProUGUI>();
		maxSpins = transform.Find("Canvas/SpinsMax").GetComponent<TextMeshProUGUI>();
		spinsRefill = transform.Find("Canvas/SpinsRefill").GetComponent<TextMeshProUGUI>();
	}

	void Start() {
		// The plus button sits on the roulette UI and is found here, so ClickPlusButton needs
		// Start to have run first.
		plusButton = GameManager.Instance.roulette.rouletteUI.transform.Find("Canvas/PlusButton").GetComponent<Button>();
		plusButton.onClick.AddListener(delegate () {
			if (GameManager.Instance.roulette.state == Roulette.State.Idle || GameManager.Instance.roulette.state == Roulette.State.NoSpins) {
				UIManager.Instance.ShowSpinsShopPopup();
			}
		});
	}

	public void Init(int maxSpins) {
		// Setting -1 forces the setter to write the text even when the balance equals the old
		// value, such as 0. The cap is stored first so the comparison uses it.
		currSpinsCount = -1;
		defaultMaxSpins = maxSpins;
		this.maxSpins.text = maxSpins.ToString();
		SpinsCount = UserState.CurrentPlayer.spinsBalance;
	}

	public void AnimateSpinCount(int target) {
		// Tweens the shown count to target over one second, passing each intermediate integer
		// through the setter.
		DOTween.To(() => SpinsCount, x => SpinsCount = x, target, 1.0f);
	}

	public int SpinsCount {
		get { return currSpinsCount; }
		set {
			if (value != currSpinsCount) {
				spinsCount.text = value.ToString();
				currSpinsCount = value;

				// When the balance goes over the configured cap, the shown maximum follows it, so
				// the display never reads like 12/10; back under the cap it shows the cap again.
				if (currSpinsCount >= defaultMaxSpins) {
					maxSpins.text = currSpinsCount.ToString();
				} else {
					maxSpins.text = defaultMaxSpins.ToString();
				}
			}
		}
	}
	
	public int NextRefill {
		set {
			if (value != currNextRefill) {
				currNextRefill = value;
				if (value > -1) {
					// For example, 125 seconds gives 2 minutes and 5 seconds, shown as 02:05; any
					// negative value shows the full text.
					int minutes = value / 60;
					int seconds = (value - minutes * 60);

					string refillAmountStr = string.Format(Localize.Get("x_spins_in"), GameConfig.Instance.spinsRefillAmount);
					// Right-to-left languages put the timer before the amount.
					if (Localize.IsRTL()) {
						spinsRefill.text = string.Format("{0:00}:{1:00}", minutes, seconds) + " " + refillAmountStr;
					} else {
						spinsRefill.text = refillAmountStr + " " + string.Format("{0:00}:{1:00}", minutes, seconds);
					}
				} else {
					spinsRefill.text = Localize.Get("full");
				}
			}
		}
	}

	public void ClickPlusButton() {
		// Repeats the listener's state check and also requires a usable button, the wheel screen
		// and enabled UI input.
		if (plusButton.interactable && plusButton.gameObject.activeInHierarchy && GameManager.Instance.currentScreen == ScreenType.Wheel && UIManager.Instance.IsUIInteractionsEnabled) {
			if (GameManager.Instance.roulette.state == Roulette.State.Idle || GameManager.Instance.roulette.state == Roulette.State.NoSpins) {
				plusButton.onClick.Invoke();
			}
		}
	}
}
