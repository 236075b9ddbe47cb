using UnityEngine;

/// <summary>
/// Marks the armory's test button that upgrades without the server (UIArmory.OnCheatUpgrade).
/// </summary>
public class UIUpgradeCheatButton : MonoBehaviour
{
}
