/// <summary>
/// The power-ups come first: PickUpScript indexes offsets and effects by their value, and
/// bulletDelayMulti, damageMulti and playerSpeedMulti must equal the PlayerState values of the
/// same name (PlayerVFXPool casts one to the other).
/// </summary>
public enum PickUpList
{
	bulletDelayMulti,
	damageMulti,
	playerSpeedMulti,
	shieldMulti,
	medkit,
	megaExplosion,
	spreadBomb,
	spreadGun,
	turtle,
	kaiju,
	money,
	diamond,
	fuel,
	vip
}
