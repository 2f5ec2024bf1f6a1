// Stand-in game server: the player's settings and prompts (notification flags, rate and like popups) and coupons.
using System.Text.Json.Nodes;

namespace GameServer {
    public partial class Server {
        void AddFlags() {
            endpoints["set_wrath_steal_notification_state"] = c => SetFlag(c, "isWrathStealNotificationsEnabled");
            endpoints["set_general_notification_state"] = c => SetFlag(c, "isGeneralNotificationsEnabled");
            endpoints["set_rate_popup_state"] = SetRatePopupState;
            endpoints["set_like_popup_state"] = SetLikePopupState;
            endpoints["coupons/consume"] = ConsumeCoupon;
        }

        // The client sends the flag as "True" or "False".
        JsonObject SetFlag(Call call, string flag) {
            call.Player.State[flag] = bool.Parse(call["state"]);
            return null;
        }

        // -1: the player rated the game, never ask again.
        JsonObject SetRatePopupState(Call call) {
            int state = int.Parse(call["state"]);
            call.Player.State["ratePopupState"] = state;
            if (state == -1) call.Player.State["isNeverShowRatePopup"] = true;
            return null;
        }

        // -1: the player opened the page, which gives the like reward once.
        JsonObject SetLikePopupState(Call call) {
            var s = call.Player.State;
            int state = int.Parse(call["state"]);
            s["likePopupState"] = state;
            bool gotReward = state == -1 && s["likeUsRewardGiven"] == null;
            if (gotReward) s["likeUsRewardGiven"] = true;
            var reply = Grant(call.Player, gameConfig["likeUsReward"], gotReward ? 1 : 0);
            reply["gotReward"] = gotReward;
            return reply;
        }

        // A code from the server's config gives its prize; the client shows an unknown code's refusal as an error.
        JsonObject ConsumeCoupon(Call call) {
            var coupon = serverConfig["coupons"][call["code"] ?? ""];
            if (coupon == null) throw new Refusal("invalid_coupon");
            return Grant(call.Player, coupon, 1);
        }
    }
}
