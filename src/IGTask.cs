/// <summary>
/// Names must match the server task types (Enum.Parse) and the "InGameTask/<name>" terms.
/// </summary>
public enum IGTask
{
	kill,
	doubleKill,
	tripleKill,
	megaKill,
	megaKillRow,
	payback,
	noMoveKill,
	killTime,
	twoVehicles,
	noDamage,
	primaryWeapon,
	secondaryWeapon,
	gasTank,
	gasTruck,
	drones,
	collectPower,
	collectHealth,
	goldCollector
}
