using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A medal (a division's or a rank's): its sprite and two lines of text.
/// </summary>
public class UIMedalItem : MonoBehaviour
{
  [Header("Medal")]
  [SerializeField]
  private Image medal;
  [SerializeField]
  private Text title;
  [SerializeField]
  private Text description;

  /// <summary>
  /// A locked medal is grayed; id, the medal's index in its list, is not shown.
  /// </summary>
  public void SetInfo(Sprite sprite, string titleText, string descriptionText, int id, bool locked)
  {
    medal.sprite = sprite;
    medal.color = locked ? Color.gray : Color.white;
    title.text = titleText;
    description.text = descriptionText;
  }
}
