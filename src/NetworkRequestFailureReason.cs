/// <summary>
/// String constants matched against the reason field of a failed server reply, as read by
/// NetworkResponse.FailureReason. NetworkManager compares some of them to decide whether a request
/// stays pending for a resend or forces a reboot; any other reason reaches the request's callback
/// as a failure.
/// </summary>
public class NetworkRequestFailureReason {
  public const string ZONE_MAXED_OUT = "zone_maxed_out";
  public const string NOT_ENOUGH_GOLD = "not_enough_gold";
  public const string USER_NOT_FOUND = "user_not_found";
  public const string NOT_ENOUGH_ENERGY = "not_enough_energy";
  public const string USER_CURRENTLY_ACTIVE = "user_currently_active";
  public const string USER_BEING_ATTACKED = "user_being_attacked";
  public const string NOT_ENOUGH_SPINS = "not_enough_spins";
  public const string NOT_ENOUGH_REVENGE = "not_enough_revenge";

  public const string CONNECTION_TIMEOUT = "connection_timeout";
  public const string CONNECTION_FAILURE = "connection_failure";
  public const string CLIENT_OBSOLETE = "client_obsolete";

  public const string GAME_CONFIG_CHANGED = "game_config_changed";
  public const string SESSION_INVALID = "session_invalid";
  /// <summary>
  /// Also produced locally by NetworkManager when a reply body with a status other than 500 is not
  /// valid JSON.
  /// </summary>
  public const string INVALID_JSON_RESPONSE = "invalid_json_response";

  public const string ISLAND_INCOMPLETE = "island_incomplete";

  public const string LAST_ISLAND_COMPLETED = "last_island_completed";

  public const string SPECIAL_ABILITY_LOCKED = "special_ability_locked";
  public const string SPECIAL_ABILITY_ON_COOLDOWN = "special_ability_on_cooldown";

  public const string INVALID_TARGET = "invalid_target";

  /// <summary>
  /// A reply with this reason leaves the request pending so it can be resent.
  /// </summary>
  public const string REQUEST_IN_PROCESS = "request_in_process";

  public const string SERVER_SHUTDOWN = "server_shutdown";

  public const string MORE_ISLANDS_THEN_MAX_ON_WEB = "more_islands_then_max_on_web";

  public const string NEW_INBOX_MESSAGE = "new_inbox_message";

  public const string PURCHASE_ALREADY_CONSUMED = "purchase_already_consumed";

  public const string ALREADY_GOT_INSTALL_FROM_WEB_REWARD = "already_got_install_from_web_reward";

  public const string FB_PURCHASE_ERROR = "fb_purchase_error";

  /// <summary>
  /// Produced locally when the body of a status 500 reply is not valid JSON.
  /// </summary>
  public const string SERVER_EXCEPTION = "server_exception";

}
