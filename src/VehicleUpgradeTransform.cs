using UnityEngine;

/// <summary>
/// Turns the stats shown in the menus into the values a vehicle drives and fights with.
/// </summary>
public class VehicleUpgradeTransform : MonoBehaviour
{
	public static VehicleUpgradeTransform Instance;

	public float baseHp = 100f;

	public float hpPerArmor = 5f;

	public float baseSpeed = 4f;

	public float speedPerMovement = 0.05f;

	void Awake()
	{
		Instance = this;
	}

	public VehicleStat GetTransformedStats(UIStats stats)
	{
		return new VehicleStat
		{
			hp = baseHp + stats.armor * hpPerArmor,
			speed = baseSpeed + stats.movement * speedPerMovement
		};
	}
}
