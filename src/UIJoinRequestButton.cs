/*
 * Accepts or cancels one legion join request by passing its user and id to LegionManager; both are
 * set from code and hidden in the Inspector. HideButtons and ShowButtons switch every object in
 * buttons off or on together.
 */
using PlayFab.ClientModels;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public class UIJoinRequestButton : MonoBehaviour
{
  [Header("Join Request Button")]
  [SerializeField]
  private GameObject[] buttons;

  [HideInInspector]
  public string user;
  [HideInInspector]
  public ObscuredString id;

  public void HideButtons()
  {
    for (int i = 0; i < buttons.Length; i++)
    {
      buttons[i].SetActive(false);
    }
  }

  public void ShowButtons()
  {
    for (int i = 0; i < buttons.Length; i++)
    {
      buttons[i].SetActive(true);
    }
  }

  public void AcceptRequest()
  {
    LegionManager.Instance.AcceptJoinRequest(user, id);
  }

  public void CancelRequest()
  {
    LegionManager.Instance.CancelJoinRequest(user, id);
  }
}
