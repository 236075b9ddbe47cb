using UnityEngine;

public class UIManager : MonoBehaviour
{
  public static UIManager Instance;

  // Switched off to block the UI's input.
  public GameObject eventSystem;

  // By ScreenType.
  [SerializeField]
  private GameObject[] screens;
  [SerializeField]
  private GameObject waitingOverlay;

  void Awake()
  {
    Instance = this;
  }

  public void ShowScreen(ScreenType type)
  {
    screens[(int)type].SetActive(true);
  }

  // Stays until HideWaitingOverlay, or until MyProfile.waiting is cleared.
  public void ShowWaitingOverlay()
  {
    waitingOverlay.SetActive(true);
    MyProfile.Instance.waiting = true;
  }

  public void HideWaitingOverlay()
  {
    waitingOverlay.SetActive(false);
  }
}
