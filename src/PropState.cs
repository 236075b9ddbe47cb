/// <summary>
/// A prop's condition, from intact through damaged to destroyed.
/// </summary>
public enum PropState
{
	intact,
	damaged,
	destroyed
}
