/*
 * Drives a Session's dev scene by launching it, typing into fields, clicking buttons, waiting and
 * reading the screen dump from Show. The tests check the level panels against filters and lists,
 * Replay after sign-in, the saved custom host, Disconnect, Sync and environment changes, and the
 * buttons that open other scenes. Server actions are checked through the log that the Session's
 * server keeps.
 */
using System.Linq;
using Xunit;

public class DevTests {
    /// <summary>
    /// Splitting the dump into lines lets Contains match a whole line, so "text: 2" cannot match
    /// inside "text: Jungle 2".
    /// </summary>
    static string[] Lines(string shown) => shown.Split('\n');

    [Fact]
    public void LevelPanelsComeFromTheGamesLevelsAndFollowTheFiltersAndListsAndReplayTheBestScore() {
        using var session = new Session();
        session.Launch();

        string shown = session.Launch("dev");
        Assert.Contains("text: Jungle 2", Lines(shown));
        Assert.Contains("text: First steps", Lines(shown));
        Assert.Contains("<b>UUID</b> : jungle-2", shown);

        // Do's own output is joined with Show, so the check covers both what the command returned
        // and the screen after it.
        Assert.DoesNotContain("text: Jungle 2", Lines(session.Do("type AssignementFilter Tutorial") + session.Show()));
        Assert.Contains("text: Jungle 2", Lines(session.Do("type AssignementFilter Campaign") + session.Show()));
        Assert.DoesNotContain("text: Jungle 2", Lines(session.Do("type StateFilter Draft") + session.Show()));
        // Both filters are reset so that the Draft and Campaign choices made above no longer
        // narrow the list before CreatedBy is checked.
        session.Do("type StateFilter All states");
        session.Do("type AssignementFilter All");
        Assert.Contains("text: First steps", Lines(session.Do("type CreatedBy Admin") + session.Show()));

        session.Do("type LevelLists jungle");
        shown = session.Show();
        Assert.DoesNotContain("text: First steps", Lines(shown));
        Assert.Contains("text: 2", Lines(shown));

        // Signed in, a panel's Replay races the level's best score; a level with none stays here.
        session.Do("type PlayAs Rex");
        session.Do("click LoginAs");
        // The wait lets the sign-in finish before the shown name is read.
        session.Do("wait 1");
        Assert.Contains("text: " + System.Environment.UserName, Lines(session.Show()));
        session.Do("type LevelLists onboarding");
        session.Do("click Replay");
        session.Do("wait 1");
        Assert.Contains("scene: dev", session.Show());
        session.Do("type LevelLists jungle");
        session.Do("click Replay");
        session.Do("wait 1");
        Assert.Contains("scene: game", session.Show());
        // Each of the two Replays asked for a best score, including the onboarding one that stayed
        // on the dev scene.
        Assert.Equal(2, session.Server.Actions.Count(a => a == "get_best_score -> 0"));
        Assert.DoesNotContain(session.Errors, e => e.Contains("Exception"));
    }

    [Fact]
    public void CustomHostIsSavedAndPingedAndEnvChangesAndSyncReachTheServer() {
        using var session = new Session();
        session.Launch();
        // The log is cleared so that the exact check after SaveIP sees only the ping to the custom
        // host.
        session.Server.Actions.Clear();
        // The API points at a free port, so only the host typed next, the server's real port, can
        // answer the ping.
        session.Launch("dev", api: "localhost:" + Session.FreePort());
        session.Do("type CustomEnv localhost:" + session.Server.Port);
        session.Do("click SaveIP");
        session.Do("wait 1");
        Assert.Equal(new[] { "ping -> 0" }, session.Server.Actions);
        Assert.Equal("localhost:" + session.Server.Port, session.Prefs.GetProperty("custom_env").GetString());

        session.Do("click Disconnect");
        session.Do("wait 1");
        session.Do("click SyncLevels");
        session.Do("wait 1");
        Assert.Equal("sync_levels -> 0", session.Server.Actions.Last());
        // A nonzero timestamp shows that the sync was recorded; switching the environment below
        // resets it to 0.
        Assert.NotEqual(0, session.Prefs.GetProperty("sync_timestamp").GetInt32());

        session.Do("type Env LOCAL");
        session.Do("wait 1");
        Assert.Equal((int)ApiEnv.LOCAL, session.Prefs.GetProperty("environement").GetInt32());
        Assert.Equal(0, session.Prefs.GetProperty("sync_timestamp").GetInt32());
        string shown = session.Show();
        Assert.DoesNotContain("button: SaveIP", shown);
        // The list is rebuilt once, its old panels gone.
        Assert.Single(Lines(shown), "text: Jungle 2");
    }

    [Fact]
    public void DevControlsSetTheirValuesAndScenesComeBackToDev() {
        using var session = new Session();
        session.Launch();
        session.Launch("dev");

        Assert.Contains("text: 3", Lines(session.Do("type MaxSpeed 3") + session.Show()));
        // Disconnect signs in again: the platform's user is this device's player.
        string token = session.Prefs.GetProperty("token").GetString();
        session.Do("click Disconnect");
        session.Do("wait 1");
        Assert.Equal(token, session.Prefs.GetProperty("token").GetString());
        Assert.DoesNotContain("text: Logging in...", session.Show());
        Assert.Equal("get_or_create_user -> 0", session.Server.Actions.Last());

        session.Do("click NewLevel");
        session.Do("wait 1");
        Assert.Contains("scene: editor", session.Show());
        session.Do("click Home");
        session.Do("wait 1");
        Assert.Contains("scene: dev", session.Show());

        // PlayTest opens its own scene straight from dev.
        session.Do("click LoadPlayTestScene");
        session.Do("wait 1");
        Assert.Contains("scene: playtest", session.Show());
    }
}
