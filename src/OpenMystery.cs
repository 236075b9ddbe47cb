/// <summary>
/// Serializable record of an opened item: id, amount, instance id and expiration.
/// </summary>
[System.Serializable]
public class OpenMystery
{
	public string itemId;

	public int amount;

	public string instanceId;

	public ulong expiration;
}
