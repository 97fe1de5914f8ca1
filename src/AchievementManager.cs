/*
 * Triggers each achievement at most once per run: a lazily built static flag array remembers those
 * already fired, and the first trigger logs it and, if Steam is initialized, sets and stores it
 * under its enum name.
 */
using UnityEngine;
using Steamworks;

public class AchievementManager {
    public enum Achievement {
        ACH_NEWGAMEPLUS,
        ACH_NEWGAMEPLUS3,
        ACH_NEWGAMEPLUS6,
        ACH_NEWGAMEPLUS10,
        ACH_BUILD_WEAPON, 
        ACH_HUGE_BOX,
        ACH_PORTABLE_DRAGONS,
        ACH_VODKA_TECH,
        ACH_DISCOVER_ALL,
        ACH_MANIFEST_DESTINY,
        SIZE
    }

    private static bool[] achievementCache = null;

    public static void TriggerAchievement(Achievement achievement) {
        if (achievementCache == null) {
            achievementCache = new bool[(int)Achievement.SIZE];

            for(int i = 0; i < (int)Achievement.SIZE; ++i) {
                achievementCache[i] = false;
            }
        }

        if (achievementCache[(int)achievement]) {
            return;
        }

        // Marked before the Steam check, so an achievement fired while Steam is uninitialized is
        // not resent later this run.
        achievementCache[(int)achievement] = true;
        Debug.Log ("Achievement: " + achievement.ToString ());
        if (SteamManager.Initialized)
        {
            SteamUserStats.SetAchievement(achievement.ToString());
            SteamUserStats.StoreStats();
        }
    }
}
