using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Kept across scenes: covers the screen while a scene loads. For a match it stays until the
/// player's own vehicle is in (playerLoaded).
/// </summary>
public class LoaderScreen : MonoBehaviour
{
    public static LoaderScreen Instance;

    [HideInInspector]
    public bool playerLoaded;

    private bool waitForPlayer;

    void Awake()
    {
        Instance = this;
        DontDestroyOnLoad(gameObject);
        gameObject.SetActive(false);
    }

    void Update()
    {
        if (!waitForPlayer || playerLoaded)
            gameObject.SetActive(false);
    }

    public void LoadScene(int index)
    {
        Show(false);
        SceneManager.LoadScene(index);
    }

    public void LoadScene(string scene, bool waitForPlayer)
    {
        Show(waitForPlayer);
        SceneManager.LoadScene(scene);
    }

    private void Show(bool wait)
    {
        waitForPlayer = wait;
        playerLoaded = false;
        gameObject.SetActive(true);
    }
}
