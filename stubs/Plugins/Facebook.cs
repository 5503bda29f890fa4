// Stand-in for the Facebook SDK: no Facebook here; sign-in gives this machine's local user, who has no friends.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity {
    public enum HttpMethod { GET, POST, DELETE }
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public interface IResult {
        string Error { get; }
        bool Cancelled { get; }
        IDictionary<string, object> ResultDictionary { get; }
    }
    public interface ILoginResult : IResult { AccessToken AccessToken { get; } }
    public interface IGraphResult : IResult { }

    public class AccessToken {
        public static AccessToken CurrentAccessToken { get; internal set; }
        public string UserId { get; internal set; }
    }

    class Result : ILoginResult, IGraphResult {
        public string Error { get; set; }
        public bool Cancelled => false;
        public IDictionary<string, object> ResultDictionary { get; set; } = new Dictionary<string, object>();
        public AccessToken AccessToken { get; set; }
    }

    public static class FB {
        public static bool IsLoggedIn => AccessToken.CurrentAccessToken != null;

        /// <summary>Signs in the local user (this machine's account).</summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null) {
            // Permissions are ignored and the callback runs at once, unlike the Facebook SDK,
            // which shows a login dialog and calls back later.
            AccessToken.CurrentAccessToken = new AccessToken { UserId = SystemInfo.deviceUniqueIdentifier };
            callback?.Invoke(new Result { AccessToken = AccessToken.CurrentAccessToken });
        }

        /// <summary>The Graph API for the local user: "/me" (id, name) and "/me/friends" (none).</summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null) {
            // The method and form data are ignored here, unlike the SDK, which sends them.
            var result = new Result();
            string path = query.Split('?')[0].TrimEnd('/');
            if (!IsLoggedIn) result.Error = "Not logged in";
            else if (path == "/me") {
                result.ResultDictionary["id"] = AccessToken.CurrentAccessToken.UserId;
                result.ResultDictionary["name"] = Environment.UserName;
            } else if (path == "/me/friends") result.ResultDictionary["data"] = new List<object>();
            else result.Error = "Unsupported query: " + query;
            callback?.Invoke(result);
        }
    }
}
