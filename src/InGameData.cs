/*
 * Reset sets every counter back to zero, the result to win and the match type to freeForAll, ready
 * for a new match. Clone gives a copy whose vehicle list is its own.
 */
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// What the player earns and does in one match.
/// </summary>
public class InGameData
{
	public ObscuredInt money;

	public ObscuredInt diamond;

	public ObscuredInt fuel;

	public ObscuredInt vip;

	public ObscuredInt kill;

	public ObscuredInt dobleKill;

	public ObscuredInt tripleKill;

	public ObscuredInt megaKill;

	public ObscuredInt payback;

	public ObscuredInt suicide;

	public ObscuredInt shot;

	public int maxStrike;

	public int leaderboardPosition;

	public float drivenDistance;

	public MatchResult result;

	public MatchType matchType;

	public List<int> vehicles = new List<int>();

	public void Reset()
	{
		money = diamond = fuel = vip = 0;
		kill = dobleKill = tripleKill = megaKill = payback = suicide = shot = 0;
		maxStrike = leaderboardPosition = 0;
		drivenDistance = 0f;
		result = MatchResult.win;
		matchType = MatchType.freeForAll;
		vehicles.Clear();
	}

	public InGameData Clone()
	{
		// MemberwiseClone copies the fields one by one, so without the new list both copies would
		// share, and change, the same vehicle list.
		InGameData d = (InGameData)MemberwiseClone();
		d.vehicles = new List<int>(vehicles);
		return d;
	}

	public void AddVehicle(int id)
	{
		// Each vehicle id is kept only once, however often it is added.
		if (!vehicles.Contains(id))
			vehicles.Add(id);
	}
}
