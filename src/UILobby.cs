using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The main menu's preview of the chat: the last global and legion messages.
/// </summary>
public class UILobby : MonoBehaviour
{
    public static UILobby Instance;

    [SerializeField] private Text lastGlobal;
    [SerializeField] private Text lastLegion;

    void Awake()
    {
        Instance = this;
    }

    public void NewGlobalMessage(ChatFormat chat)
    {
        lastGlobal.text = chat.username + ": " + WWW.UnEscapeURL(chat.msg);
    }

    public void NewLegionMessage(ChatFormat chat)
    {
        lastLegion.text = chat.username + ": " + WWW.UnEscapeURL(chat.msg);
    }
}
