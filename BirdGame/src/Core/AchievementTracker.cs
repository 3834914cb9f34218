/*
 * Sends each achievement to Steam at most once per session and can clear every configured
 * achievement on Steam. A session set shared by both methods suppresses repeat earns, and clearing
 * it lets achievements be earned again.
 */
using System.Collections.Generic;

using BirdGameData.Core;

using GodotSteam;

using WelteVik.Generated;

using WelteVikCore.Configuration;

using WelteVikGodot.Core;

namespace BirdGame.Core;

public class AchievementTracker
{
    private readonly HashSet<AchievementEnum> _achievementsEarnedThisSession = new();

    public void TryEarn(AchievementEnum achievement)
    {
        if (_achievementsEarnedThisSession.Contains(achievement))
        {
            return;
        }

        LocalClient.Print($"Achievement Get! {achievement}");
        var steamApiName = achievement.ReadOrDefault().SteamApiName;
        if (!string.IsNullOrEmpty(steamApiName))
        {
            Steam.SetAchievement(steamApiName);
            Steam.StoreStats();
        }
        // Recorded even without a Steam name, so later calls for this achievement return early.
        _achievementsEarnedThisSession.Add(achievement);
    }

    public void ForgetAllAchievements()
    {
        foreach (var achievementConfig in ConfigServer.Instance.GetAllInstancesOfType<AchievementConfig>())
        {
            Steam.ClearAchievement(achievementConfig.SteamApiName);
        }

        // Stats are stored once, after every achievement has been cleared.
        Steam.StoreStats();
        _achievementsEarnedThisSession.Clear();
    }
}
