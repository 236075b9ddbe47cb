/*
 * Plain data shared across the game: structs for server responses, catalog and reward entries and
 * scene setups, plus the enums they use. No type here has methods. Serializable marks the structs
 * that Unity can serialize, and the Obscured fields use the CodeStage anti-cheat types.
 */
using System.Collections.Generic;
using UnityEngine;

public struct AcceptedJoinLegion
{
	public string legion;

	public string legionId;

	public bool accepted;
}

[System.Serializable]
public struct AirstrikeLine
{
	public Transform transform;

	public Pos pos;

	/// <summary>
	/// HideInInspector keeps originPos and onPosition serialized with the struct but hides them in
	/// the Inspector.
	/// </summary>
	[HideInInspector]
	public Vector3 originPos;

	[HideInInspector]
	public bool onPosition;
}

/// <summary>
/// None is 0, so a default-initialized AlertBoxType is None.
/// </summary>
public enum AlertBoxType
{
	None,
	Alert,
	Upgrade,
	Ready
}

/// <summary>
/// Values follow declaration order, with mainmenu and bottombar members interleaved, so the numbers
/// are not grouped by prefix.
/// </summary>
public enum AlertCatergory
{
	none,
	mainmenu_rewards,
	mainmenu_armory,
	mainmenu_garage,
	mainmenu_custom,
	showroom_vehicle,
	bottombar_garage,
	bottombar_armory,
	bottombar_custom,
	bottombar_battle,
	mainmenu_honor,
	mainmenu_missions,
	mainmenu_options,
	mainmenu_leaderboards,
	mainmenu_showroom,
	mainmenu_mailbox,
	bottombar_alliance
}

public struct AttributesJson
{
	public JsonUIStats armour;

	public JsonUIStats damage;

	public JsonUIStats rapidFire;

	public JsonUIStats fast;

	public JsonUIStats heavy;

	public JsonUIStats light;

	public JsonUIStats ground;

	public JsonUIStats water;

	public JsonUIStats sky;

	public JsonUIStats amphibious;
}

public struct AutoAimSettings
{
	public float range;

	public float defaultError;

	public float machineError;

	public float missileError;

	public float turretSpeed;
}

/// <summary>
/// Holds a body, trail and explosion object for each of three variants: Default, Haste and Damage.
/// </summary>
[System.Serializable]
public struct BulletState
{
	public GameObject bodyDefault;

	public GameObject trailDefault;

	public GameObject explosionDefault;

	public GameObject bodyHaste;

	public GameObject trailHaste;

	public GameObject explosionHaste;

	public GameObject bodyDamage;

	public GameObject trailDamage;

	public GameObject explosionDamage;
}

[System.Serializable]
public struct BundleItem
{
	public BundleItemType type;

	public uint value;
}

public enum BundleItemType
{
	vehicle,
	pattern,
	decal,
	dm,
	mn,
	tech,
	dropTable
}

/// <summary>
/// Same shape as BuyResponse, except that an expiration replaces the two honor fields.
/// </summary>
[System.Serializable]
public struct BuyCustomResponse
{
	public bool success;

	public CurrencyResponse virtualCurrency;

	public string id;

	public ulong expiration;
}

[System.Serializable]
public struct BuyResponse
{
	public bool success;

	public CurrencyResponse virtualCurrency;

	public string id;

	public bool honorChanged;

	public GetHonorResponse honorResponse;
}

public struct CatalogPrice
{
	public Currency currency;

	public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt price;
}

public struct ChangelogList
{
	public Changelog[] logs;
}

[System.Serializable]
public struct Changelog
{
	public string version;

	public string changelog;
}

public struct ClaimAllGiftsResponse
{
	public string[] claimedGiftsIds;

	public string[] allClaimed;

	public bool success;
}

public struct ClaimGiftResponse
{
	public string[] claimedGifts;

	public bool success;
}

public struct CollectDailyReward
{
	public uint mn;

	public uint dm;

	public uint xp;

	public string itemId;

	public string itemClass;

	public string instanceId;

	public ulong expiration;

	public bool honorChanged;

	public bool mystery;

	public TechJson tech;

	public uint amount;

	public bool error;

	public string containerId;
}

[System.Serializable]
public struct CommonMesh
{
	public Mesh mesh;

	public Material material;
}

[System.Serializable]
public struct Consumable
{
	public string id;

	public ulong expiration;
}

/// <summary>
/// Carries attack, fireSpeed, armor, movement, special, tier and tile as plain types, fields that
/// ConsumableData mostly keeps as obscured types.
/// </summary>
public struct ConsumableCustomData
{
	public int attack;

	public int fireSpeed;

	public int armor;

	public int movement;

	public string special;

	public uint tier;

	public int tile;
}

[System.Serializable]
public struct ConsumableData
{
	public string bName;

	public CodeStage.AntiCheat.ObscuredTypes.ObscuredULong duration;

	public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt attack;

	public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt fireSpeed;

	public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt armor;

	public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt movement;

	public CodeStage.AntiCheat.ObscuredTypes.ObscuredString special;

	public int tile;

	public CodeStage.AntiCheat.ObscuredTypes.ObscuredUInt tier;

	public string currency;

	public CodeStage.AntiCheat.ObscuredTypes.ObscuredUInt price;
}

/// <summary>
/// Utils.GetDiscountForItem divides price by amount for a pack and compares the result with pack 0
/// of the same currency.
/// </summary>
[System.Serializable]
public struct CurrencyBundleData
{
	public CodeStage.AntiCheat.ObscuredTypes.ObscuredUInt amount;

	public CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat price;

	public string description;

	public uint vp;

	public string bundleId;
}

/// <summary>
/// Implicit values are dm 0, mn 1, vt 2, special 3 and vp 4; Utils.GetDiscountForItem has a case
/// for every member except special.
/// </summary>
public enum Currency
{
	dm,
	mn,
	vt,
	special,
	vp
}

/// <summary>
/// Balances are held as uints; fl has no matching Currency member, and Currency's vt has no field
/// here.
/// </summary>
[System.Serializable]
public struct CurrencyResponse
{
	public uint dm;

	public uint fl;

	public uint mn;

	public uint vp;
}

public enum CurrentPowerUp
{
	none,
	damage,
	haste
}

[System.Serializable]
public struct CustomDictionary
{
	public CommonMesh commonMesh;

	public List<Trans> trans;
}

[System.Serializable]
public struct DailyRewardDay
{
	public uint day;
}

[System.Serializable]
public struct DailyRewardResponse
{
	public string id;

	public string instanceId;

	public ulong timeLeft;

	public uint dayCount;

	public ulong resetTime;
}

[System.Serializable]
public struct DamageBonusMatrix
{
	public float[] ground;

	public float[] water;

	public float[] sky;
}

/// <summary>
/// none is the twelfth member with value 11, so a default-initialized DisconectReason is appQuit
/// rather than none.
/// </summary>
public enum DisconectReason
{
	appQuit,
	joinRoomFail,
	legionInviteTimeout,
	pauseTimeout,
	pauseTimeout2,
	connectionFail,
	failedConnectPhoton,
	noNetworkRoomManager,
	playerLeaveGame,
	noFuel,
	noFuelEvent,
	none,
	noMasterResponse
}

public struct DivisionPromotionStruct
{
	public int division;

	public ulong leagueXP;
}

public struct DropChance
{
	public CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat diamond;

	public CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat money;

	public CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat fuel;

	public CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat vip;

	public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt maxDiamond;

	public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt maxFuel;

	public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt maxVip;
}

/// <summary>
/// Uses the same field names as DropChance but as plain ints, with fuel declared after vip instead
/// of before it.
/// </summary>
public struct DropChanceJson
{
	public int diamond;

	public int money;

	public int vip;

	public int fuel;

	public int maxDiamond;

	public int maxFuel;

	public int maxVip;
}

public struct EnterMatchResponse
{
	public bool success;

	public CurrencyResponse virtualCurrency;

	public ulong time;

	public string key;

	public ServerTask task;
}

public struct EventParamsRefillFuel
{
	public string refill_with_hc;

	public string refill_with_fb;
}

public struct FacebookRewardsStruct
{
	public NotificationRewardsStruct[] rewards;
}

/// <summary>
/// fuel and fuelMax are bytes, so each is limited to 0 through 255.
/// </summary>
[System.Serializable]
public struct FuelCount
{
	public byte fuel;

	public ulong fuelRechargeTime;

	public ulong playfabTime;

	public byte fuelMax;
}

public struct FuelData
{
	public int[] rechargeDuration;

	public int[] maxFuel;
}
