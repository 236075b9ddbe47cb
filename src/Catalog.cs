using System;
using UnityEngine;

/// <summary>
/// What the game sells and spawns, read from Resources/Catalog.json: vehicles with their stats
/// per upgrade level, techs, decals and patterns, currency packs and prices.
/// </summary>
public class Catalog : MonoBehaviour
{
	[Serializable]
	class Json
	{
		public VehicleData[] vehicles;
		public TechData[] techs;
		public ConsumableData[] decals, patterns;
		public CurrencyBundleData[] diamondPacks, moneyPacks, vipPointsPacks, vipTimePacks;
		public int[] upgradePrices;
		public int deliverPricePerMinute;
	}

	public static Catalog Instance;

	public bool IsTesting;

	Json data;

	void Awake()
	{
		if (Instance != null)
		{
			DestroyImmediate(gameObject);
			return;
		}
		Instance = this;
		data = JsonUtility.FromJson<Json>(Resources.Load<TextAsset>("Catalog").text);
		DontDestroyOnLoad(gameObject);
	}

	public VehicleData GetVehicle(int id)
	{
		return Array.Find(data.vehicles, v => v.id == id);
	}

	public VehicleType GetVehicleType(int id)
	{
		return GetVehicle(id).vehicleType;
	}

	public string GetVehicleName(int id)
	{
		return GetVehicle(id).name;
	}

	public int GetFirstVehicle()
	{
		return data.vehicles[0].id;
	}

	/// <summary>
	/// A random vehicle whose bare strength is within the given one; the first vehicle when none is.
	/// </summary>
	public int GetRandomVehicle(int strength)
	{
		VehicleData[] fit = Array.FindAll(data.vehicles, v => MyProfile.Instance.GetCombatStrength(GetVehicleStats(0, 0, 0, 0, 0, v.id, -1, -1)) <= strength);
		return fit.Length == 0 ? GetFirstVehicle() : fit[UnityEngine.Random.Range(0, fit.Length)].id;
	}

	// -1 stands for the player's active vehicle.
	public int GetVehicleMaxLevelUpgrade(int id)
	{
		if (id < 0)
			id = (int)MyProfile.Instance.profile.activeVehicle;
		return GetVehicle(id).stats.Length - 1;
	}

	/// <summary>
	/// Stats by upgrade level: fire power gives attack, supply fire speed, hull armor, and engine
	/// and mobility movement between them; a pattern and a decal (-1 for none) add theirs.
	/// </summary>
	public UIStats GetVehicleStats(byte firePower, byte supply, byte hull, byte engine, byte mobility, int id, int pattern, int decal)
	{
		JsonUIStats[] s = GetVehicle(id).stats;
		UIStats stats = new UIStats
		{
			attack = s[firePower].attack,
			fireSpeed = s[supply].fireSpeed,
			armor = s[hull].armor,
			movement = (s[engine].movement + s[mobility].movement) * 0.5f
		};
		if (pattern >= 0)
			Add(ref stats, data.patterns[pattern]);
		if (decal >= 0)
			Add(ref stats, data.decals[decal]);
		return stats;
	}

	static void Add(ref UIStats stats, ConsumableData c)
	{
		stats.attack += c.attack;
		stats.fireSpeed += c.fireSpeed;
		stats.armor += c.armor;
		stats.movement += c.movement;
	}

	// The stats of one of the player's vehicles as it is now.
	public UIStats GetVehicleStats(int id)
	{
		return GetVehicleStats(id, UpgradeType.none);
	}

	// The same, with the given upgrade one level further.
	public UIStats GetVehicleStats(int id, UpgradeType next)
	{
		ObscuredPlayerVehicle v = MyProfile.Instance.profile.GetVehicleData(id);
		int max = GetVehicleMaxLevelUpgrade(id);
		Func<UpgradeType, byte> level = t => (byte)Mathf.Min(v.GetUpgradeLevel(t) + (t == next ? 1 : 0), max);
		return GetVehicleStats(level(UpgradeType.firePower), level(UpgradeType.supply), level(UpgradeType.hull), level(UpgradeType.engine), level(UpgradeType.mobility),
			id, MyProfile.Instance.profile.activePattern, MyProfile.Instance.profile.activeDecal);
	}

	public UIStats GetVehicleMaxStats(uint id)
	{
		byte max = (byte)GetVehicleMaxLevelUpgrade((int)id);
		return GetVehicleStats(max, max, max, max, max, (int)id, -1, -1);
	}

	public UIStats GetVehicleMinStats(uint id)
	{
		return GetVehicleStats(0, 0, 0, 0, 0, (int)id, -1, -1);
	}

	public TechData GetTech(int id)
	{
		return Array.Find(data.techs, t => t.id == id);
	}

	public TechData GetTech(TechCategory category)
	{
		return Array.Find(data.techs, t => t.category == category);
	}

	public int GetRandomDecal()
	{
		return UnityEngine.Random.Range(0, data.decals.Length);
	}

	public int GetRandomPattern()
	{
		return UnityEngine.Random.Range(0, data.patterns.Length);
	}

	public CurrencyBundleData GetDiamondPackData(int id)
	{
		return data.diamondPacks[id];
	}

	public CurrencyBundleData GetMoneyPackData(int id)
	{
		return data.moneyPacks[id];
	}

	public CurrencyBundleData GetVIPPointsPackData(int id)
	{
		return data.vipPointsPacks[id];
	}

	public CurrencyBundleData GetVIPTimePackData(int id)
	{
		return data.vipTimePacks[id];
	}

	// The money price of upgrading to the given level.
	public CatalogPrice GetUpgradePrice(UpgradeType type, int level)
	{
		return new CatalogPrice { currency = Currency.mn, price = data.upgradePrices[level] };
	}

	// The diamonds that finish an upgrade now: a price per started minute left.
	public CatalogPrice GetUpgradeDeliverPrice(ulong timeLeft, int level)
	{
		return new CatalogPrice { currency = Currency.dm, price = (int)((timeLeft + 59999) / 60000) * data.deliverPricePerMinute };
	}
}
