using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the pushed rewards one at a time, in order; it closes itself when none is left.
/// </summary>
public class UIRewardPopup : MonoBehaviour
{
    private class Reward
    {
        public RewardType type;
        public string text;
    }

    private static Queue<Reward> rewards = new Queue<Reward>();

    [SerializeField] private Image icon;
    [SerializeField] private Text text;
    // By RewardType.
    [SerializeField] private Sprite[] icons;

    public static void Push(RewardType type, string text)
    {
        rewards.Enqueue(new Reward() { type = type, text = text });
    }

    void OnEnable()
    {
        ShowNext();
    }

    // Also the popup's continue button.
    public void ShowNext()
    {
        if (rewards.Count == 0)
        {
            gameObject.SetActive(false);
            return;
        }

        Reward reward = rewards.Dequeue();
        icon.sprite = icons[(int)reward.type];
        text.text = reward.text;
    }
}
