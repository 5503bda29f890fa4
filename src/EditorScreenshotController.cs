/*
 * Toggles the level editor's screenshot mode and captures a level thumbnail. The capture coroutine
 * renders the screenshot camera into a render texture and reads it back. It then saves it as a PNG
 * named by the level uuid under the persistent data path, and starts the API call that saves the
 * screenshot.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using EvvoNex.Api;
using EvvoNex.Editor;

using Editor = EvvoNex.Editor.Editor;

public class EditorScreenshotController : MonoBehaviour {
    public GameObject screenshotCamera;
    public GameObject screenshotPreview;
    public GameObject screenshotMenu;
    public GameObject editorPanel;
    public RenderTexture screenshotTexture;

    /// <summary>
    /// All items are unselected before the switch. Entering the mode zooms the main camera out to
    /// an orthographic size of at least 25, so 10 becomes 25 while 40 stays as it is.
    /// </summary>
    public void Activate(bool state) {
        Singleton<Editor>.Instance.UnSelectAllItems();
        Singleton<Editor>.Instance.ScreenshotMode = state;
        screenshotCamera.transform.parent.gameObject.SetActive(state);
        screenshotPreview.SetActive(state);
        screenshotMenu.SetActive(state);
        editorPanel.SetActive(!state);
        GetComponent<Image>().enabled = state;

        if (Camera.main.orthographicSize < 25 && state)
            Camera.main.orthographicSize = 25;
    }

    IEnumerator CaptureScreenshot (Level level, int width, int height) {
        // Waits until the frame has finished rendering before any pixels are read.
        yield return new WaitForEndOfFrame();

        bool isTransparent = true;
        TextureFormat tFormat;

        if (isTransparent) tFormat = TextureFormat.ARGB32; else tFormat = TextureFormat.RGB24;

        Texture2D screenShot = new Texture2D(screenshotTexture.width, screenshotTexture.height, tFormat, false);
        screenshotCamera.GetComponent<Camera>().Render();
        // ReadPixels copies from whichever render texture is active, so it is set just before the
        // read and cleared right after.
        RenderTexture.active = screenshotTexture;
        screenShot.ReadPixels(new Rect(0, 0, screenshotTexture.width, screenshotTexture.height), 0, 0);
        RenderTexture.active = null;

        byte[] bytes = screenShot.EncodeToPNG();
        Destroy(screenShot);
        string filename = Application.persistentDataPath + "/screenshots" + "/" + Singleton<Editor>.Instance.level.uuid + ".png";
        Directory.CreateDirectory(Path.GetDirectoryName(filename));
        File.WriteAllBytes(filename, bytes);
        Debug.Log(string.Format("Took screenshot to: {0}", filename));
        Camera.main.Render();

        Singleton<ApiCaller>.Instance.StartCoroutine(Api.SaveScreenshot(level.uuid));
    }

    public void TakeScreenshot() {
        StartCoroutine(CaptureScreenshot(Singleton<Editor>.Instance.level, Constants.SCREENSHOT_WIDTH, Constants.SCREENSHOT_HEIGHT));
    }
}
