using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The effect shown when an upgrade is delivered, with the upgrade's icon.
/// </summary>
public class UIUpgradeCompleteVfx : MonoBehaviour
{
    [SerializeField] private Image icon;
    // By UpgradeType.
    [SerializeField] private Sprite[] icons;

    public void UpdateVfx(UpgradeType type)
    {
        icon.sprite = icons[(int)type];
    }
}
