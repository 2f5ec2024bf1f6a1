/*
 * One upgrade tile for a zone and upgrade index. Awake finds its child parts by fixed paths and
 * hides both price labels and every frame. Init picks an icon from the shared atlas and works out
 * a State from the zone's upgrade level, damage and the player's gold. It then turns on the frame
 * child named after that State and the matching price label, and hides the button when nothing can
 * be done. Clicks pass the zone to the callback for Available or Damaged. For the two
 * not-enough-gold states they shake the tile and may open the gold shop.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;
using DarkTonic.MasterAudio;
using DG.Tweening;

public class IslandShopItem : MonoBehaviour
{
    string m_islandName;

    Button m_button;
    Action<ZoneType> m_buttonClickCallback;
    TextMeshProUGUI m_priceActive, m_priceUnactive;
    GameObject m_framesGO;
    SpriteRenderer m_itemIcon;
    GameObject m_currentFrame;
    ZoneType m_zone;
    GameObject m_upgradeImageObject;
    private State itemState;
    /// <summary>
    /// The same dictionary object the shop fills, passed by reference.
    /// </summary>
    private Dictionary<string, Sprite> m_atlas;

    public int ItemPrice { get; private set; }

    public State ItemState
    {
        get { return itemState; }
    }

    void Awake()
    {
        m_priceActive = transform.Find("Prices/Active").GetComponent<TextMeshProUGUI>();
        m_priceActive.gameObject.SetActive(false);
        m_priceUnactive = transform.Find("Prices/Unactive").GetComponent<TextMeshProUGUI>();
        m_priceUnactive.gameObject.SetActive(false);
        m_framesGO = transform.Find("Frames").gameObject;

        foreach (Transform child in m_framesGO.transform)
        {
            child.gameObject.SetActive(false);
        }

        m_button = transform.Find("Button").GetComponent<Button>();
        m_button.onClick.AddListener(OnButtonClicked);
        m_itemIcon = transform.Find("Image").GetComponent<SpriteRenderer>();
    }

    /// <summary>
    /// With L as the zone's upgrade level, the icon is named "{zone}_{index + 1}". It is drawn
    /// through UniformColor for indices above L, or for index L on a damaged zone. Only index L - 1
    /// on a damaged zone gets the "_Damaged" suffix. A name missing from the atlas leaves the icon
    /// unchanged.
    /// </summary>
    public void Init(ZoneType zone, int upgradeIndex, Action<ZoneType> buttonClickCallback, string islandName, Dictionary<string, Sprite> atlas)
    {
        m_zone = zone;
        m_buttonClickCallback = buttonClickCallback;
        m_islandName = islandName;
        m_atlas = atlas;

        var isZoneDamaged = UserState.CurrentPlayer.currIsland.DamagedZones.Contains(zone);

        var itemCurrentUpgradeLevel = UserState.CurrentPlayer.currIsland.UpgradeLevels[zone];
        var itemPrice = UserState.CurrentPlayer.currIslandConfig.zonePrices[zone][upgradeIndex];

        var spriteName = $"{zone}_{upgradeIndex + 1}";
        var isTransparent = false;

        if (UserState.CurrentPlayer.currIsland.DamagedZones.Contains(zone) && upgradeIndex == itemCurrentUpgradeLevel)
        {
            isTransparent = true;
        }
        else if (upgradeIndex > itemCurrentUpgradeLevel)
        {
            isTransparent = true;
        }
        else if (isZoneDamaged && upgradeIndex >= itemCurrentUpgradeLevel - 1)
        {
            spriteName += "_Damaged";
        }

        if (m_atlas.ContainsKey(spriteName))
        {
            var iconSprite = m_atlas[spriteName];
            m_itemIcon.sprite = iconSprite;
        }

        m_itemIcon.GetComponent<UniformColor>().enabled = isTransparent;

        // Indices below L - 1 are owned. Index L - 1 is owned, or a repair at half price if
        // damaged, using integer division, so 301 becomes 150. Index L is the next purchase,
        // blocked while the zone is damaged. Anything higher is Unavailable.
        if (upgradeIndex < itemCurrentUpgradeLevel - 1)
        {
            itemState = State.Purchased;
        }
        else if (upgradeIndex == itemCurrentUpgradeLevel - 1)
        {
            if (isZoneDamaged)
            {
                itemPrice /= 2;
                if (IsPlayerHasEnoughGold(itemPrice))
                    itemState = State.Damaged;
                else
                    itemState = State.DamagedNotEnoughGold;
            }
            else
                itemState = State.Purchased;
        }
        else if (upgradeIndex == itemCurrentUpgradeLevel)
        {
            if (UserState.CurrentPlayer.currIsland.DamagedZones.Contains(zone))
                itemState = State.Unavailable;
            else if (!IsPlayerHasEnoughGold(itemPrice))
                itemState = State.NotEnoughGold;
            else
                itemState = State.Available;
        }
        else
        {
            itemState = State.Unavailable;
        }

        ItemPrice = itemPrice;

        // Frames needs a child named exactly after each State; a missing one makes Find return
        // null and the next call throw.
        m_currentFrame = m_framesGO.transform.Find(itemState.ToString()).gameObject;
        m_currentFrame.SetActive(true);
        m_button.targetGraphic = m_currentFrame.GetComponent<Image>();

        if (itemState != State.Purchased)
        {
            if (itemState == State.Unavailable)
            {
                this.m_priceUnactive.text = Utils.NumberToShortString(itemPrice);
                m_priceUnactive.gameObject.SetActive(true);
            }
            else
            {
                this.m_priceActive.text = Utils.NumberToShortString(itemPrice);
                m_priceActive.gameObject.SetActive(true);
            }
        }

        // The button is hidden for these two states, so OnButtonClicked only ever sees the other
        // four.
        if (itemState == State.Purchased || itemState == State.Unavailable)
        {
            m_button.gameObject.SetActive(false);
        }
    }

    bool IsPlayerHasEnoughGold(int itemPrice)
    {
        return itemPrice <= UserState.CurrentPlayer.goldBalance;
    }

    void OnButtonClicked()
    {
        if (itemState == State.Available || itemState == State.Damaged)
        {
            if (m_buttonClickCallback != null)
            {
                m_buttonClickCallback(m_zone);
            }
        }
        else if (itemState == State.NotEnoughGold || itemState == State.DamagedNotEnoughGold)
        {
            MasterAudio.PlaySoundAndForget("not_enough_gold");
            
            DOTween.Sequence()
                .Append(transform.DOLocalRotate(-5f * Vector3.forward, 0.07f, RotateMode.Fast))
                .Append(transform.DOLocalRotate(5f * Vector3.forward, 0.07f, RotateMode.Fast))
                .Append(transform.DOLocalRotate(-5f * Vector3.forward, 0.07f, RotateMode.Fast))
                .Append(transform.DOLocalRotate(5f * Vector3.forward, 0.07f, RotateMode.Fast))
                .Append(transform.DOLocalRotate(Vector3.zero, 0.1f, RotateMode.Fast));

            // The gold shop popup opens only when the player still has spins left.
            var isPayerCanRespin = UserState.CurrentPlayer.spinCount > 0;
            if (isPayerCanRespin)
            {
                UIManager.Instance.ShowGoldShopPopup();
            }
        }
    }

    /// <summary>
    /// Values are looked up by name as Frames children, so renaming one requires renaming its frame
    /// object.
    /// </summary>
    public enum State
    {
        Purchased,
        Available,
        NotEnoughGold,
        Unavailable,
        Damaged,
        DamagedNotEnoughGold,
    }
}
