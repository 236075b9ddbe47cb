/// <summary>
/// Room property keys. The SQL lobby filters only on the keys C0 to C9, so every key that
/// NetworkManager lists for the lobby is one of them.
/// </summary>
public static class RoomProperties
{
	public const string map = "C0";

	public const string mode = "C1";

	public const string skillLevel = "C2";

	public const string strength = "C3";

	public const string legion = "C4";

	public const string TeamRed = "C5";

	public const string TeamBlue = "C6";

	public const string type = "C7";

	public const string eventId = "C8";

	public const string npcNamesSeed = "seed";
}
