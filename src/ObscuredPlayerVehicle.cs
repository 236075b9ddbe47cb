/*
 * Built from a PlayerVehicle by copying each field into its obscured counterpart, so later changes
 * to the source do not reach this copy. Upgrade levels are read through Utils.GetUpgradeLevel.
 */
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// The profile's copy of a PlayerVehicle, kept in obscured values.
/// </summary>
[System.Serializable]
public class ObscuredPlayerVehicle
{
	public ObscuredUInt id;

	public ObscuredUInt firePower;

	public ObscuredUInt supply;

	public ObscuredUInt hull;

	public ObscuredUInt engine;

	public ObscuredUInt mobility;

	public UpgradeType currentUpgrade = UpgradeType.none;

	public ObscuredULong upgradeTime;

	public ObscuredPlayerVehicle(PlayerVehicle v)
	{
		id = v.id;
		firePower = v.firePower;
		supply = v.supply;
		hull = v.hull;
		engine = v.engine;
		mobility = v.mobility;
		currentUpgrade = v.currentUpgrade;
		upgradeTime = v.upgradeTime;
	}

	public int GetUpgradeLevel(UpgradeType t)
	{
		return Utils.GetUpgradeLevel(this, t);
	}
}
