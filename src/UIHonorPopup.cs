/*
 * Shows earned honor rewards one at a time from a static stack that any code can fill through
 * Push, even before the popup exists. Enabling the popup pops the most recently pushed entry and
 * fills its title, description, points, stars and reward from TitleData.honor. When the stack is
 * empty the popup deactivates itself instead. Collecting sends the key and level to MyProfile and
 * closes the popup, so any remaining entries show the next time it is enabled.
 */
using PlayFab.ClientModels;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using WorldWarTwo;

[Serializable]
public class HonorInfo
{
  public int id;
  public string key;
}

public class UIHonorPopup : MonoBehaviour
{
  public static Stack<HonorInfo> stack = new Stack<HonorInfo>();
  public static UIHonorPopup Instance = null;

  [Header("Honor Popup")]
  [SerializeField]
  private Text title;
  [SerializeField]
  private Text description;
  [SerializeField]
  private Image rewardIcon;
  [SerializeField]
  private Text rewardText;
  [SerializeField]
  private Text pointsText;
  [SerializeField]
  private Transform stars;
  [SerializeField]
  private Button collectBtn;

  private void Awake()
  {
    Instance = this;
  }

  private void OnEnable()
  {
    ShowNext();
  }

  private void Update()
  {
    
  }

  public void ShowNext()
  {
    if (stack.Count == 0)
    {
      gameObject.SetActive(false);
      return;
    }

    HonorInfo inf = stack.Pop();

    string aux = I2.Loc.LocalizationManager.GetTermTranslation("Honor/" + inf.key + " desc");
    
    description.text = string.Format(aux, TitleData.honor[inf.key][inf.id].target);

    title.text = I2.Loc.LocalizationManager.GetTermTranslation("Honor/" + inf.key + " title");
    pointsText.text = I2.Loc.LocalizationManager.GetTermTranslation("POINTS:") + " " + TitleData.honor[inf.key][inf.id].points;
    SetStars(inf.id, TitleData.honor[inf.key].Count);
    // When a level grants both, money is shown and diamonds are not.
    if (TitleData.honor[inf.key][inf.id].mn > 0)
    {
      rewardIcon.gameObject.SetActive(true);
      rewardText.gameObject.SetActive(true);

      rewardIcon.sprite = UISpriteManager.Instance.sprites.mn;
      rewardText.text = TitleData.honor[inf.key][inf.id].mn.ToString("N0");
    }
    else if (TitleData.honor[inf.key][inf.id].dm > 0)
    {
      rewardIcon.gameObject.SetActive(true);
      rewardText.gameObject.SetActive(true);

      rewardIcon.sprite = UISpriteManager.Instance.sprites.dm;
      rewardText.text = TitleData.honor[inf.key][inf.id].dm.ToString("N0");
    }

    collectBtn.onClick.RemoveAllListeners();
    collectBtn.onClick.AddListener(() =>
    {
      SoundManager.Instance.Play(SoundName.button_click);

      MyProfile.Instance.CollectHonorReward(inf.key, inf.id);

      gameObject.SetActive(false);
    });
  }

  public static void Push(string key, int id)
  {
    stack.Push(new HonorInfo { key = key, id = id });
  }

  private void OnDisable()
  {
    // Runs however the popup closes, whether by collecting or because the stack ran empty.
    if (MyProfile.Instance.queueActionIsActive)
      MyProfile.Instance.queueActionIsActive = false;
  }

  private void SetStars(int current, int max)
  {
    // End stop, don't show more stars than there is available
    if (max > stars.childCount)
      max = stars.childCount;

    for (int i = 0; i < max; i++)
    {
      stars.GetChild(i).gameObject.SetActive(true);
      // Star i's inner child shows when current >= i, so level id 1 out of 3 lights stars 0 and 1
      // and leaves star 2 dark; stars past max are hidden below.
      stars.GetChild(i).GetChild(0).gameObject.SetActive(current >= i);
    }

    // End stop, already shown
    if (max >= stars.childCount)
      return;

    for (int i = max; i < stars.childCount; i++)
    {
      stars.GetChild(i).gameObject.SetActive(false);
    }
  }
}
