/*
 * Stores progress, scores, cosmetic choices, the nickname and a daily reward count in PlayerPrefs
 * through static methods. Each getter returns a default when its key is absent: 1 for levels and
 * material indices, 0 for scores and counts, and null for the nickname. Score setters write only a
 * value that beats the stored one, counters add one to what is stored, and the two material
 * indices cycle through 1 to 7.
 */
using System;
using UnityEngine;

public class PlayerPrefsManager
{
    const string UNLOCKED_LEVEL = "unlocked_level";
    const string CURRENT_LEVEL = "current_level";

    const string BEST_RESULT = "best_result";
    const string LAST_RESULT = "last_result";

    const string LAST_CYLINDER_MATERIAL = "last_cylinder_material";
    const string LAST_LIQUID_MATERIAL = "last_liquid_material";

    const string RESTART_COUNT = "restart_count";

    const string LAST_HIGH_SCORE = "last_high_score";

    const string NICK_NAME = "nick_name";

    const string CURRENT_REWARD_COUNT = "current_reward_count";
    const string LAST_DATE = "last_date";

    const string BEST_COMBO_STAGES = "best_combo_stages";
    const string LAST_COMBO_HIGH_SCORE = "last_combo_high_score";

    public static void UnlockLevel(int level)
    {
        // Unlocking only moves forward. With 3 stored, finishing level 2 changes nothing, while
        // finishing level 3 stores 4 as both the unlocked and the current level.
        if (GetUnlockedLevel() >= (level + 1))
        {
            return;
        }

        PlayerPrefs.SetInt(UNLOCKED_LEVEL, level + 1);
        SetCurrentLevel(level + 1);
    }

    public static int GetUnlockedLevel()
    {
        if (!PlayerPrefs.HasKey(UNLOCKED_LEVEL))
        {
            return 1;
        }

        return PlayerPrefs.GetInt(UNLOCKED_LEVEL);
    }

    public static void SetCurrentLevel(int level)
    {
        PlayerPrefs.SetInt(CURRENT_LEVEL, level);
    }

    public static int GetCurrentLevel()
    {
        if (!PlayerPrefs.HasKey(CURRENT_LEVEL))
        {
            return 1;
        }

        return PlayerPrefs.GetInt(CURRENT_LEVEL);
    }

    public static void SetBestResult(int points)
    {
        // The test is strictly greater, so an equal score writes nothing, and with the key absent
        // a score of 0 is not stored either.
        if (points > GetBestResult())
        {
            PlayerPrefs.SetInt(BEST_RESULT, points);
        }
    }

    public static int GetBestResult()
    {
        if (!PlayerPrefs.HasKey(BEST_RESULT))
        {
            return 0;
        }

        return PlayerPrefs.GetInt(BEST_RESULT);
    }

    public static void SetLastResult(int points)
    {
        PlayerPrefs.SetInt(LAST_RESULT, points);
    }

    public static int GetLastResult()
    {
        if (!PlayerPrefs.HasKey(LAST_RESULT))
        {
            return 0;
        }

        return PlayerPrefs.GetInt(LAST_RESULT);
    }

    public static void SetLastCylinderMaterial()
    {
        int materialIndex = GetLastCylinderMaterial();

        // Advances the index by one and wraps after 7: 3 becomes 4 and 7 becomes 1. An absent key
        // reads as 1, so the first call stores 2, and index 0 is never produced.
        if ((materialIndex + 1) > 7) //Cylinder materials can change from 1 to 7!
        {
            materialIndex = 1;
        }
        else
        {
            materialIndex++;
        }

        PlayerPrefs.SetInt(LAST_CYLINDER_MATERIAL, materialIndex);
    }

    public static int GetLastCylinderMaterial()
    {
        if (!PlayerPrefs.HasKey(LAST_CYLINDER_MATERIAL))
        {
            return 1;
        }

        return PlayerPrefs.GetInt(LAST_CYLINDER_MATERIAL);
    }

    public static void SetLastLiquidMaterial()
    {
        int materialIndex = GetLastLiquidMaterial();

        // Same cycle as the cylinder index, kept under its own key so the two advance
        // independently.
        if ((materialIndex + 1) > 7) //Liquid materials can change from 1 to 7!
        {
            materialIndex = 1;
        }
        else
        {
            materialIndex++;
        }

        PlayerPrefs.SetInt(LAST_LIQUID_MATERIAL, materialIndex);
    }

    public static int GetLastLiquidMaterial()
    {
        if (!PlayerPrefs.HasKey(LAST_LIQUID_MATERIAL))
        {
            return 1;
        }

        return PlayerPrefs.GetInt(LAST_LIQUID_MATERIAL);
    }

    public static void SetRestartCount()
    {
        int restartCount = GetRestartCount();

        // An absent key reads as 0, so the first call stores 1.
        restartCount = restartCount + 1;

        PlayerPrefs.SetInt(RESTART_COUNT, restartCount);
    }

    public static void ResetRestartCount()
    {
        PlayerPrefs.SetInt(RESTART_COUNT, 0);
    }

    public static int GetRestartCount()
    {
        if (!PlayerPrefs.HasKey(RESTART_COUNT))
        {
            return 0;
        }

        return PlayerPrefs.GetInt(RESTART_COUNT);
    }

    public static void SetLastHighScore(int points)
    {
        // Same keep-only-if-higher rule as SetBestResult.
        if (points > GetLastHighScore())
        {
            PlayerPrefs.SetInt(LAST_HIGH_SCORE, points);
        }
    }

    public static int GetLastHighScore()
    {
        if (!PlayerPrefs.HasKey(LAST_HIGH_SCORE))
        {
            return 0;
        }

        return PlayerPrefs.GetInt(LAST_HIGH_SCORE);
    }

    public static void SetNickName(string name)
    {
        PlayerPrefs.SetString(NICK_NAME, name);
    }

    public static string GetNickName()
    {

        // Returning null, not an empty string, tells a nickname never set apart from one saved
        // empty; NickName opens its panel only on null.
        if (!PlayerPrefs.HasKey(NICK_NAME))
        {
            return null;
        }

        return PlayerPrefs.GetString(NICK_NAME);
    }

    public static void SetCurrentRewardCount()
    {
        int rewardCount = GetCurrentRewardCount();

        rewardCount = rewardCount + 1;

        PlayerPrefs.SetInt(CURRENT_REWARD_COUNT, rewardCount);
    }

    public static int GetCurrentRewardCount()
    {
        if (!PlayerPrefs.HasKey(CURRENT_REWARD_COUNT))
        {
            return 0;
        }

        return PlayerPrefs.GetInt(CURRENT_REWARD_COUNT);
    }

    static void SetLastDate()
    {
        // DateTime.Today.ToString uses the current culture's format, the same one DateTime.Parse
        // reads it back with in CanShowRewardVideo.
        PlayerPrefs.SetString(LAST_DATE, DateTime.Today.ToString());
        // Writing a new day also zeroes the reward count, which is what makes the count per day.
        PlayerPrefs.SetInt(CURRENT_REWARD_COUNT, 0);
    }

    /// <summary>
    /// Rolls the stored day forward. The first call stores today, and later calls store today again
    /// when the stored day is earlier, which also resets the reward count. It then returns true.
    /// </summary>
    public static bool CanShowRewardVideo()
    {
        if (!PlayerPrefs.HasKey(LAST_DATE))
        {
            SetLastDate();
        }
        else
        {
            string date = PlayerPrefs.GetString(LAST_DATE);

            // Date drops the time part that ToString wrote, so the comparison is by calendar day
            // only.
            DateTime lastDate = DateTime.Parse(date).Date;

            if (lastDate < DateTime.Today)
            {
                SetLastDate();
            }
        }

        return true;
    }

    public static void SetBestCombo(int stagesPassed)
    {
        // Same keep-only-if-higher rule, counted in stages passed.
        if (stagesPassed > GetBestCombo())
        {
            PlayerPrefs.SetInt(BEST_COMBO_STAGES, stagesPassed);
        }
    }

    public static int GetBestCombo()
    {
        if (!PlayerPrefs.HasKey(BEST_COMBO_STAGES))
        {
            return 0;
        }

        return PlayerPrefs.GetInt(BEST_COMBO_STAGES);
    }

    public static void SetLastComboHighScore(int stagePassed)
    {
        if (stagePassed > GetLastComboHighScore())
        {
            PlayerPrefs.SetInt(LAST_COMBO_HIGH_SCORE, stagePassed);
        }
    }

    public static int GetLastComboHighScore()
    {
        if (!PlayerPrefs.HasKey(LAST_COMBO_HIGH_SCORE))
        {
            return 0;
        }

        return PlayerPrefs.GetInt(LAST_COMBO_HIGH_SCORE);
    }
}
