/*
 * Drives one row of the honor list: its stars, progress bar, reward display and collect button.
 * The same row is reused for different honors, so a caller runs Refresh first. Refresh undoes
 * whatever Done or ShowCollect last set, which the changed flag tracks, and then SetProgress, Done
 * or ShowCollect lays out the new state.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using WorldWarTwo;

public class UIHonorItem : MonoBehaviour
{
  [Header("Achievement - Reward")]
  public Text textAchReward;
  public Image rewardIcon;

  [Header("Achievement - Description")]
  public Text textAchName;
  public Text textAchDesc;

  [Header("Achievement - Progress")]
  public Transform stars;
  public Text textProgress;
  public Image fillProgress;

  [Header("Achievement - Collect")]
  public Button btnCollect;

  [Header("Achievement - Complete")]
  public GameObject textDone;

  Image[] star;
  private bool changed;

  public void SetStars(int current, int max)
  {
    // Save on GetComponentsInChildren
    if (star == null || star.Length == 0)
    {
      // Passing true also finds stars that are inactive, since an earlier call may have hidden
      // some; the result is cached for later calls.
      star = stars.GetComponentsInChildren<Image>(true);
    }

    for (int i = 0; i < star.Length; i++)
    {
      if (star[i].gameObject.activeSelf)
        star[i].gameObject.SetActive(false);
    }

    if (max > star.Length)
      max = star.Length;

    for (int i = 0; i < max; i++)
    {
      if (!star[i].gameObject.activeSelf)
        star[i].gameObject.SetActive(true);

      // Stars below current are yellow and the rest gray, so current 2 with max 5 gives stars 0
      // and 1 yellow and stars 2 to 4 gray; a max above the star count was clamped first.
      star[i].color = current > i ? Color.yellow : Color.gray;
    }
  }

  public void SetProgress(ulong current, ulong target)
  {
    textProgress.text = current.ToString("N0") + "/" + target.ToString("N0");
    // The fill is a plain ratio, e.g. 250 of 1,000 gives 0.25. The bar and text are switched back
    // on because Done and ShowCollect hide them and Refresh does not restore them.
    fillProgress.fillAmount = (float)current / target;
    if (!fillProgress.transform.parent.gameObject.activeSelf)
      fillProgress.transform.parent.gameObject.SetActive(true);

    if (!textProgress.gameObject.activeSelf)
      textProgress.gameObject.SetActive(true);
  }

  /// <summary>
  /// Undoes ShowCollect or Done only when one of them ran, since the item may be reused for a
  /// reward that is neither collectable nor done.
  /// </summary>
  public void Refresh()
  {
    if (!changed)
      return;

    changed = false;

    btnCollect.gameObject.SetActive(false);
    rewardIcon.gameObject.SetActive(true);
    textAchReward.gameObject.SetActive(true);
    textDone.SetActive(false);
  }

  public void Done()
  {
    changed = true;
    rewardIcon.gameObject.SetActive(false);
    textAchReward.gameObject.SetActive(false);
    fillProgress.transform.parent.gameObject.SetActive(false);
    textProgress.gameObject.SetActive(false);
    textDone.SetActive(true);
  }

  public void ShowCollect(string key)
  {
    changed = true;

    rewardIcon.gameObject.SetActive(true);
    textAchReward.gameObject.SetActive(true);
    fillProgress.transform.parent.gameObject.SetActive(false);
    textProgress.gameObject.SetActive(false);

    btnCollect.gameObject.SetActive(true);
    // Listeners are cleared first, or a reused row would collect for every key it has shown.
    btnCollect.onClick.RemoveAllListeners();
    btnCollect.onClick.AddListener(() =>
    {
      SoundManager.Instance.Play(SoundName.button_click);

      MyProfile.Instance.CollectHonorReward(key);
    });
  }
}
