/// <summary>
/// Declares no values, so a variable of this type holds only its default.
/// </summary>
public enum InputMobileType
{
}
