/*
 * Lights up one peg of a wheel: Awake finds and hides the LitUp and Glow child sprites, Blink
 * flashes the lit sprite, and Glow fades a halo in and then out.
 */
using UnityEngine;
using Game.Common;
using DG.Tweening;
public class WheelPeg : MonoBehaviour{

	private SpriteRenderer litUpSprite;
	private SpriteRenderer glowSprite;


	private void Awake(){
		litUpSprite=transform.Find("LitUp").GetComponent<SpriteRenderer>();
		litUpSprite.gameObject.SetActive(false);

		glowSprite=transform.Find("Glow").GetComponent<SpriteRenderer>();
		glowSprite.gameObject.SetActive(false);
	}

	public void Blink(){
		litUpSprite.gameObject.SetActive(true);
		litUpSprite.color=new Color(1,1,1,0);
		// Fourteen 0.1s yoyo loops, an even count, end back at alpha 0 after 1.4s.
		litUpSprite.DOFade(1,0.1f).SetLoops(14,LoopType.Yoyo);

		Utils.DelayedCall(transform,2,()=>{
			litUpSprite.gameObject.SetActive(false);
		});
	}

	public void Glow(){
		glowSprite.gameObject.SetActive(true);
		glowSprite.color=new Color(1,1,1,0);
		glowSprite.DOFade(1,0.7f);
		// This fade-out starts at 1.7s, so the full glow holds from 0.7s until then and the sprite
		// hides at about 2.1s.
		glowSprite.DOFade(0,0.4f).SetDelay(1.7f).OnComplete(()=>{
			glowSprite.gameObject.SetActive(false);
		});
	}
}
