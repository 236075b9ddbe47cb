using System;
using UnityEngine;

/// <summary>
/// The UI's shared sprites.
/// </summary>
public class UISpriteManager : MonoBehaviour
{
  [Serializable]
  public class UISprites
  {
    public Sprite leagueScoreIcon;
    public Sprite xp;
    public Sprite mn;
    public Sprite dm;

    // By rank (0-based), by division and by WeaponType.
    public Sprite[] ranks;
    public Sprite[] divisions;
    public Sprite[] weapons;

    // The vehicles' paints, by catalog pattern and decal index.
    public Texture[] patterns;
    public Texture[] decals;

    public Sprite GetRank(int rank)
    {
      return ranks[rank];
    }

    public Sprite GetDivision(int division)
    {
      return divisions[division];
    }

    public Sprite GetWeapon(WeaponType weapon)
    {
      return weapons[(int)weapon];
    }

    public Texture GetPattern(int pattern)
    {
      return patterns[pattern];
    }

    public Texture GetDecal(int decal)
    {
      return decals[decal];
    }
  }

  public static UISpriteManager Instance;

  public UISprites sprites;

  void Awake()
  {
    Instance = this;
  }
}
