using PlayFab;
using PlayFab.ClientModels;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using WorldWarTwo;

/// <summary>
/// Achievement list: fills the pooled child items with collectable rewards first, then locked or
/// finished ones.
/// </summary>
public class UIHonor : MonoBehaviour
{

  private UIHonorItem[] items;

  private ScrollRect scrollRect;
  private int gridId;
  public static UIHonor Instance;

  /// <summary>
  /// Reloaded on every enable so rewards added since the last visit appear.
  /// </summary>
  private Dictionary<string, List<HonorItem>> honorCache;

  void Awake()
  {
    items = GetComponentsInChildren<UIHonorItem>();
    scrollRect = GetComponent<ScrollRect>();
    Instance = this;
    honorCache = TitleData.honor;
  }

  void OnEnable()
  {
    honorCache = TitleData.honor;
    UpdateItems();
    DragMouseOrbit.Instance.CanDrag = false;
  }

  void OnDisable()
  {
    DragMouseOrbit.Instance.CanDrag = true;
  }

  /// <summary>
  /// Returns the honor points for all honor items in cache
  /// </summary>
  /// <returns>The full sum of honor points.</returns>
  /// <param name="collectable">If true, it will fill in rewards that can be collected. 
  ///                           If false, it will fill in rewards that are locked or have already been awarded.</param>
  private int FillInHonor(bool collectable)
  {
    int honorPoints = 0;
    // gridId carries over between the two passes, so the second pass continues after the
    // collectable items.
    foreach (var honor in honorCache)
    {
      if (gridId >= items.Length)
        break;
      int honorIdPassed = 0;
      bool found = MyProfile.Instance.profile.HasHonorReward(honor.Key, out honorIdPassed);
      // Required to show title obtained, otherwise scroll rect wont refresh
      if (found)
        scrollRect.content.localPosition = Vector3.zero;

      if ((collectable && found) || (!collectable && !found))
      {
        // Without a collectable reward, the index of the next tier is taken from TitleData; an
        // index at or past the tier count means every tier is done.
        int rewardId = TitleData.GetHonorItemLevel(honor.Key);
        if (found)
          rewardId = honorIdPassed;

        // An item hidden on an earlier visit, when the list was shorter, shows again.
        items[gridId].gameObject.SetActive(true);
        items[gridId].Refresh();
        items[gridId].textAchName.GetComponent<I2.Loc.Localize>().Term = "Honor/" + honor.Key + " title";
        string aux = I2.Loc.LocalizationManager.GetTermTranslation("Honor/" + honor.Key + " desc");

        string target = string.Empty;
        if (rewardId < honor.Value.Count)
        {          
          // Show rank instead of target for rank tab
          target = (honor.Key == "mas") ? I2.Loc.LocalizationManager.GetTermTranslation("Rank/Rank" + (honor.Value[rewardId].target - 1).ToString("00")) : honor.Value[rewardId].target.ToString("N0");
          items[gridId].textAchDesc.text = string.Format(aux, target);

          if (honor.Value[rewardId].mn > 0)
          {
            items[gridId].textAchReward.text = "x " + honor.Value[rewardId].mn.ToString("N0");
            items[gridId].rewardIcon.sprite = UISpriteManager.Instance.sprites.mn;
          }
          else if (honor.Value[rewardId].dm > 0)
          {
            items[gridId].textAchReward.text = "x " + honor.Value[rewardId].dm.ToString("N0");
            items[gridId].rewardIcon.sprite = UISpriteManager.Instance.sprites.dm;
          }

          items[gridId].SetProgress(MyProfile.Instance.profile.honorItems[honor.Key], honor.Value[rewardId].target);
        }
        else
        {
          target = (honor.Key == "mas") ? I2.Loc.LocalizationManager.GetTermTranslation("Rank/Rank" + (honor.Value[honor.Value.Count - 1].target - 1).ToString("00")) : honor.Value[honor.Value.Count - 1].target.ToString("N0");
          items[gridId].textAchDesc.text = string.Format(aux, target);
          items[gridId].Done();
        }

        if (found)
          items[gridId].ShowCollect(honor.Key);

        items[gridId].SetStars(rewardId, honor.Value.Count);
        for (int y = 0; y < honor.Value.Count; y++)
        {
          honorPoints += honor.Value[y].points;
        }
        gridId++;
        // Stops once the pooled items run out; any further honors are not shown.
        if (gridId >= items.Length)
          break;
      }
    }

    return honorPoints;
  }

  public void UpdateItems()
  {
    int honorPoints = 0;
    gridId = 0;
    honorPoints += FillInHonor(true);
    honorPoints += FillInHonor(false);

    // Hides the pooled items beyond the number of honor entries.
    for (int i = honorCache.Count; i < items.Length; i++)
    {
      items[i].gameObject.SetActive(false);
    }
  }
}
