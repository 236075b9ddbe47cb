using System;

/// <summary>
/// The result of the cloud script getGlobalLeaderboard.
/// </summary>
[Serializable]
public class GlobalLeaderboard
{
  public LeaderboardUser[] globalLeaderboard;
}
