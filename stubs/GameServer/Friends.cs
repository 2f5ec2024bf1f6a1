// Stand-in game server: friends and the leaderboard, gifts, Facebook, new friends, the player's name, referrals and the inbox.
// A player's friends, and the targets of steals and attacks, are the other players the server knows and its own few
// (server.ownPlayers).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer {
    public partial class Server {
        List<Player> ownPlayers;
        readonly Dictionary<string, string> fbOwners = new Dictionary<string, string>(); // Facebook user id -> player id

        void AddFriends() {
            endpoints["get_friends_leaderboard"] = GetFriendsLeaderboard;
            endpoints["accept_and_send_gift"] = AcceptAndSendGift;
            endpoints["accept_new_fb_friends_gifts"] = AcceptNewFBFriendsGifts;
            endpoints["facebook/connect"] = FBConnect;
            endpoints["facebook/set_connected"] = c => { if (!bool.Parse(c["state"])) c.Player.State["fbUserID"] = null; return null; }; // sent null, so the client drops it too
            endpoints["facebook/update_friend_ids"] = c => { c.Player.State["fbFriendIds"] = FbFriendIds(c.Player); return null; };
            endpoints["set_user_name"] = SetUserName;
            endpoints["set_referrer"] = SetReferrer;
            endpoints["mark_inbox_messages_read"] = c => { c.Player.State["inboxMessages"] = new JsonArray(); return null; };
        }

        /// <summary>Adds a message (messageType, userName, currIsland, fbUserID, goldStolen) to a player's inbox; it shows at that player's next start.</summary>
        public void RecordInboxMessage(string targetId, JsonObject message) {
            lock (gate) Known(targetId)?.State["inboxMessages"].AsArray().Add(message);
        }

        Player Known(string id) => players.GetValueOrDefault(id) ?? ownPlayers?.Find(p => p.Id == id);

        List<Player> Friends(Player me) {
            ownPlayers ??= serverConfig["ownPlayers"].AsArray().Select((o, i) => {
                var state = (JsonObject)newPlayer.DeepClone();
                state["id"] = "own" + i;
                state["userName"] = o["userName"].DeepClone();
                state["leaderboardGold"] = o["leaderboardGold"].DeepClone();
                state["goldBalance"] = o["goldBalance"].DeepClone();
                var island = NewIsland((string)o["island"]);
                foreach (var zone in island["zones"].AsObject().ToList()) island["zones"][zone.Key] = Int(o, "zoneLevel");
                state["islands"] = new JsonArray(island);
                return new Player { Id = "own" + i, State = state };
            }).ToList();
            return players.Values.Where(p => p != me).Concat(ownPlayers).ToList();
        }

        JsonArray FbFriendIds(Player me) =>
            new JsonArray(Friends(me).Where(p => p.State["fbUserID"] != null).Select(p => p.State["fbUserID"].DeepClone()).ToArray());

        static JsonObject Gifts(Player p, string key) => (JsonObject)(p.State[key] ??= new JsonObject());

        // Both tabs list the player and the friends by leaderboardGold; only the friends tab has gift buttons.
        JsonObject GetFriendsLeaderboard(Call call) {
            var me = call.Player;
            var rows = Friends(me).Append(me).OrderByDescending(p => Int(p.State, "leaderboardGold")).ToList();
            JsonArray Rows() => new JsonArray(rows.Select(p => (JsonNode)new JsonObject {
                ["id"] = p.Id, ["userName"] = p.State["userName"].DeepClone(), ["fbUserID"] = p.State["fbUserID"]?.DeepClone() ?? "",
                ["leaderboardGold"] = p.State["leaderboardGold"].DeepClone(), ["islands"] = p.State["islands"].DeepClone() }).ToArray());
            return new JsonObject {
                ["friendGiftsSentTimes"] = Gifts(me, "friendGiftsSentTimes").DeepClone(),
                ["friendGiftsSentPending"] = new JsonArray(rows.Where(p => Gifts(p, "friendGiftsReceivePending").ContainsKey(me.Id)).Select(p => (JsonNode)p.Id).ToArray()),
                ["friendGiftsReceivePending"] = Gifts(me, "friendGiftsReceivePending").DeepClone(),
                ["friends"] = Rows(), ["global"] = Rows(),
                ["selfRankingPosition"] = rows.IndexOf(me) + 1
            };
        }

        // Accepts the friend's pending gift (friendGiftSpins spins), then sends one unless the cooldown runs or the
        // last one is still pending.
        JsonObject AcceptAndSendGift(Call call) {
            var me = call.Player;
            var friend = Friends(me).FirstOrDefault(p => p.Id == call["friendID"]) ?? throw new Refusal("friend_not_found");
            if (Gifts(me, "friendGiftsReceivePending").Remove(friend.Id))
                me.State["spinsBalance"] = Int(me.State, "spinsBalance") + Int(serverConfig, "friendGiftSpins");
            var sent = Gifts(me, "friendGiftsSentTimes");
            var pending = Gifts(friend, "friendGiftsReceivePending");
            if (call.Now > Int(sent, friend.Id) + Int(gameConfig, "friendSpinsGiftCooldown") && !pending.ContainsKey(me.Id)) {
                sent[friend.Id] = (int)call.Now;
                pending[me.Id] = true;
                if (ownPlayers != null && ownPlayers.Contains(friend)) { // the server's own players accept at once and send one back
                    pending.Remove(me.Id);
                    Gifts(me, "friendGiftsReceivePending")[friend.Id] = true;
                }
            }
            foreach (var p in new[] { me, friend }) p.State["giftsPendingAmount"] = Gifts(p, "friendGiftsReceivePending").Count;
            return null;
        }

        JsonObject AcceptNewFBFriendsGifts(Call call) {
            int count = call.Player.State["newFbFriends"].AsArray().Count;
            call.Player.State["newFbFriends"] = new JsonArray();
            return Grant(call.Player, gameConfig["newFBFriendReward"], count);
        }

        // The Facebook stand-in's token ends with its user id (what the Graph API's /me would answer). The first connect
        // of an id gives fbConnectReward and makes the player a new friend of the others; an id that belongs to
        // another player moves this device to that player.
        JsonObject FBConnect(Call call) {
            string token = call["fbAccessToken"], fbId = token.Substring(token.LastIndexOf('-') + 1);
            if (fbOwners.TryGetValue(fbId, out string owner) && owner != call.Player.Id) {
                call.Player = players[owner];
                return new JsonObject { ["fbConnectAction"] = "reassigned_to_existing_user", ["userToken"] = call.Player.Token };
            }
            var me = call.Player;
            me.State["fbUserID"] = fbId;
            me.State["loginDialogShown"] = true;
            me.State["fbFriendIds"] = FbFriendIds(me);
            if (owner != null) return new JsonObject { ["isRewardGiven"] = false };
            fbOwners[fbId] = me.Id;
            foreach (var p in Friends(me))
                p.State["newFbFriends"].AsArray().Add(new JsonObject {
                    ["userName"] = me.State["userName"].DeepClone(), ["currIsland"] = me.State["islands"].AsArray().Last()["name"].DeepClone(), ["fbUserID"] = fbId });
            var reply = Grant(me, gameConfig["fbConnectReward"], 1);
            reply["isRewardGiven"] = true;
            return reply;
        }

        // count times the reward ({type: a PrizeType name, amount}) added to its balance; the reply's prize for the client's animation.
        static JsonObject Grant(Player p, JsonNode reward, int count) {
            string type = (string)reward["type"];
            int amount = count * Int(reward, "amount");
            Give(p.State, new JsonObject(), type, amount);
            return new JsonObject { ["productType"] = type, ["productAmount"] = amount };
        }

        // The client sends only names with at least 4 non-space characters; the name ends the login dialog for good.
        JsonObject SetUserName(Call call) {
            string name = call["userName"] ?? "";
            if (name.Replace(" ", "").Length < 4) throw new Refusal("invalid_user_name");
            call.Player.State["userName"] = name;
            call.Player.State["loginDialogShown"] = true;
            return null;
        }

        // Fields referrer[key] = value, kept as the player's referrer.
        JsonObject SetReferrer(Call call) {
            var referrer = new JsonObject();
            foreach (var f in call.Fields.Where(f => f.Key.StartsWith("referrer[") && f.Key.EndsWith("]")))
                referrer[f.Key["referrer[".Length..^1]] = f.Value;
            call.Player.State["referrer"] = referrer;
            return null;
        }
    }
}
