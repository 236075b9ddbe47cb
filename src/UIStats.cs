/*
 * Serializable set of the four stats, held as ObscuredFloat values.
 */
using CodeStage.AntiCheat.ObscuredTypes;

[System.Serializable]
public struct UIStats
{
	public ObscuredFloat attack;

	public ObscuredFloat armor;

	public ObscuredFloat fireSpeed;

	public ObscuredFloat movement;
}
