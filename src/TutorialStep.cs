/// <summary>
/// The server gets the step as value + 1.
/// </summary>
public enum TutorialStep
{
	buyMining,
	buyUpgrade,
	buyDeliver
}
