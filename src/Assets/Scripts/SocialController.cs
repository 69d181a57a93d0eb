/*
 * Keeps player stats and one-time achievements in PlayerPrefs under the keys below: a stat only
 * ever rises, and an achievement is stored and logged once.
 */
using UnityEngine;

// The player's stats and achievements, kept in PlayerPrefs.
public static class SocialController
{
    public const string c_Stat_OldestCiv = "Stat_OldestCiv";
    public const string c_Stat_LargestPop = "Stat_LargestPop";
    public const string c_Cheevo_OSS = "Cheevo_OSS";
    public const string c_Cheevo_TWC = "Cheevo_TWC";
    public const string c_Cheevo_TiE = "Cheevo_TiE";
    public const string c_Cheevo_FYP = "Cheevo_FYP";

    // keeps the highest value ever reported
    public static void MaxOutStat(string stat, float value)
    {
        if (value > PlayerPrefs.GetFloat(stat, 0.0f))
        {
            PlayerPrefs.SetFloat(stat, value);
        }
    }

    public static void GiveAchievement(string id)
    {
        // A missing key reads as 0, so only the first award stores 1 and logs.
        if (PlayerPrefs.GetInt(id) == 0)
        {
            PlayerPrefs.SetInt(id, 1);
            Debug.Log("Achievement: " + id);
        }
    }
}
