using System;
using System.IO;
using System.Linq;
using Server;
using UnityEngine;
using Xunit;

public class HomeTests {
    // A signed-in player who finished the tutorials, shaped by the test on the server, taps Play into "home".
    internal static ServerPlayer Home(Session session, Action<ServerPlayer> prepare = null) {
        session.Launch();
        string token = session.Prefs.GetProperty("token").GetString();
        ServerPlayer player = session.Server.Players.Values.Single(p => p.Token == token);
        player.OnboardingTutorialsCompleted = session.Server.Lists["onboarding"].Count;
        prepare?.Invoke(player);
        session.Launch();
        session.Do("click Play");
        session.Do("wait 1");
        return player;
    }

    static void Cleared(Session session, ServerPlayer player, string level, int stars, int time = 4500) {
        player.Stars[level] = stars;
        session.Server.Scores.Add(new ServerScore { Id = "own-" + level, Level = level, PlayerId = player.PublicId, Time = time,
            Ghost = session.Server.Scores.First(s => s.Level == level).Ghost });
    }

    // The screen pixel of map spot i, from the host's map camera (orthographic, 20 units half-height, at x 0),
    // which Map.Start puts 10 units below the runner standing on spot `at`, plus what a drag scrolled.
    internal static string Tap(int i, int at, float scrolled = 0) {
        float unit = 2 * Host.MapCameraSize / UnityEngine.Screen.height;
        Vector3 spot = Host.MapSpot(i), camera = new Vector3(0, Host.MapSpot(at).y - 10 + scrolled, 0);
        return $"tap {(spot.x - camera.x) / unit + UnityEngine.Screen.width / 2} {(spot.y - camera.y) / unit + UnityEngine.Screen.height / 2}";
    }

    [Fact]
    public void SoundAndMusicTogglesAreStoredStopTheMusicAndAreReadBack() {
        using var session = new Session();
        Home(session);
        string shown = session.Show();
        Assert.Contains("scene: home", shown);
        Assert.Contains("music: PersistentCanvas", shown);
        Assert.Contains("text: 100 / 100", shown);

        session.Do("click Music");
        session.Do("click Sound");
        session.Do("click Website");

        shown = session.Show();
        Assert.DoesNotContain("music:", shown);
        Assert.Contains("opened: https://example.com", shown);
        Assert.Equal(1, session.Prefs.GetProperty("music_disabled").GetInt32());
        Assert.Equal(1, session.Prefs.GetProperty("sound_disabled").GetInt32());

        session.Launch();
        session.Do("click Play");
        session.Do("wait 1");
        Assert.DoesNotContain("music:", session.Show());
        session.Do("click Music");
        Assert.Contains("music: PersistentCanvas", session.Show());
        Assert.Equal(0, session.Prefs.GetProperty("music_disabled").GetInt32());
    }

    static int Count(string shown, string line) => shown.Split('\n').Count(l => l == line);

    [Fact]
    public void TappingALevelOpensItsModalWithScreenshotAndTheServersLeaderboard() {
        using var session = new Session();
        byte[] png = new Texture2D(600, 200).EncodeToPNG();
        session.Server.Screenshots["jungle-1"] = png;
        session.Server.Levels["jungle-1"].Screenshot = session.Server.Url + "/screenshots/jungle-1.png";
        Home(session, p => Cleared(session, p, "jungle-1", 1, 3000));

        // The map stops at level 2, the first without stars: level 3 stays shut.
        session.Do(Tap(2, 1));
        session.Do("wait 0.5");
        Assert.DoesNotContain("text: Level 3", session.Show());

        session.Do(Tap(0, 1));
        session.Do("wait 0.5");

        string shown = session.Show();
        // The header: 300 coins, no gems and the star held.
        Assert.Contains("text: 300\ntext: 0\ntext: 1\n", shown);
        Assert.Contains("text: Level 1", shown);
        Assert.Contains("text: Jungle 1", shown);
        Assert.Contains("button: Play (<color=#FFC300>-1</color>", shown);
        // The top four, and the player's own best with the two behind it.
        Assert.Equal((2, 2, 1, 2), (Count(shown, "text: Rex"), Count(shown, "text: Ptera"), Count(shown, "text: Trike"), Count(shown, "text: 03.000")));
        Assert.Equal(1, Count(shown, "text: 06.500"));
        Assert.Equal(png, File.ReadAllBytes(Path.Combine(session.DataPath, "screenshots", "jungle-1.png")));

        session.Server.Actions.Clear();
        session.Do("click Reload");
        session.Do("wait 0.5");
        Assert.Equal(new[] { "get_leaderboard -> 0" }, session.Server.Actions);
        shown = session.Show();
        Assert.Equal(2, Count(shown, "text: Rex"));
        // The new rows come after the old ones are gone: the heading stays above them.
        Assert.True(shown.IndexOf("text: World records") < shown.IndexOf("text: Trike"), shown);
    }

    [Fact]
    public void PlayChargesStaminaOnBothSidesThenLoadsTheGame() {
        using var session = new Session();
        ServerPlayer player = Home(session);

        session.Do(Tap(0, 0));
        session.Do("wait 0.5");
        session.Do("click Play");
        session.Do("wait 1.05");

        string shown = session.Show();
        Assert.Contains("scene: home", shown);
        Assert.Contains("text: 80 / 100", shown);
        Assert.Equal(80, player.Characters["dundy"][2]);
        Assert.Contains("start_level -> 0", session.Server.Actions);
        session.Do("wait 1");
        Assert.Contains("scene: game", session.Show());
    }

    [Fact]
    public void PlayWithoutStaminaOpensTheOutOfStaminaPanel() {
        using var session = new Session();
        ServerPlayer player = Home(session, p => p.Characters["dundy"][2] = 4);

        // A drag of 480 pixels (10 units) down the screen scrolls the map camera 10 units up first.
        session.Do("drag 540 960 540 480");
        session.Do(Tap(0, 0, 10));
        session.Do("wait 0.5");
        session.Do("click Play");
        session.Do("wait 0.2");

        string shown = session.Show();
        Assert.Contains("text: dundy is out of stamina!", shown);
        Assert.Contains("button: Watch a video", shown);
        Assert.DoesNotContain("text: Level 1", shown);
        // 16 and 96 points short, 90 s each (24:00 and 2:24:00), counted down from the panel's opening, in whole seconds.
        Assert.Contains(" in 23:59", shown);
        Assert.Contains(" in 02:23:59", shown);
        Assert.Equal(4, player.Characters["dundy"][2]);
        Assert.DoesNotContain(session.Server.Actions, a => a.StartsWith("start_level"));
    }

    [Fact]
    public void ALeaderboardRowReplaysThatScoreAndSharesItsLink() {
        using var session = new Session();
        Home(session, p => Cleared(session, p, "jungle-1", 1, 3000));
        session.Do(Tap(0, 1));
        session.Do("wait 0.5");

        // Share shows on the player's own rows only; the last made is the player's best.
        session.Do("click Share");
        string shared = session.Show().Split('\n').Single(l => l.StartsWith("shared: "));
        Assert.StartsWith("shared: I ran \"Jungle 1\" in 03.000 seconds in ", shared);
        Assert.EndsWith(" Watch my replay! http://localhost:" + session.Server.Port + "/r/replay/own-jungle-1", shared);

        session.Do("click Replay");
        session.Do("wait 1");
        Assert.Contains("get_score -> 0", session.Server.Actions);
        Assert.Contains("scene: game", session.Show());
        // The score's ghost runs in the runner's place (no Retry) a second after the load; the timer runs, then stops at 3 s.
        session.Do("wait 1.5");
        string shown = session.Show();
        Assert.Equal(1, Count(shown, "text: 03.000"));
        Assert.DoesNotContain("text: 00.000", shown);
        Assert.DoesNotContain("button: Retry", shown);
        session.Do("wait 5");
        Assert.Equal(2, Count(session.Show(), "text: 03.000"));
    }

    [Fact]
    public void ChangingCharacterIsStoredAndLockedOnesCannotBePicked() {
        using var session = new Session();
        ServerPlayer player = Home(session, p => {
            p.Characters["dodo"][0] = 1;
            p.Characters["dundy"][2] = 50;
        });
        session.Do("click Characters");
        // Only the locked characters (Justin and Marvin) offer an unlock.
        Assert.Equal(2, Count(session.Show(), "button: Unlock"));
        session.Do("click Justin");
        Assert.Contains("text: 50 / 100", session.Show());

        session.Do("click Dodo");
        Assert.Contains("text: 100 / 100", session.Show());
        // A locked character's Unlock opens the shop on its characters tab; the menu's Shop closes it.
        session.Do("click Unlock");
        string shown = session.Show();
        Assert.Contains("button: Buyjustin", shown);
        Assert.DoesNotContain("button: Buy2000", shown);
        session.Do("click Shop");
        Assert.DoesNotContain("button: Buyjustin", session.Show());
        session.Do("click Close");
        session.Do(Tap(0, 0));
        session.Do("wait 0.5");
        session.Do("click Play");
        session.Do("wait 0.5");

        Assert.Equal(1, session.Prefs.GetProperty("selected_character").GetInt32());
        Assert.Equal((50, 80), (player.Characters["dundy"][2], player.Characters["dodo"][2]));
    }

    [Fact]
    public void WithAllLevelsClearedAndTheStarsNeededTheRunnerWalksToTheEndOfTheWorld() {
        using var session = new Session();
        Home(session, p => {
            foreach (string level in session.Server.Lists["jungle"]) Cleared(session, p, level, 25);
        });
        Assert.Contains("scene: home", session.Show());

        session.Do("wait 4");
        Assert.Contains("scene: end_world", session.Show());
        Assert.Equal(1, session.Prefs.GetProperty("end_cut_scene_shown").GetInt32());

        session.Do("wait 8");
        Assert.Contains("is coming soon!", session.Show());
        session.Do("click Yeah !");
        session.Do("wait 1");
        string shown = session.Show();
        Assert.Contains("scene: home", shown);
        Assert.Contains("text: Coming soon", shown);
        Assert.DoesNotContain("stars needed", shown);
    }

    [Fact]
    public void AFirstWinWalksTheRunnerToTheNextLevelAndOpensItsModal() {
        using var session = new Session();
        ServerPlayer player = Home(session, p => Cleared(session, p, "jungle-1", 3));
        session.Do(Tap(1, 1));
        session.Do("wait 0.5");
        session.Do("click Play");
        session.Do("wait 2");
        // Level 2's magnet tutorial, then the race.
        session.Do("tap TutorialPanel");
        Assert.Contains("button: NEXT", GameTests.Race(session));
        session.Do("click NEXT");
        session.Do("wait 1");
        string shown = session.Show();
        Assert.Contains("scene: home", shown);
        Assert.DoesNotContain("text: Jungle", shown);
        // The walk takes 2 s along the path to button 3, whose modal then opens; the race's coins have reached the header.
        session.Do("wait 2");
        shown = session.Show();
        Assert.Contains("text: " + player.Coins, shown.Split('\n'));
        Assert.Contains("text: Level 3", shown);
        Assert.Contains("text: Jungle 3", shown);
        Assert.Contains("get_leaderboard -> 0", session.Server.Actions);
    }
}
