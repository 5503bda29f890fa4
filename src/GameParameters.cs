/*
 * Holds game-balance numbers as public static ints that SetValue can overwrite by field name at
 * runtime.
 */
using System.Reflection;
using UnityEngine;

public class GameParameters
{
    public static int bonus_cost = 200;

    public static int coins_earned_first_opponent = 50;
    public static int coins_earned_second_opponent = 100;
    public static int coins_earned_third_opponent = 150;
    public static int coins_earned_new_best_score = 100;

    public static int xp_earned_first_opponent = 50;
    public static int xp_earned_second_opponent = 100;
    public static int xp_earned_third_opponent = 150;
    public static int xp_earned_by_unit_ran = 10;
    
    public static int referral_level_required = 10;

    public static int stamina_max_stock = 100;
    public static int stamina_campaign_cost = 20;
    public static int stamina_attempt_cost = 1;
    public static int stamina_recover_amount = 1;
    public static int stamina_recover_time = 90;

    public static void SetValue(string key, int value)
    {
        // GetField matches the exact public field name, so SetValue("bonus_cost", 250) changes the
        // bonus cost; an unknown key only logs an error and leaves every value as it was.
        var fieldInfo = typeof(GameParameters).GetField(key);
        if (fieldInfo != null)
        {
            fieldInfo.SetValue(null, value);
        }
        else
        {
            Debug.LogError("Property [" + key + "] not supported in GameParameters");
        }
    }

}
