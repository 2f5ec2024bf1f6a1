/*
 * Three boot scenarios, each started through GameTest.StartGame and checked by polling the screen
 * text. A new player reaches the tutorial, a player past it reaches the wheel, and a refused first
 * attempt recovers once the server starts.
 */
using UnityEngine;
using Xunit;

// Boot as on a phone: preboot, boot against the stand-in server (in-process), the planet scene.
public class BootTests : GameTest {
    [Fact]
    public void NewPlayerStartsWithTheWelcomeTutorialAndTheBalancesFromTheServer() {
        StartGame();
        string screen = ShowWhen("OnboardingHelper", 30);
        Assert.Contains("GoldBar/Text/front = 1,000", screen);
        Assert.Contains("NavButton_Wheel/Badge/Text/front = 50", screen);
        Assert.DoesNotContain("BootContainer", screen);
        // StartGame points PlayerPrefs at a deleted temp file, so any token here was written by
        // this boot.
        Assert.False(string.IsNullOrEmpty(PlayerPrefs.GetString("userToken")));
    }

    [Fact]
    public void PlayerPastTheTutorialBootsToTheWheel() {
        StartGame(PastTheTutorial);

        string screen = ShowWhen("Roulette/spinsBar/Canvas/SpinsCount = 50", 30);
        Assert.Contains("GoldBar/Text/front = 1,000", screen);
        Assert.Contains("[button] Roulette/spinButtonUI", screen);
    }

    [Fact]
    public void RefusedInitializeShowsCantConnectThenConnectsOnARetry() {
        StartGame(serverUp: false);
        ShowWhen("StatusMessage = Can't connect to the server", 40);
        // Started only after the failure is on screen, so the 1,000 gold that follows can only
        // come from a retry.
        server.Start();
        ShowWhen("GoldBar/Text/front = 1,000", 30);
    }
}
