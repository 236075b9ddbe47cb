/// <summary>
/// Pair of hp and speed; without [Serializable], Unity's serializer skips fields of this type.
/// </summary>
public struct VehicleStat
{
	public float hp;

	public float speed;
}
