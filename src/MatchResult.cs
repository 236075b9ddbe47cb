/// <summary>
/// A match outcome for the player: win, lose or tie.
/// </summary>
public enum MatchResult
{
	win,
	lose,
	tie
}
