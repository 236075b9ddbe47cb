/// <summary>
/// A vehicle of the catalog. stats[n] are its stats at upgrade level n, so the highest level is
/// stats.Length - 1.
/// </summary>
[System.Serializable]
public class VehicleData
{
	public int id;

	public string name;

	public VehicleType vehicleType;

	public bool amphibian;

	public float typePenalty = 1f;

	public bool tracks;

	public WeaponType primaryWeapon;

	public WeaponType secondaryWeapon;

	public JsonUIStats[] stats;
}
