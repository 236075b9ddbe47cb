[System.Serializable]
public class PickUpData
{
	// What the pickup gives: a multiplier, an amount or a damage, by type.
	public float mod;

	// Seconds it lasts; a bullet count or a radius for the bombs.
	public float time;

	public float weight;

	public int maxCount;
}
