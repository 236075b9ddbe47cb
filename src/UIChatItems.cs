using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The sender's flag, rank badge and the message's local time on a chat line.
/// </summary>
public class UIChatItems : MonoBehaviour
{
    [SerializeField] private Image flag;
    [SerializeField] private Image rank;
    [SerializeField] private Text time;

    public void SetItemInfo(Sprite flagSprite, ulong timestamp)
    {
        flag.sprite = flagSprite;
        rank.gameObject.SetActive(false);
        SetTime(timestamp);
    }

    public void SetItemInfo(Sprite flagSprite, Sprite rankSprite, ulong timestamp)
    {
        flag.sprite = flagSprite;
        rank.sprite = rankSprite;
        rank.gameObject.SetActive(true);
        SetTime(timestamp);
    }

    // timestamp is in ms since 1970 (UTC).
    private void SetTime(ulong timestamp)
    {
        time.text = DateTimeOffset.FromUnixTimeMilliseconds((long)timestamp).LocalDateTime.ToString("HH:mm");
    }
}
