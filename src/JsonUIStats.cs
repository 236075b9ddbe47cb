/// <summary>
/// Plain counterpart of UIStats, as the data files give it.
/// </summary>
[System.Serializable]
public struct JsonUIStats
{
	public float attack;

	public float armor;

	public float fireSpeed;

	public float movement;
}
