using System;
using System.Diagnostics;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

// The engine stand-in is one per process, so the game's tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The game started as on a phone (preboot, boot, the planet scene) against the stand-in server, in-process,
// with the server's config changed as a test needs it.
public abstract class GameTest : IDisposable {
    protected GameServer.Server server;

    protected void StartGame(Action<JsonNode> configure = null, bool serverUp = true) {
        string file = Path.Combine(AppContext.BaseDirectory, "gameConfig.json");
        var config = JsonNode.Parse(File.ReadAllText(file), null, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip });
        configure?.Invoke(config);
        string variant = Path.GetTempFileName();
        File.WriteAllText(variant, config.ToJsonString());
        server = new GameServer.Server(0, variant);
        if (serverUp) server.Start();
        PlayerPrefs.FilePath = Path.GetTempFileName();
        File.Delete(PlayerPrefs.FilePath);
        Host.Start(server.Url);
    }

    // A player whose first tutorial steps are done starts on the wheel.
    protected static void PastTheTutorial(JsonNode config) {
        foreach (string step in new[] { "firstIslandPopupShown", "shopHighlighted", "wheelButtonHighlighted" })
            config["newPlayer"]["tutorialState"][step] = true;
    }

    public virtual void Dispose() { server.Stop(); }

    // Runs frames until `show` holds the text, for at most the given real seconds.
    protected static string ShowWhen(string text, double seconds) {
        var clock = Stopwatch.StartNew();
        string screen = "";
        while (clock.Elapsed.TotalSeconds < seconds && !screen.Contains(text)) {
            Host.Run(0.1f, false);
            screen = Host.Show();
        }
        Assert.Contains(text, screen);
        return screen;
    }

    // Runs frames until the condition holds, for at most the given real seconds.
    protected static void Until(Func<bool> condition, double seconds) {
        var clock = Stopwatch.StartNew();
        while (clock.Elapsed.TotalSeconds < seconds && !condition()) Host.Run(0.1f, false);
        Assert.True(condition());
    }

    // A tap, then half a second of frames.
    protected static void Tap(string path) {
        Assert.Equal("", Host.Execute("tap " + path, false));
        Host.Run(0.5f, false);
    }
}
