using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;

/// <summary>
/// The player's profile, kept across scenes: the player's record on the server, taken at login;
/// the server's answers update it.
/// </summary>
public class MyProfile : MonoBehaviour
{
	/// <summary>
	/// Values of the match that analytics reports.
	/// </summary>
	public class EpValues
	{
		public int starting_vehicle, vehicle_used, defend_equip, attack_equip, reconnect;
		public int mega_explosion, spread_bomb, spread_gun, fire_rate_up, damage_up, turtle, speed_up, kaiju, health_recovery;
		public float matchmaking_time, auto_aim_used, manual_aim_used, primary_weapon_used, secondary_weapon_used;
		public bool bot_battle = true, vehicle_changed;

		public void Clear()
		{
			starting_vehicle = vehicle_used = defend_equip = attack_equip = reconnect = 0;
			mega_explosion = spread_bomb = spread_gun = fire_rate_up = damage_up = turtle = speed_up = kaiju = health_recovery = 0;
			matchmaking_time = auto_aim_used = manual_aim_used = primary_weapon_used = secondary_weapon_used = 0f;
			bot_battle = true;
			vehicle_changed = false;
		}
	}

	[Serializable]
	public class Profile
	{
		public string id, name, country;

		// "null" when the player is in no legion.
		public string legion = "null", legionId = "null";
		public int legionRole;

		public int division, battles;
		public ulong xp, leagueXP, vp;
		public uint money, diamond;

		public uint activeVehicle;

		// Catalog ids; -1 for an empty slot or none.
		public int activeDefensive = -1, activeOffensive = -1, activePattern = -1, activeDecal = -1;

		public TutorialStep tutorialStep;

		public List<ObscuredPlayerVehicle> vehicles = new List<ObscuredPlayerVehicle>();

		public List<Consumable> decals = new List<Consumable>(), patterns = new List<Consumable>();

		// By honor key: the progress, and the tiers collected.
		public Dictionary<string, ulong> honorItems = new Dictionary<string, ulong>();
		public Dictionary<string, int> honorCollected = new Dictionary<string, int>();

		// Uses left, by tech id.
		public Dictionary<int, int> techs = new Dictionary<int, int>();

		// -1 stands for the active vehicle.
		public ObscuredPlayerVehicle GetVehicleData(int id = -1)
		{
			uint vehicleId = id < 0 ? activeVehicle : (uint)id;
			return vehicles.Find(v => v.id == vehicleId);
		}

		public void UpdateVehicleData(PlayerVehicle data)
		{
			vehicles.RemoveAll(v => v.id == data.id);
			vehicles.Add(new ObscuredPlayerVehicle(data));
		}

		public int GetUpgradeLevel(UpgradeType t)
		{
			return GetVehicleData().GetUpgradeLevel(t);
		}

		public bool IsUpgrading(UpgradeType t)
		{
			return GetVehicleData().currentUpgrade == t;
		}

		public UpgradeType GetCurrentUpgradeType()
		{
			return GetVehicleData().currentUpgrade;
		}

		// The server time (ms) when the active vehicle's upgrade is done.
		public ulong GetCurrentUpgradeTime()
		{
			return GetVehicleData().upgradeTime;
		}

		public ObscuredInt GetVehicleUpgradeVipLevel()
		{
			return Utils.GetVipLevel(vp);
		}

		public int GetStrongestVehicle()
		{
			int strongest = 0;
			foreach (ObscuredPlayerVehicle v in vehicles)
				strongest = Mathf.Max(strongest, Instance.GetCombatStrength(Catalog.Instance.GetVehicleStats((int)(uint)v.id)));
			return strongest;
		}

		public float GetStrongestArmor()
		{
			float armor = 0f;
			foreach (ObscuredPlayerVehicle v in vehicles)
				armor = Mathf.Max(armor, Catalog.Instance.GetVehicleStats((int)(uint)v.id).armor);
			return armor;
		}

		public void UpdateTechCount(int itemId, int amount, string instanceId)
		{
			techs[itemId] = amount;
		}

		public void AddNewDecal(string itemId, ulong expiration)
		{
			decals.Add(new Consumable { id = itemId, expiration = expiration });
		}

		public void AddNewPattern(string itemId, ulong expiration)
		{
			patterns.Add(new Consumable { id = itemId, expiration = expiration });
		}

		/// <summary>
		/// True when the progress reaches a tier not yet collected; id is that tier.
		/// </summary>
		public bool HasHonorReward(string key, out int id)
		{
			ulong progress;
			honorItems.TryGetValue(key, out progress);
			honorCollected.TryGetValue(key, out id);
			return id < TitleData.honor[key].Count && progress >= TitleData.honor[key][id].target;
		}
	}

	// The parts of the server's record that the profile keeps in other forms: the honors, the
	// techs' uses and the server's time.
	[Serializable]
	class Record
	{
		public ulong time;
		public GetHonorResponse honorResponse;
		public OpenMystery[] inventory;
	}

	public static MyProfile Instance;

	public static bool autoTarget;

	public static EpValues epValues = new EpValues();

	public Profile profile;

	public InGameData inGameData = new InGameData();

	public bool Effects = true, Props = true;

	// Only a player with no battle yet plays a first match, and only until a match ends or is left.
	public bool firstMatch
	{
		get { return profile.battles == 0 && !matchPlayed; }
		set { matchPlayed = !value; }
	}

	bool matchPlayed;

	public bool VIPEnabled;

	bool isWaiting;

	// Set while a server call holds the waiting overlay; clearing it releases the overlay.
	public bool waiting
	{
		get { return isWaiting; }
		set
		{
			isWaiting = value;
			if (!value && UIManager.Instance != null)
				UIManager.Instance.HideWaitingOverlay();
		}
	}

	public bool queueActionIsActive;

	List<Action> queue = new List<Action>();

	ulong loginTime;
	float loginRealtime;

	// The server's clock in ms: its time at login, on by the real time since.
	public ulong playfabTimestamp
	{
		get { return loginTime + (ulong)((Time.realtimeSinceStartup - loginRealtime) * 1000f); }
	}

	void Awake()
	{
		if (Instance != null)
		{
			DestroyImmediate(gameObject);
			return;
		}
		Instance = this;
		DontDestroyOnLoad(gameObject);
		NetworkManager.OnEnterMatch += OnEnterMatch;

		TitleData.Load();
		Call("getPlayerInfo", null, json =>
		{
			profile = JsonUtility.FromJson<Profile>(json);
			Record record = JsonUtility.FromJson<Record>(json);
			GetHonorFromJSON(record.honorResponse);
			foreach (OpenMystery tech in record.inventory)
				profile.UpdateTechCount(int.Parse(tech.itemId.Remove(0, 1)), tech.amount, tech.instanceId);
			loginTime = record.time;
			loginRealtime = Time.realtimeSinceStartup;
		});
	}

	public static void SetCloudScriptRevision(ref ExecuteCloudScriptRequest request)
	{
		// The live revision runs unless a request names another; this build names none.
	}

	public int GetCombatStrength(UIStats stats)
	{
		return (int)(stats.attack + stats.armor + stats.fireSpeed + stats.movement);
	}

	public int GetCombatStrength(int vehicleId, int decal, int pattern, PlayerVehicle v)
	{
		return GetCombatStrength(Catalog.Instance.GetVehicleStats((byte)v.firePower, (byte)v.supply, (byte)v.hull, (byte)v.engine, (byte)v.mobility, vehicleId, pattern, decal));
	}

	// Runs before the actions already waiting.
	public void EnqueueFirst(Action action)
	{
		queue.Insert(0, action);
	}

	// The queued actions run in the hangar, one at a time, while none is showing.
	void Update()
	{
		if (queue.Count > 0 && !queueActionIsActive && UIManager.Instance != null)
		{
			Action action = queue[0];
			queue.RemoveAt(0);
			action();
		}
	}

	public void GetHonorFromJSON(GetHonorResponse response)
	{
		for (int i = 0; i < response.keys.Length; i++)
		{
			// Progress that reaches a tier shows the tier in the honor popup, through the hangar's queue.
			ulong old;
			List<HonorItem> tiers = TitleData.honor[response.keys[i]];
			if (profile.honorItems.TryGetValue(response.keys[i], out old))
				for (int tier = 0; tier < tiers.Count; tier++)
					if (old < tiers[tier].target && response.progress[i] >= tiers[tier].target)
					{
						UIHonorPopup.Push(response.keys[i], tier);
						EnqueueFirst(ShowHonorPopup);
					}
			profile.honorItems[response.keys[i]] = response.progress[i];
			profile.honorCollected[response.keys[i]] = response.collected[i];
		}
	}

	void ShowHonorPopup()
	{
		queueActionIsActive = true;
		UIPopupManager.Instance.ShowPopup(PopupType.Honor);
	}

	public void CollectHonorReward(string key)
	{
		int id;
		if (profile.HasHonorReward(key, out id))
			CollectHonorReward(key, id);
	}

	public void CollectHonorReward(string key, int id)
	{
		Call("collectHonorReward", new Dictionary<string, string> { { "key", key }, { "id", id.ToString() } }, json =>
		{
			BuyResponse response = JsonUtility.FromJson<BuyResponse>(json);
			if (!response.success)
				return;
			profile.money = response.virtualCurrency.mn;
			profile.diamond = response.virtualCurrency.dm;
			if (response.honorChanged)
				GetHonorFromJSON(response.honorResponse);
			UITopBar.Instance.UpdateInfo();
			if (UIHonor.Instance && UIHonor.Instance.isActiveAndEnabled)
				UIHonor.Instance.UpdateItems();
		});
	}

	/// <summary>
	/// Sends the match's result; the server answers the profile with the rewards credited.
	/// </summary>
	public void MatchOverCall()
	{
		matchPlayed = true;
		Call("matchOver", new Dictionary<string, string> { { "data", JsonUtility.ToJson(inGameData) } }, json =>
		{
			Profile p = JsonUtility.FromJson<Profile>(json);
			ResultScreen.leagueXP = (int)((long)p.leagueXP - (long)profile.leagueXP);
			profile.money = p.money;
			profile.diamond = p.diamond;
			profile.xp = p.xp;
			profile.leagueXP = p.leagueXP;
			profile.division = p.division;
			profile.battles = p.battles;
			GetHonorFromJSON(JsonUtility.FromJson<Record>(json).honorResponse);
		});
	}

	// The tutorial has no tasks.
	void OnEnterMatch()
	{
		if (!NetworkManager.tutorial)
			EnterMatch(InGameTask.Instance.Set);
	}

	/// <summary>
	/// Tells the server that the player enters a match; it answers the match's tasks.
	/// </summary>
	public void EnterMatch(Action<ServerTask> onTask)
	{
		Call("enterMatch", null, json =>
		{
			EnterMatchResponse response = JsonUtility.FromJson<EnterMatchResponse>(json);
			if (response.success)
				onTask(response.task);
		});
	}

	public void PullInfo()
	{
		Call("getPlayerInfo", null, json =>
		{
			Profile p = JsonUtility.FromJson<Profile>(json);
			string legion = profile.legion, legionId = profile.legionId;
			profile.legion = p.legion;
			profile.legionId = p.legionId;
			profile.legionRole = p.legionRole;
			// A changed legion moves the chat out of the old legion's channel and into the new one's,
			// named as the chat names players: with a country code after the name.
			if (p.legionId != legionId && UIChat.Instance)
			{
				if (legionId != "null")
					UIChat.Instance.DisconnectLegionChannel(legion);
				if (p.legionId != "null")
					UIChat.Instance.ConnectToLegionChannel(p.legion + p.country, p.legionId);
			}
		});
	}

	// The server's legion fields tell whether the player is still in the legion.
	public void CheckIfKickedFromLegion()
	{
		PullInfo();
	}

	public void GetUpdatedVehicleData(int vehicleId)
	{
		Call("getVehicleData", new Dictionary<string, string> { { "vehicleId", "v" + vehicleId.ToString("000") } }, json =>
		{
			profile.UpdateVehicleData(JsonUtility.FromJson<PlayerVehicle>(json));
		});
	}

	public void Call(string function, Dictionary<string, string> parameters, Action<string> onResult)
	{
		ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest { FunctionName = function, FunctionParameter = parameters };
		SetCloudScriptRevision(ref request);
		PlayFabClientAPI.ExecuteCloudScript(request, result =>
		{
			if (onResult != null && result.FunctionResult != null)
				onResult(result.FunctionResult.ToString());
		}, error => Debug.Log(function + ": " + error.ErrorMessage));
	}
}
