using System;

/// <summary>
/// A row of the leaderboards that the cloud scripts send.
/// </summary>
[Serializable]
public class LeaderboardUser
{
  public string id;
  public string name;
  public string country;
  public ulong xp;
  public ulong leagueXP;
  public int division;
  // Online now.
  public bool alive;
}
