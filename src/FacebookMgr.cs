using UnityEngine;

/// <summary>
/// Sharing to the social network. The network is not part of the game: the shared link is kept in
/// sharedLink and written to the log.
/// </summary>
public class FacebookMgr : MonoBehaviour {
    public static FacebookMgr Instance;

    [SerializeField]
    private string link = Const.RateLinkAndroid;

    [HideInInspector]
    public string sharedLink;

    private void Awake() {
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public void ShareLink() {
        sharedLink = link;
        Debug.Log("share " + link);
    }
}
