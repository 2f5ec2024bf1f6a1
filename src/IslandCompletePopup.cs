/*
 * Plays the island-complete celebration, then either moves the player to the next island or, on
 * the last available island, shows a closing message once. Awake hides the background and title.
 * Init chooses the path: it asks the server to move to the next world and passes the returned
 * reward to Show, or, if that request fails, shows an error whose button reboots the app. Show
 * queues timed steps on a running delay: confetti and music at 0 s, fireworks at 1.5 s, background
 * fade-in at 3.0 s, title at 3.5 s, fade-out at 6.0 s, and a final step at 7.5 s that destroys the
 * popup one second later.
 */
using System;
using Boomlagoon.JSON;
using DarkTonic.MasterAudio;
using KnightzGambit;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using DG.Tweening;

public class IslandCompletePopup : MonoBehaviour
{
    GameObject backObj;
    GameObject titleObj;

    Canvas backCanvas;

    bool isLastIsland;

    void Awake()
    {
        backCanvas = transform.Find("BackCanvas").GetComponent<Canvas>();
        backObj = backCanvas.transform.Find("Back").gameObject;
        backObj.SetActive(false);

        titleObj = transform.Find("Canvas/Title").gameObject;
        titleObj.SetActive(false);
    }

    public void Init()
    {
        isLastIsland = UserState.CurrentPlayer.isOnLastAvailableIsland();
        
        if (isLastIsland)
        {
            // PlayerPrefs.GetInt returns 0 for a missing key, so the last-island sequence plays
            // until the final step stores 1. After that, Init destroys the popup at once.
            if (PlayerPrefs.GetInt("AllDoneMessageShown") == 0)
            {
                Show(null);
            }
            else
            {
                Utils.Destroy(gameObject);
            }
        }
        else
        {
            UIManager.Instance.DisableAutomaticUIUpdates();
            Singleton<NetworkManager>.Instance.MoveToNextWorld((NetworkResponse response) =>
            {
                if (response.IsSuccessful)
                {
                    // Only the reward object is kept; Show's final step hands it to
                    // MapManager.MoveToNextIsland.
                    Show(response.ResponseData.GetObject("reward"));
                }
                else
                {
                    UIManager.Instance.EnableAutomaticUIUpdates();
                    Singleton<AppStateManager>.Instance.WaitForReboot();
                    Message.Display("error", "move_to_next_island_faild_content", "ok").AddOnMainBtnClick(Singleton<AppStateManager>.Instance.Reboot);
                }
            });
        }
    }
    
    void Show(JSONObject rewardData)
    {
        UIManager.Instance.DisableUIInteractions(UIInteractionDisableKey.IslandComplete);
        
        Singleton<ErrorHandler>.Instance.IncrementCounter(DebugInfoCounter.session_island_complete_count);
        
        backObj.SetActive(true);
        Image back = backObj.GetComponent<Image>();
        // The background's colour is saved as the tween target and the background starts at zero
        // alpha. The title likewise starts 15 units above its saved position and tweens back down
        // to it.
        Color backTargetColor = back.color;
        back.color = new Color(backTargetColor.r, backTargetColor.g, backTargetColor.b, 0);
        
        titleObj.SetActive(true);
        Transform title = titleObj.transform;
        Image titleDark = title.Find("TitleDark").GetComponent<Image>();
        Image titleLight = title.Find("TitleLight").GetComponent<Image>();
        Image titleBack = title.Find("TitleBack").GetComponent<Image>();
        Vector3 titleTargetPosition = title.localPosition;
        title.localPosition += 15 * Vector3.up;
        titleLight.color = new Color(1, 1, 1, 0);
        titleBack.color = new Color(1, 1, 1, 0);
        
        float delayOffset = 0;

        Utils.DelayedCall(transform, delayOffset, () => {
            GameObject confettiPS = AssetUtils.GetGameObject("Island/ConfettiPS");
            Utils.Destroy(confettiPS, 20.0f);

            Singleton<SoundManager>.Instance.FadeBackgroundMusic(0, 0.3f);
            MasterAudio.PlaySoundAndForget("island_complete", 1f, null, 0.3f);
        });
        
        delayOffset += 1.5f;

        Utils.DelayedCall(transform, delayOffset, () =>
        {
            for (int i = 0; i < 30; i++)
            {
                // Random.Range with int bounds excludes the upper bound, so one of four firework
                // variants, 0 to 3, is picked.
                GameObject fireworks = AssetUtils.GetGameObject(String.Format("Island/Fireworks_{0}", UnityEngine.Random.Range(0, 4)));
                fireworks.transform.parent = transform;
                fireworks.GetComponent<Renderer>().sortingLayerName = backCanvas.sortingLayerName;
                // Each firework is sorted one above the back canvas, so it draws over the darkened
                // background.
                fireworks.GetComponent<Renderer>().sortingOrder = backCanvas.sortingOrder + 1;

                // InverseLerp(0, 29, i) maps the 30 indices onto 0..1, so the bursts spread along
                // a diagonal from (-4, 0) to (4, 10), each with up to 2 units of random jitter.
                float posX = UnityEngine.Random.Range(-2.0f, 2.0f) + Mathf.Lerp(-4, 4, Mathf.InverseLerp(0, 29, i));
                float posY = UnityEngine.Random.Range(-2.0f, 2.0f) + Mathf.Lerp(0, 10, Mathf.InverseLerp(0, 29, i));
                fireworks.transform.localPosition = new Vector3(posX, posY);

                // Each burst starts at a random moment within the next 5 s.
                Utils.DelayedCall(transform, 5f * UnityEngine.Random.value, () => {
                    fireworks.GetComponent<ParticleSystem>().Play();
                });
            }
        });

        delayOffset += 1.5f;

        Utils.DelayedCall(transform, delayOffset, () =>
        {
            back.DOColor(backTargetColor, 1.0f).SetEase(Ease.Linear);
        });

        delayOffset += 0.5f;

        Utils.DelayedCall(transform, delayOffset, () =>
        {
            title.DOLocalMove(titleTargetPosition, 0.5f).SetEase(Ease.OutSine);
            titleLight.DOColor(Color.white, 1.0f).SetEase(Ease.OutSine).SetDelay(0.5f);
            titleBack.DOColor(Color.white, 0.5f).SetEase(Ease.OutSine).SetDelay(0.5f);
        });

        delayOffset += 2.5f;

        Utils.DelayedCall(transform, delayOffset, () =>
        {
            titleDark.DOColor(new Color(1,1,1,0), 0.7f);
            titleLight.DOColor(new Color(1,1,1,0), 0.7f);
            titleBack.DOColor(new Color(1,1,1,0), 0.7f);
            // The background fade waits 1 s, so it follows the 0.7 s title fade.
            back.DOColor(new Color(1, 1, 1, 0), 0.5f).SetEase(Ease.Linear).SetDelay(1);
        });

        delayOffset += 1.5f;

        Utils.DelayedCall(transform, delayOffset, () =>
        {
            if (isLastIsland)
            {
                PlayerPrefs.SetInt("AllDoneMessageShown", 1);

                // The all-done message appears only when the current island is the final entry in
                // the configured island order, not merely the last available island.
                if (UserState.CurrentPlayer.currIsland.islandName == GameConfig.Instance.islandOrder[GameConfig.Instance.islandOrder.Count - 1])
                {
                    Message.Display("all_done_title", "all_done_content", "ok").SetCloseOnMainBtnClick();
                }

                UIManager.Instance.EnableUIInteractions(UIInteractionDisableKey.IslandComplete);
                
                UIManager.Instance.navigationBar.Show();
            }
            else
            {
                MapManager.Instance.MoveToNextIsland(rewardData);
            }
            Utils.Destroy(gameObject, 1.0f);
        });
    }
}
