/// <summary>
/// Two track values: battle, which is the default 0, and end.
/// </summary>
public enum Track
{
	battle,
	end
}
