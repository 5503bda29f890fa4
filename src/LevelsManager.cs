/*
 * Stores levels, named level lists and per-level results in a local SQL database through
 * SimpleSQL, and answers lookups for the UI. Each table is keyed by a string primary key. Writes
 * follow one pattern: look the row up, then insert it if missing or update it in place.
 * List-valued fields are stored as JSON strings and deserialized again on every read of their
 * getter. Start must run before any query, because it creates the three tables.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Google.FlatBuffers;
using GameDevWare.Serialization;
using SimpleSQL;
using Unity.Profiling;
using UnityEngine;

using Debug = UnityEngine.Debug;

public class LevelStates {
	/// <summary>
	/// Gives the display name for each LevelState.
	/// </summary>
	public static Dictionary<LevelState, string> statesNames = new Dictionary<LevelState, string>
	{
	{ LevelState.DELETED, "Deleted" },
	{ LevelState.DRAFT, "Draft" },
	{ LevelState.NEEDS_REWORK, "Needs rework" },
	{ LevelState.PUBLISHED, "Published" },
	};
}

public class StateLabel {
	private static string[] _labels = { "Published", "Draft", "Deleted", "Needs rework" };

	/// <summary>
	/// Indexes _labels by the enum's integer value, so it only handles values 0 to 3, mapped in the
	/// array's order.
	/// </summary>
	public static string get(LevelState index) {
		return _labels[(int)index];
	}
}

public class Level
{
    [PrimaryKey]
    public string uuid { get; set; }
    public string cloned_from { get; set; }
    public string name { get; set; }
    public int version { get; set; }
    public DateTime modified { get; set; }
    public DateTime created { get; set; }
    public string created_by_username { get; set; }
    public string created_by_id { get; set; }
    public int length { get; set; }
    /// <summary>
    /// Deserializes tutorial_images_list on every read, so changes to the returned list are not
    /// stored.
    /// </summary>
    public List<int> tutorial_images { get { return Json.Deserialize<List<int>>(this.tutorial_images_list); } }
	public string tutorial_images_list { get; set; }
	public int icon_image { get; set; }
    public string items_list { get; set; }
    public string screenshot { get; set; }
    public LevelState state { get; set; }
    public bool community { get; set; }

    public List<GameObject> items;

    /// <summary>
    /// New levels start with Constants.LEVEL_DEFAULT_LENGTH, which CreateOrUpdateLevel(dictionary)
    /// then overwrites from the server data.
    /// </summary>
    public Level()
    {
        items = new List<GameObject>();
		this.length = Constants.LEVEL_DEFAULT_LENGTH;
    }
}

public class LevelStats
{
    [PrimaryKey]
    public string uuid { get; set; }
    public string best_id { get; set; }
    public int best_time { get; set; }
    public int stars { get; set; }
}

public class LevelList
{
    [PrimaryKey]
    public string name { get; set; }
    //levels needs to be deserialized
    public List<string> levels { get {return Json.Deserialize<List<string>>(this.levels_list); } }
    public string levels_list { get; set; }

}

public class LevelsManager : Singleton<LevelsManager>
{
    public SimpleSQLManager dbManager;

    /// <summary>
    /// Keeps the manager across scene loads and makes sure all three tables exist before any query
    /// runs.
    /// </summary>
    void Start()
    {
        DontDestroyOnLoad(this);
        dbManager.CreateTable<Level>();
        dbManager.CreateTable<LevelList>();
        dbManager.CreateTable<LevelStats>();
    }

    /// <summary>
    /// Returns null when no list has this name.
    /// </summary>
    public LevelList GetLevelList(string name)
    {
        LevelList list = new List<LevelList>(
            dbManager.Table<LevelList>().Where(w => w.name == name)
        ).FirstOrDefault();
        return list;
    }

    /// <summary>
    /// Logs an error and returns an empty array when the list is missing, so callers can index or
    /// search the result without a null check.
    /// </summary>
    public string[] GetLevelListArray(string listName)
    {
        LevelList list = GetLevelList(listName);
        if (list != null)
        {
            return list.levels.ToArray();
        }
        Debug.LogError(string.Format("Level list with name {0} not found", listName));
        return new string[]{};
    }

    public LevelList CreateOrUpdateLevelList(
        string name,
        List<string> levelsList
    ) {
        bool insert = false;
        LevelList list = GetLevelList(name);

        if (list == null)
        {
            insert = true;
            list = new LevelList();
            list.name = name;
        }

        // Serializes to JSON bytes and stores them as a UTF-8 string, the same form the levels
        // getter reads back.
        MemoryStream stream = new MemoryStream();
        Json.Serialize(levelsList.ToArray(), stream);
        list.levels_list = Encoding.UTF8.GetString(stream.ToArray());

        if (insert)
            dbManager.Insert(list);
        else
            dbManager.UpdateTable(list);

        return list;
    }

    public LevelStats GetLevelStats(string uuid)
    {
        LevelStats level = new List<LevelStats>(
            dbManager.Table<LevelStats>().Where(w => w.uuid == uuid)
        ).FirstOrDefault();
        return level;
    }

    /// <summary>
    /// Null arguments leave the stored fields untouched, e.g. calling with stars: 3 alone keeps the
    /// old best_time; on a new row, the fields not given stay at 0 or null.
    /// </summary>
    public LevelStats CreateOrUpdateLevelStats(
        string uuid,
        string best_id = null, int? best_time = null, int? stars = null
    ) {
        bool insert = false;
        LevelStats stats = GetLevelStats(uuid);

        if (stats == null)
        {
            insert = true;
            stats = new LevelStats();
        }

        stats.uuid = uuid;
        if (best_id != null)
            stats.best_id = best_id;
        if (best_time != null)
            stats.best_time = best_time.Value;
        if (stars != null)
            stats.stars = stars.Value;

        if (insert)
            dbManager.Insert(stats);
        else
            dbManager.UpdateTable(stats);

        return stats;
    }

    /// <summary>
    /// Rows with zero stars are left out, so a missing key means zero stars.
    /// </summary>
    public Dictionary<string, int> GetLevelStars()
    {
        var list = new List<LevelStats>(
            dbManager.Table<LevelStats>().Where(w => w.stars != 0)
        );
        Dictionary<string, int> starsByUuid = new Dictionary<string, int>();
        foreach (LevelStats stats in list)
        {
            starsByUuid[stats.uuid] = stats.stars;
        }
        return starsByUuid;
    }

    public int GetStarsOnLevel(string uuid)
    {
        LevelStats level = GetLevelStats(uuid);
        return level != null ? level.stars : 0;
    }

    public int GetStarsCount()
    {
        // SUM gives NULL when the table is empty, which the null check below turns into 0.
        string sqlQuery = "select sum(stars) from LevelStats";
        SimpleDataTable values = dbManager.QueryGeneric(sqlQuery);
        SimpleDataRow row = values.rows[0];
        return row[0] != null ? (int)row[0] : 0;
    }

    public int GetBestTimeOnLevel(string uuid)
    {
        LevelStats level = GetLevelStats(uuid);
        return level != null ? level.best_time : 0;
    }
    /// <summary>
    /// Gives the 1-based position in the "jungle" list of the first level whose tutorial images
    /// include imageNumber, e.g. uuid at index 4 returns 5. It returns 0 when no level matches, and
    /// also when the matching level is not in that list, since IndexOf gives -1.
    /// </summary>
    public int GetLevelNumberForTutorialImage(int imageNumber)
    {
        var list = new List<Level>(
            dbManager.Table<Level>().Where(w => w.tutorial_images_list != "[]")
        );
        foreach (Level level in list)
        {
            if (level.tutorial_images.Contains(imageNumber))
            {
                int levelNumber = Array.IndexOf(GetLevelListArray("jungle"), level.uuid) + 1;
                return levelNumber;
            }
        }
        return 0;
    }

    public Level GetLevel(string uuid)
    {
        Level level = new List<Level>(
            dbManager.Table<Level>().Where(w => w.uuid == uuid)
        ).FirstOrDefault();
        return level;
    }

    /// <summary>
    /// An icon_image of 0 counts as having no icon, so those levels are left out.
    /// </summary>
    public Dictionary<string, int> GetLevelWithIcons()
	{
        var list = new List<Level>(
            dbManager.Table<Level>().Where(w => w.icon_image != 0)
        );
        Dictionary<string, int> iconsByUuid = new Dictionary<string, int>();
        foreach (Level level in list)
        {
            iconsByUuid[level.uuid] = level.icon_image;
        }
        return iconsByUuid;
	}

    public List<Level> GetLevels() {
        var list = new List<Level>(
            dbManager.Table<Level>().Select(w => { return w; })
        );
        return list;
    }

    public List<Level> GetCommunityLevels() {
        var list = new List<Level>(
            dbManager.Table<Level>().Where(w => w.community == true)
        );
        return list;
    }

    /// <summary>
    /// Upserts by uuid; the passed object is written as is and returned.
    /// </summary>
    public Level CreateOrUpdateLevel(Level level)
    {
        bool insert = false;
        Level existing_level = GetLevel(level.uuid);

        if (existing_level == null)
        {
            insert = true;
        }

        if (insert)
            dbManager.Insert(level);
        else
            dbManager.UpdateTable(level);

        return level;
    }

    /// <summary>
    /// Maps a decoded server dictionary onto a new or existing Level row. Each key must be present
    /// with a castable value, otherwise the casts or conversions fail before anything is written.
    /// </summary>
    public Level CreateOrUpdateLevel(IndexedDictionary<string, object> levelDict)
    {
        string uuid = (string) levelDict["uuid"];
        bool insert = false;
        Level level = GetLevel(uuid);

        if (level == null)
        {
            insert = true;
            level = new Level();
        }

        // items and tutorial_images are serialized back into JSON text, because the table stores
        // them as strings.
        MemoryStream items_stream = new MemoryStream();
        Json.Serialize(levelDict["items"], items_stream);
        MemoryStream tutorial_images_stream = new MemoryStream();
        Json.Serialize(levelDict["tutorial_images"], tutorial_images_stream);
        level.uuid = uuid;
        level.cloned_from = (string)levelDict["cloned_from"];
        level.name = (string)levelDict["name"];
        // Convert.ToInt32 accepts any numeric type the JSON decoder produced, where a direct cast
        // would not.
        level.version = Convert.ToInt32(levelDict["version"]);
        level.modified = DateTime.Parse((string)levelDict["modified"]);
        level.created = DateTime.Parse((string)levelDict["created"]);
        level.created_by_username = (string)levelDict["created_by_username"];
        level.created_by_id = (string)levelDict["created_by_id"];
        level.length = Convert.ToInt32(levelDict["length"]);
        level.tutorial_images_list = Encoding.UTF8.GetString(tutorial_images_stream.ToArray());
        level.icon_image = Convert.ToInt32(levelDict["icon_image"]);
        level.items_list = Encoding.UTF8.GetString(items_stream.ToArray());
        level.state = (LevelState)Convert.ToInt32(levelDict["state"]);
        level.screenshot = (string)levelDict["screenshot"];
        level.community = (bool)levelDict["community"];

        if (insert)
            dbManager.Insert(level);
        else
            dbManager.UpdateTable(level);

        return level;
    }

    /// <summary>
    /// Does nothing when the uuid is unknown.
    /// </summary>
    public void DeleteLevel(string uuid)
    {
        Level level = GetLevel(uuid);
        if (level != null)
            dbManager.Delete<Level>(level);
    }
}
