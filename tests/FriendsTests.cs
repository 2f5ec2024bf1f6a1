/*
 * Plays the friends features end to end. Each test starts a player past the tutorial on the wheel,
 * optionally with edits to the newPlayer config, then taps through settings, the friends
 * leaderboard and popups while checking the text that Host.Show returns. Server state is set up
 * through server.RecordInboxMessage and server.Fault before the taps that reach it. Host.Start
 * restarts the game against the same server URL to check what persists. ConnectInSettings is
 * shared by the tests that need friends unlocked.
 */
using System;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

// Friends, played through the game against the stand-in server: the inbox, gifts, Facebook connect and the player's name.
public class FriendsTests : GameTest {
    /// <summary>
    /// Screen text meaning the wheel is up with its spin bar at 50. It serves as the wait target
    /// after every start.
    /// </summary>
    const string Wheel = "Roulette/spinsBar/Canvas/SpinsCount = 50";
    const string FriendRowButton = "LeaderboardItemFriend(Clone)/m_button";

    // A player past the tutorial (with the given change to newPlayer) on the wheel.
    void StartOnTheWheel(Action<JsonNode> newPlayer = null) {
        StartGame(c => {
            PastTheTutorial(c);
            // The callback runs PastTheTutorial first, so the optional change can override any
            // newPlayer field it set.
            newPlayer?.Invoke(c["newPlayer"]);
        });
        ShowWhen(Wheel, 30);
    }

    static void ConnectInSettings() {
        Tap("settings/m_openBtn");
        Tap("settings/m_fbConnectToggle");
        // Waits for the spin pack count to read x2, the connect reward, before closing, so every
        // later step sees a connected player.
        ShowWhen("SpinPackIcon(Clone)/m_amountText = x2", 10);
        Tap("settings/m_closeBtn");
    }

    [Fact]
    public void InboxShowsTheStealAndTheAttackAtTheNextStartAndClosingItClearsThem() {
        StartOnTheWheel();
        string me = PlayerPrefs.GetString("userID");
        // These messages are recorded after the game has already started, so they only appear at
        // the restart below.
        server.RecordInboxMessage(me, new JsonObject { ["messageType"] = "stealMessage", ["userName"] = "Odin Gray", ["currIsland"] = "Viking", ["fbUserID"] = "", ["goldStolen"] = 1200 });
        server.RecordInboxMessage(me, new JsonObject { ["messageType"] = "attackMessage", ["userName"] = "Hera Stone", ["currIsland"] = "Egypt", ["fbUserID"] = "" });

        Host.Start(server.Url);
        string screen = ShowWhen("[button] UIRoot/PopupsRoot/Inbox(Clone)/m_closeButton", 30);
        Assert.Contains("InboxItem(Clone)/PlayerName/front = ODIN GRAY", screen);
        Assert.Contains("InboxItem(Clone)/MessageText/front = STOLE 1,200 GOLD FROM YOU", screen);
        Assert.Contains("InboxItem(Clone)/PlayerName/front = HERA STONE", screen);
        Assert.Contains("InboxItem(Clone)/MessageText/front = ATTACKED YOUR ISLAND", screen);
        Assert.Contains("PlayerUI(Clone)/Canvas/Text/front = YOUR ISLAND", screen); // an attack starts the session on the island

        Tap("Inbox(Clone)/m_closeButton");
        // Gives the close two seconds before checking that no inbox item is left on screen.
        Host.Run(2, false);
        Assert.DoesNotContain("InboxItem", Host.Show());

        // The second restart shows no items, so closing the inbox cleared the messages and did not
        // merely hide them.
        Host.Start(server.Url);
        Assert.DoesNotContain("InboxItem", ShowWhen(Wheel, 30));
    }

    [Fact]
    public void GiftSentToAFriendGraysItsButtonAndTheGiftInReturnIsAccepted() {
        StartOnTheWheel();
        ConnectInSettings();
        Tap("NavButton_Friends");
        string screen = ShowWhen("LeaderboardItemFriend(Clone)/m_playerName/front = PTOLEMY", 10);
        Assert.Contains("LeaderboardItemFriend(Clone)/m_buttonActiveText/front = SEND GIFT", screen);

        Tap(FriendRowButton); // the last friend row with a button: the player's own row has none
        // After sending, the same row shows the inactive form of SEND GIFT, and its button no
        // longer takes taps.
        screen = ShowWhen("LeaderboardItemFriend(Clone)/m_buttonUnactiveText/front = SEND GIFT", 10);
        Assert.Contains("[button, not interactable] UIRoot/Leaderboard(Clone)/m_scrollContent/" + FriendRowButton, screen);

        Tap("Leaderboard(Clone)/m_closeButton");
        Host.Run(2, false);
        ShowWhen("NavButton_Friends/Badge/Text/front = 1", 10); // the server's own friend sent one back
        Tap("NavButton_Friends");
        ShowWhen("LeaderboardItemFriend(Clone)/m_buttonActiveText/front = ACCEPT GIFT", 10);
        // Only the accept is refused, so the other requests still go through.
        server.Fault = (endpoint, _) => endpoint == "accept_and_send_gift" ? "friend_not_found" : null;
        Tap(FriendRowButton); // refused: the gift stays pending and the button offers it again
        // Waiting for the button to take taps again shows that the refused request has finished
        // before the check below.
        Until(() => !Host.Show().Contains("[button, not interactable] UIRoot/Leaderboard(Clone)/m_scrollContent/" + FriendRowButton), 10);
        Assert.Contains("LeaderboardItemFriend(Clone)/m_buttonActiveText/front = ACCEPT GIFT", Host.Show());
        server.Fault = null;
        // With the fault cleared, the accept goes through. The wheel badge reaching 51 is the sign
        // of it.
        Tap(FriendRowButton);
        ShowWhen("NavButton_Wheel/Badge/Text/front = 51", 10);
    }

    [Fact]
    public void LeaderboardShownAgainBeforeItsRepliesListsEachFriendOnce() {
        StartOnTheWheel();
        ConnectInSettings();
        // The "2s" fault holds back each leaderboard reply long enough that the board is closed
        // and reopened before either reply arrives.
        server.Fault = (endpoint, _) => endpoint == "get_friends_leaderboard" ? "2s" : null;
        Tap("NavButton_Friends");
        Host.Run(1, false);
        Tap("Leaderboard(Clone)/m_closeButton");
        Host.Run(1, false);
        Tap("NavButton_Friends");
        ShowWhen("LeaderboardItemFriend(Clone)/m_playerName/front = PTOLEMY", 10);
        Host.Run(2, true); // the other request's reply is in too
        // Exactly one line ends with the friend's name, so the late first reply did not add a
        // second row.
        Assert.Single(Host.Show().Split('\n'), line => line.EndsWith("LeaderboardItemFriend(Clone)/m_playerName/front = PTOLEMY"));
    }

    [Fact]
    public void FacebookConnectInSettingsRewardsOnceTurnsTheToggleOnAndUnlocksFriends() {
        StartOnTheWheel();
        // Before connecting, the friends button does not take taps.
        Assert.Contains("[button, not interactable] UIRoot/NavigationSideBar(Clone)/Canvas/NavButton_Friends", Host.Show());

        ConnectInSettings();
        string screen = Host.Show();
        Assert.Contains("[toggle on] UIRoot/settings/m_fbConnectToggle", screen);
        Assert.Contains("[button] UIRoot/NavigationSideBar(Clone)/Canvas/NavButton_Friends", screen);

        Tap("settings/m_openBtn");
        Tap("settings/m_fbConnectToggle");
        // Turning the toggle off shows at once. Turning it on again needs the connect, hence the
        // wait.
        Assert.Contains("[toggle off] UIRoot/settings/m_fbConnectToggle", Host.Show());
        Tap("settings/m_fbConnectToggle");
        ShowWhen("[toggle on] UIRoot/settings/m_fbConnectToggle", 10);
        Host.Run(2, false);
        // After the reconnect the pack count is still x2, so the connect reward was given only
        // once.
        Assert.Contains("SpinPackIcon(Clone)/m_amountText = x2", Host.Show());
    }

    [Fact]
    public void ConnectFromTheLoginDialogGoesOnToTheNewFriendWhoseClaimGivesASpinPack() {
        StartOnTheWheel(p => {
            p["spinCount"] = 100;
            // A spin count of 100 brings up the connect offer, and a pending new friend makes the
            // connect go on to the new-friends popup.
            p["newFbFriends"] = new JsonArray(new JsonObject { ["userName"] = "Odin Gray", ["currIsland"] = "Viking", ["fbUserID"] = "" });
        });
        ShowWhen("FBConnect/Canvas/Frame/Text/front = 50 FREE SPINS", 10);
        Tap("FBConnect/Frame/Button");
        string screen = ShowWhen("NewFriends/m_contentText/front = ODIN GRAY JOINED THE GAME", 10);
        Assert.Contains("SpinPackIcon(Clone)/m_amountText = x2", screen); // the connect reward
        Tap("NewFriends/Frame/Button");
        // Claiming the new friend adds one spin pack, taking the count from x2 to x3.
        ShowWhen("SpinPackIcon(Clone)/m_amountText = x3", 10);
    }

    [Fact]
    public void FacebookLoginFromTheDialogIsKeptOverARestartAndTheDialogIsNotOfferedAgain() {
        StartOnTheWheel(p => p["spinCount"] = 100);
        ShowWhen("FBConnect/Canvas/Frame/Text/front = 50 FREE SPINS", 10);
        Tap("FBConnect/Frame/Button");
        ShowWhen("SpinPackIcon(Clone)/m_amountText = x2", 10);

        // Five seconds after the restart the toggle is still on, friends stay unlocked, and the
        // connect dialog has not come back.
        Host.Start(server.Url);
        ShowWhen(Wheel, 30);
        Host.Run(5, false);
        string screen = Host.Show();
        Assert.Contains("[toggle on] UIRoot/settings/m_fbConnectToggle", screen);
        Assert.Contains("[button] UIRoot/NavigationSideBar(Clone)/Canvas/NavButton_Friends", screen);
        Assert.DoesNotContain("FBConnect/Canvas/Frame", screen);
    }

    [Fact]
    public void NameOfTwoLettersIsRefusedAndOneOfFiveIsSavedAndShownOnTheLeaderboard() {
        // A player who has spun twice the wheel's SpinsMax is offered Facebook; declining it asks for a name.
        StartOnTheWheel(p => p["spinCount"] = 100);
        ShowWhen("FBConnect/Canvas/Frame/Text/front = 50 FREE SPINS", 10);
        Tap("FBConnect/Frame/CloseButton");
        // Declining the connect opens name entry with Guest already filled in.
        ShowWhen("EnterName/Canvas/Frame/InputField = Guest", 10);

        // Two letters is below the minimum of four that the warning states, so the save button
        // stays disabled.
        Host.Execute("type EnterName/Canvas/Frame/InputField ab", false);
        string screen = ShowWhen("EnterName/Canvas/Frame/Warning/front = YOUR NAME NEEDS AT LEAST 4 LETTERS", 10);
        Assert.Contains("[button, not interactable] UIRoot/PopupsRoot/EnterName/Frame/Button", screen);

        // Five letters clears the warning and enables the button.
        Host.Execute("type EnterName/Canvas/Frame/InputField Hydra", false);
        screen = ShowWhen("[button] UIRoot/PopupsRoot/EnterName/Frame/Button", 10);
        Assert.DoesNotContain("Warning", screen);
        Tap("EnterName/Frame/Button");
        // Saving a name unlocks the friends button even without a connect.
        ShowWhen("[button] UIRoot/NavigationSideBar(Clone)/Canvas/NavButton_Friends", 10);

        Tap("NavButton_Friends");
        // Without a connect, the friends tab only offers a connect row. The global tab shows the
        // saved name in upper case.
        ShowWhen("LeaderboardItemFBConnect(Clone)/Text/front = CONNECT TO FACEBOOK AND GET 50 SPINS", 10);
        Tap("m_globalTabButton");
        ShowWhen("LeaderboardItemGlobal(Clone)/m_playerName/front = HYDRA", 10);
    }
}
