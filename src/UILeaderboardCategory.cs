/*
 * A tab button for one leaderboard category: clicking switches UILeaderboard's visible screen,
 * then loads or redraws that category's list.
 */
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.UI;
using WorldWarTwo;
using DG.Tweening;

public class UILeaderboardCategory : UIBaseCategory
{
  [SerializeField]
  private LeaderboardCategory category;

  public void OnClickCategory()
  {
    // Show
    UILeaderboard.Instance.ShowScreen((int)category);

    // Update Values
    UILeaderboard.Instance.ShowLeaderboard((int)category);
  }
}
