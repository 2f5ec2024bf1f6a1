/*
 * Sends game actions to the server as form POSTs and handles every reply in one place. Each public
 * method builds a NetworkRequestInfo through CreateRequest, which adds the session fields. It then
 * hands the info to SendRequest, which wraps it in an HTTPRequest tagged with that info and
 * records both in the pending lists. OnRequestFinished parses the JSON reply and, unless the
 * failure reason allows a resend, removes the request and all its retry copies from those lists.
 * It then updates game and player state, handles reasons that force a reboot, and calls the
 * caller's callback. LateUpdate watches the same lists every frame to resend stale requests, show
 * a spinner, or declare a connection timeout, while AbortAllPendingRequests empties them so that
 * later replies are ignored.
 */
using System;
using System.Text;
using System.Collections.Generic;
using Boomlagoon.JSON;
using UnityEngine;
using UnityEngine.Events;
using BestHTTP;
using DG.Tweening;
using UnityEngine.Purchasing;
using Facebook;
using Facebook.Unity;

public class NetworkManager : Singleton<NetworkManager> {
  // ===========================================================================
  // NETWORK REQUEST FUNCTIONS ===================================================

  private float lastRequestTimestamp;
  /// <summary>
  /// Looping DOTween sequence created by SetPingInterval; it is kept so that a new interval can
  /// kill the old loop instead of running a second one beside it.
  /// </summary>
  private Sequence pingInterval;

  /// <summary>
  /// Kept in step with pendingRequests; apart from adds and removals, it is read only to list
  /// endpoint names in the timeout report.
  /// </summary>
  private List<NetworkRequestInfo> pendingRequestsInfo = new List<NetworkRequestInfo>();
  /// <summary>
  /// HTTP requests sent and not yet settled, including retry copies, which share their original's
  /// requestID; LateUpdate reads this list for timing and retries, and OnRequestFinished ignores
  /// any reply whose request is no longer in it.
  /// </summary>
  private List<HTTPRequest> pendingRequests = new List<HTTPRequest>();

  private static string[] ALLOW_IDLE_TIME_ENDPOINTS = {
    NetworkAPIEndpoints.INITIALIZE,
    NetworkAPIEndpoints.PING,
    NetworkAPIEndpoints.PURCHASED
  };

  /// <summary>
  /// A failed reply with one of these reasons leaves its request in both pending lists and skips
  /// the game callback, so LateUpdate can resend it later.
  /// </summary>
  private static string[] ALLOW_RETRY_FOR_FAILURE_REASONS = {
    NetworkRequestFailureReason.REQUEST_IN_PROCESS,
    NetworkRequestFailureReason.INVALID_JSON_RESPONSE,
  };

  /////////////////////////////////////////////////////////////////////////////

  void Awake() {
    // Starts the shared clock that LateUpdate's retry check compares against; SendRequest,
    // Initialize and the timeout branch reset it.
    lastRequestTimestamp = Time.realtimeSinceStartup;
  }

  /// <summary>
  /// Runs every frame; while a reboot is pending it returns at once, so no spinner, timeout message
  /// or retry is started.
  /// </summary>
  void LateUpdate() {
    if (AppStateManager.Instance.waitingForReboot)
      return;

    // check if we exceeded the interval

    float maxRequestTime = 0;
    int pingCount = 0;
    // Collected here and resent after the loop, because ResendRequest adds to pendingRequests, and
    // a List cannot change while foreach is enumerating it.
    List<NetworkRequestInfo> retryRequests = new List<NetworkRequestInfo>();

    foreach (HTTPRequest pendingRequest in pendingRequests) {
      // Tag always holds the NetworkRequestInfo that SendRequest attached.
      NetworkRequestInfo requestInfo = (NetworkRequestInfo)pendingRequest.Tag;
      if (requestInfo.endPoint == NetworkAPIEndpoints.PING) {
	pingCount++;
      }

      // The first PING in the list is left out of the longest-wait measure, so one slow background
      // ping never triggers the spinner or the timeout; from the second PING on, each counts like
      // any other request. VerifyUser also posts to the PING endpoint, so this rule covers it as
      // well.
      if (requestInfo.endPoint != NetworkAPIEndpoints.PING || pingCount > 1) {
	// Age is measured from each info's own timestamp; the original entry stays pending beside its
	// retry copy, so the largest age keeps growing from the first send.
	maxRequestTime = Mathf.Max(maxRequestTime, Time.realtimeSinceStartup - requestInfo.timestamp);
      }

      // The quiet gap is measured from the most recent send of any request, not from this
      // request's own send. With serverRetryInterval 2 the floor raises it to 3 seconds, so once
      // nothing has been sent for 3 seconds, every pending non-aborted request not yet marked is
      // resent in this frame. The copy constructor marks only the original; the new copy starts
      // unmarked and can be resent after a later quiet gap.
      if (pendingRequest.State != HTTPRequestStates.Aborted
	  && Time.realtimeSinceStartup - lastRequestTimestamp > Mathf.Max(GameConfig.Instance.serverRetryInterval, 3)
	  && !requestInfo.isRetryInitiated) {
	retryRequests.Add(requestInfo);
      }
    }

    // The limits have floors: a serverConnectionTimout of 5 becomes 8 seconds. On the boot screen
    // this branch is skipped, and only the spinner branch below can fire.
    if (maxRequestTime > Mathf.Max(GameConfig.Instance.serverConnectionTimout, 8) && !AppStateManager.Instance.IsInBootScreen) {
      string pendingRequestsInfoList = string.Empty;

      foreach (NetworkRequestInfo requestInfo in pendingRequestsInfo) {
        // Endpoint names are joined with no separator.
        pendingRequestsInfoList += requestInfo.endPoint;
      }

      ErrorHandler.Instance.errorDebugInfo.Clear();

      ErrorHandler.Instance.errorDebugInfo["pendingRequests"] = pendingRequestsInfoList;

      Debug.LogError("connection_timeout");

      // in case we will have a timout again after the reboot - give him more time
      lastRequestTimestamp = Time.realtimeSinceStartup;
      
      // The app enters its waiting-for-reboot state first; the message's button performs the
      // reboot itself.
      AppStateManager.Instance.WaitForReboot();
      if (UIManager.Instance != null) {
      	UIManager.Instance.HideModalSpinner();
      }

      Message
        .Display("connection_error", "connection_error_content", "ok")
        .AddOnMainBtnClick(AppStateManager.Instance.Reboot);
    } else if (maxRequestTime > Mathf.Max(GameConfig.Instance.serverConnectionSpinnerThreshold, 4) && UIManager.Instance != null) {
      UIManager.Instance.ShowModalSpinner(); // the modal spinner is hidden only when the request is completed

    }

    // Re-read here because the timeout branch above may have just called WaitForReboot in this
    // same frame.
    if (!AppStateManager.Instance.waitingForReboot) {
      foreach (NetworkRequestInfo info in retryRequests) {
	ResendRequest(info);
      }
    }
  }

  /////////////////////////////////////////////////////////////////////////////

  public void Initialize(string userName, 
                         string pushNotificationsToken, 
                         string deviceID,
                         string advertisingID,
                         string lostVideoRewardID,
                         string lostVideoRewardTime,
                         bool isStealInProgress,
                         bool isAttackInProgress,
                         System.Action<NetworkResponse> callback) {

    // Restarts the clock that LateUpdate's retry check reads; SendRequest resets it again when the
    // request goes out.
    lastRequestTimestamp = Time.realtimeSinceStartup;

    NetworkRequestInfo request = CreateRequest(NetworkAPIEndpoints.INITIALIZE, callback);

    request.AddField("userName", userName);

    // Optional identifiers are sent only when non-empty, so the server gets no key at all rather
    // than an empty value.
    if (pushNotificationsToken != null && pushNotificationsToken != string.Empty) {
      request.AddField("pushNotificationsToken", pushNotificationsToken);
    }

    if (deviceID != null && deviceID != string.Empty) {
      request.AddField("deviceID", deviceID);
    }

    if (advertisingID != null && advertisingID != string.Empty) {
      request.AddField("advertisingID", advertisingID);
    }

    // Any other platform, including the editor, reports desktop.
    string platform = "desktop";

    if (Application.platform == RuntimePlatform.IPhonePlayer) {
      platform = "ios";
    } else if (Application.platform == RuntimePlatform.Android) {
      platform = "android";
    } else if (Application.platform == RuntimePlatform.WebGLPlayer) {
      platform = "webgl";
    }
    request.AddField("platform", platform);

    // These two are skipped only when null, so an empty string is still sent.
    if (lostVideoRewardID != null) {
      request.AddField("lostVideoRewardID", lostVideoRewardID);
    }
    if (lostVideoRewardTime != null) {
      request.AddField("lostVideoRewardTime", lostVideoRewardTime);
    }

    // Flags are sent as the literal text true and are left out entirely when false.
    if (isStealInProgress) {
      request.AddField("isStealInProgress", "true");
    }

    if (isAttackInProgress) {
      request.AddField("isAttackInProgress", "true");
    }

    // Syranor and Facebook blocks are independent; both sets of fields can be sent in one request.
    if (BootManager.IsSyranor == true) {
      request.AddField("isSyranor", "true");

      request.AddField("syranorUserID", BootManager.SyranorUserID);
      request.AddField("syranorSessionKey", BootManager.SyranorSessionKey);
      request.AddField("syranorSessionID", BootManager.SyranorSessionID);
    }

    // Both checks must pass, and each token field is then added only when it is non-empty.
    if (BootManager.IsFB == true && Facebook.Unity.FB.IsLoggedIn == true) {
      request.AddField("isFB", "true");

      if (AccessToken.CurrentAccessToken != null) {
        if (string.IsNullOrEmpty(AccessToken.CurrentAccessToken.UserId) == false) {
          request.AddField("fbUserID", AccessToken.CurrentAccessToken.UserId);
        }

        if (string.IsNullOrEmpty(AccessToken.CurrentAccessToken.TokenString) == false) {
          request.AddField("fbAuthToken", AccessToken.CurrentAccessToken.TokenString);
        }
      }
    }

    SendRequest(request);
  }

  /////////////////////////////////////////////////////////////////////////////

  public void InitiateZoneUpgrade(ZoneType zoneToUpgrade, System.Action<NetworkResponse> callback) {
    NetworkRequestInfo request = CreateRequest(NetworkAPIEndpoints.UPGRADE_ZONE, callback);
    
    // Sent as the enum member's name.
    request.AddField("zone", zoneToUpgrade.ToString());
    
    SendRequest(request);    
  }

  /////////////////////////////////////////////////////////////////////////////

  public void AcceptAndSendGift(string friendID, System.Action<NetworkResponse> callback) {
    NetworkRequestInfo request = CreateRequest(NetworkAPIEndpoints.ACCEPT_AND_SEND_GIFT, callback);
    
    request.AddField("friendID", friendID);
    
    SendRequest(request);    
  }

  /////////////////////////////////////////////////////////////////////////////

  public void AcceptAllGifts(System.Action<NetworkResponse> callback) {
    NetworkRequestInfo request = CreateRequest(NetworkAPIEndpoints.ACCEPT_ALL_GIFTS, callback);
        
    SendRequest(request);    
  }
 
  /////////////////////////////////////////////////////////////////////////////

  public void AcceptNewFBFriendsGifts(System.Action<NetworkResponse> callback) {
    NetworkRequestInfo request = CreateRequest(NetworkAPIEndpoints.ACCEPT_NEW_FB_FRIENDS_GIFTS, callback);
        
    SendRequest(request);    
  }

  /////////////////////////////////////////////////////////////////////////////
  // realtime leaderboard
  /////////////////////////////////////////////////////////////////////////////

  public void GetFriendsLeaderboard(System.Action<NetworkResponse> callback) {
    NetworkRequestInfo request = CreateRequest(NetworkAPIEndpoints.GET_FRIENDS_LEADERBOARD, callback);
        
    SendRequest(request);    
  }

  /////////////////////////////////////////////////////////////////////////////
  
  public void CompleteSteal(int attackResult, bool isResume, System.Action<NetworkResponse> callback) {
    NetworkRequestInfo request = CreateRequest(NetworkAPIEndpoints.COMPLETE_STEAL, callback);

    // attackResult is sent as its decimal text; isResume is added only when true.
    request.AddField("attackResult", attackResult.ToString());
    if (isResume) {
      request.AddField("isResume", "true");
    }

    SendRequest(request);
  }

  /////////////////////////////////////////////////////////////////////////////

  public void CompleteAttack(string zoneName, bool isResume, System.Action<NetworkResponse> callback) {
    NetworkRequestInfo request = CreateRequest(NetworkAPIEndpoints.COMPLETE_ATTACK, callback);

    request.AddField("zoneName", zoneName);
    if (isResume) {
      request.AddField("isResume", "true");
    }

    SendRequest(request);
  }

  /////////////////////////////////////////////////////////////////////////////
  
  public void SetWrathStealNotificationState(bool state, System.Action<NetworkResponse> callback) {
    NetworkRequestInfo request = CreateRequest(NetworkAPIEndpoints.SET_WRATH_STEAL_NOTIFICATION_STATE,
                                               callback);
    
    // bool.ToString gives True or False with a capital letter, unlike the literal true used for
    // flags in other requests.
    request.AddField("state", state.ToString());
    SendRequest(request);
  }
  
  /////////////////////////////////////////////////////////////////////////////

  public void SetGeneralNotificationState(bool state, System.Action<NetworkResponse> callback) {
    NetworkRequestInfo request = CreateRequest(NetworkAPIEndpoints.SET_GENERAL_NOTIFICATION_STATE,
                                               callback);
    
    request.AddField("state", state.ToString());
    SendRequest(request);    
  }
  
  /////////////////////////////////////////////////////////////////////////////

  public void SetRatePopupState(int state) {
    // No callback: the reply still updates game and player state in OnRequestFinished, but nothing
    // else is called.
    NetworkRequestInfo request = CreateRequest(NetworkAPIEndpoints.SET_RATE_POPUP_STATE, null);

    request.AddField("state", state.ToString());
    SendRequest(request);    
  }

  /////////////////////////////////////////////////////////////////////////////

  public void SetLikePopupState(int state, System.Action<NetworkResponse> callback = null) {
    NetworkRequestInfo request = CreateRequest(NetworkAPIEndpoints.SET_LIKE_POPUP_STATE, callback);

    request.AddField("state", state.ToString());
    // allowNewMessages is always sent here, unlike in PingServer, where it is optional.
    request.AddField("allowNewMessages", "true");

    SendRequest(request);
  }
  
  /////////////////////////////////////////////////////////////////////////////

  public void GetVideoReward(string productID, System.Action<NetworkResponse> callback) {
    NetworkRequestInfo request = CreateRequest(NetworkAPIEndpoints.GET_VIDEO_REWARD, callback);

    request.AddField("productID", productID);
    
    SendRequest(request);
  }
  
  /////////////////////////////////////////////////////////////////////////////

  public void PingServer(bool allowNewMessages = false, System.Action<NetworkResponse> callback = null) {
    NetworkRequestInfo request = CreateRequest(NetworkAPIEndpoints.PING, callback);

    // The periodic pings from SetPingInterval pass true; a plain call leaves the field out.
    if (allowNewMessages) {
      request.AddField("allowNewMessages", "true");
    }

    SendRequest(request);
  }

  /////////////////////////////////////////////////////////////////////////////

  public void SpinRoulette(System.Action<NetworkResponse> callback) {
    NetworkRequestInfo request = CreateRequest(NetworkAPIEndpoints.SPIN_ROULETTE, callback);
        
    SendRequest(request);    
  }
  
  /////////////////////////////////////////////////////////////////////////////

  public void Purchased(Product product, System.Action<NetworkResponse> callback) {
    NetworkRequestInfo request = CreateRequest(NetworkAPIEndpoints.PURCHASED, callback);

    // All four values come from the store Product; localizedPrice is a decimal sent as its
    // ToString text.
    request.AddField("productID", product.definition.id);
    request.AddField("currencyType", product.metadata.isoCurrencyCode);
    request.AddField("currencyAmount", product.metadata.localizedPrice.ToString());
    request.AddField("receipt", product.receipt);

    SendRequest(request);
  }

  /////////////////////////////////////////////////////////////////////////////

  public void SetSpecialOfferShown() {
    NetworkRequestInfo request = CreateRequest(NetworkAPIEndpoints.SET_SPECIAL_OFFER_SHOWN, null);

    SendRequest(request);
  }

  /////////////////////////////////////////////////////////////////////////////

  public void UseSpinPack(System.Action<NetworkResponse> callback) {
    NetworkRequestInfo request = CreateRequest(NetworkAPIEndpoints.USE_SPIN_PACK, callback);

    SendRequest(request);    
  }

  /////////////////////////////////////////////////////////////////////////////

  public void MoveToNextWorld(System.Action<NetworkResponse> callback) {
    NetworkRequestInfo request = CreateRequest(NetworkAPIEndpoints.MOVE_TO_NEXT_ISLAND, callback);

    SendRequest(request);
  }
  
  /////////////////////////////////////////////////////////////////////////////

  public void FBConnect(string userAccessToken, System.Action<NetworkResponse> callback) {
    NetworkRequestInfo request = CreateRequest(NetworkAPIEndpoints.FB_CONNECT, callback);

    request.AddField("fbAccessToken", userAccessToken);
    
    SendRequest(request);
  }

  /////////////////////////////////////////////////////////////////////////////

  public void SetFBConnected(bool state) {
    NetworkRequestInfo request = CreateRequest(NetworkAPIEndpoints.FB_SET_CONNECTED, null);

    request.AddField("state", state.ToString());
    
    SendRequest(request);
  }

  /////////////////////////////////////////////////////////////////////////////
  
  public void FBUpdateFriendIds(string userAccessToken) {
    NetworkRequestInfo request = CreateRequest(NetworkAPIEndpoints.FB_UPDATE_FRIEND_IDS, null);

    request.AddField("fbAccessToken", userAccessToken);
    
    SendRequest(request);
  }

  /////////////////////////////////////////////////////////////////////////////

  public void SetReferrer(Dictionary<string, string> data) {
    NetworkRequestInfo request = CreateRequest(NetworkAPIEndpoints.SET_REFERRER, null);

    foreach(KeyValuePair<string, string> entry in (Dictionary<string, string>) data) {
      // Each entry gets a bracketed name, e.g. an entry source=ads is posted as
      // referrer[source]=ads.
      request.AddField("referrer[" + entry.Key + "]", entry.Value);
    }

    SendRequest(request);
  }

  /////////////////////////////////////////////////////////////////////////////

  public void SetUserName(string userName, System.Action<NetworkResponse> callback) {
    NetworkRequestInfo request = CreateRequest(NetworkAPIEndpoints.SET_USER_NAME, callback);

    request.AddField("userName", userName);

    SendRequest(request);
  }

  /////////////////////////////////////////////////////////////////////////////

  public void MarkInboxMessagesRead() {
    NetworkRequestInfo request = CreateRequest(NetworkAPIEndpoints.MARK_INBOX_READ, null);

    SendRequest(request);
  }

  /////////////////////////////////////////////////////////////////////////////

  public void UpdateTutorialState<T>(string stateName, T value, System.Action<NetworkResponse> callback) {
    NetworkRequestInfo request = CreateRequest(NetworkAPIEndpoints.UPDATE_TUTORIAL_STATE, callback);
    request.AddField("stateName", stateName);
    // value must not be null, because ToString is called on it; a bool is sent as True or False.
    request.AddField("value", value.ToString());
    SendRequest(request);
  }

  /////////////////////////////////////////////////////////////////////////////
  
  public void GetFreeSpins(bool IsInstallFromWebReward, System.Action<NetworkResponse> callback) {
    NetworkRequestInfo request;
    // The flag only chooses the endpoint; neither request carries extra fields.
    if(IsInstallFromWebReward){
      request = CreateRequest(NetworkAPIEndpoints.GET_INSTALL_FROM_WEB_REWARD, callback);
    }else{
    request = CreateRequest(NetworkAPIEndpoints.GET_FREE_SPINS, callback);
    }
    SendRequest(request);
  }

  /////////////////////////////////////////////////////////////////////////////

  public void ConsumeCoupon(string code, System.Action<NetworkResponse> callback) {
    NetworkRequestInfo request = CreateRequest(NetworkAPIEndpoints.CONSUME_COUPON, callback);
    request.AddField("code", code);
    SendRequest(request);
  }
  
  /////////////////////////////////////////////////////////////////////////////

  public void VerifyUser(string userID, string userToken, System.Action<NetworkResponse> callback) {
    // Posts to the PING endpoint with explicit credentials. The indexer is used because
    // CreateRequest may already have added userID and userToken from the current player, and
    // AddField's Dictionary.Add would throw on a duplicate key; the indexer overwrites or adds
    // them.
    NetworkRequestInfo request = CreateRequest(NetworkAPIEndpoints.PING, callback);

    request.fields["userID"] = userID;
    request.fields["userToken"] = userToken;

    SendRequest(request);
  }

  /////////////////////////////////////////////////////////////////////////////

  public void ConsumeSyranorPurchases(System.Action<NetworkResponse> callback) {
    NetworkRequestInfo request = CreateRequest(NetworkAPIEndpoints.CONSUME_SYRANOR_PURCHASES, callback);

    SendRequest(request);
  }

  /////////////////////////////////////////////////////////////////////////////

  public void SetPingInterval(float seconds) {
    // The previous loop is killed first, so only one ping timer runs.
    if(pingInterval != null) {
      pingInterval.Kill();
    }

    // One callback at max(seconds, 5) repeats forever, so SetPingInterval(2) pings every 5 seconds
    // and SetPingInterval(30) every 30.
    pingInterval = DOTween.Sequence().
    InsertCallback(Mathf.Max(seconds, 5), 
             () => {
               PingServer(true, null);
             }).
    SetLoops(-1);
  }

  /////////////////////////////////////////////////////////////////////////////

  public void ConsumeFBPurchase(string productID, string signedRequest, string paymentID, string developerPayload, System.Action<NetworkResponse> callback) {
    NetworkRequestInfo request = CreateRequest(NetworkAPIEndpoints.CONSUME_FB_PURCHASE, callback);

    request.AddField("productID", productID);
    request.AddField("signedRequest", signedRequest);
    request.AddField("paymentID", paymentID);
    request.AddField("developerPayload", developerPayload);

    SendRequest(request);
  }
  
  /////////////////////////////////////////////////////////////////////////////

  private NetworkRequestInfo CreateRequest(string endPoint, System.Action<NetworkResponse> callback) {
    // Every request starts with requestID and retryNumber from the NetworkRequestInfo constructor,
    // then the session fields below.
    var request = new NetworkRequestInfo(endPoint, Time.realtimeSinceStartup, callback);

    // Each session field is added only when non-null, so a request made before the player has a
    // userID or token simply omits those keys.
    if (UserState.CurrentPlayer.userID != null)
      request.AddField("userID", UserState.CurrentPlayer.userID);

    if (UserState.CurrentPlayer.stateHash != null)
      request.AddField("stateHash", UserState.CurrentPlayer.stateHash);

    // it's not possible to check for dependencies on game config object,
    // so we just check for null - when null it means the game needs to be rebooted
    if (GameConfig.Instance.configHash != null)
      request.AddField("configHash", GameConfig.Instance.configHash);

    if (UserState.CurrentPlayer.userToken != null)
      request.AddField("userToken", UserState.CurrentPlayer.userToken);

    // clientVersion is always sent.
    request.AddField("clientVersion", BootManager.ClientVersion);

    return request;
  }

  /////////////////////////////////////////////////////////////////////////////
  
  // Resends an existing request. previous data
  // is used.

  private void ResendRequest(NetworkRequestInfo requestInfo) {
    // The copy keeps the endPoint, callback, requestID and fields, and gets a new timestamp and
    // retryNumber + 1. The original is marked so LateUpdate never resends it again, but it stays
    // in the pending lists.
    var requestInfoCopy = new NetworkRequestInfo(requestInfo, Time.realtimeSinceStartup);
    
    SendRequest(requestInfoCopy);    
  }
  
  /////////////////////////////////////////////////////////////////////////////
  
  private void SendRequest(NetworkRequestInfo requestInfo) {
    // The URL is ServerPath with the endpoint string appended directly; OnRequestFinished is the
    // completion handler for every request.
    var newRequest = new HTTPRequest(new Uri(BootManager.ServerPath + requestInfo.endPoint), HTTPMethods.Post, OnRequestFinished);

    foreach (KeyValuePair<string, string> entry in requestInfo.fields) {
      newRequest.AddField(entry.Key, entry.Value);
    }
    // The info rides on the HTTP request as its Tag, where LateUpdate and OnRequestFinished
    // recover it.
    newRequest.Tag = requestInfo;

    // Recorded before Send, so the request is already pending when any completion handler runs.
    pendingRequestsInfo.Add(requestInfo);
    pendingRequests.Add(newRequest);

    Debug.Log(
      string.Format("{0} Sending request: {1}",
                    Time.time,
                    requestInfo.endPoint)
    );

    // Every send, including a retry, restarts LateUpdate's retry clock.
    lastRequestTimestamp = Time.realtimeSinceStartup;

    newRequest.Send();
  }

  /////////////////////////////////////////////////////////////////////////////
  // this function should be called only before the game is rebooted
  // it will allow all pending request to be canceled, so we won't have responses in new game session

  public void AbortAllPendingRequests() {  
    // Once both lists are cleared, any reply still arriving fails OnRequestFinished's Contains
    // check and is ignored.
    pendingRequestsInfo.Clear();

    foreach (HTTPRequest request in pendingRequests) {
      // Abort() is called only if the request is not finished, because after it's finished the callback can be called when the game is restarted
      // eg: Completing Steal -> Request is Finished -> sometimes it breaks the game session because CompleteSteal callback is called when game id restarted
      if (request.State < HTTPRequestStates.Finished)
        request.Abort();
    }

    pendingRequests.Clear();
  }

  /////////////////////////////////////////////////////////////////////////////

  public void OnRequestFinished(HTTPRequest request, HTTPResponse response) {

    NetworkRequestInfo info = (NetworkRequestInfo)request.Tag;

     // Ignored here are aborted requests and any request no longer listed. That covers those
     // cleared by AbortAllPendingRequests, and copies already removed when another copy with the
     // same requestID completed.
     if (request.State == HTTPRequestStates.Aborted || !pendingRequests.Contains(request)) {
	 return;
     }

    if (response != null) {
      Debug.Log(Time.time + " NetworkManager::OnRequestFinished");

      // A body that does not parse as a JSON object gives null here and is replaced below by a
      // built failure reply.
      JSONObject parsedJson = JSONObject.Parse(response.DataAsText);

      if (parsedJson == null) {
        string invalidJsonResponse = response.DataAsText;

        // A non-empty body is cut to its first 300 characters and stripped of double quotes before
        // it goes into the error report; a null or empty body is reported as it is.
        if (!string.IsNullOrEmpty(invalidJsonResponse)) {
          // limit data length

          invalidJsonResponse = invalidJsonResponse.Substring(0, Math.Min(invalidJsonResponse.Length, 300));

          invalidJsonResponse = invalidJsonResponse.Replace("\"", null);
        }

        // errorDebugInfo is filled just for the LogError call below and cleared right after, so
        // these fields go out only with this one error.
        ErrorHandler.Instance.errorDebugInfo.Clear();

        ErrorHandler.Instance.errorDebugInfo["request"] = info.ToString();
        ErrorHandler.Instance.errorDebugInfo["requestState"] = request.State.ToString();
        ErrorHandler.Instance.errorDebugInfo["requestException"] = (request.Exception != null) ? request.Exception.ToString() : string.Empty;

        ErrorHandler.Instance.errorDebugInfo["response"] = invalidJsonResponse;
        ErrorHandler.Instance.errorDebugInfo["responseStatusCode"] = response.StatusCode.ToString();

        Debug.LogError("Invalid response from server");

        ErrorHandler.Instance.errorDebugInfo.Clear();

        // Status 500 becomes SERVER_EXCEPTION, which settles the request and reaches the callback
        // as a failure. Any other status becomes INVALID_JSON_RESPONSE, which keeps the request
        // pending for a resend and skips the callback.
        parsedJson = new JSONObject();
        parsedJson.Add("serverTime", 0);
        parsedJson.Add("success", false);
        parsedJson.Add("reason", (response.StatusCode == 500) ? NetworkRequestFailureReason.SERVER_EXCEPTION : NetworkRequestFailureReason.INVALID_JSON_RESPONSE);
      }

      NetworkResponse networkResponse = new NetworkResponse(parsedJson);

      // true here means the request is settled and leaves the pending lists; it turns false only
      // for a failure whose reason is in ALLOW_RETRY_FOR_FAILURE_REASONS.
      bool shouldRetry = true;

      if (!networkResponse.IsSuccessful) { // if the response request is not succesfull -> check if the retry function can be allowed

        // check if we can retry this request

        foreach (string text in ALLOW_RETRY_FOR_FAILURE_REASONS) {
          if (text == networkResponse.FailureReason) {
            shouldRetry = false;

            break;
          }
        }
      }

      if (shouldRetry) {
        pendingRequestsInfo.Remove(info);
        pendingRequests.Remove(request);

        // remove all retries in case they exist

        pendingRequestsInfo.RemoveAll((NetworkRequestInfo requestInfo) => {
          return requestInfo.requestID == info.requestID;
        });

        pendingRequests.RemoveAll((HTTPRequest pendingRequest) => {
          NetworkRequestInfo requestInfo = (NetworkRequestInfo)pendingRequest.Tag;

          return requestInfo.requestID == info.requestID;
        });

        // The spinner that LateUpdate shows is hidden only on this settled path or by the timeout
        // branch.
        if (UIManager.Instance != null) {
      	  UIManager.Instance.HideModalSpinner();
        }
      }

      // A request kept pending for a retry (on the boot screen too) calls back only with its final reply.
      bool skipGameCallback = !shouldRetry;

      // the network manager can take over the callbacks restart the app and not
      // call the callback method anymore -> done if user data or config changed wqhile the
      // the server communication is in progress or invalid session

      GameState.Instance.UpdateWithNetworkResponse(networkResponse);

      // On success the current player is rebuilt from data.userState, and its userID is saved to
      // PlayerPrefs.
      if (networkResponse.IsSuccessful) {
        // if we don't reboot we continue to parse the data

        Debug.Log("Request completed successfully\n" + parsedJson);

        UserState.CurrentPlayer.InitFromJson(networkResponse.ResponseData.GetObject("userState"), isMe: true);

        PlayerPrefs.SetString("userID", UserState.CurrentPlayer.userID);

        // When a reply carries a token, it replaces the stored one and CreateRequest sends it with
        // later requests.
        if (networkResponse.ResponseData.ContainsKey("userToken")) {
          string userToken = networkResponse.ResponseData.GetString("userToken");

          Debug.Log("settings user token");
          PlayerPrefs.SetString("userToken", userToken);
          UserState.CurrentPlayer.userToken = userToken;
        }
      } else {
        Debug.Log("Request failed " + networkResponse.FailureReason + "\n" + parsedJson);

        // if we allow the game callback to be called when we are in a reboot process of waiting for one
        // who knows what can happen

        if (!AppStateManager.Instance.IsInBootScreen && !AppStateManager.Instance.waitingForReboot) {
          // Reboot reasons are acted on only outside the boot screen and when no reboot is already
          // pending. Otherwise the callback still runs, unless the reason is one that keeps the
          // request pending.
          switch (networkResponse.FailureReason) {

          // Each reboot case skips the callback, enters the waiting-for-reboot state, and shows a
          // message whose button reboots.
          case NetworkRequestFailureReason.USER_NOT_FOUND: {
            skipGameCallback = true;

            AppStateManager.Instance.WaitForReboot();

            Message.Display("user_not_found", "user_not_found_content", "ok").AddOnMainBtnClick(AppStateManager.Instance.Reboot);
          }
            break;

          case NetworkRequestFailureReason.GAME_CONFIG_CHANGED: {
            skipGameCallback = true;
            // we don't false because we want to force a click on restart with no customization
            // forcing client to use the new server version

            GameConfig.Instance.configHash = null;

            // With configHash cleared on the line above, any request sent before the reboot omits
            // it.
            AppStateManager.Instance.WaitForReboot();

            Message.Display("restart_requierd", "config_changed_content", "ok").AddOnMainBtnClick(AppStateManager.Instance.Reboot);
          }
            break;

          case NetworkRequestFailureReason.CLIENT_OBSOLETE: {
            skipGameCallback = true;

            AppStateManager.Instance.WaitForReboot();

            Message.Display("update_required", "client_obsolete_content", "ok").AddOnMainBtnClick(AppStateManager.Instance.Reboot);
          }
            break;

          case NetworkRequestFailureReason.SESSION_INVALID: {
            skipGameCallback = true;

            AppStateManager.Instance.WaitForReboot();

            Message.Display("connection_error", "connection_error_content", "ok").AddOnMainBtnClick(AppStateManager.Instance.Reboot);
          }
            break;

          case NetworkRequestFailureReason.NEW_INBOX_MESSAGE: {
            skipGameCallback = true;

            AppStateManager.Instance.WaitForReboot();

            Message.Display("restart_requierd", "game_has_been_idle_content", "ok").AddOnMainBtnClick(AppStateManager.Instance.Reboot);
          }
            break;

          // These two already have skipGameCallback set through shouldRetry; setting it again
          // gives the same result.
          case NetworkRequestFailureReason.REQUEST_IN_PROCESS: {
            skipGameCallback = true;
          }
            break;

          case NetworkRequestFailureReason.INVALID_JSON_RESPONSE: {
            skipGameCallback = true;
          }
            break;

          // Any other reason, such as not_enough_gold, reaches the caller's callback as a failure.
          default: {
          }
            break;
          }
        }
      }

      // Exceptions thrown by the callback are logged and swallowed, so they do not escape into the
      // HTTP completion handler.
      if (!skipGameCallback && info.gameCallback != null) {
        try { // used to catch game related issue - so we don't manipulate server
          info.gameCallback(networkResponse);
        }
        catch (Exception ex) {
          Debug.LogException(ex);
        }
      }
    } else {
      // With no response object, the request stays in both pending lists and no callback runs, so
      // LateUpdate can resend it or raise the connection timeout.
      ErrorHandler.Instance.errorDebugInfo.Clear();

      ErrorHandler.Instance.errorDebugInfo["request"] = info.ToString();
      ErrorHandler.Instance.errorDebugInfo["requestState"] = request.State.ToString();
      ErrorHandler.Instance.errorDebugInfo["requestException"] = (request.Exception != null) ? request.Exception.ToString() : string.Empty;

      Debug.LogError("Null response from server");

      ErrorHandler.Instance.errorDebugInfo.Clear();
    }
  }
}

/// <summary>
/// Holds what is needed to send, resend and report one request: the form fields, the callback, and
/// the timing that LateUpdate uses.
/// </summary>
public class NetworkRequestInfo {
  public Action<NetworkResponse> gameCallback;
  public string endPoint;
  /// <summary>
  /// realtimeSinceStartup at creation; for a retry copy, the resend time.
  /// </summary>
  public float timestamp;
  /// <summary>
  /// 0 for a new request and one more than its source for each retry copy; the same number is also
  /// sent as the retryNumber field.
  /// </summary>
  public int retryNumber;

  public string requestID; // required to update request" if retrying
  public bool isRetryInitiated; // prevent sending multiple retries of same request

  /// <summary>
  /// AddField rejects a duplicate key, so each name can be added only once.
  /// </summary>
  public Dictionary<string, string> fields = new Dictionary<string, string>(); // important for retry

  public NetworkRequestInfo(string endPoint, float timestamp, Action<NetworkResponse> gameCallback) // create new request
  {
    this.endPoint = endPoint;
    this.timestamp = timestamp;
    this.gameCallback = gameCallback;

    this.retryNumber = 0;
    this.requestID = GameOps.GenerateRandomString(8); // requestID always generated on a single request level (not retry!)
    this.isRetryInitiated = false;

    // Both identifiers are ordinary form fields, so the server receives them on every send.
    AddField("requestID", this.requestID);
    AddField("retryNumber", retryNumber.ToString());
  }

  public NetworkRequestInfo(NetworkRequestInfo info, float timestamp) { // retry requests
    // Marks the source so LateUpdate never resends it again; only the newest copy can be resent.
    info.isRetryInitiated = true;

    this.endPoint = info.endPoint;
    this.timestamp = timestamp;
    this.gameCallback = info.gameCallback;

    this.retryNumber = info.retryNumber+1;
    this.requestID = info.requestID;

    // The source's own field is updated first so the copy below inherits the new number: from a
    // request with retryNumber 0, both dictionaries end up with retryNumber 1.
    info.fields["retryNumber"] = retryNumber.ToString();

    foreach (var kv in info.fields) {
      AddField(kv.Key, kv.Value);
    }
  }

  /// <summary>
  /// Dictionary.Add throws ArgumentException if fieldName is already present; the fields indexer
  /// overwrites instead.
  /// </summary>
  public void AddField(string fieldName, string value) {
    fields.Add(fieldName, value);
  }

  public override string ToString() {
    // Gives the endpoint followed by each key=value pair and a trailing space, e.g. the endpoint,
    // then requestID=x retryNumber=0 and so on; used in error reports.
    var sb = new StringBuilder(string.Format("{0} ", endPoint));
    foreach (var kv in fields)
      sb.AppendFormat("{0}={1} ", kv.Key, kv.Value);
    return sb.ToString();
  }
}
