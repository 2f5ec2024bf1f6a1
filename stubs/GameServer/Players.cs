// Stand-in game server: players (in memory) and the game endpoints; each endpoint returns its data keys, Dispatch adds userState.
using System;
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace GameServer {
    public partial class Server {
        const string TokenChars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";

        // A known player was checked by Dispatch; with no or an unknown userID a new player is made.
        JsonObject Initialize(Call call) {
            bool created = call.Player == null;
            if (created) call.Player = NewPlayer(call.Now);
            Console.WriteLine((created ? "new player " : "player ") + call.Player.Id + " platform=" + call["platform"] + " clientVersion=" + call["clientVersion"] + " pushToken=" + call["pushNotificationsToken"]);
            var data = new JsonObject { ["userToken"] = call.Player.Token, ["gameConfig"] = gameConfig.DeepClone() };
            // A steal or attack that the client still has under way starts again from what the spin sent.
            var game = call.Player.MiniGame;
            if (game != null && call["is" + game["prizeType"] + "InProgress"] == "true") data["restore" + game["prizeType"] + "Data"] = game.DeepClone();
            return data;
        }

        // A finished tutorial step, kept under the client's own key (the value is sent as "True").
        JsonObject UpdateTutorialState(Call call) {
            call.Player.State["tutorialState"][call["stateName"]] = bool.Parse(call["value"]);
            return null;
        }

        Player NewPlayer(long now) {
            string id;
            do id = RandomNumberGenerator.GetHexString(12, true); while (players.ContainsKey(id));
            var state = (JsonObject)newPlayer.DeepClone();
            state["id"] = id;
            state["islands"] = new JsonArray(NewIsland((string)gameConfig["islandOrder"][0]));
            state["lastActiveTime"] = (int)now;
            state["spinsRefillTime"] = 0;
            var player = new Player { Id = id, Token = RandomNumberGenerator.GetString(TokenChars, Int(serverConfig, "tokenLength")), State = state };
            players[id] = player;
            return player;
        }

        // An island as the client reads it: every zone at level 0, none damaged.
        JsonObject NewIsland(string name) {
            var zones = new JsonObject();
            foreach (var zone in gameConfig["zonesOrder"].AsArray()) zones[(string)zone] = 0;
            return new JsonObject { ["name"] = name, ["zones"] = zones, ["damagedZones"] = new JsonArray() };
        }

        // Time-driven state: below SpinsMax, spinsRefillAmount spins come back every spinsRefillInterval seconds;
        // spinsRefillTime is the server time of the next refill (0 while full).
        void Refresh(Player player, long now) {
            var s = player.State;
            int max = gameConfig["spinsMaxes"][Int(s, "boosterLevel")].GetValue<int>();
            int spins = Int(s, "spinsBalance"), interval = Int(gameConfig, "spinsRefillInterval");
            long next = Int(s, "spinsRefillTime");
            if (spins < max && next <= 0) next = now + interval;
            while (spins < max && next <= now) { spins = Math.Min(max, spins + Int(gameConfig, "spinsRefillAmount")); next += interval; }
            s["spinsBalance"] = spins;
            s["spinsRefillTime"] = spins < max ? (int)next : 0;
            s["lastActiveTime"] = (int)now;
        }
    }
}
