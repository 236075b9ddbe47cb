/*
 * Writes the profile's money and diamonds as formatted numbers. This happens each time the bar is
 * enabled, and whenever UpdateInfo is called through the static Instance.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The hangar's top bar: the player's money and diamonds.
/// </summary>
public class UITopBar : MonoBehaviour
{
    public static UITopBar Instance;

    [SerializeField] private Text money;
    [SerializeField] private Text diamond;

    void Awake()
    {
        Instance = this;
    }

    void OnEnable()
    {
        UpdateInfo();
    }

    public void UpdateInfo()
    {
        money.text = Utils.GetFormattedNumber(MyProfile.Instance.profile.money);
        diamond.text = Utils.GetFormattedNumber(MyProfile.Instance.profile.diamond);
    }
}
