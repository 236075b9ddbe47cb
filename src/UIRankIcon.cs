using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A rank's badge (rank is 0-based) with its number, and the XP when asked for.
/// </summary>
public class UIRankIcon : MonoBehaviour {
    [Header("Rank Icon")]
    [SerializeField]
    private Image icon;

    [SerializeField]
    private Text rankText;

    [SerializeField]
    private Text xpText;

    public void SetInfo(int rank, bool showXp, ulong xp) {
        icon.sprite = UISpriteManager.Instance.sprites.GetRank(rank);
        rankText.text = (rank + 1).ToString();
        xpText.gameObject.SetActive(showXp);
        xpText.text = Utils.GetFormattedNumber(xp);
    }
}
