/// <summary>
/// Names the game parameter keys as read-only properties, each returning a fixed snake_case string.
/// They cover the retry cost and free tries, the bonus cost, and the coins earned for beating the
/// first, second or third opponent or setting a new best score. They also cover the level required
/// for referral, and the stamina stock, the campaign and attempt costs, and the stamina recovery
/// amount and time.
/// </summary>
public static class GameParametersKey {
    public static string GameRetryCost { get { return "game_retry_cost"; } }
    public static string GameFreeTries { get { return "game_free_tries"; } }
    public static string BonusCost { get { return "bonus_cost"; } }
    public static string CoinsEarnedFirstOpponent { get { return "coins_earned_first_opponent"; } }
    public static string CoinsEarnedSecondOpponent { get { return "coins_earned_second_opponent"; } }
    public static string CoinsEarnedThirdOpponent { get { return "coins_earned_third_opponent"; } }
    public static string CoinsEarnedNewBestScore { get { return "coins_earned_new_best_score"; } }

    public static string ReferralLevelRequired { get { return "referral_level_required"; } }

    public static string StaminaMaxStock   { get { return "stamina_max_stock";   } }
    public static string StaminaCampaignCost     { get { return "stamina_campaign_cost";    } }
    public static string StaminaAttemptCost      { get { return "stamina_attempt_cost";     } }
    public static string StaminaRecoverAmount { get { return "stamina_recover_amount"; } }
    public static string StaminaRecoverTime   { get { return "stamina_recover_time";   } }
}
