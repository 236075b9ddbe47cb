/*
 * Keeps the UIColors block set in the inspector and gives other scripts the most recently awakened
 * instance through the static Instance.
 */
using System;
using UnityEngine;

/// <summary>
/// The UI's shared colours.
/// </summary>
public class UIColorManager : MonoBehaviour
{
  [Serializable]
  public class UIColors
  {
    public Color languageBgSelected;
    public Color languageBgUnselected;
    public Color memberJoin;
    public Color memberLeave;
  }

  public static UIColorManager Instance;

  public UIColors cols;

  void Awake()
  {
    Instance = this;
  }
}
