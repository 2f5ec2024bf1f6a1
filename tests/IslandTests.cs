/*
 * Plays the island screen. Builder returns a config callback that starts a player past the
 * tutorial with a chosen gold and spin count, with the rating and like prompts turned off.
 * GoFromTheWheelToTheIsland, TapTheLastItem and BuyTheLastItem are called in that order.
 * BuyTheLastItem waits on buildingsPurchased, so repeated calls can be chained. Tests also read
 * the GameManager, UIManager and MapManager instances to check the screen and positions. The last
 * test builds its own objects to check Background, CloudsEnvironment and ProgressBar.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

// The islands: the side bar between the wheel and the island, the island shop's upgrades, the move to the
// next island and the map.
public class IslandTests : GameTest {
    // Past the tutorial with this gold, and no rate-us or like-us prompt after a purchase.
    static Action<JsonNode> Builder(int gold, int spinCount = 0) {
        return config => {
            PastTheTutorial(config);
            config["newPlayer"]["goldBalance"] = gold;
            config["newPlayer"]["spinCount"] = spinCount;
            config["newPlayer"]["isNeverShowRatePopup"] = true;
            config["newPlayer"]["likePopupState"] = -1;
        };
    }

    static void GoFromTheWheelToTheIsland() {
        ShowWhen("[button] Roulette/spinButtonUI", 30);
        Tap("NavButton_Island");
        // Both waits are on interactable buttons, so the caller goes on from a screen that takes
        // taps.
        ShowWhen("[button] UIRoot/IslandShop(Clone)/m_btn", 10);
    }

    // Opens the shop and taps its last item, the last zone of zonesOrder that the player can act on.
    static void TapTheLastItem() {
        Tap("IslandShop(Clone)/m_btn");
        // The second of running lets the shop open before its item is tapped.
        Host.Run(1f, false);
        Tap("IslandShopItem(Clone)/Button");
    }

    static void BuyTheLastItem() {
        // The count before the tap. Waiting for it to rise shows the purchase was accepted, not
        // just tapped, and the extra second lets the shop settle before a following call.
        int bought = UserState.CurrentPlayer.buildingsPurchased;
        TapTheLastItem();
        Until(() => UserState.CurrentPlayer.buildingsPurchased > bought, 10);
        Host.Run(1f, false);
    }

    [Fact]
    public void BuyingAZoneLowersTheGoldAndTheShopShowsItsNextPrice() {
        StartGame(Builder(1000));
        GoFromTheWheelToTheIsland();

        BuyTheLastItem();
        // The first purchase costs 200, so 1000 gold drops to 800 and the item's next price shows
        // 400, with FrontLeft at level 1.
        string screen = ShowWhen("GoldBar/Text/front = 800", 10);
        Assert.Contains("IslandShopItem(Clone)/Prices/Active = 400", screen);
        Assert.DoesNotContain("IslandShopItem(Clone)/Prices/Active = 200", screen);
        Assert.Equal(1, UserState.CurrentPlayer.currIsland.UpgradeLevels[ZoneType.FrontLeft]);
    }

    [Fact]
    public void AnItemThePlayerCannotAffordBuysNothingAndOpensTheGoldShop() {
        // 150 gold is below the 200 the first item costs, so the tap should only open the gold
        // shop.
        StartGame(Builder(150, spinCount: 1));
        GoFromTheWheelToTheIsland();

        TapTheLastItem();
        ShowWhen("GoldPopupShop/Frame/Title/front = GOLD SHOP", 5);
        Host.Run(2f, false);
        // Two seconds later the balance is still 150 and no upgrade was bought.
        Assert.Equal(150, UserState.CurrentPlayer.goldBalance);
        Assert.Equal(0, UserState.CurrentPlayer.currIsland.UpgradesPurchased);
    }

    [Fact]
    public void CompletingTheIslandMovesToTheNextWithItsRewardAndTheMapShowsBoth() {
        StartGame(Builder(20070));
        GoFromTheWheelToTheIsland();
        // Each call waits for its own purchase, so the 20 complete one after another.
        for (int i = 0; i < 20; i++) BuyTheLastItem();

        ShowWhen("A NEW ISLAND IS WAITING", 40);
        ShowWhen("[button] UIRoot/OnboardingHelper(Clone)/Canvas/Button", 5);
        Tap("OnboardingHelper(Clone)/Canvas/Button");
        // The new island's first price of 1,000 and the player marker on Egypt show the move
        // happened.
        string screen = ShowWhen("IslandShopItem(Clone)/Prices/Active = 1,000", 10);
        Assert.Contains("Islands/Egypt(Clone)/PlayerUI(Clone)/Canvas/Text/front = YOUR ISLAND", screen);
        Assert.Equal(new[] { "Greek", "Egypt" }, UserState.CurrentPlayer.islandHistory.Select(i => i.islandName));
        Assert.Equal(3, UserState.CurrentPlayer.spinPacks);

        // On the island a scroll item opens the map; there the locked island only shakes its lock.
        Transform[] items = MapManager.Instance.scrollRect.content.Cast<Transform>().Where(t => t.name == "IslandScrollItem(Clone)").ToArray();
        Tap("IslandScrollItem(Clone)");
        Until(() => GameManager.Instance.currentScreen == ScreenType.Map, 5);
        Assert.Equal(new[] { "Greek", "Egypt", "Viking" }, MapManager.Instance.transform.Find("Islands").Cast<Transform>().Select(t => t.name.Replace("(Clone)", "")));
        // The home indicator is parented to the island the player is on.
        Assert.Equal("Egypt(Clone)", MapManager.Instance.HomeIslandIndicator.transform.parent.name);

        // A drag to the left moves the view on toward the next island.
        Host.Run(1f, false);
        float viewX = Camera.main.transform.position.x;
        // The drag command returns an empty string when it runs. A 400-pixel drag from right to
        // left moves the camera right by more than one unit.
        Assert.Equal("", Host.Execute("drag 800 900 400 900 0.17", false));
        Assert.True(Camera.main.transform.position.x > viewX + 1);
        // Clicking the third item, the locked island, leaves the map on screen after two seconds.
        items[2].GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        Host.Run(2f, false);
        Assert.Equal(ScreenType.Map, GameManager.Instance.currentScreen);

        // The second item, the home island, goes back to the island screen.
        items[1].GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        ShowWhen("[button] UIRoot/IslandShop(Clone)/m_btn", 10);
        Assert.Equal(ScreenType.Island, GameManager.Instance.currentScreen);
    }

    [Fact]
    public void AnIslandRewardWithAWheelUpgradeOpensAChestAndTheWheelThenShowsTheUpgradedGold() {
        StartGame(c => {
            Builder(20070)(c);
            // Sets the first island's reward to 5000 gold plus a wheel-tiles upgrade, so
            // completing it shows the chest.
            c["server"]["islandRewards"]["Greek"] = new JsonObject { ["gold"] = 5000, ["upgrades"] = new JsonArray("RouletteGoldTiles") };
        });
        GoFromTheWheelToTheIsland();
        for (int i = 0; i < 20; i++) BuyTheLastItem();

        ShowWhen("[button] UIRoot/ComboReward(Clone)", 40);
        Tap("ComboReward(Clone)");
        string screen = ShowWhen("ComboReward(Clone)/Canvas/UpgradeName/front = WHEEL", 10);
        Assert.Contains("ComboReward(Clone)/Canvas/UpgradeLevel/front = 1", screen);
        Until(() => Host.Find("ComboReward(Clone)") == null, 30);
        // The bar reads exactly 5,000, the reward alone, so the 20 purchases spent all 20070.
        ShowWhen("GoldBar/Text/front = 5,000", 10);
        ShowWhen("A NEW ISLAND IS WAITING", 10); // the popups after the chest go on

        Tap("NavButton_Wheel");
        ShowWhen("Roulette/Wheel/Tiles/Tile0/PrizeValue = 400", 10);
        // After the upgraded wheel has shown, the upgrade sequence is no longer due.
        Assert.False(ComboReward.ShouldDisplayWheelUpgradeSequence());
    }

    [Fact]
    public void AnIslandForALaterVersionIsNotAvailableOnADeviceWithADecimalComma() {
        CultureInfo culture = CultureInfo.CurrentCulture;
        // In de-DE the decimal separator is a comma, which must not change how the 2.0 below is
        // compared.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try {
            // Viking needs version 2.0, so the last available island is Egypt.
            StartGame(c => c["gameConfig"]["islandMinVersion"]["Viking"] = 2.0);
            ShowWhen("OnboardingHelper", 30);
            Assert.Equal("Egypt", UserState.CurrentPlayer.lastAvailableIsland());
        } finally {
            // Restoring in finally keeps a failing assertion from leaving the comma culture set
            // for later tests.
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void TheBackKeyAfterTheFirstMoveFromTheWheelGoesBackToTheWheel() {
        StartGame(Builder(1000));
        GoFromTheWheelToTheIsland();
        // The key is sent only once UI interactions are enabled again after the move.
        Until(() => UIManager.Instance.IsUIInteractionsEnabled, 5);
        Host.Execute("key escape", false);
        ShowWhen("[button] Roulette/spinButtonUI", 10);
    }

    [Fact]
    public void TheSideBarGoesBetweenTheWheelAndTheIslandAndTheBackKeyClosesTheShopThenGoesBack() {
        StartGame(Builder(1000));
        GoFromTheWheelToTheIsland();
        Tap("NavButton_Wheel");
        ShowWhen("[button] Roulette/spinButtonUI", 10);
        Assert.Equal(ScreenType.Wheel, GameManager.Instance.currentScreen);

        Tap("NavButton_Island");
        ShowWhen("[button] UIRoot/IslandShop(Clone)/m_btn", 10);
        Tap("IslandShop(Clone)/m_btn");
        Host.Run(1f, false);
        Assert.True(GameManager.Instance.islandView.IslandShop.IsOpen);
        Host.Execute("key escape", false);
        Host.Run(1f, false);
        // The first back press closes only the shop and keeps the island screen.
        Assert.False(GameManager.Instance.islandView.IslandShop.IsOpen);
        Assert.Equal(ScreenType.Island, GameManager.Instance.currentScreen);

        Host.Execute("key escape", false);
        ShowWhen("[button] Roulette/spinButtonUI", 10);
        Assert.Equal(ScreenType.Wheel, GameManager.Instance.currentScreen);
    }

    [Fact]
    public void AQuickHideThenShowLeavesTheShopAndTheBarsWhereTheLastCallPutsThem() {
        StartGame(Builder(1000));
        GoFromTheWheelToTheIsland();
        Host.Run(1f, false);
        Transform content = UIManager.Instance.resourceBar.transform.Find("Canvas/Content");
        float shownX = content.position.x;
        GameObject.Find("UIRoot").transform.position = Vector3.right; // the UI root off the world origin
        // An instant hide followed at once by a show must leave the bar's content where it was
        // shown.
        UIManager.Instance.resourceBar.Hide(false);
        UIManager.Instance.resourceBar.Show();

        NavigationSideBar bar = UIManager.Instance.navigationBar;
        bar.Hide(false);
        // The hidden position comes from the instant hide. The animated hide started just after
        // the show must end at the same place.
        float hiddenX = bar.transform.position.x;
        bar.Show();
        Host.Run(0.1f, false);
        bar.Hide(true);

        IslandShop shop = GameManager.Instance.islandView.IslandShop;
        shop.Hide();
        Host.Run(0.3f, false);
        // Show is called 0.3 s into Hide and must win, so the shop stays active.
        shop.Show();
        Host.Run(1f, false);
        Assert.True(shop.gameObject.activeSelf);
        // Positions are compared to two decimal places.
        Assert.Equal(hiddenX, bar.transform.position.x, 2);
        Assert.Equal(shownX, content.position.x, 2);
    }

    // The screens' backdrop and clouds, and a bar's label with its total, on objects of their own.
    [Fact]
    public void ABackgroundSwitchedBackMidFadeStaysTheCloudsCrossTheirParentAndABarsTotalFollowsItsMaximum() {
        StartGame(Builder(1000));
        ShowWhen("[button] Roulette/spinButtonUI", 30);
        var backdrop = new GameObject("Backdrop");
        foreach (string name in new[] { "Default", "Map" })
            new GameObject(name).AddComponent<SpriteRenderer>().transform.parent = backdrop.transform;
        backdrop.AddComponent<Background>();
        Background.Switch("Map", 1f);
        Host.Run(0.3f, false);
        // Switching back 0.3 s into a one-second fade must leave Default active once both fades
        // are done.
        Background.Switch("Default", 1f);

        var sky = new GameObject("Sky");
        // The parent is moved off the origin so that the local positions checked below differ from
        // world positions.
        sky.transform.position = new Vector3(5, 0, 0);
        var clouds = sky.AddComponent<CloudsEnvironment>();
        clouds.cloudInitPosX = 10;
        clouds.minCloudTravelDuration = clouds.maxCloudTravelDuration = 1;
        // With a spawn interval of 100 s, no new cloud is due in the 1.6 s this test runs.
        clouds.minSpawnInterval = clouds.maxSpawnInterval = 100;

        var health = AssetUtils.GetGameObject("Steal/HealthBar").GetComponent<ProgressBar>();
        health.showTotal = true;
        health.MaxValue = 10;
        health.Value = 10;
        Host.Run(0.1f, false);
        // Raising the maximum from 10 to 20 without setting Value again must still change the
        // label to 10/20.
        health.MaxValue = 20;
        Host.Run(1.5f, false);

        Assert.True(backdrop.transform.Find("Default").gameObject.activeSelf);
        Assert.All(sky.transform.Cast<Transform>(), cloud => Assert.Equal(10, cloud.localPosition.x, 2));
        Assert.Equal("10/20", health.transform.Find("Text").GetComponent<KZText>().text);
    }
}
