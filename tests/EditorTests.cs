using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Server;
using Xunit;

public class EditorTests {
    // A player past the tutorials goes home, opens the community screen and creates a level.
    static ServerPlayer Editor(Session session, Action<ServerPlayer> prepare = null) {
        ServerPlayer player = HomeTests.Home(session, prepare);
        session.Do("click Community");
        session.Do("wait 1");
        session.Do("click Create");
        session.Do("wait 1");
        return player;
    }

    // The screen pixel of grid cell (x, y) under the editor camera (at cam, 3; 5 units half-height; 1080 x 1920).
    static string Px(float x, float y, float cam = 5) => $"{540 + (x * 0.512f - cam) * 192} {960 + (y * 0.512f - 3) * 192}";
    static string Tap(float x, float y, float cam = 5) => "tap " + Px(x, y, cam);

    static JObject Items(Session session, string uuid) =>
        JObject.Parse((string)session.Rows("SELECT items_list FROM Level WHERE uuid = $1", uuid).Single()[0]);
    static string Cells(IEnumerable<JToken> list) => string.Join(" ", list.Select(c => $"{c["x"]},{c["y"]}"));

    [Fact]
    public void ItemsSpawnedMovedDuplicatedDeletedAndUndoneAreSavedToTheDatabaseAndServer() {
        using var session = new Session();
        ServerPlayer player = Editor(session);
        Assert.Contains("scene: editor", session.Show());
        session.Do("type LevelName Hills");
        // A tap spawns the current tool: fruit first, then a cactus, a fruit line and the Square pattern.
        session.Do(Tap(6, 6));
        session.Do("click Tab2");
        session.Do("click cactus");
        session.Do(Tap(9, 6));
        session.Do("click Tab1");
        session.Do("click line");
        session.Do(Tap(12, 10));
        session.Do("click Patterns");
        session.Do("click Square");
        session.Do(Tap(7, 12));
        session.Do("wait 0.1");
        // A drag of 2.5 cells moves the cactus by whole grid steps (2), then it is duplicated 8 cells right,
        // the copy deleted and brought back by undo.
        session.Do($"drag {Px(9, 6)} {Px(11.5f, 6)}");
        session.Do("click Duplicate");
        session.Do("click Trash");
        session.Do("click Undo");
        // The line's middle fruit selects it: +1, -1, -1 and an undo leave its 5 fruits; its middle handle is dragged up.
        session.Do(Tap(12, 11));
        foreach (string c in new[] { "Plus", "Minus", "Minus", "Undo" }) session.Do("click " + c);
        session.Do($"drag {Px(12, 12)} {Px(12, 14)}");
        session.Do("click DeselectAll");
        Assert.DoesNotContain("button: Trash", session.Show());
        session.Do("click Save");
        session.Do("wait 1");

        var row = session.Rows("SELECT uuid, name, state, created_by_id, community FROM Level WHERE community = 1").Single();
        string uuid = (string)row[0];
        Assert.Equal(new object[] { "Hills", 1L, player.PublicId, 1L }, row.Skip(1).ToArray());
        JObject items = Items(session, uuid);
        Assert.Equal("6,6", Cells(items["fruits"]));
        Assert.Equal("11,6 19,6", Cells(items["cactus"]));
        Assert.Equal("Square", (string)items["fruitsPatterns"][0]["title"]);
        Assert.Equal("7,12", Cells(items["fruitsPatterns"]));
        var line = items["fruitsLines"].Single();
        Assert.Equal("10,10 14,10 12,14 5", $"{Cells(new[] { line["left"], line["right"], line["middle"] })} {line["nbFruits"]}");
        ServerLevel saved = session.Server.Levels[uuid];
        Assert.Equal("Hills", saved.Name);
        Assert.True(JToken.DeepEquals(items, JObject.FromObject(saved.Items)));

        // Loaded again in the editor (Edit on its panel), the same items are saved by test play, which opens "game".
        session.Do("click Home");
        session.Do("wait 1");
        session.Do("click MyLevels");
        session.Do("click Edit");
        session.Do("wait 1");
        session.Do("click DeselectAll");
        session.Do("wait 0.1");
        Assert.Contains("scene: editor", session.Show());
        // Four drags of the view 900 px left move the camera 18.75 units, to the end flag (cell 50);
        // the flag dragged 4.5 cells left moves 4 whole steps: the level is 46 long.
        for (int i = 0; i < 4; i++) session.Do($"drag {Px(15, 3)} {Px(15, 3, 5 + 900 / 192f)}");
        session.Do($"drag {Px(50, 0, 23.75f)} {Px(45.5f, 0, 23.75f)}");
        session.Do("click DeselectAll");
        session.Do("click PlayTest");
        session.Do("wait 1");
        Assert.Contains("scene: game", session.Show());
        Assert.Equal(items.ToString(), Items(session, uuid).ToString());
        Assert.Equal(46L, session.Rows("SELECT length FROM Level WHERE uuid = $1", uuid).Single()[0]);
        Assert.Equal(46, session.Server.Levels[uuid].Length);
        // Edit in the test run comes back to the level, under the same view: a tap there selects the flag.
        session.Do("click Edit");
        session.Do("wait 1");
        Assert.Contains("scene: editor", session.Show());
        Assert.DoesNotContain("button: Trash", session.Show());
        session.Do(Tap(46, 0, 23.75f));
        Assert.Contains("button: Trash", session.Show());
    }

    [Fact]
    public void ATapSpawnedItemIsUndoneAndAskedToBeSavedOnHome() {
        using var session = new Session();
        Editor(session);
        session.Do(Tap(6, 6));
        session.Do(Tap(8, 6));
        session.Do("click Undo");
        session.Do("click Home");
        Assert.Contains("modal: Save your level before quitting?", session.Show());
        session.Do("click Yes");
        session.Do("wait 1");
        Assert.Equal("6,6", Cells(Items(session, (string)session.Rows("SELECT uuid FROM Level WHERE community = 1").Single()[0])["fruits"]));
    }

    [Fact]
    public void ATestPlayStartsTheRunnerOnTheGroundWhereItEatsAGroundFruit() {
        using var session = new Session();
        Editor(session);
        session.Do(Tap(6, 0));
        session.Do("click PlayTest");
        session.Do("wait 1");
        session.Do("tap 500 500");
        session.Do("wait 1");
        // A second's run drains the bar to 0.834; the fruit gives back a fifth of what is missing, plus 0.01.
        Assert.InRange(float.Parse(session.Do("fill Bar"), System.Globalization.CultureInfo.InvariantCulture), 0.84f, 0.86f);
    }

    [Fact]
    public void ScreenshotAndNameAreNeededToPublishThenTheLevelIsSharedAndOnlyCopiesAreEditable() {
        using var session = new Session();
        Editor(session);
        session.Do(Tap(6, 6));
        session.Do("click Save");
        session.Do("wait 1");
        session.Do("click Home");
        session.Do("wait 1");
        session.Do("click MyLevels");
        session.Do("click Publish");
        Assert.Contains("modal: Level needs a name to be published", session.Show());
        session.Do("click OK");

        // Named and screenshot in the editor (Edit opens it again): the file is written and uploaded.
        session.Do("click Edit");
        session.Do("wait 1");
        session.Do("type LevelName Dunes");
        session.Do("click Save");
        session.Do("click ScreenshotMode");
        session.Do("click TakeScreenshot");
        session.Do("wait 1");
        string uuid = (string)session.Rows("SELECT uuid FROM Level WHERE community = 1").Single()[0];
        Assert.True(File.Exists(Path.Combine(session.DataPath, "screenshots", uuid + ".png")));
        Assert.Equal(session.Server.Url + "/screenshots/" + uuid + ".png", session.Server.Levels[uuid].Screenshot);
        session.Do("click Back");
        session.Do("click Home");
        session.Do("wait 1");
        session.Do("click MyLevels");
        session.Do("click Publish");
        Assert.Contains("modal: Published levels, can not be edited anymore. Continue ?", session.Show().Replace("\n", " "));
        session.Do("click Yes");
        session.Do("wait 1");
        Assert.Equal(0, session.Server.Levels[uuid].State);
        string shown = session.Show();
        Assert.Contains("<b>State</b> : Published", shown);
        Assert.DoesNotContain("button: Publish\n", shown + "\n");
        session.Do("click Share");
        Assert.Contains("/r/level/" + uuid, session.Show());

        session.Do("click Edit");
        Assert.Contains("modal: Level is published and cant be modified. Create a copy?", session.Show().Replace("\n", " "));
        session.Do("click Yes");
        session.Do("wait 1");
        Assert.Contains("scene: editor", session.Show());
        var copy = session.Rows("SELECT name, state, cloned_from FROM Level WHERE cloned_from = $1", uuid).Single();
        Assert.Equal(new object[] { "Dunes", 1L, uuid }, copy);
    }

    [Fact]
    public void CommunityShowsPublishedLevelsWithLikesFiltersOwnLevelsAndChargesStaminaOnlyForOthers() {
        using var session = new Session();
        ServerLevel seeded = session.Server.Levels.Values.First();
        string other = session.Server.Players.Keys.First();
        foreach (var (name, likes) in new[] { ("Old", 3), ("New", 1) }) {
            string uuid = Guid.NewGuid().ToString();
            session.Server.Levels[uuid] = new ServerLevel { Uuid = uuid, Name = name, CreatedById = other, State = 0, Length = 50,
                Created = DateTime.UtcNow.AddDays(-likes), Modified = DateTime.UtcNow, Items = seeded.Items };
            session.Server.Likes[uuid] = Enumerable.Range(0, likes).ToDictionary(i => "p" + i, i => true);
        }
        ServerPlayer player = Editor(session);
        session.Do("type LevelName Mine");
        session.Do(Tap(6, 6));
        session.Do("click Home");
        Assert.Contains("modal: Save your level before quitting?", session.Show());
        session.Do("click Yes");
        session.Do("wait 1");
        // Home shows the community screen again, with the published levels only.
        string shown = session.Show();
        Assert.Contains("scene: home", shown);
        Assert.Contains("text: Old", shown);
        Assert.Contains("text: 3 <sprite name=\"thumbUp\" color=#FFC300>  0 <sprite name=\"thumbDown\" color=#FFC300>", shown);
        Assert.DoesNotContain("text: Mine", shown);
        // Sorted by rating, Old (3 likes) comes first; by creation, New (made 2 days later).
        session.Do("click ByRating");
        shown = session.Show();
        Assert.True(shown.IndexOf("text: Old\n") < shown.IndexOf("text: New\n"));
        session.Do("click ByDate");
        shown = session.Show();
        Assert.True(shown.IndexOf("text: New\n") < shown.IndexOf("text: Old\n"), shown);
        session.Do("click MyLevels");
        shown = session.Show();
        Assert.Contains("text: Mine", shown);
        Assert.DoesNotContain("text: Old", shown);
        Assert.Equal("Mine", session.Server.Levels.Values.Single(l => l.CreatedById == player.PublicId).Name);

        // One's own level plays free; another's costs stamina (start_level).
        session.Server.Actions.Clear();
        session.Do("click Play");
        session.Do("wait 1");
        Assert.Contains("scene: game", session.Show());
        Assert.DoesNotContain(session.Server.Actions, a => a.StartsWith("start_level"));
        int stamina = player.Characters["dundy"][2];
        session.Launch();
        session.Do("click Play");
        session.Do("wait 1");
        session.Do("click Community");
        session.Do("wait 1");
        session.Do("click Published");
        session.Do("click Play");
        session.Do("wait 1");
        Assert.Contains("scene: game", session.Show());
        Assert.Contains("start_level -> 0", session.Server.Actions);
        Assert.Equal(stamina - 1, player.Characters["dundy"][2]);
    }

    [Fact]
    public void HandlesRotateBumpersAndStretchPlatformsAndARectangleSelectsThemForTrashAndUndo() {
        using var session = new Session();
        Editor(session);
        session.Do("click Tab2");
        session.Do("click bumper");
        session.Do(Tap(6, 4));
        session.Do("click Tab3");
        session.Do("click platform");
        session.Do(Tap(8, 14));
        session.Do("click Tab2");
        session.Do("click stego");
        session.Do(Tap(9, 1));
        session.Do("wait 0.1");
        // The bumper's handle (4 units above it) dragged up-right turns it to face the handle: -27 degrees.
        session.Do($"drag {Px(6, 11.8125f)} {Px(9.9f, 11.8125f)}");
        // The platform's right handle pulled 1.5 units right adds two middle parts.
        session.Do($"drag {Px(8 + 0.765f / 0.512f, 14)} {Px(8 + 2.265f / 0.512f, 14)}");
        // The stego (on cell 9, the ground line) walks 4 cells each side: its right bound is pulled to 15, then
        // its left one past it to 10, which turns it right and mirrors the other bound to 3.
        session.Do($"drag {Px(13, 0)} {Px(15, 0)}");
        session.Do($"drag {Px(4.6f, 0)} {Px(10, 0)}");
        session.Do("click Select");
        session.Do($"drag {Px(4, 2)} {Px(14, 16)}");
        session.Do("click Trash");
        session.Do("click Save");
        JObject items = Items(session, (string)session.Rows("SELECT uuid FROM Level WHERE community = 1").Single()[0]);
        Assert.Empty(items["bumpers"]);
        Assert.Empty(items["platforms"]);
        session.Do("click Undo");
        session.Do("click Save");
        items = Items(session, (string)session.Rows("SELECT uuid FROM Level WHERE community = 1").Single()[0]);
        Assert.Equal(333, (int)items["bumpers"].Single()["rotation"]);
        Assert.Equal(5, (int)items["platforms"].Single()["nbParts"]);
        Assert.Equal(0f, (float)items["platforms"].Single()["rotation"]);
        var stego = items["stegos"].Single();
        Assert.Equal("9 3 10 1", $"{stego["x"]} {stego["leftX"]} {stego["rightX"]} {stego["direction"]}");
    }
}
