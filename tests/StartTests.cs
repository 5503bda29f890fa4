/*
 * Checks how the start scene signs in. A fresh install creates a server player and stores its
 * token and public id in PlayerPrefs, and later launches reuse that token. A revoked token, an
 * unreachable server or a version below the server's minimum each change what the start shows. The
 * tests compare Server.Actions, the ordered "name -> code" log, and read the game's PlayerPrefs
 * and game.db through Session.
 */
using System.Linq;
using System.Text.Json;
using Xunit;

public class StartTests {
    [Fact]
    public void FreshInstallSignsInSyncsTheLevelsAndPlayOpensTheFirstTutorial() {
        using var session = new Session();

        // The seeded players (the rivals) are noted before launch, so the one player created by
        // the sign-in can be singled out.
        var seeded = session.Server.Players.Keys.ToList();

        string shown = session.Launch();

        Assert.Contains("button: Play", shown);
        // Signed in on the platform as this machine's user, who has no friends.
        var player = session.Server.Players.Values.Single(p => !seeded.Contains(p.PublicId));
        Assert.Equal(System.Environment.UserName, player.Username);
        Assert.NotNull(player.SocialId);
        Assert.Contains("update_friends -> 0", session.Server.Actions);
        Assert.Equal(player.Token, session.Prefs.GetProperty("token").GetString());
        Assert.Equal(player.PublicId, session.Prefs.GetProperty("public_id").GetString());
        // The sync copies every server level into game.db's Level table, and each list's level
        // order into LevelList as a JSON array.
        Assert.Equal(session.Server.Levels.Count, session.Rows("SELECT uuid FROM Level").Count);
        foreach (string list in new[] { "onboarding", "jungle" })
            Assert.Equal(session.Server.Lists[list], JsonSerializer.Deserialize<string[]>((string)session.Rows("SELECT levels_list FROM LevelList WHERE name = $1", list).Single()[0]));

        session.Do("click Play");
        session.Do("wait 1");
        Assert.Contains("scene: game", session.Show());
    }

    [Fact]
    public void SecondStartSignsInWithTheStoredToken() {
        using var session = new Session();
        session.Launch();
        string token = session.Prefs.GetProperty("token").GetString();
        session.Server.Actions.Clear();

        string shown = session.Launch();

        Assert.Contains("button: Play", shown);
        // A known token gives exactly these three calls in this order and keeps the stored token.
        Assert.Equal(new[] { "launch_app -> 0", "update_friends -> 0", "sync_levels -> 0" }, session.Server.Actions);
        Assert.Equal(token, session.Prefs.GetProperty("token").GetString());

        // A token the server no longer knows falls back to get_or_create_user.
        session.Server.Players.Values.Single(p => p.Token == token).Token = "revoked";
        session.Server.Actions.Clear();
        Assert.Contains("button: Play", session.Launch());
        // launch_app answers 4 for the unknown token, and only then does get_or_create_user sign
        // the device in again.
        Assert.Equal(new[] { "launch_app -> 4", "get_or_create_user -> 0", "update_friends -> 0", "sync_levels -> 0" }, session.Server.Actions);
    }

    [Fact]
    public void ServerDownOrForcedDownloadStopsTheStart() {
        using var session = new Session();
        // A port just freed by FreePort has no listener, so the host reaches no server and shows
        // its error text.
        Assert.Contains("text: An error has occured with our server :(", session.Launch(api: "localhost:" + Session.FreePort()));

        // A minimum version above the game's keeps the start scene under the forced-download
        // modal, whose OK opens the server's link.
        session.Server.MinVersion = "99.0";
        string shown = session.Launch();
        Assert.Contains("scene: start", shown);
        Assert.Contains("modal: " + session.Server.ForceDownloadMessage, shown);
        session.Do("click OK");
        Assert.Contains("opened: " + session.Server.ForceDownloadLink, session.Show());
    }
}
