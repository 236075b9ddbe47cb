/*
 * Asks the server through MyProfile.Call for up to 100 legions. When the JSON answer arrives, it
 * fills the presenter's rows with rank, name, formatted xp and flag, and highlights the player's
 * own legion.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The legion tab of the leaderboard: legions ranked by their points.
/// </summary>
public class UILegion : MonoBehaviour
{
  public static UILegion Instance;

  [SerializeField]
  private UILeaderboardPresenter presenter;

  void Awake()
  {
    Instance = this;
  }

  public void GetLeaderBoard()
  {
    MyProfile.Instance.Call("getLegionLeaderboard", new Dictionary<string, string>() { { "results", "100" } }, json =>
    {
      LeaderboardUser[] legions = JsonUtility.FromJson<LegionLeaderBoard>(json).legionLeaderboard;

      // PreAwake runs only when the presenter has no items yet, before the rows are read.
      if (presenter.items.Length == 0)
        presenter.PreAwake();

      for (int i = 0; i < presenter.items.Length; i++)
      {
        UILeaderboardItem item = presenter.items[i];
        // Rows beyond the list are hidden; for example, 100 rows and 3 legions show rows 0 to 2.
        item.gameObject.SetActive(i < legions.Length);
        if (i >= legions.Length)
          continue;

        // The rank is 1-based and follows the order the server returned.
        item.textPlayerPos.text = (i + 1).ToString();
        item.textPlayerName.text = legions[i].name;
        item.textPlayerScore.text = Utils.GetFormattedNumber(legions[i].xp);
        item.imgFlag.sprite = FlagsManager.Instance.GetFlag(legions[i].country);
        if (legions[i].id == MyProfile.Instance.profile.legionId)
          item.Highlight();
      }
    });
  }
}
