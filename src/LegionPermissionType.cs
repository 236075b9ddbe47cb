/// <summary>
/// How a legion takes members: open, closed, or by permission.
/// </summary>
public enum LegionPermissionType
{
	AnyoneCanJoin,
	Closed,
	Permission
}
