/// <summary>
/// Two item kinds, both leaderboard items, in this order.
/// </summary>
public enum ItemType
{
	Leaderboard1,
	Leaderboard3
}
