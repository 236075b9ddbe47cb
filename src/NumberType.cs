/// <summary>
/// How a number is meant: as a generic count or as USD.
/// </summary>
public enum NumberType
{
	Generic,
	USD
}
