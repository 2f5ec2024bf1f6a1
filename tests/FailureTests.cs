/*
 * Sends the process's standard output into an in-memory log for each test, so the server's event
 * and config lines written to the console can be searched while the game runs. Event and Lines
 * read that log while holding a lock on the writer that receives the output. Each test drives the
 * game through GameTest's helpers, makes chosen endpoints fail through server.Fault, and checks
 * both the screen and the logged events. Dispose has to put the saved console back before the base
 * cleanup runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using UnityEngine;
using Xunit;

// Analytics events, the reply to an exception and the network's failure paths, as the server's log and the screen show them.
public class FailureTests : GameTest {
    /// <summary>
    /// Saved at construction so Dispose can restore the real console. Without it, later tests would
    /// keep writing into this instance's buffer.
    /// </summary>
    readonly TextWriter console = Console.Out;
    readonly StringWriter log = new StringWriter();
    readonly TextWriter serverLog;
    const string HelperButton = "OnboardingHelper(Clone)/Canvas/Button";

    public FailureTests() {
        // Console output now goes through this synchronized wrapper, and the reads in Event and
        // Lines lock on the same wrapper before copying the buffer.
        serverLog = TextWriter.Synchronized(log);
        Console.SetOut(serverLog);
    }

    public override void Dispose() {
        Console.SetOut(console);
        base.Dispose();
    }

    // The fields of the last event of that type in the server's log, or null.
    JsonObject Event(string type) {
        string text;
        lock (serverLog) text = log.ToString();
        // The prefix includes the trailing space, so asking for "session" does not match
        // "session_start". The last match wins, so a repeated event returns its newest fields.
        string line = text.Split('\n').LastOrDefault(l => l.StartsWith("event " + type + " "));
        // Everything after the prefix is parsed as one JSON object. A matching line whose tail is
        // not a JSON object throws instead of returning null.
        return line == null ? null : JsonNode.Parse(line.Substring(("event " + type + " ").Length)).AsObject();
    }

    // The server's log lines that start with the text.
    string[] Lines(string start) {
        // Unlike Event, this returns every match in log order, so tests can count how many times a
        // line was written.
        lock (serverLog) return log.ToString().Split('\n').Where(l => l.StartsWith(start)).ToArray();
    }

    [Fact]
    public void EventsCarryThePlayersFieldsAndTheSessionEndIsSentOnTheNextStart() {
        StartGame();
        ShowWhen("OnboardingHelper", 30);
        // The boot event can land after the helper appears, so the test waits for it before
        // reading any event.
        Until(() => Event("boot") != null, 10);

        Assert.NotNull(Event("first_run"));
        Assert.NotNull(Event("session_start"));
        JsonObject bootEvent = Event("boot");
        // The boot event must carry the same user id that the game stored in PlayerPrefs, and the
        // starting balance of 1000.
        Assert.Equal(PlayerPrefs.GetString("userID"), (string)bootEvent["user_id"]);
        Assert.Equal(1000, (int)bootEvent["gold_balance"]);
        Assert.True((int)bootEvent["average_fps"] > 0);
        Assert.Null(Event("session_end"));

        // Pausing ends the session, and the Host.Start that follows is the next start, at which
        // the session_end has to arrive.
        Engine.Pause(true);
        Host.Start(server.Url);
        Until(() => Event("session_end") != null, 20);
        Assert.Equal("application", (string)Event("session_end")["sent_by"]);
    }

    [Fact]
    public void AStartWithoutTheAnalyticsServiceKeepsItsUserIdAndItsEventsGoOutAtTheNextStart() {
        StartGame();
        // Waiting for exactly one session_start gives the count further down a known starting
        // point.
        Until(() => Lines("event session_start ").Length == 1, 30);
        Host.Start(server.Url);
        GameOps.apiURLPrefix = "http://localhost:1/"; // nothing listens there
        // A key for slot 0 in PlayerPrefs shows that the failed send was stored instead of being
        // dropped.
        Until(() => PlayerPrefs.HasKey("GameOps-UnsentEvents:0"), 10);

        Host.Start(server.Url);
        // Three lines are expected: the first start, the stored event from the failed start, and
        // the new start's own event.
        Until(() => Lines("event session_start ").Length == 3, 30);
        // Distinct collapses identical lines, so a single survivor means every start reported the
        // same user id.
        Assert.Single(Lines("analytics config user=").Distinct());
    }

    /// <summary>
    /// Throws on every frame while it is active, which gives the game an exception coming from
    /// outside its own code.
    /// </summary>
    class Faulty : MonoBehaviour {
        void Update() { throw new InvalidOperationException("fault in game code"); }
    }

    [Fact]
    public void AnExceptionIsReportedAndItsWhoopsMessageReboots() {
        StartGame();
        ShowWhen("OnboardingHelper", 30);

        new GameObject("Faulty").AddComponent<Faulty>();
        ShowWhen("Message(Clone)/Frame/Content/front = WHOOPS! SOMETHING WENT WRONG. PLEASE RESTART.", 10);
        Until(() => Event("error") != null && (string)Event("error")["error_type"] == "exception", 10);
        // The message is matched in the escaped form the log holds, with a backslash before each
        // space.
        Assert.Contains("fault\\ in\\ game\\ code", (string)Event("error")["error_message"]);

        Tap("Message(Clone)/Frame/Button");
        // The boot status and then a helper with no WHOOPS text show that the button rebooted the
        // game, not just closed the message.
        ShowWhen("BootContainer/Canvas/StatusMessage", 10);
        string screen = ShowWhen("OnboardingHelper", 30);
        Assert.DoesNotContain("WHOOPS", screen);
    }

    [Fact]
    public void AnObsoleteClientAtBootShowsTheUpdatePopupAndReportsItsButton() {
        StartGame();
        // Fault returns an error code to send back for a request, or null to let it through. Here
        // only initialize fails.
        server.Fault = (endpoint, _) => endpoint == "initialize" ? "client_obsolete" : null;
        string screen = ShowWhen("BootContainer/UpdateMessage/Canvas/Frame/Button/Text/front = UPDATE", 30);
        Assert.Contains("UpdateMessage/Canvas/Frame/Content/front = A NEW VERSION IS OUT. PLEASE UPDATE THE GAME.", screen);
        Tap("UpdateMessage/Canvas/Frame/Button");
        Until(() => Event("update_client_clicked") != null, 10);
    }

    [Fact]
    public void ARequestInProcessIsRetriedWithTheSameRequestIDUnderTheSpinner() {
        StartGame();
        var copies = new List<Dictionary<string, string>>();
        // Keeps each tutorial update's fields and fails only the first, so exactly one retry is
        // expected.
        server.Fault = (endpoint, fields) => {
            if (endpoint != "update_tutorial_state") return null;
            // The lock keeps the count and the list consistent if requests arrive on more than one
            // thread.
            lock (copies) {
                copies.Add(fields);
                return copies.Count == 1 ? "request_in_process" : null;
            }
        };
        ShowWhen("[button] UIRoot/" + HelperButton, 30);
        Tap(HelperButton);
        // The spinner has to appear and then go away, showing that the retry ran under it and
        // finished.
        Until(() => Host.Find("Spinner") != null, 10);
        Until(() => Host.Find("Spinner") == null, 10);
        Assert.Equal(2, copies.Count);
        Assert.Equal(copies[0]["requestID"], copies[1]["requestID"]);
        // retryNumber goes from 0 to 1 while the requestID stays the same, which is how the server
        // sees the same request again.
        Assert.Equal(new[] { "0", "1" }, copies.Select(c => c["retryNumber"]));
        Assert.DoesNotContain("Message(Clone)", Host.Show());
    }

    [Fact]
    public void ARequestInProcessAtBootCallsBootBackOnlyWithItsRetrysReply() {
        StartGame();
        int initializes = 0;
        // Interlocked keeps the count exact across threads. Only the first initialize gets
        // request_in_process.
        server.Fault = (endpoint, _) => endpoint == "initialize" && Interlocked.Increment(ref initializes) == 1 ? "request_in_process" : null;
        ShowWhen("OnboardingHelper", 30);
        Until(() => Event("boot") != null, 10);
        Assert.Equal("True", (string)Event("boot")["success"]);
        // One boot event, and a successful one, shows boot was called back once, from the retry's
        // reply only.
        Assert.Single(Lines("event boot "));
    }

    [Fact]
    public void AGameConfigChangedReplyShowsItsMessageAndReboots() {
        StartGame();
        server.Fault = (endpoint, _) => endpoint == "update_tutorial_state" ? "game_config_changed" : null;
        ShowWhen("[button] UIRoot/" + HelperButton, 30);
        Tap(HelperButton);
        ShowWhen("Message(Clone)/Frame/Title/front = RESTART REQUIRED", 10);
        Tap("Message(Clone)/Frame/Button");
        ShowWhen("BootContainer/Canvas/StatusMessage", 10);
        ShowWhen("OnboardingHelper", 30);
    }
}
