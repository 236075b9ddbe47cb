/// <summary>
/// The radar's modes; only the mini map is defined.
/// </summary>
public enum RadarMode
{
	miniMap
}
