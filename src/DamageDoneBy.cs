/// <summary>
/// Sent as the weapon byte of AddDamage, so shield equals WeaponType.shield.
/// </summary>
public enum DamageDoneBy
{
	shield = (int)WeaponType.shield
}
