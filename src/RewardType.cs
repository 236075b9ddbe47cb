/// <summary>
/// What a reward gives: tech, decal, pattern, diamonds or money.
/// </summary>
public enum RewardType
{
	Tech,
	Decal,
	Pattern,
	Diamonds,
	Money
}
