/*
 * Static helpers for the game: currency, number and time formatting, localized lookups, and level,
 * rank and VIP tiers found by scanning TitleData threshold tables. It also provides hex hashing,
 * packing a flat direction into one byte and back, a comma-and-colon dictionary string, a
 * ScrollRect slide coroutine and a hard exit. Every member is static, and the fields sb and str
 * carry working text between calls.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using I2.Loc;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class Utils : MonoBehaviour
{
	/// <summary>
	/// Reused by both hash methods, which reset Length to 0 before appending, so each result holds
	/// only that call's digits.
	/// </summary>
	private static StringBuilder sb = new StringBuilder();

	private static string str;

	public static void OpenRateURL()
	{
		Application.OpenURL(Const.RateLinkAndroid);
	}

	/// <summary>
	/// Only the minutes and seconds components are shown, so 1 h 2 min 3 s gives "02:03".
	/// </summary>
	public static string GetFormattedTimeSpan(TimeSpan ts)
	{
		return string.Format("{0:D2}:{1:D2}", ts.Minutes, ts.Seconds);
	}

	/// <summary>
	/// Formats as currency in the current culture, drops the first character unless the type is
	/// USD, then strips ".00"; where 1234 formats as $1,234.00, USD gives $1,234 and Generic gives
	/// 1,234.
	/// </summary>
	public static string GetFormattedNumber(double number, NumberType numberType = NumberType.Generic)
	{
		Utils.str = string.Format("{0:C}", number);
		if (numberType != NumberType.USD)
		{
			Utils.str = Utils.str.Remove(0, 1);
		}
		Utils.str = Utils.str.Replace(".00", string.Empty);
		return Utils.str;
	}

	public static string GetFormattedNumber(ulong number)
	{
		return number.ToString("N0");
	}

	/// <summary>
	/// Compares the unit price of pack id against pack 0 of the same currency. Currency.special is
	/// not handled and returns "00" untranslated.
	/// </summary>
	public static string GetDiscountForItem(int id, Currency type)
	{
		int discount = 0;
		CurrencyBundleData pack;
		CurrencyBundleData basePack;
		switch (type)
		{
		case Currency.dm:
			pack = Catalog.Instance.GetDiamondPackData(id);
			basePack = Catalog.Instance.GetDiamondPackData(0);
			break;
		case Currency.mn:
			pack = Catalog.Instance.GetMoneyPackData(id);
			basePack = Catalog.Instance.GetMoneyPackData(0);
			break;
		case Currency.vp:
			pack = Catalog.Instance.GetVIPPointsPackData(id);
			basePack = Catalog.Instance.GetVIPPointsPackData(0);
			break;
		case Currency.vt:
			pack = Catalog.Instance.GetVIPTimePackData(id);
			basePack = Catalog.Instance.GetVIPTimePackData(0);
			break;
		default:
			return 0.ToString("D2");
		}
		// The discount is how far this pack's price per unit falls below pack 0's: 1.00 for 100
		// against 5.00 for 600 truncates to 83 percent of the base unit price, so the result is
		// "17".
		float baseUnitPrice = basePack.price / basePack.amount;
		float unitPrice = pack.price / pack.amount;
		discount = 100 - (int)(unitPrice * 100f / baseUnitPrice);
		return string.Format(LocalizationManager.GetTermTranslation("Store/Save"), discount.ToString("D2"));
	}

	public static string GetDeviceID()
	{
		return SystemInfo.deviceUniqueIdentifier;
	}

	public static string GetUserID()
	{
		if (MyProfile.Instance)
		{
			return MyProfile.Instance.profile.id;
		}
		return "UNDEFINED";
	}

	public static string GetVersionID()
	{
		StringBuilder stringBuilder = new StringBuilder();
		UnityCloudBuildManifest unityCloudBuildManifest = UnityCloudBuildManifest.Load();
		stringBuilder.Append(Const.VERSION);
		stringBuilder.Append(".");
		// Uses the build number from the cloud manifest when one loads, else Const.bundleVersion;
		// VERSION 1.4 with build 212 gives "1.4.212", and a non-integer buildNumber makes
		// int.Parse throw.
		stringBuilder.Append((unityCloudBuildManifest != null) ? int.Parse(unityCloudBuildManifest.buildNumber) : Const.bundleVersion);
		return stringBuilder.ToString();
	}

	public static float ClampAngle(float angle, float min, float max)
	{
		// Wraps by at most one turn, so 370 becomes 10 while -800 only becomes -440 before
		// clamping.
		if (angle < -360f)
		{
			angle += 360f;
		}
		else if (angle > 360f)
		{
			angle -= 360f;
		}
		return Mathf.Clamp(angle, min, max);
	}

	public static string GetLegionPermissionType(LegionPermissionType mode)
	{
		switch (mode)
		{
		case LegionPermissionType.AnyoneCanJoin:
			return LocalizationManager.GetTermTranslation("Profile/AnyoneCanJoin");
		case LegionPermissionType.Closed:
			return LocalizationManager.GetTermTranslation("Profile/Closed");
		case LegionPermissionType.Permission:
			return LocalizationManager.GetTermTranslation("Profile/NeedPermission");
		default:
			// Unlisted values fall back to the AnyoneCanJoin text.
			return LocalizationManager.GetTermTranslation("Profile/AnyoneCanJoin");
		}
	}

	public static string GetDivisionNumberText(int pos)
	{
		string str = string.Empty;
		if (pos == 0 || pos == TitleData.division.Length - 1)
		{
			return str;
		}
		int numerals = pos % 3;
		if (numerals == 0)
		{
			numerals = 3;
		}
		numerals = 4 - numerals;
		for (int i = 0; i < numerals; i++)
		{
			str += "I";
		}
		return str;
	}

	/// <summary>
	/// Counts direct children by their own activeSelf flag, regardless of whether an ancestor is
	/// inactive.
	/// </summary>
	public static int ChildCountActive(Transform t)
	{
		int count = 0;
		IEnumerator enumerator = t.GetEnumerator();
		try
		{
			while (enumerator.MoveNext())
			{
				Transform child = (Transform)enumerator.Current;
				if (child.gameObject.activeSelf)
				{
					count++;
				}
			}
		}
		finally
		{
			IDisposable disposable;
			if ((disposable = (enumerator as IDisposable)) != null)
			{
				disposable.Dispose();
			}
		}
		return count;
	}

	/// <summary>
	/// Encodes the unsigned angle between the XZ direction and +X (0 to 180 from Vector3.Angle) as
	/// angle * 0.7083 + 127, so 0 degrees gives 127, 90 gives 191 and 180 gives 254; which side of
	/// the X axis the target lies on is not recorded.
	/// </summary>
	public static byte ByteAngle(Vector3 from, Vector3 target)
	{
		from.y = 0f;
		target.y = 0f;
		Vector3 normalized = new Vector3(target.x - from.x, 0f, target.z - from.z).normalized;
		return Convert.ToByte(Vector3.Angle(normalized, Vector3.right) * 0.7083f + 127f);
	}

	/// <summary>
	/// Inverse of ByteAngle's scale: 127 gives direction (1, 0, 0) and 191 gives about 90 degrees,
	/// near (0, 0, 1); bytes below 127 give negative angles and a negative z.
	/// </summary>
	public static Vector3 ByteAngleVector(byte angle)
	{
		float degrees = (Convert.ToSingle(angle) - 127f) / 0.7083f;
		return new Vector3(Mathf.Cos(Mathf.Deg2Rad * degrees), 0f, Mathf.Sin(Mathf.Deg2Rad * degrees));
	}

	/// <summary>
	/// Returns the 1-based index of the highest threshold reached, scanning down from the end:
	/// thresholds {0, 100, 300} with xp 150 give 2, and xp below every entry or an empty table
	/// gives 1. GetRank and GetVipLevel work the same way on their own tables.
	/// </summary>
	public static ObscuredInt GetLevel(ulong xp)
	{
		for (int i = TitleData.levelTable.Length - 1; i >= 0; i--)
		{
			if (xp >= TitleData.levelTable[i])
			{
				return i + 1;
			}
		}
		return 1;
	}

	public static ObscuredInt GetRank(ulong xp)
	{
		for (int i = TitleData.rankTable.Length - 1; i >= 0; i--)
		{
			if (xp >= TitleData.rankTable[i])
			{
				return i + 1;
			}
		}
		return 1;
	}

	public static ObscuredInt GetVipLevel(ulong vp)
	{
		for (int i = TitleData.vipTable.Length - 1; i >= 0; i--)
		{
			if (vp >= TitleData.vipTable[i])
			{
				return i + 1;
			}
		}
		return 1;
	}

	/// <summary>
	/// rank is 1-based, so rankTable[rank] is the next rank's threshold; from the top rank onward
	/// the last threshold is returned.
	/// </summary>
	public static ObscuredULong NextRankXp(int rank)
	{
		if (rank < TitleData.rankTable.Length)
		{
			return TitleData.rankTable[rank];
		}
		return TitleData.rankTable[TitleData.rankTable.Length - 1];
	}

	public static string FormattedMapName(string mapName)
	{
		return LocalizationManager.GetTermTranslation("Map/" + mapName);
	}

	/// <summary>
	/// Only nonzero parts appear, so 1 day 5 min 3 s gives "1d 5m 3s", or "1 days 5 min 3 sec" with
	/// fulltext; a zero span gives an empty string.
	/// </summary>
	public static string FormattedTimeSpan(TimeSpan ts, bool fulltext = false)
	{
		string text = string.Empty;
		if (ts.Days > 0)
		{
			text += string.Format("{0}{1}", ts.Days, (!fulltext) ? "d " : " days ");
		}
		if (ts.Hours > 0)
		{
			text += string.Format("{0}{1}", ts.Hours, (!fulltext) ? "h " : " hrs ");
		}
		if (ts.Minutes > 0)
		{
			text += string.Format("{0}{1}", ts.Minutes, (!fulltext) ? "m " : " min ");
		}
		if (ts.Seconds > 0)
		{
			text += string.Format("{0}{1}", ts.Seconds, (!fulltext) ? "s" : " sec");
		}
		return text;
	}

	public static string Md5String(string stringToHash)
	{
		MD5 md5 = new MD5CryptoServiceProvider();
		// Encoding.Default varies by runtime, unlike the UTF-8 used in SHAString, so non-ASCII
		// input can hash to different bytes here. Each hash byte becomes two lowercase hex digits.
		byte[] hash = md5.ComputeHash(Encoding.Default.GetBytes(stringToHash));
		Utils.sb.Length = 0;
		for (int i = 0; i < hash.Length; i++)
		{
			Utils.sb.Append(hash[i].ToString("x2"));
		}
		return Utils.sb.ToString();
	}

	public static string SHAString(string stringToHash)
	{
		SHA256Managed sha256 = new SHA256Managed();
		byte[] hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(stringToHash));
		Utils.sb.Length = 0;
		for (int i = 0; i < hash.Length; i++)
		{
			Utils.sb.Append(hash[i].ToString("x2"));
		}
		return Utils.sb.ToString();
	}

	public static bool OnWater(Vector3 pos, float dist = 2f)
	{
		RaycastHit raycastHit = default(RaycastHit);
		// Casts down from dist above pos with no length limit; only a first hit tagged water gives
		// true, and any other hit or a miss gives false.
		if (Physics.Raycast(pos + Vector3.up * dist, Vector3.down, out raycastHit, float.PositiveInfinity, 131072))
		{
			if (raycastHit.transform.CompareTag("water"))
			{
				return true;
			}
			if (raycastHit.transform.CompareTag("floor"))
			{
				return false;
			}
		}
		return false;
	}

	/// <summary>
	/// A dictionary of a to 1 and b to 2 becomes "a:1,b:2", with pairs in the dictionary's
	/// enumeration order and the trailing comma dropped; an empty dictionary gives an empty string.
	/// Keys and values must not contain ':' or ',' if they are to parse back.
	/// </summary>
	public static string SerializeDictionary(Dictionary<string, string> d)
	{
		StringBuilder stringBuilder = new StringBuilder();
		foreach (KeyValuePair<string, string> item in d)
		{
			stringBuilder.Append(item.Key);
			stringBuilder.Append(":");
			stringBuilder.Append(item.Value);
			stringBuilder.Append(",");
		}
		if (stringBuilder.Length > 0)
		{
			stringBuilder = stringBuilder.Remove(stringBuilder.Length - 1, 1);
		}
		return stringBuilder.ToString();
	}

	/// <summary>
	/// A piece without ':', including the single piece an empty string yields, throws
	/// IndexOutOfRangeException at pair[1]; a repeated key makes Add throw ArgumentException; text
	/// after a second colon is dropped.
	/// </summary>
	public static Dictionary<string, string> DeserializeDictionary(string s)
	{
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		string[] pairs = s.Split(',');
		for (int i = 0; i < pairs.Length; i++)
		{
			string[] pair = pairs[i].Split(':');
			dictionary.Add(pair[0], pair[1]);
		}
		return dictionary;
	}

	public static bool ValidateCustomId(string id)
	{
		int parsed;
		// Accepts exactly eight characters that int.TryParse reads, so "-1234567" passes as well
		// as "12345678".
		return !string.IsNullOrEmpty(id) && id.Length == 8 && int.TryParse(id, out parsed);
	}

	public static int GetUpgradeLevel(ObscuredPlayerVehicle v, UpgradeType t)
	{
		switch (t)
		{
		case UpgradeType.firePower:
			return (int)(uint)v.firePower;
		case UpgradeType.supply:
			return (int)(uint)v.supply;
		case UpgradeType.hull:
			return (int)(uint)v.hull;
		case UpgradeType.engine:
			return (int)(uint)v.engine;
		case UpgradeType.mobility:
			return (int)(uint)v.mobility;
		default:
			return 0;
		}
	}

	public static bool IsVehicleMaxed(ObscuredPlayerVehicle v)
	{
		// True only when all five upgrade levels reach the catalog's maximum for this vehicle id.
		bool result = true;
		int vehicleMaxLevelUpgrade = Catalog.Instance.GetVehicleMaxLevelUpgrade((int)(uint)v.id);
		if (GetUpgradeLevel(v, UpgradeType.firePower) < vehicleMaxLevelUpgrade)
		{
			result = false;
		}
		if (GetUpgradeLevel(v, UpgradeType.mobility) < vehicleMaxLevelUpgrade)
		{
			result = false;
		}
		if (GetUpgradeLevel(v, UpgradeType.supply) < vehicleMaxLevelUpgrade)
		{
			result = false;
		}
		if (GetUpgradeLevel(v, UpgradeType.hull) < vehicleMaxLevelUpgrade)
		{
			result = false;
		}
		if (GetUpgradeLevel(v, UpgradeType.engine) < vehicleMaxLevelUpgrade)
		{
			result = false;
		}
		return result;
	}

	public static IEnumerator AnimateScroller(ScrollRect scrollRect, float target)
	{
		// Disabled with zero velocity so that dragging and inertia cannot move the content during
		// the slide; it is re-enabled at the end.
		scrollRect.enabled = false;
		scrollRect.velocity = Vector2.zero;
		float time = Time.time;
		float progress = 0f;
		Vector2 startPos = scrollRect.content.anchoredPosition;
		Vector2 targetPos = startPos;
		targetPos.x = target;
		while (progress < 1f)
		{
			// Progress grows by three per second of scaled time, so the slide takes about a third
			// of a second; Vector3.Lerp clamps at 1, so the last frame lands exactly on the target
			// x with y unchanged.
			progress = (Time.time - time) * 3f;
			scrollRect.content.anchoredPosition = Vector3.Lerp(startPos, targetPos, progress);
			yield return null;
		}
		scrollRect.enabled = true;
	}

	public static void Quit()
	{
		// Prefs are saved first because Kill ends the process at once.
		PrefsWrapper.Save();
		ProcessThreadCollection threads = Process.GetCurrentProcess().Threads;
		foreach (ProcessThread item in threads)
		{
			item.Dispose();
		}
		Process.GetCurrentProcess().Kill();
	}
}
