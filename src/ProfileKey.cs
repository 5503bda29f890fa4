/// <summary>
/// Names profile keys as read-only properties, each returning a fixed snake_case string. They cover
/// coins, gems, xp and level, and the four bonuses magnet, cape, invincible and chili. Each bonus
/// has a bare key, an unlocked key and a level key. There are unlock keys for dodo, justin and
/// marvin but none for dundy, plus keys for tutorial completion, account and referral fields, the
/// admin flag and skill points. Property names match their strings, except that
/// OnboardingTutorialCompleted returns the plural onboarding_tutorials_completed.
/// </summary>
public static class ProfileKey {
    public static string Coins { get { return "coins"; } }
    public static string Gems { get { return "gems"; } }
    public static string Xp { get { return "xp"; } }
    public static string Level { get { return "level"; } }
    public static string Magnet { get { return "magnet"; } }
    public static string MagnetUnlocked { get { return "magnet_unlocked"; } }
    public static string MagnetLevel { get { return "magnet_level"; } }
    public static string Cape { get { return "cape"; } }
    public static string CapeUnlocked { get { return "cape_unlocked"; } }
    public static string CapeLevel { get { return "cape_level"; } }
    public static string Invincible { get { return "invincible"; } }
    public static string InvincibleUnlocked { get { return "invincible_unlocked"; } }
    public static string InvincibleLevel { get { return "invincible_level"; } }
    public static string Chili { get { return "chili"; } }
    public static string ChiliUnlocked { get { return "chili_unlocked"; } }
    public static string ChiliLevel { get { return "chili_level"; } }
    public static string DodoUnlocked { get { return "dodo_unlocked"; } }
    public static string JustinUnlocked { get { return "justin_unlocked"; } }
    public static string MarvinUnlocked { get { return "marvin_unlocked"; } }
    public static string OnboardingTutorialCompleted { get { return "onboarding_tutorials_completed"; } }
    public static string BonusTutorialsCompleted { get { return "bonus_tutorials_completed"; } }
    public static string FacebookId { get { return "facebook_id"; } }
    public static string Referrer { get { return "referrer"; } }
    public static string ReferralTokensAvailable  { get { return "referral_tokens_available"; } }
    public static string IsAdmin { get { return "is_admin"; } }
    public static string SkillPointsAvailable { get { return "skill_points_available"; } }
}
