/// <summary>
/// The screens that can be named; only the store is defined.
/// </summary>
public enum ScreenType
{
	Store
}
