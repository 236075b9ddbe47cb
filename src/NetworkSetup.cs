using UnityEngine;

/// <summary>
/// Kept from the login across scenes; holds why the last match was left, for the hangar to read.
/// </summary>
public class NetworkSetup : MonoBehaviour
{
    public static NetworkSetup Instance;

    public DisconectReason disconnectReason = DisconectReason.none;

    void Awake()
    {
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }
}
