/// <summary>
/// The player's honors as the server sends them: for keys[i], the progress and the number of
/// tiers already collected.
/// </summary>
[System.Serializable]
public struct GetHonorResponse
{
	public string[] keys;

	public ulong[] progress;

	public int[] collected;
}
