/// <summary>
/// Teams: none, the default value 0, then red and blue.
/// </summary>
public enum Team
{
	none,
	red,
	blue
}
