/// <summary>
/// A map and mode that a quick match may try.
/// </summary>
public class RandomModeOption
{
    public int eventId;
    public MatchType matchType;
    public string map;
}
