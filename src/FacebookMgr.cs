using UnityEngine;

/// <summary>
/// Sharing to the social network. The network is not part of the game: the shared link is written
/// to the log.
/// </summary>
public class FacebookMgr : MonoBehaviour {
    public static FacebookMgr Instance;

    private void Awake() {
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public void ShareLink() {
        Debug.Log("share " + Const.RateLinkAndroid);
    }
}
