/// <summary>
/// Indexes UILeaderboard.presenters.
/// </summary>
public enum MWLeaderboardType
{
	MyLeague,
	Global,
	Weekly
}
