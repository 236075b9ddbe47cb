using PlayFab.ClientModels;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using WorldWarTwo;
using CodeStage.AntiCheat.ObscuredTypes;
using PlayFab;
using PlayFab.Json;

/// <summary>
/// One clan-chat help request: shows who asked, how many helps it has received out of maxHelp, and
/// whether this player may still send one.
/// </summary>
public class UIHelpRequest : MonoBehaviour
{
  [Header("Help Request")]
  [SerializeField]
  private GameObject button;
  [SerializeField]
  private GameObject infoButton;
  [SerializeField]
  private Text text;
  [SerializeField]
  private Text currentHelpReceived;

  private int helpReceived;
  private int maxHelp = 4;

  private ObscuredString userId;
  private List<string> helpSent;
  private int vehicleId;
  private string userName;
  private string upgrade;
  private ulong deliveryTime;

  private void Awake()
  {
  }

  private void OnEnable()
  {
    // Zero means SetInfo has not run yet, so there is no request to expire.
    if (deliveryTime == 0)
      return;

    // Re-checked on every enable because the request can expire while the chat is hidden.
    if (deliveryTime < MyProfile.Instance.playfabTimestamp)
    {
      text.text = I2.Loc.LocalizationManager.GetTermTranslation("Chat/HelpRequestOver");
      currentHelpReceived.gameObject.SetActive(false);
      HideHelp();
    }
  }

  public void UpdateInfo(int amount)
  {
    // Counts above maxHelp are clamped for display, e.g. 6 shows as "4 / 4", and the send button
    // is hidden once the request is full.
    if (amount >= maxHelp)
    {
      currentHelpReceived.text = maxHelp + " / " + maxHelp;
      HideHelp();
    }
    else
    {
      currentHelpReceived.text = amount + " / " + maxHelp;
    }
  }

  public void ReceiveHelp(string id)
  {
    // A full request ignores further helps, so helpSent is not extended past the cap.
    if (helpReceived >= maxHelp)
      return;

    // Add to list
    helpSent.Add(id);
    // Add help to own vehicle
    helpReceived++;
    // if used equal or more than maxHelp, then max it out
    if (helpReceived >= maxHelp)
      helpReceived = maxHelp;
    UpdateInfo(helpReceived);
  }

  /// <summary>
  /// Resets all per-request state, so one item can be reused for another request; hs lists the ids
  /// that have already helped.
  /// </summary>
  public void SetInfo(string userId, string userName, int amount, int vehicleId, string upgrade, ulong time, string[] hs)
  {
    helpSent = new List<string>();
    helpReceived = 0;
    deliveryTime = time;
    this.vehicleId = vehicleId;
    this.upgrade = upgrade;
    this.userId = userId;
    this.userName = userName;
    helpReceived = amount;

    // Shown first so the later own-request or already-helped checks can hide it again.
    ShowHelp();
    if (userId == MyProfile.Instance.profile.id)
    {
      // Hide the help request button, because it's already shown in the info text
      HideHelp();
      infoButton.SetActive(true);
      text.text = I2.Loc.LocalizationManager.GetTermTranslation("Chat/MyHelpRequest");
    }
    else
    {
      infoButton.SetActive(false);
      text.text = string.Format(I2.Loc.LocalizationManager.GetTermTranslation("Chat/HelpRequest"),
        userName,
        I2.Loc.LocalizationManager.GetTermTranslation("Vehicle/" + Catalog.Instance.GetVehicleName(vehicleId).ToLower())
        );
    }

    // A null or empty hs leaves helpSent empty.
    if(hs != null && hs.Length > 0)
    {
      for (int i = 0; i < hs.Length; i++)
      {
        helpSent.Add(hs[i]);
        if (hs[i] == MyProfile.Instance.profile.id)
          // Nice, I have a help request in my legion chat. It has already sent a reply by this player. Must not show!
          SetHelpSent();
      }
    }
    // Called last so a full request hides the button even when ShowHelp ran above.
    UpdateInfo(amount);
  }

  /// <summary>
  /// Sets the help button text to show that this player HAS sent help to this player
  /// </summary>
  public void SetHelpSent()
  {
    text.text = string.Format(I2.Loc.LocalizationManager.GetTermTranslation("Chat/HelpRequestSent"), userName);
    HideHelp();
  }

  private void ShowHelp()
  {
    button.SetActive(true);
  }

  private void HideHelp()
  {
    button.SetActive(false);
  }

  /// <summary>
  /// Called by it's own help request button
  /// </summary>
  public void OnClick()
  {
    // Can't send help to my own request
    if (userId == MyProfile.Instance.profile.id)
      return;

    // check if I have already sent help
    for (int i = 0; i < helpSent.Count; i++)
    {
      // Guards against the button being clicked before the hidden state refreshes.
      if (helpSent[i] == MyProfile.Instance.profile.id)
      {
        // Nice, I have a help request in my legion chat. It has already sent a reply by this player. Must not send!
        return;
      }
    }

    // Send help request
    LegionManager.Instance.SendHelp(userId, vehicleId.ToString("000"), upgrade, this);
  }

  public void OnClickInfo()
  {
    // The stored time is divided by 1000 before it is put into the text, e.g. 3600000 shows as
    // 3600.
    string textToShow = string.Format(I2.Loc.LocalizationManager.GetTermTranslation("Legion/HelpInfo"), TitleData.helpRequestTimeGiven / 1000);
    UIPopupManager.Instance.ShowPopup(PopupType.DynamicText).SetTextDesc(textToShow);
  }
}
