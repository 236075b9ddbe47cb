using UnityEngine;

/// <summary>
/// The pooled rows of one leaderboard, built under this grid on first use.
/// </summary>
public class UILeaderboardPresenter : MonoBehaviour
{
  // As many as UILeaderboard lists.
  const int maxItems = 100;

  [SerializeField]
  private GameObject item;

  public UILeaderboardItem[] items = new UILeaderboardItem[0];

  public void PreAwake()
  {
    items = new UILeaderboardItem[maxItems];
    for (int i = 0; i < maxItems; i++)
    {
      items[i] = Instantiate(item, transform).GetComponent<UILeaderboardItem>();
    }
  }
}
