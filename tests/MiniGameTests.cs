using System.Diagnostics;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

// Steals and attacks won on the wheel: the strikes or the tapped building reach the server, the balances come back
// to the wheel, and a steal under way when the program stops goes on at the next start.
public class MiniGameTests : GameTest {
    const string Strike = "StealMiniGame/AttackBar(Clone)/Button/ButtonCanvas/Button";

    // Every spin wins the given tile; the only other player is Hera, with 20,000 gold and built zones.
    static void EverySpinWins(JsonNode config, int tile) {
        PastTheTutorial(config);
        var weights = new JsonArray(0, 0, 0, 0, 0, 0, 0, 0);
        weights[tile] = 1;
        config["server"]["tileWeights"] = weights;
        config["server"]["ownPlayers"] = new JsonArray(new JsonObject {
            ["userName"] = "Hera", ["island"] = "Greek", ["leaderboardGold"] = 0, ["goldBalance"] = 20000, ["zoneLevel"] = 2 });
    }

    // Every strike does 9: the first breaks the bronze piggy (health 5), the second the other two (10 and 15).
    static void StrongStrikes(JsonNode config) {
        EverySpinWins(config, 3);
        config["gameConfig"]["attackBarConfig"]["slots"] = new JsonArray(new JsonObject { ["length"] = 1, ["damage"] = 9 });
    }

    // Taps the object every half second of game time until `show` holds the text.
    static string TapUntil(string path, string text, double seconds) {
        var clock = Stopwatch.StartNew();
        string screen = Host.Show();
        while (clock.Elapsed.TotalSeconds < seconds && !screen.Contains(text)) {
            Host.Execute("tap " + path, false);
            Host.Run(0.5f, false);
            screen = Host.Show();
        }
        Assert.Contains(text, screen);
        return screen;
    }

    static void SpinIntoTheSteal() {
        ShowWhen("[button] Roulette/spinButtonUI", 30);
        Tap("Roulette/spinButtonUI");
        ShowWhen("StealTutorial/Frame/Button", 30);
        Tap("StealTutorial/Frame/Button");
    }

    [Fact]
    public void StealStrikesBreakThePiggiesAndTheirGoldReachesTheWheel() {
        StartGame(StrongStrikes);
        SpinIntoTheSteal();

        // 1,000 + 10% + 20% + 30% of Hera's 20,000.
        TapUntil(Strike, "GoldBar/Text/front = 13,000", 60);
        ShowWhen("[button] Roulette/spinButtonUI", 10);
        Assert.False(PlayerPrefsX.GetBool("StealInProgress"));
    }

    [Fact]
    public void StealStoppedAfterAStrikeGoesOnAtTheNextStart() {
        StartGame(StrongStrikes);
        SpinIntoTheSteal();
        var clock = Stopwatch.StartNew();
        while (PlayerPrefsX.GetIntArray("StealResultData").Length == 0 && clock.Elapsed.TotalSeconds < 30) {
            Host.Execute("tap " + Strike, false);
            Host.Run(0.5f, false);
        }

        Host.Start(server.Url);
        ShowWhen("StealPiggy_bronze(Clone)/prize/Canvas/ValueText/front = 2,000", 30);
        TapUntil(Strike, "GoldBar/Text/front = 13,000", 60);
        ShowWhen("[button] Roulette/spinButtonUI", 10);
    }

    // Stopped once both strikes are launched, the raid is over at the next start: it ends without a strike, and the
    // bar's sweep, started with the raid, stops when the raid's screen goes.
    [Fact]
    public void RaidStoppedAfterItsLastStrikeEndsAtTheNextStartAndItsBarStops() {
        StartGame(StrongStrikes);
        SpinIntoTheSteal();
        var clock = Stopwatch.StartNew();
        while (PlayerPrefsX.GetIntArray("StealResultData").Length < 2 && clock.Elapsed.TotalSeconds < 60) {
            Host.Execute("tap " + Strike, false);
            Host.Run(0.5f, false);
        }

        Host.Start(server.Url);
        ShowWhen("GoldBar/Text/front = 13,000", 30);
        Until(() => !GameManager.Instance.steal.gameObject.activeSelf, 10);
        var bar = GameManager.Instance.steal.GetComponentInChildren<AttackBar>(true);
        float xPos = bar.XPos;
        Host.Run(0.5f, false);
        Assert.Equal(xPos, bar.XPos);
    }

    [Fact]
    public void AttackThatRaisesTheGloryPastALevelChargesAWheelTile() {
        StartGame(c => {
            EverySpinWins(c, 7);
            c["server"]["attackGlory"] = 140;
        });
        ShowWhen("[button] Roulette/spinButtonUI", 30);
        Tap("Roulette/spinButtonUI");
        ShowWhen("AttackMiniGame/PlayerUI(Clone)/Canvas/Text/front = HERA'S ISLAND", 30);

        TapUntil("Island/Zones/BackLeft", "GreedyTime", 30);
        // The charged tile pays 2 x 10,000 (the second charged tile) and the level-up fills the spins.
        string screen = ShowWhen("Roulette/Wheel/Tiles/Tile4/ChargedPrizeValue = 20K", 30);
        Assert.Contains("GloryBar/Text/front = 40", screen);
        ShowWhen("Roulette/spinsBar/Canvas/SpinsCount = 99", 10);
    }

    [Fact]
    public void AttackAfterEveryZoneOfTheOnlyOtherPlayerIsDamagedHasAZoneToHit() {
        StartGame(c => {
            EverySpinWins(c, 7);
            c["server"]["attackGlory"] = 0;
        });
        foreach (string zone in new[] { "BackLeft", "BackRight", "FrontRight", "FrontLeft", "BackLeft" }) {
            ShowWhen("[button] Roulette/spinButtonUI", 30);
            Tap("Roulette/spinButtonUI");
            ShowWhen("AttackMiniGame/PlayerUI(Clone)/Canvas/Text/front = HERA'S ISLAND", 30);
            TapUntil("Island/Zones/" + zone, "[button] Roulette/spinButtonUI", 30);
        }
    }
}
