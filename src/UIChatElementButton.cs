using UnityEngine;

/// <summary>
/// Keeps the message that a chat line shows.
/// </summary>
public class UIChatElementButton : MonoBehaviour
{
    [HideInInspector]
    public ChatFormat info;
}
