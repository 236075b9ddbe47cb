/// <summary>
/// One tier of an honor: the progress it needs and what it gives.
/// </summary>
[System.Serializable]
public class HonorItem
{
	public ulong target;

	public int mn;

	public int dm;

	public int points;
}
