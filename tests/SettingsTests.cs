/*
 * Checks the settings panel and the tutorial through the game's UI. Each test starts with
 * StartGame, reaches the wheel and taps controls, then checks both the text from Host.Show and
 * game state such as MasterAudio buses and UserState.CurrentPlayer. Restarts through Host.Start
 * show which choices persist. One test listens to Application.logMessageReceived around a pause to
 * read the notifications the game schedules.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using DarkTonic.MasterAudio;
using UnityEngine;
using Xunit;

// The wheel's settings panel (sound and notification toggles, the coupon) and the tutorial's steps.
public class SettingsTests : GameTest {
    void OpenSettings() {
        // PastTheTutorial serves as the config callback, so the player starts on the wheel.
        StartGame(PastTheTutorial);
        ShowWhen("[button] Roulette/spinButtonUI", 30);
        Tap("settings/m_openBtn");
    }

    [Fact]
    public void MusicToggleMutesTheMusicBusForGoodAndANotificationToggleWaitsForTheServer() {
        OpenSettings();
        Tap("settings/m_musicToggle");
        // Only the MUSIC bus is muted, and FX keeps playing.
        Assert.True(MasterAudio.GrabBusByName("MUSIC").isMuted);
        Assert.False(MasterAudio.GrabBusByName("FX").isMuted);

        Host.Execute("tap settings/m_attackAndStealToggle", false);
        // Right after the tap the toggle is off and does not take taps until the server replies.
        Assert.Contains("[toggle off, not interactable] UIRoot/settings/m_attackAndStealToggle", Host.Show());
        ShowWhen("[toggle off] UIRoot/settings/m_attackAndStealToggle", 10);
        Assert.False(UserState.CurrentPlayer.IsWrathStealNotificationsEnabled);

        // A new start, with the bus as a new process has it.
        MasterAudio.UnmuteBus("MUSIC");
        Host.Start(server.Url);
        string screen = ShowWhen("[button] Roulette/spinButtonUI", 30);
        // The bus is muted again after the restart, so the mute was kept, not left to the running
        // process.
        Assert.True(MasterAudio.GrabBusByName("MUSIC").isMuted);
        Assert.Contains("[toggle off] UIRoot/settings/m_musicToggle", screen);
        Assert.Contains("[toggle off] UIRoot/settings/m_attackAndStealToggle", screen);
        Assert.Contains("[toggle on] UIRoot/settings/m_spinsFullToggle", screen);
    }

    [Fact]
    public void LeavingTheGameSchedulesTheSpinsFullNotificationForTheLastRefillAndTheComeBackOne() {
        // 40 of the 50 spins leaves 10 to refill.
        StartGame(c => { PastTheTutorial(c); c["newPlayer"]["spinsBalance"] = 40; });
        ShowWhen("Roulette/spinsBar/Canvas/SpinsCount = 40", 30);
        var log = new List<string>();
        Application.LogCallback keep = (text, _, _) => log.Add(text);
        // The handler is attached only around the pause, so only what the pause logs is captured.
        Application.logMessageReceived += keep;
        Engine.Pause(true);
        Application.logMessageReceived -= keep;

        // Two refills of 5 fill the 50: the next one's time, then one more interval of 600 s.
        Match spins = Regex.Match(string.Join("\n", log), @"scheduled #1 in (\d+) s: ""Spins are full""");
        // 600 s for each of the two refills gives at most 1200. The lower bound of 1170 allows up
        // to 30 s of the current interval to have passed.
        Assert.InRange(int.Parse(spins.Groups[1].Value), 1170, 1200);
        // 86400 s is one day.
        Assert.Contains(log, l => l.Contains("scheduled #2 in 86400 s: \"Come back\""));
    }

    [Fact]
    public void CouponNeedsACodeAndAKnownOneGivesItsPrizeWhileAnUnknownOneShowsTheError() {
        OpenSettings();
        Tap("settings/m_couponCodeBtn");
        // With no code typed, the button starts disabled.
        ShowWhen("[button, not interactable] UIRoot/PopupsRoot/ConsumeCoupon/Frame/Button", 5);

        Host.Execute("type ConsumeCoupon/Canvas/Frame/InputField NOPE", false);
        Tap("ConsumeCoupon/Frame/Button");
        ShowWhen("ConsumeCoupon/Canvas/Frame/ErrorText/front = THIS CODE IS NOT VALID", 10);

        Host.Execute("type ConsumeCoupon/Canvas/Frame/InputField WELCOME", false);
        // Typing a new code clears the error at once.
        Assert.Null(Host.Find("ConsumeCoupon/Canvas/Frame/ErrorText"));
        Tap("ConsumeCoupon/Frame/Button");
        // The known code's prize raises the gold bar to 6,000, and the popup closes.
        string screen = ShowWhen("GoldBar/Text/front = 6,000", 10);
        Assert.DoesNotContain("ConsumeCoupon", screen);
    }

    [Fact]
    public void TutorialStepsTakeANewPlayerFromTheIslandToTheWheelAndStayDone() {
        StartGame();
        ShowWhen("[button] UIRoot/OnboardingHelper(Clone)/Canvas/Button", 30);
        Tap("OnboardingHelper(Clone)/Canvas/Button");
        ShowWhen("IslandShopItem(Clone)/Prices/Active = 200", 10);
        Tap("IslandShopItem(Clone)/Button");
        ShowWhen("OnboardingHelper(Clone)/Canvas/TextBubble/Text/front = NOW GO TO THE WHEEL AND SPIN TO WIN MORE GOLD!", 10);
        Host.Run(1f, false); // the helper takes taps after a second
        Tap("OnboardingHelper(Clone)/Canvas/Button");
        ShowWhen("[button] UIRoot/NavigationSideBar(Clone)/Canvas/NavButton_Wheel", 10);
        Tap("NavButton_Wheel");
        ShowWhen("[button] Roulette/spinButtonUI", 10);

        Host.Start(server.Url);
        string screen = ShowWhen("[button] Roulette/spinButtonUI", 30);
        // After the restart no helper appears, so the finished tutorial was kept.
        Assert.DoesNotContain("OnboardingHelper", screen);
    }

    [Fact]
    public void AQuickHideThenShowLeavesTheSettingsButtonShownInItsPlace() {
        StartGame(PastTheTutorial);
        ShowWhen("[button] Roulette/spinButtonUI", 30);
        Host.Run(1f, false);
        Settings settings = GameManager.Instance.roulette.settings;
        Transform button = settings.transform.Find("m_openBtn");
        float shownX = button.localPosition.x;
        GameObject.Find("UIRoot").transform.position = Vector3.right; // the UI root off the world origin
        settings.Hide();
        Host.Run(0.2f, false);
        // Show is called 0.2 s into Hide and must leave the button at its shown local x, to two
        // decimal places.
        settings.Show();
        Host.Run(1f, false);
        Assert.True(settings.gameObject.activeSelf);
        Assert.Equal(shownX, button.localPosition.x, 2);
    }
}
