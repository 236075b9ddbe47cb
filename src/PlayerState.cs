/// <summary>
/// Also the order of PlayerVFXPool.prefabs. bulletDelayMulti, damageMulti and playerSpeedMulti
/// must equal the PickUpList values of the same name.
/// </summary>
public enum PlayerState
{
	bulletDelayMulti,
	damageMulti,
	playerSpeedMulti,
	shieldMulti,
	medkit,
	small_medkit,
	empBurst,
	empAffect,
	turtle,
	debuffRadiation
}
