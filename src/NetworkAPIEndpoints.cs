/// <summary>
/// Table of relative server paths for the game's network requests, one static read-only string per
/// server action. The paths are grouped roughly by area: session, combat and roulette, Facebook
/// linking, gifts, the island map, stored player flags, and rewards and purchases.
/// </summary>
public class NetworkAPIEndpoints
{
	public static readonly string INITIALIZE = "initialize";
	public static readonly string PING = "ping";
	public static readonly string COMPLETE_ATTACK = "targets/complete_attack";
	public static readonly string COMPLETE_STEAL = "targets/complete_steal";
	public static readonly string SPIN_ROULETTE = "spin_roulette";
	public static readonly string PURCHASED = "purchased";
	public static readonly string USE_SPIN_PACK = "use_spin_pack";
	public static readonly string FB_CONNECT = "facebook/connect";
	public static readonly string GET_FRIENDS_LEADERBOARD = "get_friends_leaderboard";
	public static readonly string FB_UPDATE_FRIEND_IDS = "facebook/update_friend_ids";
	public static readonly string FB_SET_CONNECTED = "facebook/set_connected";
	public static readonly string SET_REFERRER = "set_referrer";
	public static readonly string SET_USER_NAME = "set_user_name";
	public static readonly string ACCEPT_AND_SEND_GIFT = "accept_and_send_gift";
	public static readonly string ACCEPT_ALL_GIFTS = "accept_all_gifts";
	public static readonly string ACCEPT_NEW_FB_FRIENDS_GIFTS = "accept_new_fb_friends_gifts";
	public static readonly string GET_VIDEO_REWARD = "get_video_reward";
	/// <summary>
	/// Island map actions share the island/ prefix.
	/// </summary>
	public static readonly string MOVE_TO_NEXT_ISLAND = "island/move_to_next_island";
	public static readonly string UPGRADE_ZONE = "island/upgrade_zone";
	public static readonly string COLLECT_MAP_RESOURCES = "island/collect_resources";
    public static readonly string COLLECT_ALL_MAP_RESOURCES = "island/collect_all_resources";
    public static readonly string BUY_ISLAND_STATUE = "island/buy_statue";
	public static readonly string MARK_INBOX_READ = "mark_inbox_messages_read";
	public static readonly string CLAIM_SPINS_FOR_GEMS = "claim_spins_for_gems";
	
	/// <summary>
	/// Endpoints that store player flags such as offline state, tutorial progress, notification
	/// settings and popup states.
	/// </summary>
	public static readonly string RESET_OFFLINE_STATE = "reset_offline_state";
	public static readonly string UPDATE_TUTORIAL_STATE = "update_tutorial_state";
	public static readonly string SET_WRATH_STEAL_NOTIFICATION_STATE = "set_wrath_steal_notification_state";
	public static readonly string SET_GENERAL_NOTIFICATION_STATE = "set_general_notification_state";
	public static readonly string SET_RATE_POPUP_STATE = "set_rate_popup_state";
	public static readonly string SET_LIKE_POPUP_STATE = "set_like_popup_state";
	public static readonly string SET_SPECIAL_OFFER_SHOWN = "set_special_offer_shown";
	
	/// <summary>
	/// Reward, coupon and purchase-consumption endpoints.
	/// </summary>
	public static readonly string GET_FREE_SPINS = "get_free_spins";
    public static readonly string GET_INSTALL_FROM_WEB_REWARD = "get_install_from_web_reward";
    public static readonly string CONSUME_COUPON = "coupons/consume";
    public static readonly string CONSUME_SYRANOR_PURCHASES = "/consume_syranor_purchases";
    public static readonly string CONSUME_FB_PURCHASE = "/facebook/consume_purchase";
}
