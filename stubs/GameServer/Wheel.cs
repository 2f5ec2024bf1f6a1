// Stand-in game server: the wheel (spin_roulette with its steal and attack targets), spin packs and the free-spins gifts.
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer {
    public partial class Server {
        void AddWheel() {
            endpoints["spin_roulette"] = SpinRoulette;
            endpoints["use_spin_pack"] = UseSpinPack;
            endpoints["get_free_spins"] = c => GiveSpinPacks(c, "gotFreeSpins", "already_got_free_spins", 1);
            endpoints["get_install_from_web_reward"] = c => GiveSpinPacks(c, "gotInstallFromWebReward", "already_got_install_from_web_reward",
                Int(gameConfig["installFromWebReward"], "amount"));
        }

        // One spin: a tile of the wheel by the config's weights (the charged tile pays its own prize while it lasts),
        // its prize added to the player; the reply is the won tile, with the mini-game's data for a steal or an attack.
        JsonObject SpinRoulette(Call call) {
            var s = call.Player.State;
            if (Int(s, "spinsBalance") <= 0) throw new Refusal("not_enough_spins");
            s["spinsBalance"] = Int(s, "spinsBalance") - 1;
            s["spinCount"] = Int(s, "spinCount") + 1;

            var weights = serverConfig["tileWeights"].AsArray().Select(w => w.GetValue<int>()).ToArray();
            int pick = Random.Shared.Next(weights.Sum()), index = 0;
            while (pick >= weights[index]) pick -= weights[index++];
            var prize = (JsonObject)gameConfig["rouletteTiles"][index].DeepClone();
            var charged = s["rouletteChargedTiles"].AsArray().LastOrDefault();
            if (charged != null && Int(charged, "prizeIndex") == index && Int(charged, "expiryTime") > call.Now) prize = (JsonObject)charged.DeepClone();

            switch ((string)prize["prizeType"]) {
                case "Gold":
                    if (prize["prizeAmounts"] != null) prize["prizeAmount"] = prize["prizeAmounts"][Int(s, "activeRouletteGoldTiles")].GetValue<int>();
                    s["goldBalance"] = Int(s, "goldBalance") + Int(prize, "prizeAmount");
                    s["counters"]["GoldFromWheel"] = Int(s["counters"], "GoldFromWheel") + Int(prize, "prizeAmount");
                    s["leaderboardGold"] = Int(s, "leaderboardGold") + Int(prize, "prizeAmount");
                    break;
                case "Spins":
                    s["spinsBalance"] = Int(s, "spinsBalance") + Int(prize, "prizeAmount");
                    break;
                case "Shield":
                    s["shields"] = Math.Min(Int(serverConfig, "maxShields"), Int(s, "shields") + 1);
                    break;
                case "Steal":
                    prize["target"] = PickTarget(call, false).State.DeepClone();
                    prize["targetHealth"] = serverConfig["stealTargetHealth"].DeepClone();
                    call.Player.MiniGame = prize;
                    break;
                case "Attack":
                    prize["target"] = PickTarget(call, true).State.DeepClone();
                    call.Player.MiniGame = prize;
                    break;
            }
            return prize;
        }

        // A friend to steal from or attack (for an attack, one with a built zone that is not damaged; when none has one,
        // one of the server's own players has its damage repaired).
        Player PickTarget(Call call, bool needsBuilding) {
            var fitting = Friends(call.Player).Where(p => !needsBuilding || AttackableZones(p).Any()).ToList();
            if (fitting.Count == 0) {
                fitting.Add(ownPlayers[Random.Shared.Next(ownPlayers.Count)]);
                fitting[0].State["islands"].AsArray().Last()["damagedZones"] = new JsonArray();
            }
            return fitting[Random.Shared.Next(fitting.Count)];
        }

        // Zones of the current island with a level above 0 and no damage.
        static string[] AttackableZones(Player p) {
            var island = p.State["islands"].AsArray().Last();
            var damaged = island["damagedZones"].AsArray().Select(z => (string)z).ToArray();
            return island["zones"].AsObject().Where(z => z.Value.GetValue<int>() > 0 && !damaged.Contains(z.Key)).Select(z => z.Key).ToArray();
        }

        // A spin pack gives SpinsMax spins.
        JsonObject UseSpinPack(Call call) {
            var s = call.Player.State;
            if (Int(s, "spinPacks") <= 0) throw new Refusal("not_enough_spin_packs");
            int spins = gameConfig["spinsMaxes"][Int(s, "boosterLevel")].GetValue<int>();
            s["spinPacks"] = Int(s, "spinPacks") - 1;
            s["spinsBalance"] = Int(s, "spinsBalance") + spins;
            return new JsonObject { ["productType"] = "Spins", ["productAmount"] = spins };
        }

        // A gift of spin packs that each player gets once.
        JsonObject GiveSpinPacks(Call call, string flag, string refusal, int packs) {
            var s = call.Player.State;
            if ((bool)s[flag]) throw new Refusal(refusal);
            s[flag] = true;
            s["spinPacks"] = Int(s, "spinPacks") + packs;
            return null;
        }
    }
}
