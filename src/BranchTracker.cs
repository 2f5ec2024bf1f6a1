/*
 * Keeps one persistent tracker that starts a Branch session on Start and, when the session
 * callback delivers link data, restores the player from it unless the "UserRestoredFromAppsFlyer"
 * pref is already set. Links carrying "hash" go through RestoreFromSyranor, which posts the hash
 * to a remote endpoint and, on a valid reply, stores session values on BootManager, sets prefs and
 * reboots the app. Other links need both "uid" and "utoken". The chosen dictionary is kept so
 * SendConversionDataToServer can pass it to NetworkManager once boot is far enough along.
 */
using System.Collections.Generic;
using BestHTTP;
using Boomlagoon.JSON;
using UnityEngine;

public class BranchTracker : MonoBehaviour
{
	public static BranchTracker instance;
	/// <summary>
	/// Written by the callback and the HTTP reply and read by SendConversionDataToServer; null
	/// means no usable link data, and nothing here resets it.
	/// </summary>
	private Dictionary<string, string> m_conversionDataDictionary;

	public BranchTracker ()   
	{
	}

	public static string GetBranchLink()
	{
		// Embeds the current player's userID and userToken under the same uid and utoken keys that
		// the callback reads back.
		return string.Format("https://links.example/invite?uid={0}&utoken={1}",UserState.CurrentPlayer.userID,UserState.CurrentPlayer.userToken);
	}

	void Awake() 
	{
		// Later copies, such as ones from a reloaded scene, destroy themselves, so only the first
		// instance stays in the static field.
		if (instance == null) 
		{
			instance = this;
			DontDestroyOnLoad(gameObject);
		} 
		else if (instance != this) 
		{
			Utils.Destroy(gameObject);
		}
	}

	void Start()
	{
		Branch.initSession(CallbackWithBranchUniversalObject);
	}

	public void CallbackWithBranchUniversalObject(BranchUniversalObject universalObject, BranchLinkProperties linkProperties, string error)
	{
		if (error != null) 
		{
			Debug.LogError("Branch - CallbackWithBranchUniversalObject Error: " + error);
		} 
		else 
		{
			Debug.Log ("Branch - initialization completed: ");
			Debug.Log("Branch - Universal Object: " + universalObject.ToJsonString());
			Debug.Log("Branch - Link Properties: " + linkProperties.ToJsonString());

			// Once a restore has happened, later sessions skip every restore path.
			if (!PlayerPrefsX.GetBool ("UserRestoredFromAppsFlyer")) 
			{
				if (universalObject != null && universalObject.metadata.ContainsKey ("hash"))
					RestoreFromSyranor(universalObject);
				else 
				{
					// Metadata wins when both it and the control params hold uid and utoken.
					if (universalObject != null && universalObject.metadata.ContainsKey ("uid") && universalObject.metadata.ContainsKey ("utoken")) 
					{
						m_conversionDataDictionary = universalObject.metadata;
					} 
					else if (linkProperties != null && linkProperties.controlParams.ContainsKey ("uid") && linkProperties.controlParams.ContainsKey ("utoken")) 
					{
						m_conversionDataDictionary = linkProperties.controlParams;
					}
					if (m_conversionDataDictionary != null) 
					{
						AppsFlyerTracker.RestoreUserFromAppsflyer (m_conversionDataDictionary ["uid"], m_conversionDataDictionary ["utoken"]);
						SendConversionDataToServer ();
					}
				}
			}
		}
	}

	public void SendConversionDataToServer()
	{
		// Returns early until bootState reaches 5; the stored data stays in place for a later
		// call.
		if (m_conversionDataDictionary == null || BootManager.Instance == null || (int) BootManager.Instance.bootState < 5) 
		{
			return;
		}
		Singleton<NetworkManager>.Instance.SetReferrer(m_conversionDataDictionary);
	}

	public void RestoreFromSyranor(BranchUniversalObject universalObject)
	{
		HTTPRequest postRequest = new HTTPRequest(new System.Uri("https://lbapi.syranor.de/mobile/authenticate.php"), HTTPMethods.Post, (HTTPRequest req, HTTPResponse res) => 
		{
			if (res != null)
			{
				string cleanText = res.DataAsText;

				Debug.Log("Branch - got response from syranor");

				if (!string.IsNullOrEmpty(cleanText))
				{
					JSONObject obj = JSONObject.Parse(cleanText);
					if(obj != null && obj.GetInt("error") > 0)
					{
						Debug.LogError("Branch - got error from syranor: " + obj.GetString("message"));
					}
					else if(obj != null && obj.ContainsKey("userid") && obj.ContainsKey("sessionid") && obj.ContainsKey("sessionkey") )
					{
						m_conversionDataDictionary = universalObject.metadata;

						// These keys must be absent from the link metadata, since Dictionary.Add
						// throws on a duplicate key.
						m_conversionDataDictionary.Add("campaign_name", "syranor_link_to_mobile");
						m_conversionDataDictionary.Add("syranor_user_id", obj.GetString("userid"));
						m_conversionDataDictionary.Add("syranor_session_id", obj.GetString("sessionid"));
						m_conversionDataDictionary.Add("syranor_session_key", obj.GetNumber("sessionkey").ToString());

						BootManager.IsSyranor = true;
						BootManager.SyranorUserID = m_conversionDataDictionary["syranor_user_id"];
						BootManager.SyranorSessionKey = m_conversionDataDictionary["syranor_session_key"];
						BootManager.SyranorSessionID = m_conversionDataDictionary["syranor_session_id"];

						PlayerPrefsX.SetBool("ShouldReceiveInstallFromWebReward",true);
						// Setting this flag blocks any further restore, and Save writes it out
						// before Reboot runs.
						PlayerPrefsX.SetBool("UserRestoredFromAppsFlyer", true);
						PlayerPrefs.Save();

						Singleton<AppStateManager>.Instance.Reboot();
					}
				}
			}else
			{
				Debug.LogError("Branch - got null response from syranor");
			}
		});
		// The request is only sent by Send, and the reply is handled later by the callback above.
		postRequest.AddField("hash", universalObject.metadata["hash"]);
		Debug.Log("Branch - send request to syranor with hash");
		postRequest.Send();
	}
}
