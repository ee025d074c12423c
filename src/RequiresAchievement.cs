using UnityEngine;

/// <summary>
/// Slightly non-obvious inheritance may cause discrepancies later in ResourceRegistry through list of spawnabled objects
/// </summary>
public class RequiresAchievement : Requirement
{
    public SteamStatsAndAchievements.Achievement Achievement;

    public override bool IsFulfilled()
    {
        return SteamStatsAndAchievements.IsAchieved(Achievement);
    }
}
