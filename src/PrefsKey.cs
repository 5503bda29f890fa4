/// <summary>
/// Names string keys as read-only properties, each returning a fixed string. They cover the
/// selected character and bonus, the referral code, the environment settings, sound and music
/// flags, the token, username and public id, and the sync and community timestamps. They also cover
/// tutorial and cut-scene flags and one key per character, matching the names in
/// Characters.CharactersNames. LevelList builds one key per list by prefixing the name, so "daily"
/// gives "LevelList.daily", while LevelListNames is a separate fixed key.
/// </summary>
public static class PrefsKey {
    public static string SelectedCharacter { get { return "selected_character"; } }
    public static string ReferralCode { get { return "referral_code"; } }
    public static string Environement { get { return "environement"; } }
    public static string CustomEnv { get { return "custom_env"; } }
    public static string SoundDisabled { get { return "sound_disabled"; } }
    public static string MusicDisabled { get { return "music_disabled"; } }
    public static string Token { get { return "token"; } }
    public static string Username { get { return "username"; } }
    public static string PublicId { get { return "public_id"; } }

    public static string SyncTimestamp { get { return "sync_timestamp"; } }
    public static string CommunityTimestamp { get { return "community_timestamp"; } }

    public static string SyncLevels { get { return "sync_levels"; } }

    public static string BonusSelectorTutorialCompleted { get { return "bonus_selector_tutorial_completed"; } }

    public static string EndCutSceneShown { get { return "end_cut_scene_shown"; } }

	public static string SelectedBonus { get { return "selected_bonus"; } }

    public static string Dodo { get { return "dodo"; } }
    public static string Justin { get { return "justin"; } }
    public static string Marvin { get { return "marvin"; } }
    public static string Dundy { get { return "dundy"; } }

    public static string LevelList(string list_name) { return "LevelList." + list_name; }
    public static string LevelListNames { get { return "level_list_names"; } }
}
