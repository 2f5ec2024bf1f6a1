// Stand-in for the Facebook SDK for Unity (Facebook.Unity): init, log-in as a local stand-in user, Graph API and app requests, no network;
// its payment dialog answers unpaid.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Facebook.Unity {
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET }

    public interface IResult {
        string Error { get; }
        bool Cancelled { get; }
        string RawResult { get; }
    }
    public interface ILoginResult : IResult { AccessToken AccessToken { get; } }
    public interface IGraphResult : IResult { Texture2D Texture { get; } }
    public interface IAppRequestResult : IResult { }
    public interface IPayResult : IResult { }

    class Result : ILoginResult, IGraphResult, IAppRequestResult, IPayResult {
        public string Error { get; set; }
        public bool Cancelled { get; set; }
        public string RawResult { get; set; }
        public AccessToken AccessToken { get; set; }
        public Texture2D Texture { get; set; }
    }

    public class AccessToken {
        public static AccessToken CurrentAccessToken { get; internal set; }
        public string UserId { get; private set; }
        public string TokenString { get; private set; }
        internal AccessToken(string userId, string tokenString) { UserId = userId; TokenString = tokenString; }
    }

    public static class FB {
        /// <summary>The local stand-in user that every log-in on this device answers with: an id made once, kept in PlayerPrefs
        /// with the login, which Init restores until LogOut (the SDK keeps its access token on the device).</summary>
        static string UserId {
            get {
                if (!PlayerPrefs.HasKey("FBStandInUserId")) PlayerPrefs.SetString("FBStandInUserId", System.Random.Shared.NextInt64(10000000000, 100000000000).ToString());
                return PlayerPrefs.GetString("FBStandInUserId");
            }
        }
        static int nextRequest;

        static FB() { Engine.Resetting += () => { IsInitialized = false; AccessToken.CurrentAccessToken = null; }; }

        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

        public static void Init(Action onInitComplete) {
            Debug.Log("[FB] Init");
            Engine.Post(() => {
                IsInitialized = true;
                if (PlayerPrefs.HasKey("FBAccessToken")) AccessToken.CurrentAccessToken = new AccessToken(UserId, PlayerPrefs.GetString("FBAccessToken"));
                if (onInitComplete != null) onInitComplete();
            });
        }

        public static void ActivateApp() { Debug.Log("[FB] ActivateApp"); }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback) {
            string granted = string.Join(",", permissions ?? Enumerable.Empty<string>());
            Debug.Log("[FB] LogInWithReadPermissions " + granted);
            Answer(callback, () => {
                var token = new AccessToken(UserId, "standin-token-" + UserId);
                AccessToken.CurrentAccessToken = token;
                PlayerPrefs.SetString("FBAccessToken", token.TokenString);
                return new Result { AccessToken = token, RawResult = "{\"user_id\":\"" + UserId + "\",\"access_token\":\"" + token.TokenString
                    + "\",\"granted_permissions\":\"" + granted + "\",\"declined_permissions\":\"\"}" };
            });
        }

        public static void LogOut() {
            Debug.Log("[FB] LogOut");
            AccessToken.CurrentAccessToken = null;
            PlayerPrefs.DeleteKey("FBAccessToken");
        }

        /// <summary>The stand-in user's friends who do not play yet.</summary>
        static readonly string[] InvitableFriends = { "Dana Reed", "Lou Marsh" };

        /// <summary>Picture queries answer with a blank texture of the asked size; /me/invitable_friends with InvitableFriends
        /// (without picture URLs); any other query with an empty data list.</summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback) {
            Debug.Log("[FB] API " + method + " " + query);
            Answer(callback, () => {
                if (query.StartsWith("/me/invitable_friends")) return new Result { RawResult = "{\"data\":[" + string.Join(",", InvitableFriends.Select((name, i) =>
                    "{\"id\":\"2000000000" + i + "\",\"name\":\"" + name + "\",\"picture\":{\"data\":{\"is_silhouette\":true}}}")) + "]}" };
                if (!query.Contains("/picture")) return new Result { RawResult = "{\"data\":[]}" };
                int Size(string name) { Match m = Regex.Match(query, name + "=(\\d+)"); return m.Success ? int.Parse(m.Groups[1].Value) : 50; }
                return new Result { RawResult = "", Texture = new Texture2D(Size("width"), Size("height")) };
            });
        }

        public static void AppRequest(string message, IEnumerable<string> to = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null) {
            string[] recipients = (to ?? Enumerable.Empty<string>()).ToArray();
            Debug.Log("[FB] AppRequest \"" + title + "\": \"" + message + "\" to [" + string.Join(",", recipients) + "] data " + data);
            Answer(callback, () => new Result { RawResult = "{\"request\":\"" + (++nextRequest + 900000000000L) + "\",\"to\":["
                + string.Join(",", recipients.Select(r => "\"" + r + "\"")) + "]}" });
        }

        public static class Canvas {
            /// <summary>The payment dialog: the stand-in user cancels every order (Facebook's error 1383010).</summary>
            public static void PayWithProductId(string productId, string action = "purchaseiap", FacebookDelegate<IPayResult> callback = null) {
                Debug.Log("[FB] Canvas.PayWithProductId " + productId + " " + action);
                Answer(callback, () => new Result { Cancelled = true, RawResult = "{\"error_code\":1383010,\"error_message\":\"User canceled the order\"}" });
            }
        }

        // Answers on the main thread in the next frame, as the SDK does; before Init the call fails with an error.
        static void Answer<T>(FacebookDelegate<T> callback, Func<Result> result) where T : IResult {
            Engine.Post(() => {
                Result r = IsInitialized ? result() : new Result { Error = "FB.Init() has not been called", RawResult = "" };
                if (r.Error != null) Debug.LogError("[FB] " + r.Error);
                if (callback != null) callback((T)(IResult)r);
            });
        }
    }
}
