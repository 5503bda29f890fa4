// Stand-in for the PlayerPrefsX script: string arrays kept in PlayerPrefs (as a JSON array string).
using Newtonsoft.Json;
using UnityEngine;

public static class PlayerPrefsX {
    public static string[] GetStringArray(string key) =>
        PlayerPrefs.HasKey(key) ? JsonConvert.DeserializeObject<string[]>(PlayerPrefs.GetString(key)) ?? new string[0] : new string[0];

    public static bool SetStringArray(string key, string[] stringArray) {
        PlayerPrefs.SetString(key, JsonConvert.SerializeObject(stringArray));
        return true;
    }
}
