using System.Linq;
using Server;
using Xunit;

public class GameTests {
    // A new player with one tutorial and no name yet on the server: plays it, names themself and races jungle level 1
    // against the seeded rivals, after its chili tutorial.
    internal static ServerPlayer ToFirstCampaignRace(Session session, System.Action<ServerPlayer> prepare = null) {
        session.Server.Lists["onboarding"] = new System.Collections.Generic.List<string> { "onboarding-1" };
        var seeded = session.Server.Players.Keys.ToList();
        session.Launch();
        ServerPlayer player = session.Server.Players.Values.Single(p => !seeded.Contains(p.PublicId));
        player.Username = "";
        prepare?.Invoke(player);
        session.Launch();
        session.Do("click Play");
        session.Do("wait 1");
        session.Do("tap TutorialPanel");
        session.Do("tap 500 500");
        session.Do("wait 6");
        Assert.Contains("modal: All tutorials completed!", session.Show());
        session.Do("click Continue");
        Assert.Contains("modal: Choose your nickname to start racing", session.Show());
        session.Do("type - Rocky");
        session.Do("click OK");
        session.Do("wait 1");
        session.Do("tap TutorialPanel");
        session.Do("wait 1");
        return player;
    }

    internal static string Race(Session session, float seconds = 8) {
        session.Do("tap 500 500");
        session.Do("wait " + seconds);
        return session.Show();
    }

    [Fact]
    public void CampaignRaceAgainstThreeGhostsPostsTheGhostAndPaysTheStars() {
        using var session = new Session();
        ServerPlayer player = ToFirstCampaignRace(session);
        Assert.Equal("Rocky", player.Username);
        Assert.Equal(1, player.OnboardingTutorialsCompleted);

        string shown = session.Show();
        Assert.Contains("update_username -> 0", session.Server.Actions);
        Assert.Contains("get_opponents -> 0", session.Server.Actions);
        foreach (string rival in new[] { "REX", "PTERA", "TRIKE" }) Assert.Contains("text: " + rival, shown);

        shown = Race(session);
        // The runner (about 3.4 s) beats all three ghosts (4 s, 5 s, 6.5 s): 1st, three stars.
        Assert.Contains("modal: Race won!", shown);
        Assert.Equal(3, shown.Split('\n').First(l => l.StartsWith("text: Race won!")).Split("<sprite name=stars>").Length - 1);
        Assert.Contains("text: 1# Rocky", shown);
        Assert.Contains("text: 2# REX", shown);
        Assert.Contains("button: NEXT", shown);
        Assert.Contains("300<sprite name=coin>", shown);
        Assert.Contains("310<sprite name=xp>", shown);
        Assert.Equal(3L, session.Rows("SELECT stars FROM LevelStats WHERE uuid = 'jungle-1'").Single()[0]);

        ServerScore score = session.Server.Scores.Single(s => s.PlayerId == player.PublicId && s.Level == "jungle-1");
        Assert.InRange(score.Time, 2500, 4000);
        Assert.Equal(3, player.Stars["jungle-1"]);
        Assert.Equal(300 + 300, player.Coins);
        // The posted ghost replays the run: at the finish time it stands at the flag (100 units of 0.512).
        var ghost = new GhostPlayer(score.Ghost);
        UnityEngine.Vector2 at = default;
        for (float t = 0.02f; t <= score.Time / 1000f; t += 0.02f) at = ghost.GetPosition(t);
        Assert.InRange(at.x, 50.8f, 52.5f);
        Assert.InRange(at.y, 0f, 0.3f);

        // The race's own Home (the result has no overlay): the result modal leaves with the race's scene.
        session.Do("click Home");
        session.Do("wait 1");
        shown = session.Show();
        Assert.Contains("scene: home", shown);
        Assert.DoesNotContain("modal:", shown);
        // The walk opens level 2 on the home's canvas; closed, the map (its camera where the walk began) answers a tap
        // on level 1.
        session.Do("wait 2");
        Assert.Contains("text: Jungle 2", session.Show());
        session.Do("click Close");
        session.Do(HomeTests.Tap(0, 0));
        session.Do("wait 0.5");
        Assert.Contains("text: Jungle 1", session.Show());
    }

    [Fact]
    public void ATieWithAGhostRanksBehindItOnBothSides() {
        using var session = new Session();
        // Rex's time is the run's own (3.399 s, whole frames at 60 a second): the player is second, two stars.
        session.Server.Scores.Single(s => s.Level == "jungle-1" && s.PlayerId == "rival-rex").Time = 3399;
        ServerPlayer player = ToFirstCampaignRace(session);
        string shown = Race(session);
        Assert.Contains("text: 2# Rocky", shown);
        Assert.Equal(3399, session.Server.Scores.Last().Time);
        Assert.Equal(2, player.Stars["jungle-1"]);
        Assert.Equal(2L, session.Rows("SELECT stars FROM LevelStats WHERE uuid = 'jungle-1'").Single()[0]);
    }

    [Fact]
    public void SlowTutorialOffersAFreeRetryThatResetsTheLevel() {
        using var session = new Session();
        // At most 20 units a second, 600 units (307 world units) take over 15 s.
        session.Server.Levels["onboarding-1"].Length = 600;
        var seeded = session.Server.Players.Keys.ToList();
        session.Launch();
        session.Do("click Play");
        session.Do("wait 1");
        session.Do("tap TutorialPanel");
        string shown = Race(session, 40);
        Assert.Contains("modal: You must finish in less than 15 secs", shown);
        Assert.Equal(0, session.Server.Players.Values.Single(p => !seeded.Contains(p.PublicId)).OnboardingTutorialsCompleted);

        session.Do("click Retry");
        shown = session.Show();
        Assert.DoesNotContain("modal:", shown);
        Assert.Contains("text: 00.000", shown);
        Assert.DoesNotContain("retry_level -> 0", session.Server.Actions);
    }

    [Fact]
    public void RetryChargesStaminaThenRacesTheOwnBestAndRunsOutOfStamina() {
        using var session = new Session();
        session.Server.NewPlayer["stamina"] = 1;
        ServerPlayer player = ToFirstCampaignRace(session, p => p.Bonuses["chili"][2] = 0);
        Race(session);
        int xp = player.Xp;

        // Three stars now: the retry reloads the level against the player's own best ghost.
        session.Do("click Retry");
        session.Do("wait 1");
        Assert.Contains("retry_level -> 0", session.Server.Actions);
        Assert.Equal(0, player.Characters["dundy"][2]);
        Assert.True(player.Xp > xp);
        string shown = session.Show();
        Assert.Contains("modal: Try to beat your best time:", shown);
        Assert.Contains("get_score -> 0", session.Server.Actions);
        Assert.DoesNotContain("text: REX", shown);

        session.Do("click Run !");
        shown = Race(session);
        Assert.True(shown.Contains("modal: Almost beaten!") || shown.Contains("modal: Record beaten"), shown);

        // The result's Retry is free here; the HUD's costs stamina. None left: the level resets and the out-of-stamina
        // panel opens.
        int retries = session.Server.Actions.Count(a => a == "retry_level -> 0");
        session.Do("click Retry");
        session.Do("tap 500 500");
        session.Do("click Retry");
        shown = session.Show();
        Assert.True(shown.Contains("text: dundy is out of stamina!"), shown + string.Join(",", session.Server.Actions));
        Assert.Equal(retries, session.Server.Actions.Count(a => a == "retry_level -> 0"));

        // No ad network: the ad button refills on both sides at once. Then a retry costing 100 empties it again, and
        // the panel's Home goes home, where the walk opens level 2.
        session.Server.GameParameters["stamina_attempt_cost"] = 100;
        session.Do("click Watch ad");
        session.Do("wait 1.1");
        shown = session.Show();
        Assert.Contains("ad_viewed -> 0", session.Server.Actions);
        Assert.Equal(100, player.Characters["dundy"][2]);
        Assert.Contains("modal: No video available", shown);
        Assert.Contains("text: 100 / 100", shown);
        session.Do("click OK");
        foreach (string c in new[] { "tap 500 500", "click Retry", "tap 500 500", "click Retry" }) session.Do(c);
        // The panel's Shop opens the shop's bonuses over the race; a Retry brings the panel back.
        session.Do("click Shop");
        // Jungle 1's tutorial unlocked the chili, the only bonus on sale.
        shown = session.Show();
        Assert.Contains("button: Chili", shown);
        Assert.DoesNotContain("button: Magnet", shown);
        // None in stock, the selector's chili shows its coin; one bought and the shop closed, it goes.
        Assert.Equal("1.000", session.Do("fill Coin"));
        session.Do("click BonusTabPanel/Chili");
        session.Do("click Overlay");
        Assert.Equal(1, player.Bonuses["chili"][2]);
        Assert.Equal("no object: Coin", session.Do("fill Coin"));
        foreach (string c in new[] { "click Retry", "click Home", "wait 3" }) session.Do(c);
        Assert.Equal(0, player.Characters["dundy"][2]);
        Assert.Contains("text: Jungle 2", session.Show());
    }

    [Fact]
    public void ContestRacesTheLevelsBestGhostAndABetterTimeBecomesTheOneToBeat() {
        using var session = new Session();
        // The dev screen lists every level the game holds: jungle-1's panel comes last.
        foreach (string uuid in new[] { "jungle-2", "jungle-3", "jungle-4" }) session.Server.Levels.Remove(uuid);
        session.Launch();
        session.Launch("dev");
        session.Do("click Disconnect");
        session.Do("wait 1");
        session.Do("click ContestMode");
        session.Do("click Play");
        session.Do("wait 1");
        string shown = session.Show();
        Assert.Contains("scene: game", shown);
        Assert.Contains("get_best_score -> 0", session.Server.Actions);
        Assert.Contains("text: 04.000", shown);

        shown = Race(session);
        ServerScore score = session.Server.Scores.Last();
        Assert.InRange(score.Time, 2500, 3999);
        // The timer's time is the new best, the one to beat (in Rex's place) and the first rank.
        string[] lines = shown.Split('\n');
        Assert.Equal(4, lines.Count(l => l == lines.First(t => t.StartsWith("text: "))));
        Assert.Contains("text: 2# Rex", lines);
    }

    [Fact]
    public void CommunityRaceEndsWithTheLikePanelWhoseRatingIsStoredAndHighlighted() {
        using var session = new Session();
        ServerLevel seeded = session.Server.Levels["jungle-1"];
        session.Server.Levels["hills"] = new ServerLevel { Uuid = "hills", Name = "Hills", CreatedById = "rival-rex", State = 0, Length = 60,
            Created = System.DateTime.UtcNow, Modified = System.DateTime.UtcNow, Items = seeded.Items };
        ServerPlayer player = HomeTests.Home(session);
        session.Do("click Community");
        session.Do("wait 1");
        session.Do("click Play");
        session.Do("wait 1");
        Assert.DoesNotContain("text: Like", session.Show());
        Assert.Contains("text: Like", Race(session));

        session.Do("click DislikeButton");
        session.Do("click LikeButton");
        session.Do("wait 0.5");
        Assert.True(session.Server.Likes["hills"][player.PublicId]);
        Assert.Equal(("255 195 0", "223 208 159"), (session.Do("color Like"), session.Do("color Dislike")));
    }

    [Fact]
    public void BonusesAreChosenSpentAndChangeTheRun() {
        using var session = new Session();
        string[] names = { "chili", "invincible", "magnet", "cape" };
        ServerPlayer player = ToFirstCampaignRace(session, p => { foreach (string b in names) p.Bonuses[b][0] = 1; });
        // The first unlocked bonuses: the selector's introduction, with the chili chosen; the player picks each in turn.
        Assert.Contains("text: New bonus unlocked!", session.Show());
        Assert.Equal((int)BonusType.BONUS_CHILI, session.Prefs.GetProperty("selected_bonus").GetInt32());
        session.Do("click OK");
        // Each run: the bonus used at the start, the power bar read every 0.2 s past the cactus (at 1.1 s), the posted score.
        float[] Run(string bonus, string during = null) {
            session.Do("click " + bonus);
            Assert.Equal((int)Bonuses.BonusesTypes[bonus.ToLower()], session.Prefs.GetProperty("selected_bonus").GetInt32());
            session.Do("tap 500 500");
            session.Do("click UseBonus");
            if (during != null) session.Do(during);
            var fill = new float[8];
            for (int i = 0; i < 8; i++, session.Do("wait 0.2")) fill[i] = float.Parse(session.Do("fill Bar"), System.Globalization.CultureInfo.InvariantCulture);
            session.Do("wait 6.5");
            session.Do("click Retry");
            session.Do("wait 1");
            session.Do("click Run !");
            return fill;
        }
        float[] invincible = Run("Invincible"), chili = Run("Chili"), magnet = Run("Magnet"), cape = Run("Cape", "drag 500 500 500 400");
        Assert.All(names, b => Assert.Equal(0, player.Bonuses[b][2]));
        ServerScore[] scores = session.Server.Scores.Where(s => s.PlayerId == player.PublicId && s.Level == "jungle-1").ToArray();
        Assert.Equal(new[] { 1, 4, 2, 3 }, scores.Select(s => s.Bonus));
        // The plain run (3.38 s) hits the cactus, which divides the energy; the chili's speed makes up for the hit,
        // and invincible kills the cactus instead.
        Assert.True(scores[0].Time < scores[1].Time && scores[1].Time < 3350, scores[0].Time + " " + scores[1].Time);
        // Running drains the bar (about 0.03 each 0.2 s); invincible never divides it, the cactus's hit (at the biggest
        // drop of the chili run) divides it by 1.3.
        Assert.All(invincible.Zip(invincible.Skip(1)), f => Assert.InRange(f.First - f.Second, 0.025f, 0.04f));
        int hit = Enumerable.Range(0, 7).OrderBy(i => chili[i + 1] - chili[i]).First();
        Assert.InRange(chili[hit + 1], chili[hit] / 1.3f - 0.045f, chili[hit] / 1.3f);
        // The magnet pulls the first fruit (off the runner's path, at 0.5 s) in: eaten, it gives back a fifth of the
        // energy missing plus 0.01.
        Assert.InRange(magnet[3] - invincible[3], 0.01f, (1 - invincible[3]) * 0.2f + 0.01f);
        // The cape flies: no gravity, the runner rises only while the screen is held, then holds its height (over the
        // cactus) using no energy, and finishes first. The magnet's fruit beat the plain run too.
        Assert.All(cape.Take(6), f => Assert.Equal(System.Math.Max(cape[0], 0.99f), f));
        var ghost = new GhostPlayer(scores[3].Ghost);
        float[] heights = Enumerable.Range(1, 100).Select(i => ghost.GetPosition(i * 0.03f)).Where(v => v.x > 7 && v.x < 25).Select(v => v.y).ToArray();
        Assert.True(heights.Length > 20 && heights.All(y => y == heights[0] && y > 2), string.Join(" ", heights));
        Assert.True(scores[3].Time < scores[0].Time && scores[2].Time < 3350, scores[3].Time + " " + scores[2].Time);
    }
}
