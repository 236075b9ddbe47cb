/// <summary>
/// Four stat kinds, the same four that TechData and UIStats hold as fields.
/// </summary>
public enum StatType
{
	Armor,
	Movement,
	Attack,
	FireSpeed
}
