/*
 * Plays the super tile intro: the title and tile bounce up from zero scale, the beams spin
 * endlessly, and after 2.5 seconds every child image fades out over half a second. Half a second
 * after that, the game switches to the roulette screen, shows it, charges the tile there and
 * closes this popup.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;

public class GreedyTime : Popup 
{
	public Action OnCloseCallback;

	private void Start()
	{
		UIManager.Instance.HideOverlayUI();
	
		MasterAudio.PlaySoundAndForget("super_tile_popup");

		GameObject title = m_canvas.transform.Find("Title").gameObject;
		GameObject tile = m_canvas.transform.Find("Tile").gameObject;
		GameObject beams = m_canvas.transform.Find("Tile/Beams").gameObject;

		Vector3 originalScale = title.transform.localScale;
		title.transform.localScale = Vector3.zero;
		// The title starts 0.2 seconds after the tile so the two pop in one after the other.
		title.transform.DOScale(originalScale, 0.3f).SetEase(Ease.OutBack).SetDelay(0.2f);

		originalScale = tile.transform.localScale;
		tile.transform.localScale = Vector3.zero;
		tile.transform.DOScale(originalScale, 0.3f).SetEase(Ease.OutBack);

		// Incremental looping adds another -90 degrees each second, so the beams keep turning
		// instead of snapping back.
		beams.transform.DORotate(new Vector3(0f, 0f, -90f), 1f).SetEase(Ease.Linear).SetLoops(-1, LoopType.Incremental);

		Utils.DelayedCall(transform, 2.5f, () =>
			{
				Image[] images = transform.GetComponentsInChildren<Image>();
				for (int i = 0; i < images.Length; i++)
				{
				images[i].DOFade(0f, 0.5f);
				}
				Utils.DelayedCall(GameManager.Instance.transform, 0.5f, () => 
					{
					GameManager.Instance.GoToRoulette();
					GameManager.Instance.currentScreen = ScreenType.Wheel;
					GameManager.Instance.roulette.Show();
					GameManager.Instance.roulette.ChargeTileAfterLevelUp();
					Close();
					});
				});
	}
}
