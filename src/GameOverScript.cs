using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds the screen shown when the player's vehicle is destroyed: who destroyed it, and the score
/// between the two.
/// </summary>
public class GameOverScript : MonoBehaviour {
    public static GameOverScript Instance;

    public GameObject gameOverScreen;

    public Text killerName;

    public Text result;

    private void Awake() {
        Instance = this;
    }

    public void Show() {
        killerName.text = NetworkRoomManager.GetPlayer(KillMessage.lastKiller).name;
        result.text = NetworkRoomManager.Instance ? NetworkRoomManager.Instance.GetGameOverResult(KillMessage.lastKiller) : string.Empty;
        gameOverScreen.SetActive(true);
    }

    public void Hide() {
        gameOverScreen.SetActive(false);
    }
}
