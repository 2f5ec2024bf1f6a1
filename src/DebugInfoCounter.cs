/// <summary>
/// Session counters sent with error reports as "debug_" plus the name.
/// </summary>
public enum DebugInfoCounter {
	session_start_inbox,
	session_start_fb_connect_popup,
	session_start_new_friends,
	session_start_free_spins_popup,
	session_start_install_from_web_reward_popup,
	free_spins_popup,
	fb_connect_popup,
	session_buildings_count,
	session_greedy_time_count,
	session_island_complete_count,
	shop_offers_count,
	shop_purchases_count,
	special_offer_bubble
}
