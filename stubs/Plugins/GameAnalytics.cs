// Stand-in for the GameAnalytics SDK: no analytics service here; each event is logged.
using UnityEngine;

namespace GameAnalyticsSDK {
    public enum GAErrorSeverity { Undefined, Debug, Info, Warning, Error, Critical }
    public enum GAProgressionStatus { Undefined, Start, Complete, Fail }
    public enum GAResourceFlowType { Undefined, Source, Sink }

    public static class GameAnalytics {
        /// <summary>
        /// Unlike the GameAnalytics SDK, no event is queued, validated or sent to a server here.
        /// </summary>
        public static void Initialize() => Log("initialized");
        public static void SetBuildAllPlatforms(string build) => Log("build " + build);
        public static void SetCustomId(string customId) => Log("custom id " + customId);
        public static void NewDesignEvent(string eventName) => Log("design " + eventName);
        public static void NewProgressionEvent(GAProgressionStatus status, string progression01, string progression02) =>
            Log($"progression {status} {progression01}:{progression02}");
        public static void NewProgressionEvent(GAProgressionStatus status, string progression01, string progression02, int score) =>
            Log($"progression {status} {progression01}:{progression02} score {score}");
        public static void NewResourceEvent(GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId) =>
            Log($"resource {flowType} {amount} {currency} {itemType}:{itemId}");
        public static void NewErrorEvent(GAErrorSeverity severity, string message) => Log($"error {severity} {message}");

        static void Log(string message) => Debug.Log("GameAnalytics: " + message);
    }
}
