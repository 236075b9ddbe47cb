using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tuning that the server sends at login, read from Resources/TitleData.json.
/// </summary>
public static class TitleData
{
	[Serializable]
	public class XpMulti
	{
		public int kills, paybacks, dobleKill, tripleKill, megaKill, suicide;
	}

	[Serializable]
	public class VipData
	{
		public float[] extraMn, extraDm;
	}

	[Serializable]
	public class MatchMaking
	{
		public int leagueRange, strengthRange, legionLeagueRange, legionStrengthRange;
	}

	[Serializable]
	public class NpcParams
	{
		public Vector2 upgradeStrengthRange;

		public Keyframe[] skill;

		// Chance of a bot to avoid a mine, by the player's league xp over the top division's.
		[NonSerialized]
		public AnimationCurve npcSkill;
	}

	[Serializable]
	public class SquadSettings
	{
		public bool enabled;

		public int spawnAmount, damage;

		public float spawnRadius, moveFrecuency, speed, moveAmplitude, respawnTime;
	}

	[Serializable]
	public class LegionRole
	{
		// 1 when the role may answer join requests.
		public int a;
	}

	[Serializable]
	public class LegionRoles
	{
		public LegionRole[] roles;
	}

	[Serializable]
	class Drops
	{
		public float money, fuel, diamond, vip;

		public int maxFuel, maxDiamond, maxVip;
	}

	[Serializable]
	class AutoAim
	{
		public float range, defaultError, machineError, missileError, turretSpeed;
	}

	[Serializable]
	class Weapon
	{
		public WeaponSettings settings;

		public Keyframe[] burst, delay, wait;
	}

	[Serializable]
	class Honor
	{
		public string key;

		public List<HonorItem> items;
	}

	[Serializable]
	class GameEvent
	{
		public int id;

		public string map;

		public MatchType matchType;

		public RewardType rewardType;

		public int reward;
	}

	[Serializable]
	class Json
	{
		public ulong[] division, levelTable, rankTable, vipTable;
		public string[] divisionName;
		public int[] bonus, mnDrop, dmDrop, hpBonus;
		public XpMulti xpMulti;
		public VipData vipData;
		public MatchMaking matchMaking;
		public NpcParams npcParams;
		public SquadSettings[] squadSettings;
		public LegionRoles legionRoles;
		public Drops dropChance;
		public AutoAim autoAim;
		public Weapon[] weapons;
		public JsonUIStats maxStatValues;
		public DamageBonusMatrix damageBonus;
		public Honor[] honor;
		public GameEvent[] events;
		public float matchHideTime, legionMatchHideTime;
		public bool NPCUseDecal, NPCUsePattern, NPCUseUpgrade;
		public int minimumUpgradeTime;
		public ulong helpRequestTimeGiven;
		public PickupsJson pickups;
	}

	public static bool loaded;

	// League xp at which each division starts.
	public static ulong[] division;
	public static string[] divisionName;
	public static int[] bonus, mnDrop, dmDrop;

	// Xp (or VIP points) at which each level, rank and VIP level starts.
	public static ulong[] levelTable, rankTable, vipTable;

	public static XpMulti xpMulti;
	public static VipData vipData;
	public static MatchMaking matchMaking;
	public static NpcParams npcParams;
	public static SquadSettings[] squadSettings;
	public static LegionRoles legionRoles;
	public static DropChance dropChance;
	public static UIStats MaxStatValues;
	public static Dictionary<string, List<HonorItem>> honor;

	// Seconds of the match after which the room is hidden from matchmaking.
	public static float matchHideTime, legionMatchHideTime;
	public static bool NPCUseDecal, NPCUsePattern, NPCUseUpgrade;

	// Seconds; and the ms that one legion help takes off an upgrade.
	public static int minimumUpgradeTime;
	public static ulong helpRequestTimeGiven;

	static int[] hpBonus;
	static WeaponSettings[] weaponSettings;
	static DamageBonusMatrix damageBonus;
	static GameEvent[] events;

	/// <summary>
	/// The reward for winning the match's event; none outside an event.
	/// </summary>
	public static int GetEventReward(out RewardType t)
	{
		foreach (GameEvent e in events)
			if (e.id == NetworkManager.eventId)
			{
				t = e.rewardType;
				return e.reward;
			}
		t = RewardType.Diamonds;
		return 0;
	}

	public static void Load()
	{
		Json j = JsonUtility.FromJson<Json>(Resources.Load<TextAsset>("TitleData").text);
		division = j.division;
		divisionName = j.divisionName;
		bonus = j.bonus;
		mnDrop = j.mnDrop;
		dmDrop = j.dmDrop;
		hpBonus = j.hpBonus;
		levelTable = j.levelTable;
		rankTable = j.rankTable;
		vipTable = j.vipTable;
		xpMulti = j.xpMulti;
		vipData = j.vipData;
		matchMaking = j.matchMaking;
		npcParams = j.npcParams;
		npcParams.npcSkill = new AnimationCurve(npcParams.skill);
		squadSettings = j.squadSettings;
		legionRoles = j.legionRoles;
		dropChance = new DropChance
		{
			money = j.dropChance.money, fuel = j.dropChance.fuel, diamond = j.dropChance.diamond, vip = j.dropChance.vip,
			maxFuel = j.dropChance.maxFuel, maxDiamond = j.dropChance.maxDiamond, maxVip = j.dropChance.maxVip
		};
		WeaponsData.autoAimRange = j.autoAim.range;
		WeaponsData.autoAimDefaultError = j.autoAim.defaultError;
		WeaponsData.autoAimMachineError = j.autoAim.machineError;
		WeaponsData.autoAimMissileError = j.autoAim.missileError;
		WeaponsData.autoAimTurretSpeed = j.autoAim.turretSpeed;
		weaponSettings = new WeaponSettings[j.weapons.Length];
		for (int i = 0; i < weaponSettings.Length; i++)
		{
			weaponSettings[i] = j.weapons[i].settings;
			weaponSettings[i].burstCurve = new AnimationCurve(j.weapons[i].burst);
			weaponSettings[i].delayCurve = new AnimationCurve(j.weapons[i].delay);
			weaponSettings[i].waitCurve = new AnimationCurve(j.weapons[i].wait);
		}
		MaxStatValues = new UIStats
		{
			attack = j.maxStatValues.attack, armor = j.maxStatValues.armor,
			fireSpeed = j.maxStatValues.fireSpeed, movement = j.maxStatValues.movement
		};
		damageBonus = j.damageBonus;
		honor = new Dictionary<string, List<HonorItem>>();
		foreach (Honor h in j.honor)
			honor[h.key] = h.items;
		events = j.events;
		matchHideTime = j.matchHideTime;
		legionMatchHideTime = j.legionMatchHideTime;
		NPCUseDecal = j.NPCUseDecal;
		NPCUsePattern = j.NPCUsePattern;
		NPCUseUpgrade = j.NPCUseUpgrade;
		minimumUpgradeTime = j.minimumUpgradeTime;
		helpRequestTimeGiven = j.helpRequestTimeGiven;
		PickUps.Set(JsonUtility.ToJson(j.pickups));
		loaded = true;
	}

	public static WeaponSettings[] GetWeaponSettings()
	{
		return weaponSettings;
	}

	/// <summary>
	/// The factor on damage that a vehicle of the shooter's type deals to one of the target's.
	/// </summary>
	public static float GetDamageBonus(VehicleType shooter, VehicleType target)
	{
		float[] row = shooter == VehicleType.ground ? damageBonus.ground : shooter == VehicleType.water ? damageBonus.water : damageBonus.sky;
		return row[(int)target];
	}

	// A money or diamond pickup gives the amount of the player's division.
	public static int GetMoneyDrop()
	{
		return mnDrop[PlayerDivision()];
	}

	public static int GetDiamondDrop()
	{
		return dmDrop[PlayerDivision()];
	}

	static int PlayerDivision()
	{
		return MyProfile.Instance ? MyProfile.Instance.profile.division : 0;
	}

	/// <summary>
	/// Percent of extra hp for a player's first battles; none after them.
	/// </summary>
	public static int GetHPBonus(ulong battles)
	{
		return battles < (ulong)hpBonus.Length ? hpBonus[battles] : 0;
	}

	public static int[] GetActiveEvents(string map)
	{
		List<int> ids = new List<int>();
		foreach (GameEvent e in events)
			if (e.map == map)
				ids.Add(e.id);
		return ids.ToArray();
	}

	public static MatchType GetEventMatchType(int id)
	{
		foreach (GameEvent e in events)
			if (e.id == id)
				return e.matchType;
		return MatchType.freeForAll;
	}

	/// <summary>
	/// The tier of an honor that the player's progress reaches next: the number of tiers whose
	/// target it has reached.
	/// </summary>
	public static int GetHonorItemLevel(string key)
	{
		ulong progress;
		MyProfile.Instance.profile.honorItems.TryGetValue(key, out progress);
		int level = 0;
		while (level < honor[key].Count && progress >= honor[key][level].target)
			level++;
		return level;
	}
}
