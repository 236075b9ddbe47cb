/// <summary>
/// The kinds of popup: dynamic text, waiting for an upgrade, and honor.
/// </summary>
public enum PopupType
{
	DynamicText,
	WaitForUpgrade,
	Honor
}
