// Stand-in game server: the store (purchased, the prices sent at initialize, the web portals' purchases), the
// special offer and the video reward with its cooldown.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer {
    public partial class Server {
        readonly HashSet<string> consumedPurchases = new HashSet<string>();
        // The web portals' payments that a test's own call recorded: Facebook's as "paymentID productID", Syranor's as
        // product ids by player id.
        readonly HashSet<string> facebookPayments = new HashSet<string>();
        readonly Dictionary<string, List<string>> syranorPurchases = new Dictionary<string, List<string>>();

        void AddStore() {
            var initialize = endpoints["initialize"];
            endpoints["initialize"] = c => InitializeStore(c, initialize);
            endpoints["purchased"] = c => Consume(c, "store " + TransactionID(c["receipt"]), c["productID"]);
            endpoints["facebook/consume_purchase"] = c => facebookPayments.Contains(c["paymentID"] + " " + c["productID"])
                ? Consume(c, "facebook " + c["paymentID"], c["productID"]) : throw new Refusal("fb_purchase_error");
            endpoints["consume_syranor_purchases"] = ConsumeSyranorPurchases;
            endpoints["set_special_offer_shown"] = SetSpecialOfferShown;
            endpoints["get_video_reward"] = c => GiveVideoReward(c, c["productID"]);
        }

        // Adds to initialize: the store's prices, a new player's special offer (it lasts specialOfferDuration seconds)
        // and the reward of an ad watched at lostVideoRewardTime whose reply never came, unless it was given since.
        JsonObject InitializeStore(Call call, Func<Call, JsonObject> initialize) {
            bool created = call.Player == null;
            var data = initialize(call);
            var s = call.Player.State;
            if (created && s["specialOffer"]["id"] != null) s["specialOffer"]["expire_at"] = (int)call.Now + Int(serverConfig, "specialOfferDuration");
            var prices = new JsonObject();
            foreach (var item in gameConfig["storeItems"].AsObject()) {
                double usd = item.Value["priceUSD"].GetValue<double>();
                prices[item.Key] = new JsonObject { ["priceUSD"] = usd, ["localizedPriceString"] = "$" + usd.ToString("0.00", CultureInfo.InvariantCulture) };
            }
            data["iapStoreExtraData"] = prices;
            string lost = call["lostVideoRewardID"];
            if (lost != null && Int(s["canWatchRewardedVideoTimes"], lost) <= long.Parse(call["lostVideoRewardTime"]))
                data["rewarded_extra_data"] = GiveVideoReward(call, lost);
            return data;
        }

        // The store's receipt for a paid purchase (JSON, as the store stand-in writes it) names its transaction.
        static string TransactionID(string receipt) {
            try {
                var r = JsonNode.Parse(receipt);
                string id = (string)r["TransactionID"];
                if ((string)r["Store"] == "StandInStore" && (string)r["Payload"] == "paid" && Guid.TryParseExact(id, "N", out _)) return id;
            } catch (Exception) { }
            throw new Refusal("invalid_receipt");
        }

        /// <summary>A test's own call: the player paid for the product on the web page, on Syranor (it waits for
        /// consume_syranor_purchases) or, with its paymentID, on Facebook (granted once at facebook/consume_purchase).</summary>
        public void RecordPortalPurchase(string playerId, string productId, string facebookPaymentId = null) {
            lock (gate) {
                if (facebookPaymentId != null) { facebookPayments.Add(facebookPaymentId + " " + productId); return; }
                var pending = syranorPurchases[playerId] = syranorPurchases.GetValueOrDefault(playerId) ?? new List<string>();
                pending.Add(productId);
                players[playerId].State["syranorPendingPurchasesAmount"] = pending.Count;
            }
        }

        // A paid purchase, granted once: a pack's reply is its productType and productAmount, a bundle's its reward.
        JsonObject Consume(Call call, string purchase, string productId) {
            var product = gameConfig["storeItems"][productId ?? ""] ?? throw new Refusal("unknown_product");
            if (!consumedPurchases.Add(purchase)) throw new Refusal("purchase_already_consumed");
            var reward = new JsonObject();
            if (Grant(call.Player.State, product, reward)) return new JsonObject { ["reward"] = reward };
            return new JsonObject { ["productType"] = (string)product["productType"], ["productAmount"] = Int(product, "amount") };
        }

        // Gives a product (a bundle: each of its items, and it ends the player's special offer), adding it to reward;
        // true for a bundle.
        static bool Grant(JsonObject s, JsonNode product, JsonObject reward) {
            var items = product["items"].AsArray();
            foreach (var item in items.Count > 0 ? items : new JsonArray(product.DeepClone())) Give(s, reward, (string)item["productType"], Int(item, "amount"));
            if (items.Count > 0) s["specialOffer"] = new JsonObject();
            return items.Count > 0;
        }

        // Adds an amount to the player's balances and to a reward object (keys as the client's ComboReward reads
        // them); an upgrade raises the level that the player's special offer names.
        static void Give(JsonObject s, JsonObject reward, string type, int amount) {
            if (type == "Upgrades") {
                string upgrade = (string)s["specialOffer"]["upgradeType"];
                if (upgrade == null) return;
                s["active" + upgrade] = Int(s, "active" + upgrade) + amount;
                reward["upgrades"] ??= new JsonArray();
                for (int i = 0; i < amount; i++) reward["upgrades"].AsArray().Add(upgrade);
                return;
            }
            var (balance, key) = type switch {
                "Gold" => ("goldBalance", "gold"), "Spins" => ("spinsBalance", "spins"), "SpinsPack" => ("spinPacks", "spinPacks"),
                _ => throw new Refusal("unknown_product")
            };
            s[balance] = Int(s, balance) + amount;
            reward[key] = Int(reward, key) + amount;
        }

        // The portal's purchases still to collect (recorded by a test), given as one reward.
        JsonObject ConsumeSyranorPurchases(Call call) {
            var s = call.Player.State;
            var reward = new JsonObject();
            bool haveSpecialOffer = false;
            foreach (var productId in syranorPurchases.GetValueOrDefault(call.Player.Id) ?? new List<string>())
                haveSpecialOffer |= Grant(s, gameConfig["storeItems"][productId], reward);
            syranorPurchases.Remove(call.Player.Id);
            s["syranorPendingPurchasesAmount"] = 0;
            return new JsonObject { ["haveSpecialOffer"] = haveSpecialOffer, ["reward"] = reward };
        }

        JsonObject SetSpecialOfferShown(Call call) {
            if (call.Player.State["specialOffer"]["id"] != null) call.Player.State["specialOffer"]["is_shown"] = true;
            return null;
        }

        // The config's reward for watching the ad (server.videoRewards), then its cooldown.
        JsonObject GiveVideoReward(Call call, string productId) {
            var config = serverConfig["videoRewards"][productId ?? ""] ?? throw new Refusal("unknown_product");
            var times = call.Player.State["canWatchRewardedVideoTimes"];
            if (Int(times, productId) > call.Now) throw new Refusal("video_reward_in_cooldown");
            times[productId] = (int)call.Now + Int(config, "cooldown");
            return Grant(call.Player, config, 1);
        }
    }
}
