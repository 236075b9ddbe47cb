/// <summary>
/// Categories a TechData entry can have: defensive, offensive or miner_damage.
/// </summary>
public enum TechCategory
{
	defensive,
	offensive,
	miner_damage
}
