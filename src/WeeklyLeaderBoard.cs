using System;

/// <summary>
/// The result of the cloud script getWeeklyLeaderboard.
/// </summary>
[Serializable]
public class WeeklyLeaderBoard
{
  public LeaderboardUser[] weeklyLeaderboard;
}
