using UnityEngine;

/// <summary>
/// The join button of a legion match invite, with the match it leads to. The creator's heartbeats
/// keep creationTimeStamp fresh; an invite that has had none for expireAfter seconds is removed.
/// </summary>
public class UILegionMatchButton : MonoBehaviour
{
    [HideInInspector] public string roomId;
    [HideInInspector] public string creator;
    [HideInInspector] public string map;
    [HideInInspector] public CloudRegionCode region;
    [HideInInspector] public MapType mode;
    [HideInInspector] public MatchType matchType;
    [HideInInspector] public int eventId;
    // Server time in ms.
    [HideInInspector] public ulong creationTimeStamp;

    [SerializeField] private GameObject button;
    [SerializeField] private float expireAfter = 30f;

    public void SetActiveButton(bool active)
    {
        button.SetActive(active);
    }

    // The join button: follows the creator into the match, as the network manager's follower path
    // reads it, and loads the map.
    public void Join()
    {
        NetworkManager.leader = creator;
        NetworkManager.isFollowing = true;
        NetworkManager.region = region;
        NetworkManager.mapName = map;
        NetworkManager.mapType = mode;
        NetworkManager.matchType = matchType;
        NetworkManager.eventId = eventId;
        LoaderScreen.Instance.LoadScene(map, true);
    }

    void Update()
    {
        if (creationTimeStamp + (ulong)(expireAfter * 1000) < MyProfile.Instance.playfabTimestamp)
        {
            UIChat.Instance.ExpiredLegionMatch(new ChatFormat() { id = roomId });
        }
    }
}
