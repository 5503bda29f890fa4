using System.IO;
using System.Linq;
using Xunit;

public class DevTests {
    static string[] Lines(string shown) => shown.Split('\n');

    [Fact]
    public void LevelPanelsComeFromTheLevelFilesAndFollowTheFiltersAndLists() {
        using var session = new Session();
        session.Launch();
        File.WriteAllText(Path.Combine(session.DataPath, "a.json"), "{\"uuid\":\"jungle-2\",\"name\":\"old name\"}");
        File.WriteAllText(Path.Combine(session.DataPath, "b.json"), "{\"uuid\":\"onboarding-1\"}");

        string shown = session.Launch("dev");
        Assert.Contains("text: Jungle 2", Lines(shown));
        Assert.Contains("text: First steps", Lines(shown));
        Assert.Contains("<b>UUID</b> : jungle-2", shown);

        Assert.DoesNotContain("text: Jungle 2", Lines(session.Do("type AssignementFilter Tutorial") + session.Show()));
        Assert.Contains("text: Jungle 2", Lines(session.Do("type AssignementFilter Campaign") + session.Show()));
        Assert.DoesNotContain("text: Jungle 2", Lines(session.Do("type StateFilter Draft") + session.Show()));
        session.Do("type StateFilter All states");
        session.Do("type AssignementFilter All");
        Assert.Contains("text: First steps", Lines(session.Do("type CreatedBy EvvoNex") + session.Show()));

        session.Do("type LevelLists jungle");
        shown = session.Show();
        Assert.DoesNotContain("text: First steps", Lines(shown));
        Assert.Contains("text: 2", Lines(shown));
    }

    [Fact]
    public void CustomHostIsSavedAndPingedAndEnvChangesAndSyncReachTheServer() {
        using var session = new Session();
        session.Launch();
        session.Server.Actions.Clear();
        session.Launch("dev", api: "localhost:" + Session.FreePort());
        session.Do("type CustomEnv localhost:" + session.Server.Port);
        session.Do("click SaveIP");
        session.Do("wait 1");
        Assert.Equal(new[] { "ping -> 0" }, session.Server.Actions);
        Assert.Equal("localhost:" + session.Server.Port, session.Prefs.GetProperty("custom_env").GetString());

        session.Do("click SyncLevels");
        session.Do("wait 1");
        Assert.Equal("sync_levels -> 0", session.Server.Actions.Last());
        Assert.NotEqual(0, session.Prefs.GetProperty("sync_timestamp").GetInt32());

        session.Do("type Env LOCAL");
        session.Do("wait 1");
        Assert.Equal((int)ApiEnv.LOCAL, session.Prefs.GetProperty("environement").GetInt32());
        Assert.Equal(0, session.Prefs.GetProperty("sync_timestamp").GetInt32());
        Assert.DoesNotContain("button: SaveIP", session.Show());
    }

    [Fact]
    public void DevControlsSetTheirValuesAndScenesComeBackToDev() {
        using var session = new Session();
        session.Launch();
        session.Launch("dev");

        Assert.Contains("text: 3", Lines(session.Do("type MaxSpeed 3") + session.Show()));
        session.Do("click Disconnect");
        Assert.Equal("", session.Prefs.GetProperty("token").GetString());
        Assert.Contains("text: Logging in...", session.Show());

        session.Do("click NewLevel");
        session.Do("wait 1");
        Assert.Contains("scene: editor", session.Show());
        session.Do("click Home");
        session.Do("wait 1");
        Assert.Contains("scene: dev", session.Show());

        session.Do("click LoadPlayTestScene");
        session.Do("wait 1");
        Assert.Contains("scene: playtest", session.Show());
    }
}
