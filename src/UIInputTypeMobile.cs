/*
 * Inspector-set marker tagging a UI object with its mobile input type.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using WorldWarTwo;

public class UIInputTypeMobile : MonoBehaviour
{
  [Header("Input Type Mobile")]
  public InputMobileType type;
}
