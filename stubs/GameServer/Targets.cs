// Stand-in game server: the steal and attack won on the wheel (targets/complete_steal, targets/complete_attack), each
// recorded in the target's inbox, and the Greedy Time level-up that an attack's glory can bring.
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer {
    public partial class Server {
        void AddTargets() {
            endpoints["targets/complete_steal"] = CompleteSteal;
            endpoints["targets/complete_attack"] = CompleteAttack;
        }

        // The won mini-game of the given kind, ended by this call; a player with none has no target.
        static JsonObject EndMiniGame(Player player, string prizeType) {
            var game = player.MiniGame;
            if (game == null || (string)game["prizeType"] != prizeType) throw new Refusal("invalid_target");
            player.MiniGame = null;
            return game;
        }

        // Every strike hits every piggy: piggy i breaks when the summed damage reaches targetHealth[i] and gives its
        // share of the target's gold, times the player's steal bonus.
        JsonObject CompleteSteal(Call call) {
            var game = EndMiniGame(call.Player, "Steal");
            var s = call.Player.State;
            int damage = int.Parse(call["attackResult"]), targetGold = Int(game["target"], "goldBalance"), stolen = 0;
            for (int i = 0; i < 3; i++)
                if (damage >= game["targetHealth"][i].GetValue<int>())
                    stolen += (int)Math.Round(targetGold * gameConfig["stealPrizeRatios"][i].GetValue<double>());
            int collected = (int)Math.Round(stolen * gameConfig["stealBonusMultipliers"][Int(s, "activeStealBonusMultiplier")].GetValue<double>());
            s["goldBalance"] = Int(s, "goldBalance") + collected;
            s["leaderboardGold"] = Int(s, "leaderboardGold") + collected;
            s["counters"]["StealsCompleted"] = Int(s["counters"], "StealsCompleted") + 1;
            s["counters"]["GoldStolenByUser"] = Int(s["counters"], "GoldStolenByUser") + collected;

            var target = Known((string)game["target"]["id"]);
            if (target != null) {
                target.State["goldBalance"] = Math.Max(0, Int(target.State, "goldBalance") - stolen);
                ToInbox(target, call.Player, "stealMessage", stolen);
            }
            return new JsonObject { ["goldCollected"] = collected };
        }

        // A shield blocks the attack and is used up; otherwise the zone is damaged. Glory passing a multiple of
        // rouletteChargedTileGlory charges a wheel tile and fills the spins (Greedy Time).
        JsonObject CompleteAttack(Call call) {
            var game = EndMiniGame(call.Player, "Attack");
            var s = call.Player.State;
            bool succeeded = true;
            var target = Known((string)game["target"]["id"]);
            if (target != null) {
                succeeded = Int(target.State, "shields") == 0;
                if (succeeded) target.State["islands"].AsArray().Last()["damagedZones"].AsArray().Add(call["zoneName"]);
                else target.State["shields"] = Int(target.State, "shields") - 1;
                ToInbox(target, call.Player, succeeded ? "attackMessage" : "shieldMessage", 0);
            }
            int glory = Int(serverConfig, succeeded ? "attackGlory" : "blockedAttackGlory"), per = Int(gameConfig, "rouletteChargedTileGlory");
            int before = Int(s, "gloryPoints") / per;
            s["gloryPoints"] = Int(s, "gloryPoints") + glory;
            s["counters"]["AttacksCompleted"] = Int(s["counters"], "AttacksCompleted") + 1;
            int chargedTiles = Int(s, "gloryPoints") / per + 1;
            if (chargedTiles - 1 != before) {
                var tile = serverConfig["chargedTile"];
                s["spinsBalance"] = Int(s, "spinsBalance") + gameConfig["spinsMaxes"][Int(s, "boosterLevel")].GetValue<int>();
                s["rouletteChargedTiles"] = new JsonArray(new JsonObject {
                    ["prizeIndex"] = Int(tile, "prizeIndex"), ["prizeType"] = "Gold", ["prizeAmount"] = Int(tile, "prizeAmount") * chargedTiles,
                    ["expiryTime"] = call.Now + Int(tile, "duration"), ["isCharged"] = true });
            }
            return new JsonObject { ["attackSucceeded"] = succeeded, ["gloryPointsWon"] = glory };
        }

        // What the target sees in its inbox at its next start.
        void ToInbox(Player target, Player from, string messageType, int goldStolen) {
            RecordInboxMessage(target.Id, new JsonObject {
                ["messageType"] = messageType, ["userName"] = (string)from.State["userName"], ["goldStolen"] = goldStolen,
                ["currIsland"] = (string)from.State["islands"].AsArray().Last()["name"], ["fbUserID"] = (string)from.State["fbUserID"] ?? "" });
        }
    }
}
