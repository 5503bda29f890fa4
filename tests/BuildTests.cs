/*
 * Checks that level items turned into JSON by ItemsList load back on whole grid cells and
 * serialize again to the same text.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class BuildTests {
    /// <summary>
    /// Places a named object at a world position, with an optional z rotation in degrees that sets
    /// a bumper's rotation.
    /// </summary>
    static GameObject Item(string name, float x, float y, float angle = 0) {
        var item = new GameObject(name);
        item.transform.position = new Vector3(x, y, 0);
        item.transform.eulerAngles = new Vector3(0, 0, angle);
        return item;
    }

    [Fact]
    public void ItemsSavedAsJsonLoadBackOnTheSameGridCells() {
        var items = new List<GameObject> {
            Item("fruit", 1.3f, 0.512f), Item("fruit", 2.56f, 1.024f), Item("cactus", 5.2f, 0),
            Item("bumper", 7.68f, 0.5f, 45), Item("bird", 10.24f, 3.1f), Item("magnet", 12f, 1f), Item("rock", 3f, 3f),
        };
        string json = new ItemsList(items).Serialize();

        var loaded = new ItemsList(json);

        // The expected cells are the positions over 0.512, rounded: 1.3 / 0.512 ≈ 2.54 gives 3,
        // and 2.56 / 0.512 gives 5.
        Assert.Equal(new[] { (3, 1), (5, 2) }, loaded.fruits.Select(c => (c.x, c.y)));
        Assert.Equal((10, 0), (loaded.cactus.Single().x, loaded.cactus.Single().y));
        Assert.Equal((15, 1, 45), (loaded.bumpers.Single().x, loaded.bumpers.Single().y, loaded.bumpers.Single().rotation));
        Assert.Equal((20, 6), (loaded.birds.Single().x, loaded.birds.Single().y));
        Assert.Equal((23, 2), (loaded.magnets.Single().x, loaded.magnets.Single().y));
        Assert.Empty(loaded.chilis);
        Assert.Equal(json, loaded.Serialize());
    }
}
