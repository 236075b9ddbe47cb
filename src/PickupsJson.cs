/// <summary>
/// Serializable holder of one PickUpData per kind of pickup, each in its own field.
/// </summary>
[System.Serializable]
public class PickupsJson
{
	public PickUpData medkit, bulletDelayMulti, shieldMulti, damageMulti, playerSpeedMulti;

	public PickUpData spreadGun, spreadBomb, megaExplosion, turtle, kaiju;
}
