/*
 * Each test reshapes the server's config before start, fixing the spin outcome with tileWeights or
 * emptying the spins. It then presses the spin button, by tap or hold, and reads the balances and
 * popups from the screen text.
 */
using System.Text.Json.Nodes;
using Xunit;

// The wheel: spins sent to the server and their prizes shown, and the popups that a press with no spins opens.
public class WheelTests : GameTest {
    // Every spin wins the first tile: 200 gold at the first wheel level.
    static void OnlyTheFirstTileWins(JsonNode config) {
        PastTheTutorial(config);
        // There is one weight per tile, all of it on index 0.
        config["server"]["tileWeights"] = new JsonArray(1, 0, 0, 0, 0, 0, 0, 0);
    }

    /// <summary>
    /// The two other values pick what a press with no spins opens. With the gift not taken it is
    /// the free spins popup, with packs it is the pack popup, and with neither it is the shop.
    /// </summary>
    static void NoSpins(JsonNode config, int spinPacks, bool gotFreeSpins) {
        PastTheTutorial(config);
        config["newPlayer"]["spinsBalance"] = 0;
        config["newPlayer"]["spinPacks"] = spinPacks;
        config["newPlayer"]["gotFreeSpins"] = gotFreeSpins;
    }

    [Fact]
    public void HoldingTheSpinButtonSpinsAgainAndEachPrizeReachesTheBalances() {
        StartGame(OnlyTheFirstTileWins);
        ShowWhen("[button] Roulette/spinButtonUI", 30);

        Host.Execute("hold Roulette/spinButtonUI 7", true);
        // 1,000 plus two first-tile prizes of 200 gives 1,400, and the spins fall from 50 to 48,
        // so the hold spun twice.
        string screen = ShowWhen("GoldBar/Text/front = 1,400", 20);
        Assert.Contains("Roulette/spinsBar/Canvas/SpinsCount = 48", screen);
        // Only "09:" is matched, because the seconds of the refill countdown keep changing.
        Assert.Contains("Roulette/spinsBar/Canvas/SpinsRefill = 5 spins in 09:", screen);
        ShowWhen("NavButton_Wheel/Badge/Text/front = 48", 5);
    }

    [Fact]
    public void LeavingTheWheelMidSpinShowsTheWonBalancesOnTheIsland() {
        StartGame(OnlyTheFirstTileWins);
        ShowWhen("[button] Roulette/spinButtonUI", 30);

        Tap("Roulette/spinButtonUI");
        Tap("NavButton_Island");
        // 1,000 plus one 200 prize; the balance is shown on the island while the wheel's spin is
        // still unfinished.
        ShowWhen("GoldBar/Text/front = 1,200", 10);
        ShowWhen("NavButton_Wheel/Badge/Text/front = 49", 5);
        Assert.NotEqual(Roulette.State.Idle, GameManager.Instance.roulette.state);   // the spin waits for the wheel
    }

    [Fact]
    public void WithNoSpinsTheWelcomeGiftComesOnceThenASpinPackGivesItsSpins() {
        StartGame(c => NoSpins(c, 0, false));
        ShowWhen("[button] Roulette/spinButtonUI", 30);

        Tap("Roulette/spinButtonUI");
        ShowWhen("GetFreeSpins/Canvas/Frame/Button/Text/front = GET 50 SPINS", 5);
        Tap("GetFreeSpins/Frame/Button");
        // The welcome gift arrives as one spin pack rather than as spins.
        ShowWhen("SpinPackIcon(Clone)/m_amountText = x1", 10);

        Tap("Roulette/spinButtonUI");
        string screen = ShowWhen("SpinPackPopup/Frame/Button/front = USE SPIN PACK", 5);
        Assert.DoesNotContain("GetFreeSpins", screen);
        Tap("SpinPackPopup/Frame/Button");
        // Using the pack gives 50 spins and takes the count from x1 to x0.
        screen = ShowWhen("Roulette/spinsBar/Canvas/SpinsCount = 50", 10);
        Assert.Contains("SpinPackIcon(Clone)/m_amountText = x0", screen);
    }

    [Fact]
    public void WithNoSpinsAndNoPacksThePressOpensTheSpinsShop() {
        StartGame(c => NoSpins(c, 0, true));
        ShowWhen("[button] Roulette/spinButtonUI", 30);

        Tap("Roulette/spinButtonUI");
        ShowWhen("SpinsPackPopupShop/Frame/Title/front = SPINS SHOP", 5);
    }
}
