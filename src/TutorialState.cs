/// <summary>
/// Indexes TutorialCanvas.states; movement must be 0.
/// </summary>
public enum TutorialState
{
	movement,
	primary,
	secondary,
	superweapon
}
