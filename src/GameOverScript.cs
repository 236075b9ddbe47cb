using UnityEngine;

/// <summary>
/// Holds the screen shown when the player's vehicle is destroyed.
/// </summary>
public class GameOverScript : MonoBehaviour {
    public static GameOverScript Instance;

    public GameObject gameOverScreen;

    private void Awake() {
        Instance = this;
    }

    public void Hide() {
        gameOverScreen.SetActive(false);
    }
}
