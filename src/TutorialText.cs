/// <summary>
/// Shown in declared order; names are "Tutorial/<name>" terms.
/// </summary>
public enum TutorialText
{
	Collect,
	killNpc_1,
	killNpc_5,
	nuke
}
