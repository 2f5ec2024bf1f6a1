/*
 * Drives a settings panel that opens from a button at the left screen edge. Each toggle writes its
 * change to a different place: audio mute to PlayerPrefs and MasterAudio buses, notification flags
 * through NetworkManager, and the Facebook login through FacebookConnect. Open and Close animate
 * the frame out of and back into the open button, and hide or restore the roulette UI. Hide and
 * Show separately slide the open button off screen or back, and deactivate the whole object once
 * it is hidden. Every toggle listener ignores changes while the panel is closed, so code that
 * updates isOn from outside does not trigger side effects.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class Settings : MonoBehaviour
{
    [SerializeField]
    Button m_openBtn = null;
    [SerializeField]
    Button m_closeBtn = null;
    [SerializeField]
    Image m_frame = null;
    [SerializeField]
    Button m_overlayBtn = null;
    [SerializeField]
    Toggle m_musicToggle = null;
    [SerializeField]
    Toggle m_soundsToggle = null;
    [SerializeField]
    Toggle m_attackAndStealToggle = null;
    [SerializeField]
    Toggle m_spinsFullToggle = null;

    [SerializeField]
    Toggle m_fbConnectToggle = null;

    [SerializeField]
    Button m_couponCodeBtn = null;

    GroupBus m_musicBus;
    GroupBus m_fxBus;

    Vector3 m_frameOpenPos;

    public bool IsOpen
    {
        get
        {
            return m_isOpen;
        }
    }

    public bool IsVisible
    {
        get
        {
            return m_isVisible;
        }
    }

    void Awake()
    {
        var camSize = GameManager.Instance.uiCamera.pixelRect;
        // Places the open button at the camera's left edge in local units, inset by 30% of its own
        // width. The hidden position is 2 units further left.
        openButtonShowPosition = new Vector3(-camSize.width / GameManager.Instance.UIPixelsPerUnit() * 0.5f + m_openBtn.GetComponent<Image>().rectTransform.rect.width * 0.3f, m_openBtn.transform.localPosition.y);
        openButtonHidePosition = openButtonShowPosition - 2.0f * Vector3.right;
        m_openBtn.transform.localPosition = openButtonHidePosition;

        m_frameOpenPos = m_frame.transform.localPosition;
        // The frame starts at zero scale on the open button, so Open appears to grow it out of
        // that button.
        m_frame.transform.localScale = Vector3.zero;
        m_frame.transform.localPosition = openButtonShowPosition;

        m_openBtn.onClick.AddListener(Open);
        m_closeBtn.onClick.AddListener(() => Close(1.0f));
        m_overlayBtn.onClick.AddListener(() => Close(1.0f));
        // A zero-duration fade sets the overlay alpha to 0 at once, so Open can fade it in from
        // transparent.
        m_overlayBtn.GetComponent<Image>().DOFade(0.0f, 0.0f);
        m_overlayBtn.gameObject.SetActive(false);

        m_musicBus = MasterAudio.GrabBusByName("MUSIC");
        m_fxBus = MasterAudio.GrabBusByName("FX");

        // isOn is set before any listener is added, so this initial sync does not write
        // PlayerPrefs or call the mute methods.
        m_musicToggle.isOn = !m_musicBus.isMuted;
        m_musicToggle.onValueChanged.AddListener((bool state) =>
        {
            if (!m_isOpen)
            {
                return;
            }

            if(state)
            {
                PlayerPrefs.SetInt(SoundManager.IsMusicEnabledKey, 1);                
                MasterAudio.UnmuteBus("MUSIC");
            }
            else
            {
                PlayerPrefs.SetInt(SoundManager.IsMusicEnabledKey, 0);                
                MasterAudio.MuteBus("MUSIC");
            }            
        });

        m_soundsToggle.isOn = !m_fxBus.isMuted;
        m_soundsToggle.onValueChanged.AddListener((bool state) =>
        {
            if (!m_isOpen)
            {
                return;
            }

            if(state)
            {
                PlayerPrefs.SetInt(SoundManager.IsFxEnabledKey, 1);                
                MasterAudio.UnmuteBus("FX");
            }
            else
            {
                PlayerPrefs.SetInt(SoundManager.IsFxEnabledKey, 0);                
                MasterAudio.MuteBus("FX");
            }            
        });

        m_attackAndStealToggle.isOn = UserState.CurrentPlayer.IsWrathStealNotificationsEnabled;
        m_attackAndStealToggle.onValueChanged.AddListener((bool state) =>
        {
            if (!m_isOpen)
            {
                return;
            }

            // The toggle is locked until the server replies. The reply is not inspected, so the
            // toggle keeps the state the user chose either way.
            m_attackAndStealToggle.interactable = false;
            NetworkManager.Instance.SetWrathStealNotificationState(state, (response) =>
            {
                m_attackAndStealToggle.interactable = true;
            });
        });

        // This toggle shows and changes the general notification setting.
        m_spinsFullToggle.isOn = UserState.CurrentPlayer.IsGeneralNotificationsEnabled;
        m_spinsFullToggle.onValueChanged.AddListener((bool state) =>
        {
            if (!m_isOpen)
            {
                return;
            }

            m_spinsFullToggle.interactable = false;
            NetworkManager.Instance.SetGeneralNotificationState(state, (response) =>            
            {
                m_spinsFullToggle.interactable = true;
            });
        });


        m_fbConnectToggle.isOn = FB.IsLoggedIn;
        m_fbConnectToggle.onValueChanged.AddListener((bool state) =>
        {
            if (!m_isOpen)
            {
                return;
            }

            if (state)
            {
                m_fbConnectToggle.interactable = false;
                // After the login attempt, isOn is reset to the real login state. While the panel
                // is open, that assignment re-enters this listener, so a failed login turns the
                // toggle off and reaches Disconnect.
                FacebookConnect.ConnectWithCallback((bool success) =>
                {
                    m_fbConnectToggle.isOn = FB.IsLoggedIn;
                    m_fbConnectToggle.interactable = true;
                });
            }
            else
            {                
                FacebookConnect.Disconnect();
            }
        });

        m_couponCodeBtn.onClick.AddListener(() =>
        {
            // The panel closes before the coupon dialog opens, so the roulette UI is active again
            // under the dialog.
            Close();
            UIManager.Instance.ShowConsumeCouponDialog();
        });

        //Hide notifications and FB settings if Syranor on WebGL
        if(BootManager.IsSyranor && Application.platform == RuntimePlatform.WebGLPlayer)
        {
            this.transform.Find("Canvas/SettingsFrame/NotificationsSection").gameObject.SetActive(false);
            this.transform.Find("Canvas/SettingsFrame/FacebookSection").gameObject.SetActive(false);
        }

    }

    void Start()
    {
        transform.SetParent(GameObject.Find("UIRoot").transform, false);
        GetComponentInChildren<Canvas>().worldCamera = GameManager.Instance.uiCamera;
    }

    void Update()
    {
        // Catches login changes made elsewhere. It only runs while the panel is closed, so the
        // listener ignores the write and a connect still in progress is not overridden.
        if (!m_isOpen && m_fbConnectToggle.isOn != FB.IsLoggedIn)
        {
            m_fbConnectToggle.isOn = FB.IsLoggedIn;
        }

    }

    void Open()
    {
        if (m_isOpen)
        {
            return;
        }

        m_isOpen = true;
        m_openBtn.interactable = false;
        m_closeBtn.interactable = true;

        m_openBtn.GetComponent<Image>().DOFade(0.0f, 0.1f);
        m_overlayBtn.gameObject.SetActive(true);
        m_overlayBtn.GetComponent<Image>().DOFade(0.63f, 0.2f);

        // The elastic ease makes the frame overshoot and settle at its authored position and open
        // scale.
        m_frame.transform.DOScale(new Vector3(0.01f, 0.01f, 1.0f), 0.5f).SetEase(Ease.OutElastic, 0.5f, 0.5f);
        m_frame.transform.DOLocalMove(m_frameOpenPos, 0.5f).SetEase(Ease.OutElastic, 0.5f, 0.5f);

        GameManager.Instance.roulette.rouletteUI.SetActive(false);

        MasterAudio.PlaySoundAndForget("ui_open");
    }

    public void Close(float timeMultiplier = 1.0f)
    {
        if (!m_isOpen)
        {
            return;
        }

        m_isOpen = false;
        m_openBtn.interactable = true;
        m_closeBtn.interactable = false;

        // The overlay is turned off only when its fade finishes, so it keeps blocking clicks until
        // it is fully transparent.
        m_overlayBtn.GetComponent<Image>().DOFade(0.0f, 0.2f * timeMultiplier).OnComplete(() => { m_overlayBtn.gameObject.SetActive(false); });
        m_frame.transform.DOScale(Vector3.zero, 0.2f * timeMultiplier).SetEase(Ease.InSine);
        // The frame shrinks toward wherever the open button is now, which matters when Hide moves
        // that button at the same moment.
        m_frame.transform.DOLocalMove(m_openBtn.transform.localPosition, 0.2f * timeMultiplier).SetEase(Ease.InSine);
        m_openBtn.GetComponent<Image>().DOFade(1.0f, 0.2f * timeMultiplier).SetDelay(0.15f * timeMultiplier);

        GameManager.Instance.roulette.rouletteUI.SetActive(true);

        MasterAudio.PlaySoundAndForget("ui_close");
    }

    /// <summary>
    /// m_isVisible starts false, so Hide is ignored until the first Show.
    /// </summary>
    Vector3 openButtonHidePosition;
    Vector3 openButtonShowPosition;
    bool m_isVisible;
    bool m_isOpen;
    Tween m_deactivateCall;

    public void Hide()
    {
        if (!m_isVisible)
        {
            return;
        }

        m_isVisible = false;
        if (m_isOpen)
        {
            // Passing 0.5 halves every close animation to 0.1 s, and the button slide waits 0.3 s
            // so the frame has shrunk first.
            Close(0.5f);
            m_openBtn.transform.DOLocalMove(openButtonHidePosition, 0.3f).SetDelay(0.3f);
        }
        else
        {
            m_openBtn.transform.DOLocalMove(openButtonHidePosition, 0.3f);
        }

        // Deactivated after 0.4 seconds, when the closed-panel slide is done; the open-panel
        // slide, delayed 0.3, is cut short by this. A Show before then cancels it.
        m_deactivateCall = DOVirtual.DelayedCall(0.4f, () => { gameObject.SetActive(false); });
    }

    public void Show()
    {
        if (m_isVisible)
        {
            return;
        }

        m_isVisible = true;
        // Cancels a deactivation left by a recent Hide, so the object stays active after being
        // shown again.
        Utils.DestroyTween(m_deactivateCall);
        gameObject.SetActive(true);
        m_openBtn.transform.DOLocalMove(openButtonShowPosition, 0.7f).SetEase(Ease.OutCubic);
    }
}
