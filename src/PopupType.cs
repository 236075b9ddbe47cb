public enum PopupType
{
	DynamicText,
	WaitForUpgrade
}
