// Stand-in for Unity's Social API (UnityEngine.Social, UnityEngine.SocialPlatforms): sign-in succeeds as a stand-in player and progress reports are logged.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms {
    public interface IUserProfile { }

    public interface ILocalUser : IUserProfile {
        void Authenticate(Action<bool> callback);
    }

    class LocalUser : ILocalUser {
        public bool authenticated { get; internal set; }
        public string id { get { return authenticated ? "g00000000001" : "0"; } }

        /// <summary>Answers true on the main thread; from then on the user is signed in.</summary>
        public void Authenticate(Action<bool> callback) {
            Debug.Log("[Social] Authenticate");
            Engine.Post(() => {
                authenticated = true;
                Debug.Log("[Social] signed in as " + id);
                if (callback != null) callback(true);
            });
        }
    }
}

namespace UnityEngine {
    public static class Social {
        static readonly LocalUser user = new LocalUser();

        static Social() { Engine.Resetting += () => user.authenticated = false; }

        public static ILocalUser localUser { get { return user; } }

        /// <summary>Logs the progress; answers on the main thread, true when signed in.</summary>
        public static void ReportProgress(string achievementID, double progress, Action<bool> callback) {
            Debug.Log("[Social] ReportProgress " + achievementID + " " + progress.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + "%");
            bool signedIn = user.authenticated;
            Engine.Post(() => { if (callback != null) callback(signedIn); });
        }
    }
}
