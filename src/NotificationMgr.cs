using UnityEngine;

/// <summary>
/// Local notifications (an upgrade is done). The device's notifications are not part of the
/// game: asking for permission, once or again when forced, is only written to the log.
/// </summary>
public class NotificationMgr : MonoBehaviour
{
    public static NotificationMgr Instance;

    void Awake()
    {
        Instance = this;
    }

    public void AskPermission(bool force)
    {
        if (PlayerPrefs.GetInt("notificationsAsked") == 1 && !force)
        {
            return;
        }

        PlayerPrefs.SetInt("notificationsAsked", 1);
        Debug.Log("Notifications: permission asked");
    }
}
