// Stand-in for the NativeShare plugin: no share sheet here; what would be shared is logged and kept.
using UnityEngine;

public static class NativeShare {
    /// <summary>The text (and link) of the last share, for a test to read.</summary>
    public static string LastShared;

    public static void Share(string body, string filePath = null, string url = null, string subject = "", string mimeType = "text/html", bool chooser = false, string chooserText = "Select sharing app") {
        LastShared = string.IsNullOrEmpty(url) ? body : body + " " + url;
        Debug.Log("Share (" + mimeType + "): " + LastShared + (string.IsNullOrEmpty(filePath) ? "" : " file: " + filePath));
    }
}
