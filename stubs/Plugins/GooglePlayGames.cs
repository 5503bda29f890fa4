// Stand-in for the Google Play Games plugin and Play services' Status: sign-in gives this machine's local user, who has no friends.
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames.BasicApi {
    public struct PlayGamesClientConfiguration {
        public class Builder {
            public PlayGamesClientConfiguration Build() => new PlayGamesClientConfiguration();
        }
    }
}

namespace GooglePlayGames {
    using GooglePlayGames.BasicApi;

    public class PlayGamesPlatform : ISocialPlatform {
        static PlayGamesClientConfiguration? configuration;
        public static bool DebugLogEnabled { get; set; }
        public ILocalUser localUser { get; } = new LocalUser();

        public static void InitializeInstance(PlayGamesClientConfiguration config) => configuration = config;

        /// <summary>Makes this platform Social.Active; its local user's Authenticate signs in this machine's user.</summary>
        public static PlayGamesPlatform Activate() {
            var platform = new PlayGamesPlatform();
            Social.Active = platform;
            if (DebugLogEnabled) Debug.Log("PlayGamesPlatform activated (" + (configuration.HasValue ? "configured" : "default configuration") + ", local user)");
            return platform;
        }
    }
}

namespace Com.Google.Android.Gms.Common.Api {
    public class Status { }
}
