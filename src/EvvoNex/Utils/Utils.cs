using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using System.IO;
using System;

namespace EvvoNex.Utils
{
    public static class Utils
    {
        public static float InverseLerpUnclamped(float from, float to, float value)
        {
            return (value - from) / (to - from);
        }

        public static float Vector2InverseLerp(Vector2 a, Vector2 b, Vector2 value)
        {
            Vector2 AB = b - a;
            Vector2 AV = value - a;

            return Vector2.Dot(AV, AB) / Vector2.Dot(AB, AB);
        }

        public static int IncrementPlayerPref(string key, int increment = 1)
        {
            int result = PlayerPrefs.GetInt(key);
            result += increment;
            PlayerPrefs.SetInt(key, result);
            return result;
        }

        public static Vector2 GetIntersectionPointCoordinates(Vector2 A1, Vector2 A2, Vector2 B1, Vector2 B2, out bool found)
        {
            float denominator = (B2.x - B1.x) * (A2.y - A1.y) - (B2.y - B1.y) * (A2.x - A1.x);

            if (denominator == 0)
            {
                found = false;
                return Vector2.zero;
            }

            float mu = ((A1.x - B1.x) * (A2.y - A1.y) - (A1.y - B1.y) * (A2.x - A1.x)) / denominator;

            found = true;

            return new Vector2(
                B1.x + (B2.x - B1.x) * mu,
                B1.y + (B2.y - B1.y) * mu
            );
        }

        public static IEnumerator SetupLevelScreenshot(Level level, Image image)
        {
            yield return _checkScreenshotIsAlreadyDownloaded(level.uuid, level.screenshot, image);
        }

        public static IEnumerator SetupLevelScreenshot(string uuid, Image image)
        {
            yield return _checkScreenshotIsAlreadyDownloaded(uuid, string.Empty, image);
        }

        private static IEnumerator _checkScreenshotIsAlreadyDownloaded(string uuid, string url, Image image)
        {
            Texture2D tex = new Texture2D(Constants.SCREENSHOT_WIDTH, Constants.SCREENSHOT_HEIGHT);

            string imagePath = Application.persistentDataPath + "/screenshots/" + uuid + ".png";

            if (new FileInfo(imagePath).Exists)
            {
                var fileContent = File.ReadAllBytes(imagePath);
                tex.LoadImage(fileContent);

                _applyTextureToImage(image, tex);
                yield return null;
            } else {
                if(url == string.Empty)
                {
                    Level level = LevelsManager.Instance.GetLevel(uuid);
                    if (level != null)
                    {
                        url = level.screenshot;
                    } else {
                        Debug.Log("Level " + uuid + " not found");
                        yield return null;
                    }
                }

                yield return _downloadScreenshot(url, uuid, image, tex);
            }
        }

        private static IEnumerator _downloadScreenshot(string url, string uuid, Image image, Texture2D tex)
        {
            if (string.IsNullOrEmpty(url)) {
                yield return null;
            } else {
                Debug.Log("Downloading " + url);
                WWW www = new WWW(url);
                yield return www;

                if (!String.IsNullOrEmpty(www.error)) {
                    Debug.Log(www.error);
                } else {
                    www.LoadImageIntoTexture(tex);

                    if (tex.width != Constants.SCREENSHOT_WIDTH || tex.height != Constants.SCREENSHOT_HEIGHT)
                    {
                        Debug.Log("Screenshot : " + url + " does not fit screenshot sprite size : width " + Constants.SCREENSHOT_WIDTH + " Height " + Constants.SCREENSHOT_HEIGHT);
                        www.Dispose();
                        yield break;
                    }

                    _applyTextureToImage(image, tex);

                    Directory.CreateDirectory(Application.persistentDataPath + "/screenshots");
                    string filePath = Application.persistentDataPath + "/screenshots/" + uuid + ".png";
                    File.WriteAllBytes(filePath, www.bytes);

                    Debug.Log(string.Format("Saved screenshot to: {0}", filePath));
                }
                www.Dispose();
            }
        }

        private static void _applyTextureToImage(Image image, Texture2D tex)
        {
            image.sprite = Sprite.Create(tex, new Rect(0, 0, Constants.SCREENSHOT_WIDTH, Constants.SCREENSHOT_HEIGHT), new Vector2(0, 0));
            image.color = new Color(1, 1, 1, 1);
        }

        private static string CloneLevel(string clonedUuid)
        {
            Level level = LevelsManager.Instance.GetLevel(clonedUuid);
            if (level == null)
            {
                return null;
            }

            string uuid = System.Guid.NewGuid().ToString();

            level.uuid = uuid;
            level.state = LevelState.DRAFT;
            level.cloned_from = clonedUuid;
            level.created_by_id = Globals.public_id;
            level.created_by_username = Globals.username;
            level.created = DateTime.Now;
            level.modified = DateTime.Now;
            level.community = true;

            LevelsManager.Instance.CreateOrUpdateLevel(level);

            return uuid;
        }

        public static void EditLevel(string uuid, LevelState levelState)
        {
            switch (levelState)
            {
                case LevelState.PUBLISHED:
                    ModalManager.Instance().NewModal(
                        "Level is published and cant be modified.\nCreate a copy?",
                        new List<ModalButton>() { new ModalButton("Yes", () =>
                        {
                            Globals.gameState = GameState.IN_EDITOR;
                            Globals.loadLevel = CloneLevel(uuid);
                            PersistentCanvas.Instance.LoadScene("editor", 0.25f, 0.25f);
                        }), new ModalButton("No") },
                        Constants.MODAL_DEFAULT_WIDTH, Constants.MODAL_DEFAULT_HEIGHT
                    );
                    break;

                default:
                    Globals.gameState = GameState.IN_EDITOR;
                    Globals.loadLevel = uuid;
                    PersistentCanvas.Instance.LoadScene("editor", 0.25f, 0.25f);
                    break;
            }
        }

        public static void ShowHtmlPopup(string html)
        {
#if UNITY_WEBGL && !UNITY_EDITOR
            HtmlPopup.Instance.ShowHtmlContent(html);
#endif
        }

        public static bool IsDeviceiPhoneX()
        {
            #if UNITY_IOS && !UNITY_EDITOR
            return (Screen.height == 2436 && Screen.width == 1125) ? true : false;;
            #else
            return false;
            #endif
        }

        public static Sprite GetCharacterHead(CharacterType character)
        {
            return Globals.profile.characters[character].characterHead;
        }

        public static string FormatTime(float time, bool removeLeadingZero = false)
        {
            int minutes = Mathf.FloorToInt(time / 60F);
            float seconds = time % 60;

            if (removeLeadingZero)
            {
                if(minutes > 0)
                {
                    return string.Format("{0:0}:{1:0.00}", minutes, seconds);
                }

                return string.Format("{0:0.000}", seconds);
            } else {
                if (minutes > 0)
                {
                    return string.Format("{0:0}:{1:00.00}", minutes, seconds);
                }

                return string.Format("{0:00.000}", seconds);
            }
        }

        public static string FormatLongTime(float time)
        {
            int hours = Mathf.FloorToInt(time / 3600F);
            int minutes = Mathf.FloorToInt((time - (hours * 3600)) / 60F);
            int seconds = Mathf.FloorToInt(time % 60);

            if(hours != 0)
            {
                return string.Format("{0:00}:{1:00}:{2:00}", hours, minutes, seconds);
            }
            return string.Format("{0:00}:{1:00}", minutes, seconds);
        }

        public static string FormatDuration(float time)
        {
            int minutes = Mathf.FloorToInt(time / 60F);
            float seconds = time % 60;

            if (minutes > 0)
            {
                return string.Format("{0:0}:{1:0.000}", minutes, seconds);
            }
            return string.Format("{0:0.000}", seconds);
        }
    }
}
