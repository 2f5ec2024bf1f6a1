/*
 * Shows a modal tutorial helper: a character image with a speech bubble over a fading overlay,
 * closed by one button. Display fills in the sprite, localized text and callback and blocks other
 * UI input under the Helper key. Awake wires up the parts and plays the entry animation. Dismiss
 * reverses it, restores input, destroys the object and then runs the callback.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;
using DarkTonic.MasterAudio;

public class OnboardingHelper : MonoBehaviour {
	public Image overlay;
	public Image image;
	public Image textBubble;
	public KZText text;
	public Button button;

	public Action callback;

	void Awake() {
		overlay = transform.Find("Canvas/Overlay").GetComponent<Image>();
		image = transform.Find("Canvas/HelperImage").GetComponent<Image>();
		textBubble = transform.Find("Canvas/TextBubble").GetComponent<Image>();
		text = textBubble.transform.Find("Text").GetComponent<KZText>();
		button = transform.Find("Canvas/Button").GetComponent<Button>();
		button.onClick.AddListener(Dismiss);
		button.interactable = false;

		transform.SetParent(GameObject.Find("UIRoot").transform, false);
		GetComponentInChildren<Canvas>().worldCamera = GameManager.Instance.uiCamera;

		// The overlay colour set on the prefab is kept as the fade target before its alpha is
		// zeroed.
		Color targetOverlayColor = overlay.color;
		overlay.color = new Color(1, 1, 1, 0);

		image.transform.localScale = Vector3.zero;
		textBubble.transform.localScale = Vector3.zero;

		overlay.DOColor(targetOverlayColor, 0.3f);
		image.transform.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutBack);
		textBubble.transform.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutBack).SetDelay(0.3f);

		// The button stays disabled for one second, until both 0.3 s pops have finished.
		DOVirtual.DelayedCall(1.0f, delegate () {
			button.interactable = true;
		});

		MasterAudio.PlaySoundAndForget("ui_open", 1f, null, 0.1f);
		MasterAudio.PlaySoundAndForget("ui_bubble", 1f, null, 0.1f);
	}

	public static OnboardingHelper Display(string messageKey, OnboardingImage imageType, Action callback) {
		GameObject prefab = AssetUtils.GetGameObject("UI/OnboardingHelper");
		OnboardingHelper helper = prefab.GetComponent<OnboardingHelper>();
		// Uses the image and text fields that Awake assigns; the sprite path takes the enum's
		// numeric value, so a value of 2 gives helper_2.
		helper.image.sprite = AssetUtils.GetSprite(String.Format("UI/Sprites/helper_{0}", (int)imageType));
		helper.text.text = Localize.KZGet(messageKey, helper.text);
		helper.callback = callback;

		if (UIManager.Instance != null) {
			UIManager.Instance.DisableUIInteractions(UIInteractionDisableKey.Helper);
		}

		return helper;
	}

	public void Dismiss() {
		// Disabling the button first keeps a second click from running Dismiss again.
		button.interactable = false;

		overlay.DOColor(new Color(1, 1, 1, 0), 0.2f);

		// With the bubble under the image, it shrinks along with the image's scale tween.
		textBubble.transform.SetParent(image.transform);

		image.transform.DOScale(Vector3.zero, 0.2f).SetEase(Ease.Linear);

		MasterAudio.PlaySoundAndForget("ui_close");

		// The 0.3 s delay outlasts the 0.2 s tweens, so the object is destroyed only after they
		// end.
		DOVirtual.DelayedCall(0.3f, delegate () {
			if (UIManager.Instance != null) {
				UIManager.Instance.EnableUIInteractions(UIInteractionDisableKey.Helper);
			}
			Utils.Destroy(gameObject, 0f);
			if (callback != null) {
				callback();
			}
		});
	}
}
