using System;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

// Friends, played through the game against the stand-in server: the inbox, gifts, Facebook connect and the player's name.
public class FriendsTests : IDisposable {
    readonly BootTests game = new BootTests();

    public void Dispose() { game.Dispose(); }

    static void Tap(string path) {
        Assert.Equal("", Host.Execute("tap " + path, false));
        Host.Run(0.5f, false);
    }

    const string Wheel = "Roulette/spinsBar/Canvas/SpinsCount = 50";
    const string FriendRowButton = "LeaderboardItemFriend(Clone)/m_button";

    void StartOnTheWheel(GameServer.Server server) {
        game.StartGame(server);
        BootTests.ShowWhen(Wheel, 30);
    }

    static void ConnectInSettings() {
        Tap("settings/m_openBtn");
        Tap("settings/m_fbConnectToggle");
        BootTests.ShowWhen("SpinPackIcon(Clone)/m_amountText = x2", 10);
        Tap("settings/m_closeBtn");
    }

    [Fact]
    public void InboxShowsTheStealAndTheAttackAtTheNextStartAndClosingItClearsThem() {
        var server = BootTests.PastTheTutorial();
        StartOnTheWheel(server);
        string me = PlayerPrefs.GetString("userID");
        server.RecordInboxMessage(me, new JsonObject { ["messageType"] = "stealMessage", ["userName"] = "Odin Gray", ["currIsland"] = "Viking", ["fbUserID"] = "", ["goldStolen"] = 1200 });
        server.RecordInboxMessage(me, new JsonObject { ["messageType"] = "attackMessage", ["userName"] = "Hera Stone", ["currIsland"] = "Egypt", ["fbUserID"] = "" });

        Host.Start(server.Url);
        string screen = BootTests.ShowWhen("[button] UIRoot/PopupsRoot/Inbox(Clone)/m_closeButton", 30);
        Assert.Contains("InboxItem(Clone)/PlayerName/front = ODIN GRAY", screen);
        Assert.Contains("InboxItem(Clone)/MessageText/front = STOLE 1,200 GOLD FROM YOU", screen);
        Assert.Contains("InboxItem(Clone)/PlayerName/front = HERA STONE", screen);
        Assert.Contains("InboxItem(Clone)/MessageText/front = ATTACKED YOUR ISLAND", screen);
        Assert.Contains("PlayerUI(Clone)/Canvas/Text/front = YOUR ISLAND", screen); // an attack starts the session on the island

        Tap("Inbox(Clone)/m_closeButton");
        Host.Run(2, false);
        Assert.DoesNotContain("InboxItem", Host.Show());

        Host.Start(server.Url);
        Assert.DoesNotContain("InboxItem", BootTests.ShowWhen(Wheel, 30));
    }

    [Fact]
    public void GiftSentToAFriendGraysItsButtonAndTheGiftInReturnIsAccepted() {
        StartOnTheWheel(BootTests.PastTheTutorial());
        ConnectInSettings();
        Tap("NavButton_Friends");
        string screen = BootTests.ShowWhen("LeaderboardItemFriend(Clone)/m_playerName/front = PTOLEMY", 10);
        Assert.Contains("LeaderboardItemFriend(Clone)/m_buttonActiveText/front = SEND GIFT", screen);

        Tap(FriendRowButton); // the last friend row with a button: the player's own row has none
        screen = BootTests.ShowWhen("LeaderboardItemFriend(Clone)/m_buttonUnactiveText/front = SEND GIFT", 10);
        Assert.Contains("[button, not interactable] UIRoot/Leaderboard(Clone)/m_scrollContent/" + FriendRowButton, screen);

        Tap("Leaderboard(Clone)/m_closeButton");
        Host.Run(2, false);
        BootTests.ShowWhen("NavButton_Friends/Badge/Text/front = 1", 10); // the server's own friend sent one back
        Tap("NavButton_Friends");
        BootTests.ShowWhen("LeaderboardItemFriend(Clone)/m_buttonActiveText/front = ACCEPT GIFT", 10);
        Tap(FriendRowButton);
        BootTests.ShowWhen("NavButton_Wheel/Badge/Text/front = 51", 10);
    }

    [Fact]
    public void FacebookConnectInSettingsRewardsOnceTurnsTheToggleOnAndUnlocksFriends() {
        StartOnTheWheel(BootTests.PastTheTutorial());
        Assert.Contains("[button, not interactable] UIRoot/NavigationSideBar(Clone)/Canvas/NavButton_Friends", Host.Show());

        ConnectInSettings();
        string screen = Host.Show();
        Assert.Contains("[toggle on] UIRoot/settings/m_fbConnectToggle", screen);
        Assert.Contains("[button] UIRoot/NavigationSideBar(Clone)/Canvas/NavButton_Friends", screen);

        Tap("settings/m_openBtn");
        Tap("settings/m_fbConnectToggle");
        Assert.Contains("[toggle off] UIRoot/settings/m_fbConnectToggle", Host.Show());
        Tap("settings/m_fbConnectToggle");
        BootTests.ShowWhen("[toggle on] UIRoot/settings/m_fbConnectToggle", 10);
        Host.Run(2, false);
        Assert.Contains("SpinPackIcon(Clone)/m_amountText = x2", Host.Show());
    }

    [Fact]
    public void ConnectFromTheLoginDialogGoesOnToTheNewFriendWhoseClaimGivesASpinPack() {
        StartOnTheWheel(BootTests.PastTheTutorial(p => {
            p["spinCount"] = 100;
            p["newFbFriends"] = new JsonArray(new JsonObject { ["userName"] = "Odin Gray", ["currIsland"] = "Viking", ["fbUserID"] = "" });
        }));
        BootTests.ShowWhen("FBConnect/Canvas/Frame/Text/front = 50 FREE SPINS", 10);
        Tap("FBConnect/Frame/Button");
        string screen = BootTests.ShowWhen("NewFriends/m_contentText/front = ODIN GRAY JOINED GREEDY GODS", 10);
        Assert.Contains("SpinPackIcon(Clone)/m_amountText = x2", screen); // the connect reward
        Tap("NewFriends/Frame/Button");
        BootTests.ShowWhen("SpinPackIcon(Clone)/m_amountText = x3", 10);
    }

    [Fact]
    public void NameOfTwoLettersIsRefusedAndOneOfFiveIsSavedAndShownOnTheLeaderboard() {
        // A player who has spun twice the wheel's SpinsMax is offered Facebook; declining it asks for a name.
        StartOnTheWheel(BootTests.PastTheTutorial(p => p["spinCount"] = 100));
        BootTests.ShowWhen("FBConnect/Canvas/Frame/Text/front = 50 FREE SPINS", 10);
        Tap("FBConnect/Frame/CloseButton");
        BootTests.ShowWhen("EnterName/Canvas/Frame/InputField = Guest", 10);

        Host.Execute("type EnterName/Canvas/Frame/InputField ab", false);
        string screen = BootTests.ShowWhen("EnterName/Canvas/Frame/Warning/front = YOUR NAME NEEDS AT LEAST 4 LETTERS", 10);
        Assert.Contains("[button, not interactable] UIRoot/PopupsRoot/EnterName/Frame/Button", screen);

        Host.Execute("type EnterName/Canvas/Frame/InputField Hydra", false);
        screen = BootTests.ShowWhen("[button] UIRoot/PopupsRoot/EnterName/Frame/Button", 10);
        Assert.DoesNotContain("Warning", screen);
        Tap("EnterName/Frame/Button");
        BootTests.ShowWhen("[button] UIRoot/NavigationSideBar(Clone)/Canvas/NavButton_Friends", 10);

        Tap("NavButton_Friends");
        BootTests.ShowWhen("LeaderboardItemFBConnect(Clone)/Text/front = CONNECT TO FACEBOOK AND GET 50 SPINS", 10);
        Tap("m_globalTabButton");
        BootTests.ShowWhen("LeaderboardItemGlobal(Clone)/m_playerName/front = HYDRA", 10);
    }
}
