/*
 * Keeps a set of child sprite objects, indexed by name in Awake, and shows one at a time through
 * the static Switch, which forwards to the last instance that ran Awake. A switch either snaps
 * when duration is 0 or crossfades with DOTween: the chosen sprite fades in from transparent, and
 * every other sprite fades out and is deactivated when its fade ends. Switch fails until Awake has
 * set the instance.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

public class Background : MonoBehaviour {

    string currBackground;

    Dictionary<string, GameObject> backgrounds;
    static Background instance;

    void Awake() {
        instance = this;
        backgrounds = new Dictionary<string, GameObject>();
        foreach (Transform background in transform) {
            backgrounds[background.name] = background.gameObject;
        }
        // The starting name is only recorded here and no child is activated, so Switch("Default")
        // returns at once and leaves the children as they are in the scene.
        currBackground = "Default";
    }

    public static void Switch(string name, float duration = 0f) {
        instance.SwitchImpl(name, duration);
    }

    void SwitchImpl(string name, float duration) {
        // Asking again for the current background returns early, so a fade already running toward
        // it is not restarted.
        if (name == currBackground) {
            return;
        }
        else {
            currBackground = name;
        }
        foreach (var key in backgrounds.Keys) {
            var sprite = backgrounds[key].GetComponent<SpriteRenderer>();
            // A fade from an earlier switch still running is stopped, so its end does not undo this one.
            sprite.DOKill();
            if (key == name) {
                sprite.gameObject.SetActive(true);
                if (duration == 0) {
                    sprite.color = Color.white;
                }
                else {
                    sprite.color = new Color(1, 1, 1, 0);
                    sprite.DOColor(Color.white, duration).SetEase(Ease.OutCubic);
                }
            }
            else {
                if (duration == 0) {
                    sprite.gameObject.SetActive(false);
                }
                else {
                    var currSprite = sprite;
                    sprite.DOColor(new Color(1, 1, 1, 0), duration).SetEase(Ease.OutSine).OnComplete(() => currSprite.gameObject.SetActive(false));
                }
            }
        }
    }

}
