// Stand-in for Google Play Games for Unity (GooglePlayGames, GooglePlayGames.BasicApi): set-up calls are logged; sign-in goes through UnityEngine.Social.
using UnityEngine;
using UnityEngine.SocialPlatforms;
using GooglePlayGames.BasicApi;

namespace GooglePlayGames {
    public class PlayGamesPlatform {
        public static bool DebugLogEnabled { get; set; }
        public static void InitializeInstance(PlayGamesClientConfiguration configuration) { Debug.Log("[PlayGames] InitializeInstance"); }
        public static void Activate() { Debug.Log("[PlayGames] activated as the Social platform"); }
    }

    /// <summary>Base of the vendored GooglePlayGames.BasicApi.Multiplayer.Player.</summary>
    public class PlayGamesUserProfile : IUserProfile {
        protected PlayGamesUserProfile(string displayName, string playerId, string avatarUrl) {
            userName = displayName;
            id = playerId;
        }
        public string userName { get; private set; }
        public string id { get; private set; }
    }
}

namespace GooglePlayGames.BasicApi {
    public class PlayGamesClientConfiguration {
        public class Builder {
            public PlayGamesClientConfiguration Build() { return new PlayGamesClientConfiguration(); }
        }
    }

    /// <summary>Positive values are successes (CommonTypesUtil.StatusIsSuccess).</summary>
    public enum ResponseStatus { Failed = -1, Success = 1 }
}
