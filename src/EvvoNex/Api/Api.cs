/*
 * Wraps the game server's single POST endpoint as a set of Unity coroutines. Each public call
 * builds a request with BuildRequest, which MessagePack-encodes an action name, the call's payload
 * and a block of device info, adds the saved token and the app version as headers, and posts it to
 * the base URL chosen by Url. After the coroutine yields on sending, ProcessResponse checks the
 * HTTP status and the server's result code. It then copies any shared fields the response carries
 * (token, username, profile, game parameters, gift info) into Globals and PlayerPrefs, and only
 * after that runs the call-specific handler. State is shared through Globals, PlayerPrefs and the
 * LevelsManager singleton, and ProfileUpdated fires each time a profile is loaded from a response.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using UnityEngine.Networking;

using GameDevWare.Serialization;

using EvvoNex.Utils;

namespace EvvoNex.Api
{
  public static class Api
  {
    /// <summary>
    /// Raised at the end of UpdateLocalProfile, after Globals.profile has been replaced and
    /// PlayerPrefs saved, so subscribers read the new profile.
    /// </summary>
    public static event Action ProfileUpdated;
    /// <summary>
    /// Reads the environment saved in PlayerPrefs and returns its base URL, with PROD as the
    /// default when nothing is saved. The URL carries no path, because the action name sent in the
    /// body selects the server operation.
    /// </summary>
    public static string Url()
    {
        // The saved int is cast straight to ApiEnv, and a value matching no case below keeps the
        // initial production URL.
        ApiEnv apiEnv = (ApiEnv)PlayerPrefs.GetInt(PrefsKey.Environement, (int)ApiEnv.PROD);
        string url = "https://game-api.example";

        switch (apiEnv)
        {
            case ApiEnv.PROD:
                url = "https://game-api.example";
            break;
            case ApiEnv.STAGING:
                url = "https://game-api-staging.example";
            break;
            case ApiEnv.LOCAL:
                url = "http://localhost:8000";
            break;
            case ApiEnv.CUSTOM:
                string customApiUrl = PlayerPrefs.GetString(PrefsKey.CustomEnv);
                if (customApiUrl != string.Empty) {
                    url = "http://" + PlayerPrefs.GetString(PrefsKey.CustomEnv);
                }
            break;
        }

        return url;
    }

    /// <summary>
    /// Builds a MessagePack POST whose body is the action name plus data, with device info by
    /// default. Every caller in this class passes only two arguments, so every request sent from
    /// here includes the device block.
    /// </summary>
    private static UnityWebRequest BuildRequest(string action, object data, bool addSystemInfo = true)
    {
      Debug.Log(action);
      string url = Url();
      UnityWebRequest unityWebRequest = new UnityWebRequest(url, UnityWebRequest.kHttpVerbPOST);
      MemoryStream memoryStream = new MemoryStream();

      if (!addSystemInfo) {
        ApiRequestPayload payload = new ApiRequestPayload(action, data);
        MsgPack.Serialize<ApiRequestPayload>(payload, memoryStream, SerializationOptions.SuppressTypeInformation);
      }
      else {
        // An anonymous object serializes as a map with these field names. The advertising id and
        // tracking flag come from Globals, so they reflect whatever was stored there before the
        // request was built.
        object systemInfo = new {
          device_id = SystemInfo.deviceUniqueIdentifier,
          device_name = SystemInfo.deviceName,
          device_model = SystemInfo.deviceModel,
          os = SystemInfo.operatingSystem,
          ad_id = Globals.advertisingId,
          tracking = Globals.trackingEnabled
        };
        ApiRequestPayloadWithSystemInfo payload = new ApiRequestPayloadWithSystemInfo(action, data, systemInfo);
        MsgPack.Serialize<ApiRequestPayloadWithSystemInfo>(payload, memoryStream, SerializationOptions.SuppressTypeInformation);
      }

      // The whole body is buffered into one byte array for the raw upload handler.
      // DownloadHandlerBuffer is attached so that ProcessResponse can later read
      // downloadHandler.data and downloadHandler.text.
      byte[] bytes = memoryStream.ToArray();
      unityWebRequest.uploadHandler = new UploadHandlerRaw(bytes);
      unityWebRequest.downloadHandler = new DownloadHandlerBuffer();
      unityWebRequest.SetRequestHeader("Content-Type", "application/msgpack");

      // The token header is added only once Globals.token is non-empty. ProcessResponse fills the
      // token from any response that carries one, and later requests then send it.
      if (Globals.token != string.Empty) {
        unityWebRequest.SetRequestHeader("x-api-token", Globals.token);
      }
      // The app version gets a "v" prefix, so an Application.version of 1.2.0 is sent as "v1.2.0".
      unityWebRequest.SetRequestHeader("x-version", "v" + Application.version);
      return unityWebRequest;
    }

    /// <summary>
    /// Turns a finished request into an ApiErrorCode and disposes the request on both paths, so
    /// callers must not touch it afterwards. Shared fields are applied, and the handler runs, only
    /// when the HTTP status is 200 and the decoded result is OK.
    /// </summary>
    private static ApiErrorCode ProcessResponse(UnityWebRequest request, Action<ApiResponsePayload> handleResponsePayload)
    {
        // Any status other than 200 returns UNSPECIFIED_ERROR without decoding the body, and the
        // server's own result code is lost in that case.
        if (request.responseCode != 200L)
        {
            Debug.Log("Status code: " + request.responseCode);
            Debug.Log("Body: " + request.downloadHandler.text);
            request.Dispose();
            return ApiErrorCode.UNSPECIFIED_ERROR;
        }

        // The body bytes are wrapped in a stream before Dispose is called, because the download
        // handler is released together with the request.
        Stream stream = new MemoryStream(request.downloadHandler.data);
        request.Dispose();

        ApiResponsePayload message = MsgPack.Deserialize<ApiResponsePayload>(stream);
        // The server returns a plain integer result, which is cast onto ApiErrorCode.
        ApiErrorCode apiErrorCode = (ApiErrorCode)message.result;
        Debug.Log("Result: " + apiErrorCode);

        // A forced update sends the player back to the "start" scene and stores the message, plus
        // the link when the response includes one, in Globals. It returns before any shared fields
        // are applied or the handler runs.
        if (apiErrorCode == ApiErrorCode.FORCE_DOWNLOAD) {
            Singleton<PersistentCanvas>.Instance.LoadScene("start", 0f, 0f);
            Globals.force_download_message = (string)message.data["message"];
            if (message.data.ContainsKey("link")) {
                Globals.force_download_link = (string)message.data["link"];
            }
            return apiErrorCode;
        }
        // Any other non-OK code logs the server's message and returns that code to the caller.
        // This path reads data["message"] outside the try block further down.
        if (apiErrorCode != ApiErrorCode.OK)
        {
            Debug.Log("Message: " + (string)message.data["message"]);
            return apiErrorCode;
        }

        // Set token
        if (message.data.ContainsKey(PrefsKey.Token)) {
            // The token is stored in both Globals and PlayerPrefs, so BuildRequest sends it on
            // later calls in this session and it can be reloaded later.
            Globals.token = (string)message.data[PrefsKey.Token];
            PlayerPrefs.SetString(PrefsKey.Token, Globals.token);
        }

        // Set username
        if (message.data.ContainsKey(PrefsKey.Username)) {
            Globals.username = (string)message.data["username"];
            PlayerPrefs.SetString(PrefsKey.Username, Globals.username);
        }

        // Set public id
        if (message.data.ContainsKey("public_id")) {
            Globals.public_id = (string)message.data["public_id"];
            PlayerPrefs.SetString(PrefsKey.PublicId, Globals.public_id);
        }

        // Update local profile
        if (message.data.ContainsKey("profile")) {
            UpdateLocalProfile(message.data);
        }

        if (message.data.ContainsKey("popup_html")) {
            EvvoNex.Utils.Utils.ShowHtmlPopup((string)message.data["popup_html"]);
        }

        // Update game parameters
        if (message.data.ContainsKey("game_parameters")) {
            UpdateGameParameters(message.data);
        }

        // Update referral code
        if (message.data.ContainsKey("referral_code")) {
            PlayerPrefs.SetString(PrefsKey.ReferralCode, (string)message.data["referral_code"]);
        }

        // The gift list is cleared and rebuilt from scratch. DateTime.Now records when the delay
        // was received, so the delay can be counted from that moment. If chili=0, cape=2,
        // invincible=0 and magnet=1, the list becomes [BONUS_CAPE, BONUS_MAGNET]. If all four
        // flags are 0, it becomes [BONUS_NONE], so this block never leaves the list empty.
        if (message.data.ContainsKey("next_gift")) {
            Globals.nextGiftBonuses.Clear();
            IndexedDictionary<string, object> giftInfo = (IndexedDictionary<string, object>)message.data["next_gift"];
            Globals.nextGiftReceived = System.DateTime.Now;
            Globals.nextGiftDelay = Convert.ToInt32(giftInfo["delay"]);
            Globals.nextGiftCoins = Convert.ToInt32(giftInfo["coins"]);
            if (Convert.ToInt32(giftInfo["chili"]) > 0) {
                Globals.nextGiftBonuses.Add(BonusType.BONUS_CHILI);
            }
            if (Convert.ToInt32(giftInfo["cape"]) > 0) {
                Globals.nextGiftBonuses.Add(BonusType.BONUS_CAPE);
            }
            if (Convert.ToInt32(giftInfo["invincible"]) > 0) {
                Globals.nextGiftBonuses.Add(BonusType.BONUS_INVINCIBLE);
            }
            if (Convert.ToInt32(giftInfo["magnet"]) > 0) {
                Globals.nextGiftBonuses.Add(BonusType.BONUS_MAGNET);
            }
            if (Globals.nextGiftBonuses.Count == 0) {
                Globals.nextGiftBonuses.Add(BonusType.BONUS_NONE);
            }
        }

        // Shared updates are saved before the handler runs, so they stay persisted even if the
        // handler then throws.
        PlayerPrefs.Save();
        // Handler exceptions are caught and returned as errors, so callers do not take their
        // success path when the handler failed partway through.
        try {
            // The handler runs after the shared updates, so it sees refreshed Globals. For
            // example, GetOrCreateUser reads a profile that was set from this same response.
            handleResponsePayload(message);
        }
        catch(KeyNotFoundException exception) {
            // A missing key in the handler maps to MISSING_KEYS. Every other exception maps to
            // UNSPECIFIED_ERROR, which is why the specific catch comes first.
            Debug.LogError("Key not found: " + exception);
            return ApiErrorCode.MISSING_KEYS;
        }
        catch(Exception exception) {
            Debug.LogError("An error occured: " + exception);
            return ApiErrorCode.UNSPECIFIED_ERROR;
        }

        return ApiErrorCode.OK;
    }

    /// <summary>
    /// Replaces Globals.profile with a fresh Profile on every call. Any field absent from this
    /// response therefore takes Profile's default instead of keeping its earlier value.
    /// </summary>
    private static void UpdateLocalProfile(Dictionary<string, object> data)
    {
      IndexedDictionary<string, object> apiProfile = (IndexedDictionary<string, object>)data["profile"];

      Globals.profile = new Profile();

      // Each numeric key is optional. Convert.ToInt32 accepts whichever numeric type the decoder
      // produced, and throws OverflowException for a value outside the int range.
      string[] numberProfileKeys = { 
        ProfileKey.OnboardingTutorialCompleted,
        ProfileKey.BonusTutorialsCompleted, 
        ProfileKey.Coins, 
        ProfileKey.Gems, 
        ProfileKey.ReferralTokensAvailable, 
        ProfileKey.Xp, 
        ProfileKey.SkillPointsAvailable, 
        ProfileKey.Level,
      };
      foreach(string numberProfileKey in numberProfileKeys) {
        if (apiProfile.ContainsKey(numberProfileKey)) {
          Globals.profile.SetValue(numberProfileKey, System.Convert.ToInt32(apiProfile[numberProfileKey]));
        }
      }

      if (apiProfile.ContainsKey(ProfileKey.IsAdmin)) {
        // This is a direct cast, so the value must decode as a bool. A number here would throw
        // InvalidCastException.
        Globals.profile.SetValue(ProfileKey.IsAdmin, (bool)apiProfile[ProfileKey.IsAdmin]);
      }

      // Update Bonuses
      if (apiProfile.ContainsKey("bonuses")) {
        // Bonus entries are keyed by name, and Bonuses.BonusesTypes maps each name to its
        // BonusType, so an unknown name throws KeyNotFoundException. A slot that is null gets a
        // new Bonuses object before Update receives the entry's unlocked, level and stock values.
        IndexedDictionary<string, object> bonuses = (IndexedDictionary<string, object>)apiProfile["bonuses"];
        foreach (KeyValuePair<string, object> _bonusesEntry in bonuses) {
          IndexedDictionary<string, object> bonusEntry = (IndexedDictionary<string, object>)_bonusesEntry.Value;
          if (Globals.profile.bonuses[Bonuses.BonusesTypes[_bonusesEntry.Key]] == null) {
            Globals.profile.bonuses[Bonuses.BonusesTypes[_bonusesEntry.Key]] = new Bonuses(Bonuses.BonusesTypes[_bonusesEntry.Key]);
          }
          Globals.profile.bonuses[Bonuses.BonusesTypes[_bonusesEntry.Key]].Update(Convert.ToBoolean(bonusEntry["unlocked"]), Convert.ToInt32(bonusEntry["level"]), Convert.ToInt32(bonusEntry["stock"]));
        }
      }

      // Update Characters
      if (apiProfile.ContainsKey("characters")) {
        // Characters follow the same pattern as bonuses, with names mapped through
        // Character.CharactersTypes and stamina passed in place of stock.
        IndexedDictionary<string, object> characters = (IndexedDictionary<string, object>)apiProfile["characters"];
        foreach (KeyValuePair<string, object> _charactersEntry in characters) {
          IndexedDictionary<string, object> characterEntry = (IndexedDictionary<string, object>)_charactersEntry.Value;
          if (Globals.profile.characters[Character.CharactersTypes[_charactersEntry.Key]] == null) {
            Globals.profile.characters[Character.CharactersTypes[_charactersEntry.Key]] = new Character(Character.CharactersTypes[_charactersEntry.Key]);
          }
          Globals.profile.characters[Character.CharactersTypes[_charactersEntry.Key]].Update(Convert.ToBoolean(characterEntry["unlocked"]), Convert.ToInt32(characterEntry["level"]), Convert.ToInt32(characterEntry["stamina"]));
        }
      }

      // facebook_id
      if (apiProfile.ContainsKey(ProfileKey.FacebookId)) {
        Globals.profile.FacebookId = (string)apiProfile[ProfileKey.FacebookId];
      }

      // referrer
      if (apiProfile.ContainsKey(ProfileKey.Referrer)) {
        // The referrer arrives as a nested map, and only its username is kept on the profile.
        Globals.profile.Referrer = (string)((IndexedDictionary<string, object>)apiProfile[ProfileKey.Referrer])["username"];
      }

      // Update levels' scores
      if (data.ContainsKey("levels_stats")) {
        // Level stats are read from the top-level data, not from the profile. Each entry key is a
        // level id, and its best score id, best time and stars go to LevelsManager.
        IndexedDictionary<string, object> levelsStats = (IndexedDictionary<string, object>)data["levels_stats"];
        foreach (KeyValuePair<string, object> _levelStats in levelsStats) {
          IndexedDictionary<string, object> levelStats = (IndexedDictionary<string, object>)_levelStats.Value;
          Singleton<LevelsManager>.Instance.CreateOrUpdateLevelStats(_levelStats.Key, (string)levelStats["best_id"], Convert.ToInt32(levelStats["best_time"]), Convert.ToInt32(levelStats["stars"]));
        }
      }

      if (apiProfile.ContainsKey("next_level_xp")) {
        // next_level_xp is set through SetValue with a literal key instead of a ProfileKey
        // constant, using the same int conversion as the keys above.
        Globals.profile.SetValue("next_level_xp", Convert.ToInt32(apiProfile["next_level_xp"]));
      }

      PlayerPrefs.Save();

      // The null check skips raising the event when there are no subscribers, since invoking a
      // null delegate would throw.
      if (ProfileUpdated != null) {
        ProfileUpdated();
      }
    }

    /// <summary>
    /// Appends to Globals.referredPlayers without clearing it first. GetReferredPlayers clears the
    /// list before calling this, while LaunchApp does not. Each list element is cast to a map, and
    /// a null data["referred_players"] would throw when iterated.
    /// </summary>
    public static void AddReferredPlayers(ApiResponsePayload message) {
        List<object> referredPlayers = (List<object>)message.data["referred_players"];
        foreach(IndexedDictionary<string, object> _refferedPlayer in referredPlayers) {
            Globals.referredPlayers.Add(new Player() {
                username = (string)_refferedPlayer["username"],
                progression = Convert.ToInt32(_refferedPlayer["progression"]),
            });
        }
    }

    /// <summary>
    /// Iterates the public fields of GameParameters by reflection and looks each field name up in
    /// the received map. The lookup runs from the class's side, so extra keys in the response are
    /// ignored and a missing key only logs an error, leaving that parameter unchanged. Every value
    /// is converted to int before SetValue.
    /// </summary>
    public static void UpdateGameParameters(Dictionary<string, object> data) {
      IndexedDictionary<string, object> receivedGameParameters = (IndexedDictionary<string, object>)data["game_parameters"];
      FieldInfo[] fields = typeof(GameParameters).GetFields();
      foreach(FieldInfo field in fields) {
        string name = field.Name;
        if (receivedGameParameters.ContainsKey(name)) {
          GameParameters.SetValue(name, Convert.ToInt32(receivedGameParameters[name]));
        } else {
          Debug.LogError("Missing game parameters value : " + name);
        }
      }
    }

    // APIs
    public static IEnumerator LaunchApp(Action successCallback, Action<ApiErrorCode> failedCallback)
    {
      // Sends launch_app with an empty payload. The handler loads referred players and friends,
      // then stores username and public_id as required keys, so a response missing either key
      // yields MISSING_KEYS.
      UnityWebRequest request = BuildRequest("launch_app", new {});
      yield return request.Send();
      ApiErrorCode success = ProcessResponse(request, delegate(ApiResponsePayload message)
      {
        AddReferredPlayers(message);
        _loadFriends(message);

        Globals.username = (string)message.data["username"];
        Globals.public_id = (string)message.data["public_id"];
        PlayerPrefs.SetString(PrefsKey.Username, Globals.username);
        PlayerPrefs.Save();
      });

      // Both callbacks run after ProcessResponse has returned, outside its try block, so an
      // exception thrown from a callback propagates to the coroutine's runner.
      if (success == ApiErrorCode.OK)
      {
        successCallback();
      }
      else
      {
        failedCallback(success);
      }
    }


    /// <summary>
    /// The handler is empty, so any effect of opening a gift arrives through the shared "profile"
    /// and "next_gift" handling in ProcessResponse. failedCallback receives no error code.
    /// </summary>
    public static IEnumerator OpenGift(Action successCallback, Action failedCallback)
    {
      UnityWebRequest request = BuildRequest("open_gift", new {});
      yield return request.Send();
      ApiErrorCode success = ProcessResponse(request, delegate(ApiResponsePayload message)
      {
      });

      if (success == ApiErrorCode.OK)
      {
        successCallback();
      }
      else
      {
        failedCallback();
      }
    }


    public static IEnumerator GetOrCreateUser(string social_id, string username, Action successCallback, Action failedCallback)
    {
      UnityWebRequest request;
      // With an empty social id the request sends an empty payload, and both facebook_id and
      // username are omitted.
      if (social_id != string.Empty) {
        request = BuildRequest("get_or_create_user", new { facebook_id=social_id, username=username });
      } else {
        request = BuildRequest("get_or_create_user", new { });
      }
      yield return request.Send();
      ApiErrorCode success = ProcessResponse(request, delegate(ApiResponsePayload message)
      {
        // "created" is a required key, so its absence turns the call into MISSING_KEYS.
        bool created = (bool)message.data["created"];
        // This reads the profile already refreshed by ProcessResponse. A value of 3 resets the
        // bonus selector tutorial flag to 0, while 4 or more leaves the flag as it is.
        if (Globals.profile.BonusTutorialsCompleted < 4) {
          PlayerPrefs.SetInt(PrefsKey.BonusSelectorTutorialCompleted, 0);
          PlayerPrefs.Save();
        }
      });
      if (success == ApiErrorCode.OK) {
        successCallback();
      } else {
        failedCallback();
      }
    }

    /// <summary>
    /// This call and the short calls below are fire-and-forget: the result code is discarded, and
    /// their only effect on the client is whatever shared fields ProcessResponse applies from the
    /// response.
    /// </summary>
    public static IEnumerator BuyBonus(BonusType bonus)
    {
      UnityWebRequest request = BuildRequest("buy_bonus", new { bonus=bonus });
      yield return request.Send();
      ApiErrorCode success = ProcessResponse(request, delegate(ApiResponsePayload message)
      {
      });
    }

    public static IEnumerator UseBonus(BonusType bonus, string level)
    {
      UnityWebRequest request = BuildRequest("use_bonus", new { bonus=bonus, level=level });
      yield return request.Send();
      ApiErrorCode success = ProcessResponse(request, delegate(ApiResponsePayload message)
      {

      });
    }

    public static IEnumerator StartLevel(string level, int stamina, CharacterType character)
    {
      UnityWebRequest request = BuildRequest("start_level", new { level = level, stamina = stamina, character=character });
      yield return request.Send();
      ApiErrorCode success = ProcessResponse(request, delegate(ApiResponsePayload message)
      {

      });
    }

    public static IEnumerator RetryLevel(string level, int stamina, int time, CharacterType character, int xpEarned)
    {
      // XP earned during the failed attempt is sent nested under "rewards".
      UnityWebRequest request = BuildRequest("retry_level", new { level = level, stamina = stamina, time = time, character = character, rewards = new { xp_earned = xpEarned } });
      yield return request.Send();
      ApiErrorCode success = ProcessResponse(request, delegate(ApiResponsePayload message)
      {

      });
    }

    public static IEnumerator CoinsInapp(int coins, string receipt)
    {
      UnityWebRequest request = BuildRequest("coins_inapp", new { coins=coins, receipt=receipt });
      yield return request.Send();
      ApiErrorCode success = ProcessResponse(request, delegate(ApiResponsePayload message)
      {
      });
    }

    public static IEnumerator Ping()
    {
      UnityWebRequest request = BuildRequest("ping", new { });
      yield return request.Send();
      ApiErrorCode success = ProcessResponse(request, delegate(ApiResponsePayload message)
      {

      });
    }

    public static IEnumerator UpdateFriends(string[] friends)
    {
      UnityWebRequest request = BuildRequest("update_friends", new { friends=friends });
      yield return request.Send();
      // _loadFriends is used as the handler directly, so the response must contain "friends". A
      // missing key comes back as MISSING_KEYS.
      ApiErrorCode success = ProcessResponse(request, _loadFriends);
    }

    public static IEnumerator SendFacebookInfo(string user_id, Dictionary<string, object> user_info, string[] friends, Action callback)
    {
      UnityWebRequest request = BuildRequest("facebook_info", new { 
        user_id=user_id, 
        info=user_info,
        friends=friends, 
      });
      yield return request.Send();
      ApiErrorCode success = ProcessResponse(request, _loadFriends);
      // The callback is optional and runs whatever the result was.
      if (callback != null) {
        callback();
      }
    }

    /// <summary>
    /// Builds the new list completely before assigning it. If a key is missing, the exception is
    /// raised before the assignment, so Globals.friends keeps its previous contents. The character
    /// arrives as an int and is cast to CharacterType.
    /// </summary>
    private static void _loadFriends(ApiResponsePayload response) {
      List<Friend> friends = new List<Friend>();
      List<object> receivedFriends = (List<object>)response.data["friends"];
      foreach(IndexedDictionary<string, object> _friend in receivedFriends) {
        friends.Add(new Friend() {
          Progression = Convert.ToInt32(_friend["progression"]),
          PublicId = (string)_friend["public_id"],
          SelectedCharacter = (CharacterType)Convert.ToInt32(_friend["character"]),
          Username = (string)_friend["username"],
        });
      }
      Globals.friends = friends;
    }

    public static IEnumerator SyncLevels(Action callback)
    {
        // An unset key reads as 0 and is replaced by Constants.INITIAL_SYNC_TIMESTAMP, so the
        // first sync starts from that fixed point. After that, each sync starts from the server's
        // "now" value saved by the previous successful sync.
        int timestamp = PlayerPrefs.GetInt(PrefsKey.SyncTimestamp);
        if (timestamp == 0) {
            timestamp = Constants.INITIAL_SYNC_TIMESTAMP;
        }
        UnityWebRequest request = BuildRequest("sync_levels", new { timestamp=timestamp });
        yield return request.Send();

        ApiErrorCode success = ProcessResponse(request, delegate(ApiResponsePayload response)
        {
            int now = Convert.ToInt32(response.data["now"]);
            List<object> levels = (List<object>)response.data["levels"];
            List<object> lists = (List<object>)response.data["lists"];

            // The timestamp is saved after the levels are applied. If applying one fails, the
            // next sync starts from the old timestamp and fetches those levels again.
            foreach(IndexedDictionary<string, object> _level in levels) {
                // Levels from this sync are flagged as non-community, which separates them from
                // those stored by SyncCommunityLevels.
                _level["community"] = false;
                Singleton<LevelsManager>.Instance.CreateOrUpdateLevel(_level);
            }
            List<string> listNames = new List<string>();
            foreach(IndexedDictionary<string, object> _list in lists) {
                string name = (string)_list["name"];
                listNames.Add(name);
                List<string> levelUuids = new List<string>();
                // The foreach casts each list element to string, so a non-string level id throws
                // and the handler reports an error.
                foreach(string levelUuid in (List<object>)_list["levels"]) {
                    levelUuids.Add(levelUuid);
                }
                Singleton<LevelsManager>.Instance.CreateOrUpdateLevelList(name, levelUuids);
            }
            PlayerPrefs.SetInt(PrefsKey.SyncTimestamp, now);
            // The dev screen offers these names in its level lists dropdown.
            PlayerPrefsX.SetStringArray(PrefsKey.LevelListNames, listNames.ToArray());
            PlayerPrefs.Save();
        });
        // The callback runs whether or not the sync succeeded, and it is given no result.
        callback();
    }

    public static IEnumerator SyncCommunityLevels(Action<Dictionary<string, int>, Dictionary<string, int>> callback)
    {
      // Unlike SyncLevels, a missing timestamp is sent as 0 with no substitute.
      int timestamp = PlayerPrefs.GetInt(PrefsKey.CommunityTimestamp);
      
      UnityWebRequest request = BuildRequest("sync_community_levels", new { timestamp=timestamp });
      yield return request.Send();
      // Both maps are created before the request is processed, so a failed call still reaches the
      // callback, with empty maps or with whatever was filled before the error.
      Dictionary<string, int> levelsLikes = new Dictionary<string, int>();
      Dictionary<string, int> levelsDislikes = new Dictionary<string, int>();
      ApiErrorCode success = ProcessResponse(request, delegate(ApiResponsePayload response)
      {
        int now = System.Convert.ToInt32(response.data["now"]);
        List<object> levels = (List<object>)response.data["levels"];
        
        // The new timestamp is set before the levels are applied, in contrast to SyncLevels.
        PlayerPrefs.SetInt(PrefsKey.CommunityTimestamp, now);
        
        foreach (IndexedDictionary<string, object> level in levels) {
          int state = System.Convert.ToInt32(level["state"]);
          // State 2 removes the level locally by uuid. Any other state stores or updates it with
          // the community flag set.
          if (state == 2) {
            Singleton<LevelsManager>.Instance.DeleteLevel((string)level["uuid"]);
          }
          else {
            level["community"] = true;
            Singleton<LevelsManager>.Instance.CreateOrUpdateLevel(level);
          }
        }

        // Likes count
        IndexedDictionary<string, object> likes = (IndexedDictionary<string, object>)response.data["likes"];
        foreach(KeyValuePair<string, object> like in likes)
        {
          levelsLikes.Add(like.Key, Convert.ToInt32(like.Value));
        }
        // Dislikes count
        IndexedDictionary<string, object> dislikes = (IndexedDictionary<string, object>)response.data["dislikes"];
        foreach(KeyValuePair<string, object> dislike in dislikes)
        {
          levelsDislikes.Add(dislike.Key, Convert.ToInt32(dislike.Value));
        }

        PlayerPrefs.Save();
      });
      callback(levelsLikes, levelsDislikes);
    }

    public static IEnumerator SaveLevel(Level level, Action<string> callback)
    {
      // The level's item list is wrapped in ItemsList before serialization, and the other fields
      // are copied one by one into an anonymous payload.
      ItemsList itemsList = new ItemsList(level.items_list);
      var saveLevelData = new {
        uuid=level.uuid,
        name=level.name,
        length=level.length,
        cloned_from=level.cloned_from,
        items_list=itemsList
      };
      UnityWebRequest request = BuildRequest("save_level", saveLevelData);
      yield return request.Send();
      ApiErrorCode success = ProcessResponse(request, delegate(ApiResponsePayload response)
      {
        if (response.result == 1) {
          string text = (string)response.data["message"];
          ModalManager.Instance().NewModal(text, Constants.MODAL_DEFAULT_WIDTH, Constants.MODAL_DEFAULT_HEIGHT, false);
        }
      });
      // The callback receives the level's own uuid, and only when the save succeeded, so on
      // failure nothing is called back.
      if (success == ApiErrorCode.OK) {
        callback(level.uuid);
      }
    }

    public static IEnumerator SaveScreenshot(string uuid)
    {
      Debug.Log("SaveScreenshot for level" + uuid);

      // The screenshot must already exist at persistentDataPath/screenshots/<uuid>.png.
      // ReadAllBytes throws before any request is built if it does not.
      string imagePath = Application.persistentDataPath + "/screenshots/" + uuid + ".png";
      byte[] fileContent = File.ReadAllBytes(imagePath);

      UnityWebRequest request = BuildRequest("save_screenshot", new { 
        uuid=uuid,
        content=fileContent,
      });
      yield return request.Send();
      ApiErrorCode success = ProcessResponse(request, delegate(ApiResponsePayload response)
      {

      });
    }

    public static IEnumerator PublishLevel(string uuid, Action callback)
    {
      Debug.Log("Publish level : " + uuid);
      UnityWebRequest request = BuildRequest("publish_level", new {uuid=uuid});
      yield return request.Send();
      ApiErrorCode success = ProcessResponse(request, delegate(ApiResponsePayload response)
      {

      });
      // The callback runs only when the server returns OK.
      if (success == ApiErrorCode.OK) {
        callback();
      }
    }

    public static IEnumerator RegisterPushnotToken(string token)
    {
      UnityWebRequest request = BuildRequest("register_pushnot_token", new { token=token });
      yield return request.Send();
      ApiErrorCode success = ProcessResponse(request, delegate(ApiResponsePayload message)
      {
      });
    }

    public static IEnumerator NotificationOpened(string notification_id)
    {
      UnityWebRequest request = BuildRequest("notification_opened", new { notification_id=notification_id });
      yield return request.Send();
      ApiErrorCode success = ProcessResponse(request, delegate(ApiResponsePayload message)
      {
      });
    }

    public static IEnumerator PostScore(string level_uuid, int time, byte[] ghost, BonusType bonus_used, CharacterType character, int coinsEarned, int xpEarned)
    {
      Debug.Log("Post score for level" + level_uuid);
      // The ghost bytes and the nested rewards map go into a single request together with the
      // score.
      UnityWebRequest request = BuildRequest("post_score", new {
        level_uuid=level_uuid,
        time=time,
        ghost=ghost,
        bonus_used=bonus_used,
        character=character,
        rewards=new {
          coins_earned=coinsEarned,
          xp_earned=xpEarned,
        },
      });
      yield return request.Send();
      ApiErrorCode success = ProcessResponse(request, delegate(ApiResponsePayload response)
      {
        // When the server reports a new best, only the score id is stored for the level, with null
        // passed for time and stars.
        if ((bool)response.data["best"]) {
          Singleton<LevelsManager>.Instance.CreateOrUpdateLevelStats(level_uuid, (string)response.data["score_id"], null, null);
        }
      });
    }

    public static IEnumerator GetOpponents(string level_uuid, bool lower_difficulty, Action<List<Opponent>> callback)
    {
      object data = new
      { 
        level_uuid=level_uuid, 
        lower_difficulty=lower_difficulty 
      };
      UnityWebRequest request = BuildRequest("get_opponents", data);
      yield return request.Send();
      // An empty list is created first, so the callback always receives a list, and it stays empty
      // when the request fails.
      List<Opponent> opponents = new List<Opponent>();
      ApiErrorCode success = ProcessResponse(request, delegate(ApiResponsePayload response)
      {
        // moreGroups is written to Globals rather than passed through the callback.
        Globals.moreGroups = (bool)response.data["more_groups"];
        List<object> receivedOpponents = (List<object>)response.data["opponents"];
        foreach(IndexedDictionary<string, object> opponent in receivedOpponents) {
          // Null entries, and entries whose ghost is null, are skipped, so the result can hold
          // fewer opponents than the server sent.
          if (opponent != null) {
            string scoreId = (string)opponent["score_id"];
            string playerId = (string)opponent["player_id"];
            string playerName = (string)opponent["player_name"];
            int time = Convert.ToInt32(opponent["time"]);
            byte[] ghost = (byte[])opponent["ghost"];
            if (ghost != null) {
              GhostPlayer ghostPlayer = new GhostPlayer(ghost);
              Opponent p = new Opponent
              {
                player_id = playerId,
                player_name = playerName,
                time = time,
                ghostPlayer = ghostPlayer
              };
              opponents.Add(p);
            }
          }
          
        }
      });
      callback(opponents);
    }

    public static IEnumerator GetBestScore(string level_uuid, Action<Opponent> callback)
    {
      UnityWebRequest request = BuildRequest("get_best_score", new { level_uuid=level_uuid });
      yield return request.Send();
      // The callback receives null when the request fails or when the response's score is null.
      Opponent opponent = null;
      ApiErrorCode success = ProcessResponse(request, delegate(ApiResponsePayload response)
      {
        IndexedDictionary<string, object> score = (IndexedDictionary<string, object>)response.data["score"];
        if (score != null) {
          // This reassigns the method's own parameter from the score, and nothing later in the
          // method reads it.
          level_uuid = (string)score["level"];
          string playerId = (string)score["player_id"];
          string playerName = (string)score["player_name"];
          int time = Convert.ToInt32(score["time"]);
          byte[] ghost = (byte[])score["ghost"];
          CharacterType character = (CharacterType)Convert.ToInt32(score["character"]);
          
          GhostPlayer ghostPlayer = new GhostPlayer(ghost);

          opponent = new Opponent
          {
            player_id = playerId,
            player_name = playerName,
            time = time,
            ghostPlayer = ghostPlayer,
            character = character
          };
        }  
      });
      callback(opponent);
    }

    public static IEnumerator GetLeaderboard(string level_uuid, Action<Dictionary<string, List<Score>>> callback)
    {
      UnityWebRequest request = BuildRequest("get_leaderboard", new { level_uuid=level_uuid });
      yield return request.Send();

      Dictionary<string, List<Score>> leaderboard = new Dictionary<string, List<Score>>();
      ApiErrorCode success = ProcessResponse(request, delegate(ApiResponsePayload response)
      {
        // Each of the three categories is given an empty list before its data is read. A
        // successful response therefore always yields all three keys, and a null category stays
        // empty. On failure the callback still runs, with whatever categories were filled before
        // the error, or none.
        string[] categories = new string[]{"top", "player", "friends"};
        foreach(string category in categories) {
          leaderboard[category] = new List<Score>();
          List<object> scores = (List<object>)response.data[category];
          if (scores != null) {
            foreach(IndexedDictionary<string, object> _score in scores) {
              Score score = new Score
              {
                scoreId = (string)_score["score_id"],
                playerName = (string)_score["player_name"],
                time = Convert.ToInt32(_score["time"]),
                bonusUsed = (BonusType)Convert.ToInt32(_score["bonus_used"]),
                characterUsed = (CharacterType)Convert.ToInt32(_score["character"])
              };
              leaderboard[category].Add(score);
            }
          }
        }
      });
      callback(leaderboard);
    }

    public static IEnumerator GetScore(string score_id, Action<Opponent, string> callback)
    {
      UnityWebRequest request = BuildRequest("get_score", new { score_id=score_id });
      yield return request.Send();
      
      Opponent opponent = null;
      // Both values stay null unless the request succeeds and the response contains a score. The
      // callback runs in every case.
      string level_uuid = null;
      ApiErrorCode success = ProcessResponse(request, delegate(ApiResponsePayload response)
      {
        IndexedDictionary<string, object> score = (IndexedDictionary<string, object>)response.data["score"];
        if (score != null) {
          level_uuid = (string)score["level"];
          string playerId = (string)score["player_id"];
          string playerName = (string)score["player_name"];
          int time = Convert.ToInt32(score["time"]);
          byte[] ghost = (byte[])score["ghost"];
          CharacterType character = (CharacterType)Convert.ToInt32(score["character"]);
          
          GhostPlayer ghostPlayer = new GhostPlayer(ghost);

          opponent = new Opponent
          {
            player_id = playerId,
            player_name = playerName,
            time = time,
            ghostPlayer = ghostPlayer,
            character = character
          };
        }
      });
      callback(opponent, level_uuid);
    }

    public static IEnumerator UpdateUsername(string username)
    {
      UnityWebRequest request = BuildRequest("update_username", new { username=username });
      yield return request.Send();
      ApiErrorCode success = ProcessResponse(request, delegate(ApiResponsePayload response)
      {

      });
    }

    public static IEnumerator AdViewed(CharacterType character) {
      UnityWebRequest request = BuildRequest("ad_viewed", new { character=character });
      yield return request.Send();
      ApiErrorCode success = ProcessResponse(request, delegate(ApiResponsePayload response)
      {

      });
    }

    public static IEnumerator SetReferralCode(string code, Action<ApiErrorCode, string> callback) {
        // The referrer stays an empty string unless the response carries a non-null referrer map.
        // Unlike most calls here, the callback receives the actual error code.
        string referrer = string.Empty;
        UnityWebRequest request = BuildRequest("set_referral_code", new { referral_code=code });
        yield return request.Send();
        ApiErrorCode success = ProcessResponse(request, delegate(ApiResponsePayload response)
        {
            if (response.data["referrer"] != null) {
                referrer = (string)((IndexedDictionary<string, object>)response.data["referrer"])["username"];
            }
        });
        callback(success, referrer);
    }

    public static IEnumerator GetReferredPlayers(Action callback) {
        UnityWebRequest request = BuildRequest("get_referred_players", new { });
        yield return request.Send();
        ApiErrorCode success = ProcessResponse(request, delegate(ApiResponsePayload response)
        {
            // The list is cleared only inside the handler, so a failed request leaves the previous
            // referred players in place. The callback runs either way.
            Globals.referredPlayers.Clear();
            AddReferredPlayers(response);
        });
        callback();
    }

    public static IEnumerator UnlockCharacterWithReferral(string character, Action callback) {
      UnityWebRequest request = BuildRequest("unlock_character_with_referral", new { character=character });
      yield return request.Send();
      ApiErrorCode success = ProcessResponse(request, delegate(ApiResponsePayload response)
      {

      });
      // The callback runs whatever the outcome, so callers cannot tell success from failure
      // through it.
      callback();
    }

    public static IEnumerator UnlockCharacterWithInapp(string character, string receipt, Action callback) {
      UnityWebRequest request = BuildRequest("unlock_character_with_inapp", new { character=character, receipt=receipt });
      yield return request.Send();
      ApiErrorCode success = ProcessResponse(request, delegate(ApiResponsePayload response)
      {

      });
      callback();
    }

    public static IEnumerator LikeLevel(string uuid, bool isLiking, Action<bool> callback)
    {
      UnityWebRequest request = BuildRequest("like_level", new { uuid=uuid, like=isLiking });
      yield return request.Send();
      ApiErrorCode success = ProcessResponse(request, delegate(ApiResponsePayload response)
      {

      });
      // The callback echoes the requested like state, not anything returned by the server.
      callback(isLiking);
    }

    public static IEnumerator SpendSkillPoints(List<BonusType> bonusToUp, Action callback)
    {
      List<string> bonuses = new List<string>();
        foreach(BonusType bonusType in bonusToUp) {
          // Each BonusType is sent as its lowercased name from Bonuses.BonusesNames. A type
          // repeated in the input appears repeatedly in the request, for example two magnet
          // upgrades send that name twice. An unmapped type throws KeyNotFoundException before any
          // request is built.
          bonuses.Add(Bonuses.BonusesNames[bonusType].ToLower());
        }
      UnityWebRequest request = BuildRequest("spend_skill_points", new { bonuses=bonuses });
      yield return request.Send();
      ApiErrorCode success = ProcessResponse(request, delegate(ApiResponsePayload response)
      {

      });
      callback();
    }
  }
}
