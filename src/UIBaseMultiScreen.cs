using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A screen with tabs: ShowScreen(n) shows sub-screen n, hides the others and marks tab n.
/// </summary>
public class UIBaseMultiScreen : MonoBehaviour
{
  [Header("Multi Screen")]
  [SerializeField]
  private GameObject[] screens;
  [SerializeField]
  private GameObject tabs;

  private Button[] tabButtons;

  protected virtual void Awake()
  {
    GetButtonComponents(tabs);
  }

  protected void GetButtonComponents(GameObject parent)
  {
    tabButtons = parent.GetComponentsInChildren<Button>(true);
  }

  /// <summary>
  /// The open tab's button is not pressable; withoutTab leaves the tabs as they are.
  /// </summary>
  public virtual void ShowScreen(int screenId, bool withoutTab = false)
  {
    for (int i = 0; i < screens.Length; i++)
    {
      screens[i].SetActive(i == screenId);
    }

    if (withoutTab)
      return;

    for (int i = 0; i < tabButtons.Length; i++)
    {
      tabButtons[i].interactable = i != screenId;
    }
  }
}
