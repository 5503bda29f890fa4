/*
 * Holds the ad service game identifier as a string constant.
 */
using UnityEngine;

public class Ads
{
    public const string gameId = "YOUR_ADS_GAME_ID";
}
