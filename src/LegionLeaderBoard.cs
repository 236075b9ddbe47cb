using System;

/// <summary>
/// The result of the cloud script getLegionLeaderboard: a row per legion, with the legion's id,
/// name, country and points (xp).
/// </summary>
[Serializable]
public class LegionLeaderBoard
{
  public LeaderboardUser[] legionLeaderboard;
}
