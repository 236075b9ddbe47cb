using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Flags by country code, from the FlagsDictionary.
/// </summary>
public class FlagsManager : MonoBehaviour
{
  public static FlagsManager Instance;

  void Awake()
  {
    Instance = this;
  }

  /// <summary>
  /// Null for a country without a flag.
  /// </summary>
  public Sprite GetFlag(string country)
  {
    Sprite flag = null;
    if (country != null)
      FlagsDictionary.Instance.flags.TryGetValue(country, out flag);
    return flag;
  }

  /// <summary>
  /// A country that has a flag, for a bot.
  /// </summary>
  public static string GetRandomCountryCode()
  {
    List<string> codes = new List<string>(FlagsDictionary.Instance.flags.Keys);
    return codes[Random.Range(0, codes.Count)];
  }
}
