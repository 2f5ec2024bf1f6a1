// Stand-in game server: the island endpoints (island/upgrade_zone, island/move_to_next_island) on the player's last island.
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer {
    public partial class Server {
        void AddIslands() {
            endpoints["island/upgrade_zone"] = UpgradeZone;
            endpoints["island/move_to_next_island"] = MoveToNextIsland;
        }

        // The zone's next level at its price in zonePrices; a damaged zone is repaired first, at half its level's price.
        JsonObject UpgradeZone(Call call) {
            var s = call.Player.State;
            var island = s["islands"].AsArray().Last();
            string zone = call["zone"];
            int level = Int(island["zones"], zone);
            var prices = gameConfig["islands"][(string)island["name"]]["zonePrices"][zone].AsArray();
            var damaged = island["damagedZones"].AsArray();
            var repair = damaged.FirstOrDefault(z => (string)z == zone);
            if (repair == null && level >= prices.Count) throw new Refusal("zone_maxed_out");
            int price = repair != null ? prices[level - 1].GetValue<int>() / 2 : prices[level].GetValue<int>();
            if (Int(s, "goldBalance") < price) throw new Refusal("not_enough_gold");
            s["goldBalance"] = Int(s, "goldBalance") - price;
            if (repair != null) damaged.Remove(repair);
            else island["zones"][zone] = level + 1;
            s["counters"]["BuildingsPurchased"] = Int(s["counters"], "BuildingsPurchased") + 1;
            return null;
        }

        // A complete island (every level bought, nothing damaged) opens the next one in islandOrder, with the
        // completed island's reward from the server config (spins, spinPacks, gold, upgrades) added to the balances.
        JsonObject MoveToNextIsland(Call call) {
            var s = call.Player.State;
            var islands = s["islands"].AsArray();
            var island = islands.Last();
            string name = (string)island["name"];
            var prices = gameConfig["islands"][name]["zonePrices"].AsObject();
            if (island["damagedZones"].AsArray().Count > 0 || prices.Any(p => Int(island["zones"], p.Key) < p.Value.AsArray().Count))
                throw new Refusal("island_incomplete");
            var order = gameConfig["islandOrder"].AsArray().Select(n => (string)n).ToList();
            int next = order.IndexOf(name) + 1;
            if (next >= order.Count || next >= Int(gameConfig, "maxIslandAvailableNumber")) throw new Refusal("last_island_completed");
            islands.Add(NewIsland(order[next]));
            var reward = (JsonObject)serverConfig["islandRewards"][name].DeepClone();
            foreach (var (key, balance) in new[] { ("spins", "spinsBalance"), ("spinPacks", "spinPacks"), ("gold", "goldBalance") })
                if (reward.ContainsKey(key)) s[balance] = Int(s, balance) + Int(reward, key);
            // An upgrade (an UpgradeType name) raises the player's active level of it.
            foreach (var upgrade in reward["upgrades"]?.AsArray() ?? new JsonArray()) s["active" + upgrade] = Int(s, "active" + upgrade) + 1;
            return new JsonObject { ["reward"] = reward };
        }
    }
}
