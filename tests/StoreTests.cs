/*
 * Each test starts the game past the tutorial and waits for a button on the screen. It then drives
 * the shops with taps and checks balances and popups in the text that Host.Show returns.
 * StandInStore.Paid turns purchases into paid ones, and server.Fault makes a chosen endpoint fail.
 * Engine.Pause followed by a second Host.Start gives the "next start" that two tests need.
 */
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

// The store over the billing stand-in (declined unless the test pays), the special offer and the free offer's ad.
public class StoreTests : GameTest {
    /// <summary>
    /// ShowWhen matches by substring, so prefixing this path with "[button] " checks that the plus
    /// button is shown as a button, not only that it exists.
    /// </summary>
    const string PlusGold = "UIRoot/ResourceBar/Canvas/Content/PlusGoldButton";

    /// <summary>
    /// The offer starts with is_shown false, so the test using it can wait for a reply whose logged
    /// state has turned it true.
    /// </summary>
    static void WithSpecialOffer(JsonNode config) {
        PastTheTutorial(config);
        config["newPlayer"]["specialOffer"] = new JsonObject { ["id"] = "special_offer_1", ["upgradeType"] = "RouletteGoldTiles", ["is_shown"] = false };
    }

    /// <summary>
    /// Unlike ShowWhen, which stops as soon as a text appears, this always runs the full time and
    /// then returns the screen. That makes it the one to use before DoesNotContain or checks on
    /// what stays unchanged.
    /// </summary>
    static string After(float seconds) {
        Host.Run(seconds, false);
        return Host.Show();
    }

    [Fact]
    public void TheSpinsShopListsItsPacksAndADeclinedPurchaseGivesNothing() {
        StartGame(PastTheTutorial);
        ShowWhen("[button] Roulette/rouletteUI/Canvas/PlusButton", 30);

        Tap("Roulette/rouletteUI/Canvas/PlusButton");
        string screen = ShowWhen("SpinsPackPopupShop/Frame/spins_pack_5/Title/front = 250 SPINS", 5);
        Assert.Contains("SpinsPackPopupShop/Frame/spins_pack_5/BonusBadge/Text/front = +19% FREE", screen);
        Assert.Contains("SpinsPackPopupShop/Frame/spins_pack_1/Price/front = $0.99", screen);

        // StandInStore.Paid is still unset here, so this purchase is declined.
        Tap("SpinsPackPopupShop/Frame/spins_pack_1");
        // The pack is shown as a button again, which marks the end of the declined attempt; the
        // shop and the pack count are then read two seconds later.
        ShowWhen("[button] UIRoot/PopupsRoot/SpinsPackPopupShop/Frame/spins_pack_1", 5);
        screen = After(2);
        Assert.Contains("SpinsPackPopupShop/Frame/Title", screen);
        // The pack count still reads x1, so the declined purchase has granted nothing.
        Assert.Contains("SpinPackIcon(Clone)/m_amountText = x1", screen);
    }

    [Fact]
    public void APaidPurchaseReachesTheBalanceAndClosesTheShop() {
        StartGame(PastTheTutorial);
        ShowWhen("[button] " + PlusGold, 30);
        // Set only after boot and before the tap, so just this purchase is paid.
        StandInStore.Paid = true;

        Tap(PlusGold);
        ShowWhen("GoldPopupShop/Frame/gold_10000/Title/front = 10,000 GOLD", 5);
        Tap("GoldPopupShop/Frame/gold_10000");
        // The 1,000 gold the player boots with plus the 10,000 pack.
        ShowWhen("GoldBar/Text/front = 11,000", 10);
        Assert.DoesNotContain("GoldPopupShop", After(3));
    }

    [Fact]
    public void TheBackKeyClosesTheGoldShop() {
        StartGame(PastTheTutorial);
        ShowWhen("[button] " + PlusGold, 30);
        Tap(PlusGold);
        ShowWhen("GoldPopupShop/Frame/Title/front = GOLD SHOP", 5);
        // The escape key is sent as the back key.
        Host.Execute("key escape", false);
        Assert.DoesNotContain("GoldPopupShop", After(1));
    }

    [Fact]
    public void APurchaseLeftUnfinishedWhenTheAppEndsIsGrantedAndShownAtTheNextStart() {
        StartGame(PastTheTutorial);
        ShowWhen("[button] " + PlusGold, 30);
        StandInStore.Paid = true;
        // Only the "purchased" endpoint answers with a 500; returning null leaves every other
        // endpoint working, so the store pays but the server never records the grant.
        server.Fault = (endpoint, _) => endpoint == "purchased" ? "500" : null;

        Tap(PlusGold);
        ShowWhen("GoldPopupShop/Frame/gold_60000", 5);
        Tap("GoldPopupShop/Frame/gold_60000");
        Until(() => !Host.Show().Contains("GoldPopupShop"), 10);   // the server's exception has come back
        // Cleared before the restart, so the grant can reach the server at the next start.
        server.Fault = null;
        Engine.Pause(true);
        Host.Start(server.Url);
        Host.Run(5, true);   // in real time, so that the store's reply comes before the wheel's first popups, as on a phone
        string screen = ShowWhen("PlusProductText(Clone)/Canvas/Text/front = +60,000 GOLD", 10);
        // 1,000 at boot plus the 60,000 pack gives 61,000, granted only at the second start.
        Assert.Contains("GoldBar/Text/front = 61,000", screen);
    }

    [Fact]
    public void OnTheWebBuildAPortalPurchaseIsCollectedIntoTheGoldBar() {
        StartGame(PastTheTutorial);
        // Set after StartGame, so this test alone runs as the web build.
        Application.platform = RuntimePlatform.WebGLPlayer;
        Host.Run(1, false);   // boot waits for the page
        // Boot waits for these two calls with the strings given here before it goes on to the
        // wheel.
        BootManager.Instance.SetIsFB("false");
        BootManager.Instance.SyranorInitDone("true!@!syranor_user_1!@!session_key!@!session_1");
        ShowWhen("[button] " + PlusGold, 30);

        Tap(PlusGold);
        Tap("GoldPopupShop/Frame/gold_10000");
        ShowWhen("SyranorPurchaseInProcessPopup/Frame/Text/front = YOUR PURCHASE IS BEING PROCESSED", 5);
        // The purchase reaches the server only after the processing popup is up, so the popup that
        // follows must come from the client learning of it from the server.
        server.RecordPortalPurchase(PlayerPrefs.GetString("userID"), "gold_10000");
        ShowWhen("[button] UIRoot/PopupsRoot/SyranorPurchasesPopup/Frame/Button", 10);
        Tap("SyranorPurchasesPopup/Frame/Button");
        ShowWhen("GoldBar/Text/front = 11,000", 10);
    }

    [Fact]
    public void TheSpecialOfferOpensOnceWithItsContentsAndCountdownAndAPaidOneOpensTheComboChest() {
        StartGame(WithSpecialOffer);
        bool shownOnServer = false;   // a reply has brought the server's state with the offer shown
        // The flag is set with |=, so once any logged text holds "is_shown":true it stays true.
        Application.LogCallback reply = (text, _, _) => shownOnServer |= text.Contains("\"is_shown\":true");
        Application.logMessageReceived += reply;
        string screen = ShowWhen("SpecialOffer(Clone)/m_endsInText/front = ENDS IN 1D 23H", 30);
        // At the first start the offer's open button is not interactable.
        screen = ShowWhen("[button, not interactable] UIRoot/SpecialOffer(Clone)/m_openBtn", 5);
        Assert.Contains("SpecialOffer(Clone)/m_text/front = 100 SPINS\\n+\\n20,000 GOLD\\n+\\nWHEEL LEVEL UP", screen);
        // The restart must wait for the server to hold is_shown true; otherwise the second start
        // could not show that the offer opens only once.
        Until(() => shownOnServer, 5);
        // The handler is removed because the engine is one per process and the event would outlive
        // this test.
        Application.logMessageReceived -= reply;

        Engine.Pause(true);
        Host.Start(server.Url);
        ShowWhen("SpecialOffer(Clone)/m_endsInText/front = ENDS IN 1D 23H", 30);
        // After the restart the same button is interactable.
        Assert.Contains("[button] UIRoot/SpecialOffer(Clone)/m_openBtn", After(3));
        Tap("NavButton_Island");
        ShowWhen("[button] UIRoot/IslandShop(Clone)/m_btn", 10);
        Tap("NavButton_Wheel");   // its buttons shown again, the wheel shows the offer's bubble
        Until(() => Host.Find("SpecialOffer(Clone)/m_specialOfferBubble") != null, 5);

        StandInStore.Paid = true;
        Tap("SpecialOffer(Clone)/m_openBtn");
        Tap("SpecialOffer(Clone)/m_buyButton");
        // The +20,000 gold matches the 20,000 gold listed in the offer's text.
        ShowWhen("ComboReward(Clone)/Canvas/Gold/front = +20,000 GOLD", 10);
    }

    [Fact]
    public void TheFreeOffersAdGivesItsRewardThenCountsDownItsCooldown() {
        StartGame(PastTheTutorial);
        ShowWhen("[button] UIRoot/FreeOffer(Clone)/m_button", 30);

        Tap("FreeOffer(Clone)/m_button");
        ShowWhen("WatchAd(Clone)/Frame/Button/Text/front = WATCH", 5);
        Tap("WatchAd(Clone)/Frame/Button");
        // The ad's reward takes the spins from the 50 the player boots with to 60.
        ShowWhen("Roulette/spinsBar/Canvas/SpinsCount = 60", 10);
        ShowWhen("[button] UIRoot/FreeOffer(Clone)/m_button", 5);

        Tap("FreeOffer(Clone)/m_button");
        // Opening the popup again shows the ad's cooldown instead of a ready ad.
        ShowWhen("WatchAd(Clone)/Frame/Text/front = NEW AD IN 29M", 5);
        Tap("WatchAd(Clone)/Frame/Button");
        Assert.DoesNotContain("WatchAd", After(2));
        // Watching during the cooldown closes the popup and still leaves 60 spins.
        Assert.Contains("Roulette/spinsBar/Canvas/SpinsCount = 60", Host.Show());
    }
}
