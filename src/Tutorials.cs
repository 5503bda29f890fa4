/*
 * Tracks onboarding progress as the profile's count of completed tutorials, which serves as an
 * index into the "onboarding" level list. The next tutorial loads only while that index is still
 * within the list.
 */
using GameAnalyticsSDK;

using Google.FlatBuffers;
using EvvoNex.Utils;

public class Tutorials
{
    public static bool areTutorialsDone()
    {
        return CurrentTutorialIndex() >= levels.Length;
    }

    public static int CurrentTutorialIndex()
    {
        return Globals.profile.OnboardingTutorialsCompleted;
    }

    public static void LoadNextTutorial()
    {
        int index = CurrentTutorialIndex();
        if (index < levels.Length) {
            Globals.loadLevel = levels[index];
            PersistentCanvas.Instance.LoadScene("game", 0.25f, 0.25f);
        }
    }

    public static string[] levels
    {
        get { return LevelsManager.Instance.GetLevelListArray("onboarding"); }
    }
}
