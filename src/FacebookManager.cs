/*
 * Logs in to Facebook with profile and friends permissions, then fetches the user's id and name
 * and the friend ids in two separate Graph requests. Once both replies have arrived, in either
 * order, it sends everything to the game API along with the callback given to Login.
 */
using System.Collections.Generic;
using UnityEngine;

using EvvoNex.Api;
using Facebook.Unity;

public class FacebookManager : Singleton<FacebookManager>
{
    private System.Action _callback;

    private List<string> _friendsList = new List<string>() { };

    private bool _friendsFetched = false;

    private bool _userFetched = false;
    private string _userId;
    private Dictionary<string, object> _userInfo;

    public void Login(System.Action callback)
    {
        _callback = callback;
        FB.LogInWithReadPermissions(new List<string>() { "public_profile", "user_friends" }, login => {
            // On an error or a cancel it returns quietly, and the callback is never called.
            if (login.Error != null || login.Cancelled) return;
            _userId = login.AccessToken.UserId;
            FB.API("/me?fields=id,name", HttpMethod.GET, me => {
                _userInfo = new Dictionary<string, object>(me.ResultDictionary);
                _userFetched = true;
                SendFBInfo();
            });
            FB.API("/me/friends", HttpMethod.GET, friends => {
                foreach (object friend in (List<object>)friends.ResultDictionary["data"]) _friendsList.Add((string)((IDictionary<string, object>)friend)["id"]);
                _friendsFetched = true;
                SendFBInfo();
            });
        });
    }

    private void SendFBInfo()
    {
        // Both flags are needed because the two replies arrive in no fixed order, so the second
        // one triggers the send.
        if(_friendsFetched && _userFetched)
        {
            ApiCaller.Instance.StartCoroutine(Api.SendFacebookInfo(_userId, _userInfo, _friendsList.ToArray(), _callback));
        }
    }
}
