using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Kept from the login across scenes: restarts the game from its first scene and shows server
/// errors.
/// </summary>
public class ConnectionStatus : MonoBehaviour
{
    public static ConnectionStatus Instance;

    void Awake()
    {
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public void Restart()
    {
        SceneManager.LoadScene(0);
    }

    public void ShowDebugPopup(string message)
    {
        Debug.Log(message);
    }
}
