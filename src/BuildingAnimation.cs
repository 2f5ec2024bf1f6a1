/*
 * Animates a building sprite in one of two ways, chosen by animationType. Blink keeps the renderer
 * hidden and flashes it on briefly at random intervals; Fade pulses the sprite's alpha from 0 up
 * to 1 and back down. The first animation starts 2 seconds after the object is enabled.
 */
using UnityEngine;
using System;
using DG.Tweening;

public class BuildingAnimation : MonoBehaviour {
	public BuildingAnimationType animationType;
	
	private SpriteRenderer sprite;
	private float nextAnimationTime;
	private float lastAnimationTime;

	/// <summary>
	/// Sets the resting look: Blink starts hidden and Fade starts fully transparent.
	/// </summary>
	void Awake() {
		sprite = GetComponent<SpriteRenderer>();
		
		if (animationType == BuildingAnimationType.Blink) {
			sprite.GetComponent<Renderer>().enabled = false;
		}
		
		if (animationType == BuildingAnimationType.Fade) {
			sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, 0);
		}
	}

	void OnEnable () {
		nextAnimationTime = Time.time + 2.0f;
	}

	void Update () {
		if (animationType == BuildingAnimationType.Blink) {
			//blink animation
			if (Time.time > nextAnimationTime) {
				// If more than 1 second has passed since the last blink, there is a 30% chance the
				// next one comes only 0.3–0.5 seconds later.
				if (Time.time - lastAnimationTime > 1.0f && UnityEngine.Random.value < 0.3f) {
					//sometimes blink multiple times
					nextAnimationTime += UnityEngine.Random.Range(0.3f, 0.5f);
				} else {
					// The schedule advances from the previous planned time, not from now.
					nextAnimationTime += UnityEngine.Random.Range(3f, 8f);
				}
				
				lastAnimationTime = Time.time;
				
				sprite.GetComponent<Renderer>().enabled = true;
				
				// The sprite stays visible for 0.07–0.13 seconds.
				Utils.DelayedCall(transform, UnityEngine.Random.Range(0.07f, 0.13f), () => sprite.GetComponent<Renderer>().enabled = false);
			}
		}
		
		if (animationType == BuildingAnimationType.Fade) {
			//fade animation
			if (Time.time > nextAnimationTime) {
				nextAnimationTime += UnityEngine.Random.Range(3.0f, 7.0f);
				
				Color c = sprite.color;
				c.a = 0;
				sprite.color = c;
				
				// Two yoyo loops fade in over 1.2 seconds and back out over 1.2 seconds, 2.4
				// seconds in all, which is shorter than the minimum 3-second gap, so pulses never
				// overlap.
				sprite.DOFade(1.0f, 1.2f).SetEase(Ease.InOutSine).SetLoops(2, LoopType.Yoyo);
			}
		}
	}
}
