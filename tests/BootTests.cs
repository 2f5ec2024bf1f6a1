using System;
using System.Diagnostics;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

// The engine stand-in is one per process, so the game's tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Boot as on a phone: preboot, boot against the stand-in server (in-process), the planet scene.
public class BootTests : IDisposable {
    GameServer.Server server;

    internal void StartGame(GameServer.Server withServer, bool serverUp = true) {
        server = withServer;
        if (serverUp) server.Start();
        PlayerPrefs.FilePath = Path.GetTempFileName();
        File.Delete(PlayerPrefs.FilePath);
        Host.Start(server.Url);
    }

    public void Dispose() { server.Stop(); }

    // Runs frames until `show` holds the text, for at most the given real seconds.
    internal static string ShowWhen(string text, double seconds) {
        var clock = Stopwatch.StartNew();
        string screen = "";
        while (clock.Elapsed.TotalSeconds < seconds && !screen.Contains(text)) {
            Host.Run(0.1f, false);
            screen = Host.Show();
        }
        Assert.Contains(text, screen);
        return screen;
    }

    [Fact]
    public void NewPlayerStartsWithTheWelcomeTutorialAndTheBalancesFromTheServer() {
        StartGame(new GameServer.Server(0));
        string screen = ShowWhen("OnboardingHelper", 30);
        Assert.Contains("GoldBar/Text/front = 1,000", screen);
        Assert.Contains("NavButton_Wheel/Badge/Text/front = 50", screen);
        Assert.DoesNotContain("BootContainer", screen);
        Assert.False(string.IsNullOrEmpty(PlayerPrefs.GetString("userToken")));
    }

    // A server whose new players have done the tutorial steps (and the given change to newPlayer).
    internal static GameServer.Server PastTheTutorial(Action<JsonNode> newPlayer = null) {
        string file = Path.Combine(AppContext.BaseDirectory, "gameConfig.json");
        var config = JsonNode.Parse(File.ReadAllText(file), null, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip });
        foreach (string step in new[] { "firstIslandPopupShown", "shopHighlighted", "wheelButtonHighlighted" })
            config["newPlayer"]["tutorialState"][step] = true;
        newPlayer?.Invoke(config["newPlayer"]);
        string variant = Path.GetTempFileName();
        File.WriteAllText(variant, config.ToJsonString());
        return new GameServer.Server(0, variant);
    }

    [Fact]
    public void PlayerPastTheTutorialBootsToTheWheel() {
        StartGame(PastTheTutorial());

        string screen = ShowWhen("Roulette/spinsBar/Canvas/SpinsCount = 50", 30);
        Assert.Contains("GoldBar/Text/front = 1,000", screen);
        Assert.Contains("[button] Roulette/spinButtonUI", screen);
    }

    [Fact]
    public void RebootGoesBackThroughTheBootSceneAsTheSamePlayer() {
        StartGame(new GameServer.Server(0));
        ShowWhen("OnboardingHelper", 30);
        string user = PlayerPrefs.GetString("userID");

        Singleton<AppStateManager>.Instance.Reboot();
        ShowWhen("BootContainer/Canvas/StatusMessage", 10);
        ShowWhen("OnboardingHelper", 30);
        Assert.Equal(user, PlayerPrefs.GetString("userID"));
    }

    [Fact]
    public void RefusedInitializeShowsCantConnectThenConnectsOnARetry() {
        StartGame(new GameServer.Server(0), serverUp: false);
        ShowWhen("StatusMessage = Can't connect to the server", 40);
        server.Start();
        ShowWhen("GoldBar/Text/front = 1,000", 30);
    }
}
