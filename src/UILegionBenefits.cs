using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// What a legion gives, shown in the legion chat to a player without one.
/// </summary>
public class UILegionBenefits : MonoBehaviour
{
    [SerializeField] private Text text;

    public void ShowBenefits()
    {
        text.text = string.Format(I2.Loc.LocalizationManager.GetTermTranslation("Legion/HelpInfo"), TitleData.helpRequestTimeGiven / 1000);
    }
}
