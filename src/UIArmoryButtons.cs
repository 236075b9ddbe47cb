using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The armory's action area: the selected upgrade's name and level, one of the Buy, Accelerate,
/// Deliver and MaxLevel buttons with its price, the timer, and the legion help buttons.
/// </summary>
public class UIArmoryButtons : MonoBehaviour
{
    [Header("Armory Buttons")]
    // By ArmoryButtonType.
    [SerializeField] private GameObject[] buttons;
    [SerializeField] private Text upgradeName;
    [SerializeField] private Text level;
    [SerializeField] private Text buyPrice;
    [SerializeField] private Text acceleratePrice;
    [SerializeField] private Text timer;
    [SerializeField] private GameObject requestHelp;
    [SerializeField] private GameObject helpInfo;

    private int helpVehicleId;

    // While an upgrade runs, its timer and price follow the server's clock; when the time is up,
    // Deliver shows.
    void Update()
    {
        if (buttons[(int)ArmoryButtonType.Accelerate].activeSelf)
            UIArmory.Instance.UpdateButtonDesc();
    }

    public void SetSelectedLevel(int lvl)
    {
        level.text = lvl.ToString();
    }

    public void SetUpgradeName(UpgradeType type, int lvl, int vip)
    {
        upgradeName.text = I2.Loc.LocalizationManager.GetTermTranslation("Upgrade/" + type);
    }

    public void ShowButton(ArmoryButtonType type)
    {
        for (int i = 0; i < buttons.Length; i++)
        {
            buttons[i].SetActive(i == (int)type);
        }
    }

    public void SetPrice(ArmoryButtonType type, CatalogPrice price)
    {
        Text text = type == ArmoryButtonType.Buy ? buyPrice : acceleratePrice;
        text.text = Utils.GetFormattedNumber((ulong)(int)price.price);
    }

    public void SetTimer(ulong timeLeft)
    {
        timer.text = Utils.FormattedTimeSpan(TimeSpan.FromMilliseconds(timeLeft));
    }

    public void SetHelpButton(int vehicleId)
    {
        helpVehicleId = vehicleId;
        requestHelp.SetActive(true);
    }

    public void HideRequestHelp()
    {
        requestHelp.SetActive(false);
    }

    public void ShowHelpInfoButton()
    {
        helpInfo.SetActive(true);
    }

    public void HideHelpInfoButton()
    {
        helpInfo.SetActive(false);
    }

    // The request help button: asks the legion to help with the running upgrade until it is done.
    public void OnRequestHelp()
    {
        UIChat.Instance.SendHelpRequest(helpVehicleId, MyProfile.Instance.profile.GetCurrentUpgradeType().ToString(), MyProfile.Instance.profile.GetCurrentUpgradeTime());
        HideRequestHelp();
    }

    // The help info button: what one help of the legion takes off the upgrade.
    public void OnHelpInfo()
    {
        string textToShow = string.Format(I2.Loc.LocalizationManager.GetTermTranslation("Legion/HelpInfo"), TitleData.helpRequestTimeGiven / 1000);
        UIPopupManager.Instance.ShowPopup(PopupType.DynamicText).SetTextDesc(textToShow);
    }
}
