/// <summary>
/// Serializable tech record: id, category, the four stat values, lifeTime and baseWeapon.
/// </summary>
[System.Serializable]
public class TechData
{
	public int id;

	public TechCategory category;

	public int attack;

	public float armor;

	public float fireSpeed;

	public float movement;

	public float lifeTime;

	public WeaponType baseWeapon;
}
