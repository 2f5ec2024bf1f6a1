/*
 * Shows the current island's zone upgrades as a grid of IslandShopItem tiles on a panel that
 * slides between three local Y stops: hidden, shown as a tab, and open. Init builds the grid; Show
 * and Hide move between hidden and shown; Open and Close move between shown and open. The button
 * and Update let the user tap or drag between shown and open. A badge counts the upgrades the
 * player can afford now. Most moves call ClearTweens first. Open and Close also block UI
 * interaction until their slide ends and move the map along with the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using DarkTonic.MasterAudio;
using System;

public class IslandShop : MonoBehaviour
{
    /// <summary>
    /// True from Show until Hide; m_isOpen is true only while expanded, and Hide clears both.
    /// </summary>
    private bool m_isVisible;
    private bool m_isOpen;
    /// <summary>
    /// Pending deactivation started by Hide, kept so that Show can cancel it.
    /// </summary>
    private Tween m_deactivateCall;

    [SerializeField] private GameObject m_frame;
    [SerializeField] private Image m_badge;
    [SerializeField] private KZText m_badgeText;
    [SerializeField] private RouletteUIButton m_btn;

    private string m_islandName;
    
    /// <summary>
    /// Grid layout in local units: column i sits at offsetLeft + i * offsetX and zone row r at
    /// offsetTop + r * offsetY, so i = 2, r = 2 lands at (-1, -156).
    /// </summary>
    private float offsetLeft = -385;
    private float offsetTop = 464;
    private float offsetX = 192;
    private float offsetY = -310;

    /// <summary>
    /// Local Y stops for hidden, shown and open; Awake assigns the same values again.
    /// </summary>
    private float m_hidePosY = -19;
    private float m_showPosY = -16.1f;
    private float m_openPosY = -3.1f;

    /// <summary>
    /// float.MaxValue means no drag is in progress; any other value is the last pointer Y in screen
    /// pixels, read by Update.
    /// </summary>
    private float mouseDownY = float.MaxValue;

    protected List<GameObject> items = new List<GameObject>();

    [SerializeField] protected List<Image> arrows = new List<Image>();

    private Dictionary<string, Sprite> m_iconAtlas = new Dictionary<string, Sprite>();

    public bool IsOpen { get { return m_isOpen; } }
    public bool IsVisible { get { return m_isVisible; } }

    /// <summary>
    /// Counts ZoneType values that are damaged or below upgrade level 5 and whose GetUpgradeCost is
    /// no more than goldBalance; a zone costing 600 with 500 gold is not counted.
    /// </summary>
    public static int AvailableItemsAmount()
    {
        IslandState state = UserState.CurrentPlayer.currIsland;

        var availableItemsCounter = 0;

        foreach (var zone in (ZoneType[])Enum.GetValues(typeof(ZoneType)))
        {
            if (state.DamagedZones.Contains(zone) || state.UpgradeLevels[zone] < 5)
            {
                if (UserState.CurrentPlayer.goldBalance >= state.GetUpgradeCost(zone))
                {
                    availableItemsCounter++;
                }
            }
        }

        return availableItemsCounter;
    }

    /// <summary>
    /// Reloads the icon dictionary only when the island changes, then always rebuilds every tile;
    /// Add throws if two atlas sprites share a name.
    /// </summary>
    public void Init(string islandName)
    {
        if (m_islandName != islandName)
        {
            m_islandName = islandName;

            m_iconAtlas.Clear();
            var iconsAtlas = AssetUtils.GetSpritesFromAtlas($"Islands/{islandName}/Sprites/ShopIcons");
            foreach (var sprite in iconsAtlas)
            {
                m_iconAtlas.Add(sprite.name, sprite);
            }
        }

        // Collects tiles the player can still act on so they can be moved later in sibling order,
        // placing them after the Purchased and Unavailable tiles under the frame.
        var priorityToTransform = new List<Transform>();

        // Destroys the previous tiles before building new ones, so Init can be called again to
        // refresh prices and states.
        ClearItems();
        for (int zoneIndx = 0; zoneIndx < GameConfig.Instance.zonesOrder.Count; zoneIndx++)
        {
            ZoneType zone = GameConfig.Instance.zonesOrder[zoneIndx];
            List<int> zonePrices = UserState.CurrentPlayer.currIslandConfig.zonePrices[zone];
            for (int i = 0; i < zonePrices.Count; i++)
            {
                IslandShopItem item = AssetUtils.GetGameObject("UI/IslandShop/IslandShopItem").GetComponent<IslandShopItem>();
                item.Init(zone, i, ItemClicked, m_islandName, m_iconAtlas);
                items.Add(item.gameObject);
                item.transform.SetParent(m_frame.transform);
                item.transform.localPosition = new Vector3(offsetLeft + i * offsetX, offsetTop + zoneIndx * offsetY, 0);
                item.transform.localScale = Vector3.one;

                if (item.ItemState != IslandShopItem.State.Purchased &&
                    item.ItemState != IslandShopItem.State.Unavailable)
                {
                    priorityToTransform.Add(item.transform);
                }
            }
        }

        foreach (var transform in priorityToTransform)
        {
            transform.SetAsLastSibling();
        }
    }

    /// <summary>
    /// Reparents under UIRoot while keeping the local transform, then points the child Canvas at
    /// the UI camera.
    /// </summary>
    private void Start()
    {
        transform.SetParent(GameObject.Find("UIRoot").transform, false);

        GetComponentInChildren<Canvas>().worldCamera = GameManager.Instance.uiCamera;
    }

    /// <summary>
    /// Closes with preventBadge set, so the badge collapses instead of fading back in.
    /// </summary>
    void ItemClicked(ZoneType zone)
    {
        Close(1.0f, true);

        // The check must come before FinishTutorialStep marks the step done. During the first
        // build, this also hides the whole panel 0.31 s later, and Hide's ClearTweens completes
        // the unfinished close slide.
        if (!TutorialManager.Instance.IsTutorialStepCompleted(TutorialStep.Build))
        {
            DOVirtual.DelayedCall(0.31f, Hide);
        }

        TutorialManager.Instance.FinishTutorialStep(TutorialStep.Build);

        GameManager.Instance.islandView.InitiateZoneUpgrade(zone);
    }

    void ClearItems()
    {
        foreach (GameObject item in items)
        {
            Utils.Destroy(item, 0.0f);
        }
        items.Clear();
    }

    /// <summary>
    /// Cancels a pending deactivation from Hide first. Without animation it snaps to the shown stop
    /// even if already visible, leaving the badge alone. With animation it returns if already
    /// visible; otherwise it slides up over 0.3 s and pops the badge in after a 0.2 s delay.
    /// </summary>
    public void Show(bool animate = true)
    {
        Utils.DestroyTween(m_deactivateCall);
        if (!animate)
        {
            m_isVisible = true;
            gameObject.SetActive(true);

            transform.localPosition = new Vector3(transform.localPosition.x, m_showPosY, transform.localPosition.z);
            SetArrows();
        }
        else
        {
            if (m_isVisible)
            {
                return;
            }

            m_isVisible = true;

            ClearTweens();

            gameObject.SetActive(true);

            transform.DOLocalMoveY(m_showPosY, 0.3f).SetEase(Ease.OutCubic);
            DisplayBadge().SetDelay(0.2f);

            SetArrows();
        }
    }

    public void Hide()
    {
        if (!m_isVisible)
        {
            return;
        }

        m_isVisible = false;
        m_isOpen = false;

        ClearTweens();

        transform.DOLocalMoveY(m_hidePosY, 0.7f).SetEase(Ease.OutCubic);
        
        SetArrows();

        // This runs 0.01 s after the 0.7 s slide. It is not bound to the transform, so ClearTweens
        // does not cancel it; a Show inside that window does.
        m_deactivateCall = DOVirtual.DelayedCall(0.71f, () => { gameObject.SetActive(false); });
    }

    /// <summary>
    /// Blocks UI interaction until the 0.7 s slide completes, raises the map to Y 9 over the same
    /// time, fades the badge out and starts the Build tutorial step.
    /// </summary>
    public void Open()
    {
        if (m_isOpen)
        {
            return;
        }

        m_isOpen = true;

        ClearTweens();

        UIManager.Instance.DisableUIInteractions(UIInteractionDisableKey.IslandShop);
        transform.DOLocalMoveY(m_openPosY, 0.7f).SetEase(Ease.OutCubic).OnComplete(() => { UIManager.Instance.EnableUIInteractions(UIInteractionDisableKey.IslandShop); });

        MapManager.Instance.transform.DOLocalMoveY(9f, 0.7f).SetEase(Ease.OutSine);

        m_badge.DOFade(0f, 0.1f);
        m_badgeText.DOFade(0f, 0.1f);
        SetArrows();

        MasterAudio.PlaySoundAndForget("ui_open");

        TutorialManager.Instance.StartTutorialStep(TutorialStep.Build);
    }

    /// <summary>
    /// timeMultiplier scales the panel slide and the badge fade but not the map's 0.5 s return;
    /// with 2.0 the slide takes 1.0 s and the badge fades in over 0.4 s after 0.2 s.
    /// </summary>
    public void Close(float timeMultiplier = 1.0f, bool preventBadge = false)
    {
        if (!m_isOpen)
        {
            return;
        }

        m_isOpen = false;

        ClearTweens();

        UIManager.Instance.DisableUIInteractions(UIInteractionDisableKey.IslandShop);
        transform.DOLocalMoveY(m_showPosY, 0.5f * timeMultiplier).SetEase(Ease.OutCubic).OnComplete(() => { UIManager.Instance.EnableUIInteractions(UIInteractionDisableKey.IslandShop); });

        MapManager.Instance.transform.DOLocalMoveY(0f, 0.5f).SetEase(Ease.OutSine);

        SetArrows();

        if (preventBadge)
            HideBadge();
        else
        {
            m_badge.DOFade(1f, 0.2f * timeMultiplier).SetDelay(0.1f * timeMultiplier);
            m_badgeText.DOFade(1f, 0.2f * timeMultiplier).SetDelay(0.1f * timeMultiplier);
        }

        MasterAudio.PlaySoundAndForget("ui_close");
    }

    /// <summary>
    /// Needs Init to have created at least one tile; four 0.3 s yoyo loops give two grow-and-shrink
    /// pulses of the first tile.
    /// </summary>
    public void StartBuildTutorial()
    {
        items[0].transform.DOScale((items[0].transform.localScale * 1.1f), 0.3f).SetLoops(4, LoopType.Yoyo);
    }

    public void SetBadge()
    {
        var count = AvailableItemsAmount();
        if (count <= 0)
        {
            m_badge.gameObject.SetActive(false);
        }
        else
        {
            m_badgeText.text = count.ToString();
            m_badge.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Completes, then kills, the tweens on the panel, badge and badge text, so a half-done slide
    /// jumps to its end and its OnComplete runs, re-enabling interaction.
    /// </summary>
    private void ClearTweens()
    {
        transform.DOKill(true);
        m_badge.DOKill(true);
        m_badgeText.DOKill(true);
    }

    /// <summary>
    /// Scale zero hides the badge while its alpha is reset to 1, so a later DisplayBadge scale-up
    /// shows it fully opaque.
    /// </summary>
    public void HideBadge()
    {
        m_badge.transform.localScale = Vector3.zero;
        m_badge.DOFade(1f, 0.0f);
        m_badgeText.DOFade(1f, 0.0f);
    }

    /// <summary>
    /// Runs only while shown and not open. The first step holds the current Y for 0.3 s, then the
    /// panel bounces 0.8 units twice and pauses 1 s, repeating every 2.5 s without end. It targets
    /// the transform, so ClearTweens stops it.
    /// </summary>
    public void HighlightShopButton()
    {
        if (m_isVisible && !m_isOpen)
        {
            float smallTime = 0.3f;
            float bigEffect = 0.8f;
            float middlePosition = transform.localPosition.y;

            DOTween.Sequence().
                Append(transform.DOLocalMoveY(middlePosition, smallTime)).
                Append(transform.DOLocalMoveY(middlePosition + bigEffect, smallTime)).
                Append(transform.DOLocalMoveY(middlePosition, smallTime)).
                Append(transform.DOLocalMoveY(middlePosition + bigEffect, smallTime)).
                Append(transform.DOLocalMoveY(middlePosition, smallTime)).
                AppendInterval(1f).
                SetTarget(transform).
                SetLoops(-1, LoopType.Restart);
        }
    }

    /// <summary>
    /// Refreshes the count, then returns the scale tweener so a caller can add a delay, as Show
    /// does. When open, the badge is made transparent and scaled at once; otherwise it grows with
    /// an elastic ease over 0.3 s.
    /// </summary>
    public Tweener DisplayBadge()
    {
        SetBadge();

        if (IsOpen)
        {
            m_badge.DOFade(0.0f, 0.0f);
            m_badgeText.DOFade(0.0f, 0.0f);
            return m_badge.transform.DOScale(100, 0.0f);
        }
        else
        {
            m_badge.DOFade(1f, 0.0f);
            m_badgeText.DOFade(1f, 0.0f);
            return m_badge.transform.DOScale(100, 0.3f).SetEase(Ease.OutElastic, 0.5f, 0.5f);
        }
    }

    /// <summary>
    /// Turns arrows 180 degrees while open; callers invoke it after changing m_isOpen.
    /// </summary>
    private void SetArrows()
    {
        foreach (var arrow in arrows)
        {
            arrow.transform.rotation = (m_isOpen) ? Quaternion.Euler(0.0f, 0.0f, 180.0f) : Quaternion.identity;
        }
    }

    /// <summary>
    /// Starts at the hidden stop. Pressing the button records the pointer Y, which starts a drag in
    /// Update.
    /// </summary>
    private void Awake()
    {
        m_hidePosY = -19;
        m_showPosY = -16.1f;
        m_openPosY = -3.1f;

        transform.localPosition = new Vector3(transform.localPosition.x, m_hidePosY, transform.localPosition.z);

        m_btn.OnMouseDownEvent += () =>
        {
            mouseDownY = Input.mousePosition.y;
        };

        m_btn.onClick.AddListener(() =>
        {
            // Toggles only when the panel rests within 0.2 of its stop, so a release far from the
            // stop does not toggle here. Open at -3.25 gives -3.1 - -3.25 = 0.15, so it closes.
            // Resetting mouseDownY stops Update from also handling the release.
            if (m_isOpen && (m_openPosY - transform.localPosition.y < 0.2f))
            {
                mouseDownY = float.MaxValue;
                Close();
            }
            else if (!m_isOpen && (transform.localPosition.y - m_showPosY < 0.2f))
            {
                mouseDownY = float.MaxValue;
                Open();
            }
        });
    }

	/// <summary>
	/// While the button is held, the panel follows the pointer at 0.01 units per pixel, clamped
	/// between the shown and open stops. From -16.1, a 150 px upward move gives -14.6.
	/// </summary>
	void Update ()
    {
        if (mouseDownY != float.MaxValue)
        {
            if (Input.GetMouseButton(0))
            {
                ClearTweens();

                var newY = transform.localPosition.y + (Input.mousePosition.y - mouseDownY) * 0.01f;

                if (newY > m_openPosY)
                {
                    newY = m_openPosY;
                }
                else if (newY < m_showPosY)
                {
                    newY = m_showPosY;
                }

                transform.localPosition = new Vector3(transform.localPosition.x, newY, transform.localPosition.z);

                mouseDownY = Input.mousePosition.y;
            }
            else
            {
                // On release, an open panel dragged below -5.6 closes and otherwise springs back.
                // A closed panel dragged above -14.1 opens and otherwise springs back to the shown
                // stop.
                mouseDownY = float.MaxValue;

                if (m_isOpen)
                {
                    if (transform.localPosition.y < -5.6)
                    {
                        Close();
                    }
                    else
                    {
                        transform.DOLocalMoveY(m_openPosY, 0.2f).SetEase(Ease.OutCubic);
                    }
                }
                else
                {
                    if (transform.localPosition.y > -14.1)
                    {
                        Open();
                    }
                    else
                    {
                        transform.DOLocalMoveY(m_showPosY, 0.2f).SetEase(Ease.OutCubic);
                    }
                }
            }
        }
    }
}
