using System.Collections.Generic;
using UnityEngine;

using EvvoNex.Api;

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
    }

    private void SendFBInfo()
    {
        // Sends only after both the friends list and the user info are fetched.
        if(_friendsFetched && _userFetched)
        {
            ApiCaller.Instance.StartCoroutine(Api.SendFacebookInfo(_userId, _userInfo, _friendsList.ToArray(), _callback));
        }
    }
}
