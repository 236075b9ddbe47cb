using System;

/// <summary>
/// The result of the cloud script getMyLeagueLeaderBoard.
/// </summary>
[Serializable]
public class MyLeagueLeaderBoard
{
  public LeaderboardUser[] myLeagueLeaderBoard;
}
