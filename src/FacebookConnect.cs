/*
 * Wraps the Facebook SDK for the game. Init starts the SDK once, and
 * AfterInitAndNetworkInitialized then syncs the login state with the game server through
 * NetworkManager. Both login methods send their result to HandleFb, which passes the access token
 * to the server and then either raises OnConnected or reboots the game. Friend paging keeps its
 * cursor in the static NextUrl. PayWithProductId hands a completed canvas payment to the server
 * through ConsumePurchase.
 */
using Boomlagoon.JSON;
using System.Collections.Generic;
using UnityEngine.Events;
using Facebook.Unity;
using UnityEngine;

public static class FacebookConnect
{
	public delegate void ConnectAction();
	public delegate void DisconnectAction();
	public static string UserCurrencyCode = null;

	public static float UserUSDToCurrencyExchange = 0;

	public static event ConnectAction OnConnected;
	public static event DisconnectAction OnDisconnected;

	public static readonly List<string> Permissions = new List<string> { "public_profile", "email", "user_friends" };
	public static bool IsSupported
    {
        get
        {
            // Only a Syranor boot on WebGL counts as unsupported; every other platform and boot
            // mode returns true.
            if (BootManager.IsSyranor && Application.platform == RuntimePlatform.WebGLPlayer)
                return false;
            return true;
        }
    }
	public static void Init(System.Action callback = null)
	{
		// A repeat call skips FB.Init and ActivateApp and runs the callback at once,
		// synchronously.
		if (FB.IsInitialized)
		{
			if (callback != null)
				callback();
			return;
		}

		Debug.Log("Initializing Facebook Connect...");
		FB.Init(() => 
		{
			Debug.Log("Succesfully initialized facebook!");
            if (IsSupported)
            {
                FB.ActivateApp();
            }
			
			if (callback != null)
				callback();
		});
	}
	
	/// <summary>
	/// Expects FB.Init to have finished and NetworkManager to be usable, since it reads
	/// FB.IsLoggedIn and the current access token and sends requests right away.
	/// </summary>
	public static void AfterInitAndNetworkInitialized(){
        if (!IsSupported)
            return;

		if(FB.IsLoggedIn)
		{
			Singleton<NetworkManager>.Instance.FBUpdateFriendIds(AccessToken.CurrentAccessToken.TokenString);
			GetUserCurrency();
		}
		else
		{
			Singleton<NetworkManager>.Instance.SetFBConnected(false);
		}

		if(BootManager.IsFB && FB.IsLoggedIn)
		{
			RestorePurchases();
		}
	}

	public static void Connect()
	{
		Debug.Log("[FacebookConnect]: Logging in to Facebook...");
		FB.LogInWithReadPermissions(Permissions, HandleFacebookConnectResult);
	}

	public static void ConnectWithCallback(System.Action<bool> fbResultCallbackAction)
	{
		Debug.Log("[FacebookConnect]: Logging in to Facebook...");
		FB.LogInWithReadPermissions(Permissions, r => HandleFb(r, fbResultCallbackAction));
	}

	public static void Disconnect()
	{
		Debug.Log("[FacebookConnect]: Disconnecting from Facebook");

		// Logs out locally first, then updates the server and raises OnDisconnected; the event
		// fires even if the user was not logged in.
		FB.LogOut();
		Singleton<NetworkManager>.Instance.SetFBConnected(false);

		if (OnDisconnected != null)
			OnDisconnected();
	}

	public static void HandleFacebookConnectResult(ILoginResult result)
	{
		HandleFb(result);
	}

	/// <summary>
	/// Checks the login result in order: null, error, cancel, then a non-empty raw result, and
	/// every failure branch passes false. True is reported only after the server accepts the token.
	/// A reply that moves the player to an existing account reports nothing, because the game waits
	/// for a reboot instead.
	/// </summary>
	private static void HandleFb(ILoginResult result, System.Action<bool> fbCustomAction = null)
	{
		if (result == null)
		{
			Debug.LogError("[FacebookConnect]: result is null!");
			if(fbCustomAction != null)
				fbCustomAction(false);
			return;
		}

		if (!string.IsNullOrEmpty(result.Error))
		{
			Debug.LogError("[FacebookConnect]: error: " + result.Error);
			if(fbCustomAction != null)
				fbCustomAction(false);
		}
		else if (result.Cancelled)
		{
			Debug.Log("[FacebookConnect]: Login cancelled!");
			if(fbCustomAction != null)
				fbCustomAction(false);
		}
		else if (!string.IsNullOrEmpty(result.RawResult))
		{
			Debug.Log("[FacebookConnect]: Succesfully connected to Facebook, User ID: " + result.AccessToken.UserId);
			
			Singleton<NetworkManager>.Instance.FBConnect(
				result.AccessToken.TokenString,
				response => {
					if (response.IsSuccessful)
					{
						Debug.Log("[FacebookConnect]: Succesfully authenticated with Facebook to the Greedy Gods server");
						if (response.ResponseData.ContainsKey("fbConnectAction") && response.ResponseData.GetString("fbConnectAction") == "reassigned_to_existing_user")
						{
							// Clears GameConfig's config hash before the reboot, which only runs
							// once the player taps the message button.
							GameConfig.Instance.configHash = null;
							// Reboot game since fb connect resulted in different user
							Singleton<AppStateManager>.Instance.WaitForReboot();
							Message.Display("game_restored","game_restored_content", "ok")
								.AddOnMainBtnClick(Singleton<AppStateManager>.Instance.Reboot);
						}
						else
						{
							if(response.IsSuccessful && response.ResponseData.ContainsKey("isRewardGiven") && response.ResponseData.GetBoolean("isRewardGiven"))
							{
								int amount = response.ResponseData.GetInt("productAmount");
								// Enum.Parse throws if productType is not exactly a PrizeType
								// member name, which would stop the rest of this callback.
								PrizeType type = (PrizeType)System.Enum.Parse(typeof(PrizeType),response.ResponseData.GetString("productType"));
								CommonAnimations.PlayAnimationByPrize(amount,type);
							}
							UIManager.Instance.navigationBar.CheckHiddenButtons();
							if(fbCustomAction != null)
								fbCustomAction(true);
							if (FacebookConnect.OnConnected != null)
								FacebookConnect.OnConnected();
						}
						
					}
					else
					{
						Debug.LogError("[FacebookConnect]: Failed to FB Connect: " + response.FailureReason);
						if(fbCustomAction != null)
							fbCustomAction(false);
					}
				}
			);
			
			// Runs as soon as the login succeeds, without waiting for the server reply above.
			GetUserCurrency();
		}
		else
		{
			Debug.LogError("[FacebookConnect]: Empty response!");
			if(fbCustomAction != null)
				fbCustomAction(false);
		}
	}

	/// <summary>
	/// Paging cursor shared by every GetInviteableFriends call; null means there is no further
	/// page.
	/// </summary>
	private static string NextUrl;
	
	public static bool HasNext()
	{
		return NextUrl != null;
	}
	public static void GetInviteableFriends(System.Action<JSONArray> callback = null, bool isNext = false)
	{
		// Example: a first call whose reply holds paging.next sets NextUrl and turns HasNext true,
		// and a later call with isNext fetches that page. With isNext but no cursor, the first
		// page of 20 is requested again.
		FB.API(isNext && NextUrl != null ? NextUrl : "/me/invitable_friends?fields=id,name,picture.width(150).height(150)&limit=20", HttpMethod.GET, results => 
		{
			// Cleared before parsing, so an error or a last page leaves HasNext false; overlapping
			// calls overwrite each other's cursor.
			NextUrl = null;

			if (results.Error != null)
			{
				if(callback != null)
					callback(new JSONArray());
				return;
			}

			var strRawResult = results.RawResult;
			var jsonResult = JSONObject.Parse(strRawResult);
			var data = jsonResult.GetArray("data");

			if (jsonResult.ContainsKey("paging"))
			{
				var paging = jsonResult.GetObject("paging");
				if (paging.ContainsKey("next"))
				{
					// Unescapes JSON-escaped slashes so the URL can be passed back to FB.API.
					NextUrl = paging.GetString("next").Replace(@"\/", "/");
				}
			}

			if(callback != null)
				callback(data);
		});
	}

	public static void SendInvitation(string to, System.Action<IAppRequestResult> callback = null)
	{
		// The event is reported before the dialog opens, so cancelled invitations are counted too.
		GameOpsUtils.ReportEvent("fb_invite");

		FB.AppRequest(
			message: "I'm having a great time playing Gready Gods. You have to check it out!",
			to: new string[] {to},
			data:"{\"campaign_name\": \"" + "fb_invite" + "\"}",
			title: "Greedy Gods",
			callback: r=> 
			{
				if(callback != null)
					callback(r);
			}
		);
	}

	public static void Invite()
	{
		FB.AppRequest(
			message: "I'm having a great time playing Gready Gods. You have to check it out!",
			to: null,
			data:"{\"campaign_name\": \"" + "fb_invite" + "\"}",
			title: "Greedy Gods"
		);
	}

	public static void GetUserCurrency()
	{
		
	}

	public static void RestorePurchases()
	{
		
	}

	public static void ConsumePurchase(string productID, string signedRequest, string paymentID, string developerPayload, string purchaseToken, UnityAction<string, NetworkResponse> callback = null)
	{
		// The product ID is passed back with the server response, so one callback can serve
		// several purchases.
		Singleton<NetworkManager>.Instance.ConsumeFBPurchase(productID, signedRequest, paymentID, developerPayload, response =>
		{
			if (callback != null)
				callback(productID, response);
		});
	}
	/// <summary>
	/// A payment that did not go through reaches the callback as a failed reply, so the waiting UI
	/// is released; a paid one is granted by the server.
	/// </summary>
	public static void PayWithProductId(string productID, UnityAction<string, NetworkResponse> callback = null)
	{
		FB.Canvas.PayWithProductId(productID, callback: result =>
		{
			// A failed or cancelled payment becomes a local failure response with
			// FB_PURCHASE_ERROR, and no server call is made.
			if (!string.IsNullOrEmpty(result.Error) || result.Cancelled)
			{
				Debug.Log("[FacebookConnect]: payment of " + productID + " not made: " + result.RawResult);
				JSONObject failure = new JSONObject();
				failure.Add("success", false);
				failure.Add("reason", NetworkRequestFailureReason.FB_PURCHASE_ERROR);
				if (callback != null)
					callback(productID, new NetworkResponse(failure));
				return;
			}

			JSONObject payment = JSONObject.Parse(result.RawResult);
			ConsumePurchase(productID, payment.GetString("signed_request"), payment.GetString("payment_id"), payment.GetString("developer_payload"), payment.GetString("purchase_token"), callback);
		});
	}
}
