/// <summary>
/// Whether a map is a normal map or an event map.
/// </summary>
public enum MapType
{
	Normal,
	Event
}
