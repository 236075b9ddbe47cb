/// <summary>
/// Indexes TutorialCanvas.tutorialHudStates; movement must be 0, and TutorialCanvas steps to the
/// next value, so each step must follow the one before it.
/// </summary>
public enum TutorialHudState
{
	movement,
	primarySelect,
	primaryShoot,
	secondarySelect,
	secondaryShoot,
	superWeaponSelect,
	superweaponShoot
}
