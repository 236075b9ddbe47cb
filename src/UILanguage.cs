/*
 * Marks a language option as selected when I2 Localization's current language equals the one set
 * by its SetLanguage component, recoloring the background and showing the tick. It checks once on
 * start and again on each localize event.
 */
using UnityEngine;
using UnityEngine.UI;
using WorldWarTwo;
using I2.Loc;

public class UILanguage : MonoBehaviour
{
  [Header("UI Language")]
  [SerializeField]
  private Image tickImage;
  [SerializeField]
  private Image bgImage;

  private SetLanguage setLanguage;

  private void Awake()
  {
    setLanguage = GetComponent<SetLanguage>();
  }

  private void Start()
  {
    LocalizationManager.OnLocalizeEvent += OnLocalizeCallback;
    UpdateUILanguage();
  }

  private void OnDestroy()
  {
    // Unsubscribes so that the static event keeps no reference to a destroyed object.
    LocalizationManager.OnLocalizeEvent -= OnLocalizeCallback;
  }

  public void OnLocalizeCallback()
  {
    UpdateUILanguage();
  }

  private void UpdateUILanguage()
  {
    if (LocalizationManager.CurrentLanguage == setLanguage._Language)
    {
      bgImage.color = UIColorManager.Instance.cols.languageBgSelected;
      tickImage.enabled = true;
    }
    else
    {
      bgImage.color = UIColorManager.Instance.cols.languageBgUnselected;
      tickImage.enabled = false;
    }
  }
}
