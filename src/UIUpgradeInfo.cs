using UnityEngine;

/// <summary>
/// An upgrade's tab in the armory; clicking it selects that upgrade.
/// </summary>
public class UIUpgradeInfo : MonoBehaviour
{
    public UpgradeType type;

    [SerializeField] private GameObject selected;

    public void Selected(bool isSelected)
    {
        selected.SetActive(isSelected);
    }

    public void OnClick()
    {
        UIArmory.Instance.OnSelectUpgrade(type);
    }
}
