/*
 * Drives the shop, skills and referral screens for a player whom HomeTests.Home has brought home.
 * Each test checks two things: the ordered "name -> code" calls the server logged in Actions, and
 * the server-side player record afterwards. The local Home wrapper clears that log, so each test
 * sees only the calls its own clicks caused. Most tests drive the host process through Session.Do.
 * The paid-character test instead closes that process and runs Host inside this test process, with
 * the store set to pay, and resets both in a finally block.
 */
using System.Linq;
using Server;
using Xunit;

public class ShopTests {
    // A player past the tutorials, set up by the test on the server, at home; what the server heard so far is cleared.
    static ServerPlayer Home(Session session, System.Action<ServerPlayer> setup) {
        ServerPlayer me = HomeTests.Home(session, setup);
        // Clearing here drops the sign-in and sync calls made by HomeTests.Home, so exact
        // assertions such as Assert.Equal(new[] { ... }, Actions) count only the test's own calls.
        session.Server.Actions.Clear();
        return me;
    }

    [Fact]
    public void BonusIsBoughtWithEnoughCoinsAndWithoutTheShopPassesTheHiddenCoinsTab() {
        using var session = new Session();
        // Starting from 300 coins and chili values { 1, 1, 1 }, the buy leaves 100 coins and index
        // 2 at 2, so this purchase costs 200 coins.
        ServerPlayer me = Home(session, p => { p.Coins = 300; p.Bonuses["chili"] = new[] { 1, 1, 1 }; });
        session.Do("click Shop");

        session.Do("click Chili");
        session.Do("wait 1.5");
        Assert.Equal(new[] { "buy_bonus -> 0" }, session.Server.Actions);
        Assert.Equal((100, 2), (me.Coins, me.Bonuses["chili"][2]));
        Assert.Contains("text: 100", session.Show().Split('\n'));

        // With only 100 coins left, a second Chili sends nothing, since the log still holds one
        // call, and the shop lands on the characters tab rather than the coins tab.
        session.Do("click Chili");
        Assert.Single(session.Server.Actions);
        string shown = session.Show();
        Assert.DoesNotContain("button: Buy2000", shown);
        Assert.Contains("button: Buyjustin", shown);
    }

    [Fact]
    public void CharacterUnlocksWithATokenAndWithoutOneTheStoreAnswersUnpaid() {
        using var session = new Session();
        // One referral token makes the characters tab offer a free unlock; spending it on dodo
        // sets dodo's index 0 to 1 and the token count to 0.
        ServerPlayer me = Home(session, p => p.ReferralTokens = 1);
        session.Do("click Shop");
        session.Do("click CharactersTab");
        Assert.Contains("button: UNLOCK FOR FREE", session.Show());

        session.Do("click dodo");
        session.Do("wait 1");
        Assert.Equal(new[] { "unlock_character_with_referral -> 0" }, session.Server.Actions);
        Assert.Equal((1, 0), (me.Characters["dodo"][0], me.ReferralTokens));
        string shown = session.Show();
        Assert.DoesNotContain("button: UNLOCK FOR FREE", shown);
        Assert.Contains("button: LOCKED", shown);

        // With no token left, Buyjustin goes to the store, which does not pay here, so no request
        // follows and justin's index 0 stays 0.
        session.Do("click justin");
        session.Do("click Buyjustin");
        session.Do("wait 1");
        Assert.Single(session.Server.Actions);
        Assert.Equal(0, me.Characters["justin"][0]);
    }

    [Fact]
    public void APaidCharacterIsSentAndTheServerRefusesItsReceipt() {
        using var session = new Session();
        // The first launch creates the server player; marking its tutorials done and closing the
        // process lets the in-process Host below open the same data folder.
        session.Launch();
        ServerPlayer me = session.Server.Players.Values.Single(p => p.Token == session.Prefs.GetProperty("token").GetString());
        me.OnboardingTutorialsCompleted = session.Server.Lists["onboarding"].Count;
        session.Close();

        // The same device started again inside this test, whose own call makes the store pay.
        System.Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", session.DataPath);
        // PlayerPrefs are reloaded only after PERSISTENT_DATA_PATH points at this session's
        // folder, so the in-process Host reads the stored token.
        UnityEngine.Debug.quiet = true;
        UnityEngine.PlayerPrefs.Reload();
        // While Pays is true the in-process store reports a completed purchase; the finally block
        // puts it back and resets the engine even if a command throws.
        UnityEngine.Purchasing.CodelessIAPStoreListener.Pays = true;
        try {
            Host.Start("start");
            foreach (string command in new[] { "click Play", "wait 1", "click Shop", "click CharactersTab", "click Buymarvin", "wait 1" })
                Host.Execute(command);
        } finally {
            UnityEngine.Purchasing.CodelessIAPStoreListener.Pays = false;
            UnityEngine.Engine.Reset();
        }

        // The server answers the in-app unlock with code 1 and marvin stays locked on its record.
        Assert.Equal(new[] { "unlock_character_with_inapp -> 1" }, session.Server.Actions.Where(a => a.Contains("inapp")));
        Assert.Equal(0, me.Characters["marvin"][0]);
    }

    [Fact]
    public void SkillUpgradesAreSentOnSaveAndUndoneOnClose() {
        using var session = new Session();
        // Two points are spent by two upgrades (Points 0), Close discards them (Points 2 again),
        // then one upgrade and Save send a single spend_skill_points, leaving chili index 1 at 2
        // and one point.
        ServerPlayer me = Home(session, p => { p.SkillPoints = 2; p.Bonuses["chili"] = new[] { 1, 1, 1 }; });
        // The shop opened and closed first leaves the skills shop in place.
        session.Do("click Shop");
        // The second Shop click closes the shop the first one opened.
        session.Do("click Shop");
        session.Do("click Avatar");
        session.Do("click UpgradeChili");
        session.Do("click UpgradeChili");
        Assert.Contains("text: Points : 0", session.Show());
        session.Do("click Close");
        session.Do("click Avatar");
        Assert.Contains("text: Points : 2", session.Show());

        session.Do("click UpgradeChili");
        session.Do("click Save");
        session.Do("wait 1");
        Assert.Equal(new[] { "spend_skill_points -> 0" }, session.Server.Actions);
        Assert.Equal((2, 1), (me.Bonuses["chili"][1], me.SkillPoints));
    }

    [Fact]
    public void ReferralListsSharesAndTakesOnlyAValidCode() {
        using var session = new Session();
        ServerPlayer rex = session.Server.Players["rival-rex"], ptera = session.Server.Players["rival-ptera"];
        // Referrals maps a referred player's id to its referrer's id, so ptera counts as referred
        // by this player: it shows in the list and its code is refused as the godson's.
        ServerPlayer me = Home(session, p => session.Server.Referrals[ptera.PublicId] = p.PublicId);
        session.Do("click Shop");
        session.Do("click ReferralTab");
        string shown = session.Show();
        Assert.Contains("text: " + me.ReferralCode, shown);
        Assert.Contains("text: Ptera", shown.Split('\n'));
        session.Do("click Share");
        Assert.Contains(" and use my referral code " + me.ReferralCode, session.Show());

        // Each call types a code, reads the first "modal: " line if there is one and dismisses it,
        // then reopens the referral tab by closing and reopening the shop; it returns null when no
        // modal appeared.
        string Enter(string code) {
            session.Do("click EnterCode");
            session.Do("type - " + code);
            session.Do("click OK");
            session.Do("wait 1");
            string modal = session.Show().Split('\n').FirstOrDefault(l => l.StartsWith("modal: "));
            if (modal != null) session.Do("click OK");
            session.Do("click Shop");
            session.Do("click Shop");
            session.Do("click ReferralTab");
            return modal;
        }
        Assert.Equal("modal: Invalid referral code", Enter("NOPE1"));
        Assert.Equal("modal: You can't use your own referral code", Enter(me.ReferralCode));
        Assert.Equal("modal: You can't use your GodSon referral code", Enter(ptera.ReferralCode));
        // Rex's code raises no modal, is stored as this player's referrer, and removes the
        // EnterCode button.
        Assert.Null(Enter(rex.ReferralCode));
        Assert.Equal(rex.PublicId, session.Server.Referrals[me.PublicId]);
        Assert.Contains("text: Rex", session.Show().Split('\n'));
        Assert.DoesNotContain("button: EnterCode", session.Show());
    }

    [Fact]
    public void FacebookConnectSendsTheLocalUserAndNoFriends() {
        using var session = new Session();
        ServerPlayer me = Home(session, p => { });
        session.Do("click Shop");
        session.Do("click ReferralTab");
        session.Do("click ConnectFacebook");
        Assert.Contains("modal: Connect with Facebook to see your friends progression and best scores!", session.Show());
        session.Do("click Yes!");
        session.Do("wait 1");

        // Besides the call order, Errors is checked because the host logs exceptions to stderr
        // without stopping.
        Assert.Equal("facebook_info -> 0", session.Server.Actions.Last());
        Assert.False(string.IsNullOrEmpty(me.FacebookId));
        Assert.Empty(me.FacebookFriends);
        Assert.DoesNotContain(session.Errors, e => e.Contains("Exception"));
    }
}
