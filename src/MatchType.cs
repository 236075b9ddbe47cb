/// <summary>
/// Values go to room properties, chat messages and the "GameMode/<n>" terms as numbers.
/// </summary>
public enum MatchType
{
	freeForAll,
	teamDeathMatch,
	boss,
	domination
}
