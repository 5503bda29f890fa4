using System.Linq;
using Server;
using Xunit;

public class GameTests {
    // A new player with one tutorial: plays it, names themself and races jungle level 1 against the seeded rivals.
    internal static ServerPlayer ToFirstCampaignRace(Session session, System.Action<ServerPlayer> prepare = null) {
        session.Server.Lists["onboarding"] = new System.Collections.Generic.List<string> { "onboarding-1" };
        var seeded = session.Server.Players.Keys.ToList();
        session.Launch();
        ServerPlayer player = session.Server.Players.Values.Single(p => !seeded.Contains(p.PublicId));
        prepare?.Invoke(player);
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
        Vector2Like at = default;
        for (float t = 0.02f; t <= score.Time / 1000f; t += 0.02f) at = ghost.GetPosition(t);
        Assert.InRange(at.x, 50.8f, 52.5f);
        Assert.InRange(at.y, 0f, 0.3f);
    }

    struct Vector2Like {
        public float x, y;
        public static implicit operator Vector2Like(UnityEngine.Vector2 v) => new Vector2Like { x = v.x, y = v.y };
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
        ServerPlayer player = ToFirstCampaignRace(session);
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
        // the panel's Home goes home, where the walk opens level 2; its Play, short of stamina, offers the characters.
        session.Server.GameParameters["stamina_attempt_cost"] = 100;
        session.Do("click Watch ad");
        session.Do("wait 1.1");
        shown = session.Show();
        Assert.Contains("ad_viewed -> 0", session.Server.Actions);
        Assert.Equal(100, player.Characters["dundy"][2]);
        Assert.Contains("modal: No video available", shown);
        Assert.Contains("text: 100 / 100", shown);
        session.Do("click OK");
        foreach (string c in new[] { "tap 500 500", "click Retry", "tap 500 500", "click Retry", "click Home", "wait 3" }) session.Do(c);
        Assert.Equal(0, player.Characters["dundy"][2]);
        Assert.Contains("text: Jungle 2", session.Show());
        session.Do("click Play");
        session.Do("click Change character");
        shown = session.Show();
        Assert.Contains("scene: home", shown);
        Assert.Contains("text: Dodo", shown);
    }

    [Fact]
    public void ContestRacesTheLevelsBestGhostAndABetterTimeBecomesTheOneToBeat() {
        using var session = new Session();
        session.Launch();
        System.IO.File.WriteAllText(System.IO.Path.Combine(session.DataPath, "c.json"), "{\"uuid\":\"jungle-1\"}");
        session.Launch("dev");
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
        ServerPlayer player = ToFirstCampaignRace(session, p => p.Bonuses["chili"][0] = p.Bonuses["invincible"][0] = 1);
        // A first unlocked bonus: the selector's introduction, with the chili chosen; the player picks invincible.
        Assert.Contains("text: New bonus unlocked!", session.Show());
        Assert.Equal((int)BonusType.BONUS_CHILI, session.Prefs.GetProperty("selected_bonus").GetInt32());
        session.Do("click OK");
        session.Do("click Invincible");
        Assert.Equal((int)BonusType.BONUS_INVINCIBLE, session.Prefs.GetProperty("selected_bonus").GetInt32());
        session.Do("tap 500 500");
        session.Do("click UseBonus");
        Race(session);
        Assert.Equal(0, player.Bonuses["invincible"][2]);
        ServerScore invincible = session.Server.Scores.Last();

        // Against the own best: the chili this time.
        session.Do("click Retry");
        session.Do("wait 1");
        session.Do("click Run !");
        session.Do("click Chili");
        session.Do("tap 500 500");
        session.Do("click UseBonus");
        Race(session);
        Assert.Equal(0, player.Bonuses["chili"][2]);
        ServerScore chili = session.Server.Scores.Last();
        Assert.Equal(((int)BonusType.BONUS_INVINCIBLE, (int)BonusType.BONUS_CHILI), (invincible.Bonus, chili.Bonus));
        // The plain run (3.38 s) hits the cactus, which divides the energy; the chili's speed makes up for the hit,
        // and invincible kills the cactus instead.
        Assert.True(invincible.Time < chili.Time && chili.Time < 3350, invincible.Time + " " + chili.Time);
    }
}
