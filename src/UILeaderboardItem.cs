/*
 * One leaderboard row. Filling code sets its images and texts directly, while Highlight switches
 * on the private highlight and every disable switches it off.
 */
using UnityEngine;
using UnityEngine.UI;

public class UILeaderboardItem : MonoBehaviour
{
  [Header("Leaderboard Item - Images")]
  public Image imgScore;
  public Image imgFlag;
  public Image imgRank;
  public Image imgLeague;
  public Image onlineStatus;

  [Header("Leaderboard Item - Texts")]
  public Text textPlayerPos;
  public Text textPlayerName;
  public Text textPlayerScore;
  public Text textPlayerLeague;

  [Header("Leaderboard Item - Highlight")]
  [SerializeField]
  private GameObject highlight;

  /// <summary>
  /// Set at runtime, so both are hidden from the Inspector.
  /// </summary>
  [HideInInspector]
  public ItemType type;
  [HideInInspector]
  public string Id;

  /// <summary>
  /// Marks the player's own row.
  /// </summary>
  public void Highlight()
  {
    highlight.SetActive(true);
  }

  // A hidden row is reused for another player.
  void OnDisable()
  {
    highlight.SetActive(false);
  }
}
