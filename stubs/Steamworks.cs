// Stand-in for the Steam client behind the Steamworks.NET API (Steamworks), which does not run
// here: Init succeeds, achievements set are kept in memory for the host to read, and
// ResetAllStats clears them.
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamAPI
    {
        public static bool Init()
        {
            return true;
        }
    }

    public static class SteamUserStats
    {
        public static readonly HashSet<string> achievements = new HashSet<string>();

        public static bool SetAchievement(string pchName)
        {
            achievements.Add(pchName);
            return true;
        }

        public static bool StoreStats()
        {
            return true;
        }

        public static bool ResetAllStats(bool bAchievementsToo)
        {
            if (bAchievementsToo)
                achievements.Clear();
            return true;
        }
    }
}
