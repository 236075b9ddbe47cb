/// <summary>
/// A vehicle the player owns, as the server sends it: upgrade levels and the upgrade in progress
/// (none, or the type and the server time in ms when it is done).
/// </summary>
[System.Serializable]
public class PlayerVehicle
{
	public uint id;

	public uint firePower;

	public uint supply;

	public uint hull;

	public uint engine;

	public uint mobility;

	public UpgradeType currentUpgrade = UpgradeType.none;

	public ulong upgradeTime;
}
