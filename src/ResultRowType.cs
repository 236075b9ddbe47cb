/// <summary>
/// Kinds of result row: kills, streaks, suicides, paybacks and the total.
/// </summary>
public enum ResultRowType
{
	kills,
	streaks,
	suicides,
	paybacks,
	total
}
