/// <summary>
/// Kinds of store item, with VIP as the only value.
/// </summary>
public enum StoreItemType
{
	VIP
}
