/// <summary>
/// Value = UILeaderboard screen and ShowLeaderboard case.
/// </summary>
public enum LeaderboardCategory
{
	MyLeague,
	Global,
	Weekly,
	Legion
}
