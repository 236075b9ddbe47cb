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

    // The environment (a squad's drones, the volcano) is named by its weapon, as the match feed names it.
    public void Show(byte weapon) {
        killerName.text = KillMessage.lastKiller == Const.EnviromentPhotonId ? GamePool.SuperWeaponName((WeaponType)weapon) : NetworkRoomManager.GetPlayer(KillMessage.lastKiller).name;
        result.text = NetworkRoomManager.Instance ? NetworkRoomManager.Instance.GetGameOverResult(KillMessage.lastKiller) : string.Empty;
        gameOverScreen.SetActive(true);
    }

    public void Hide() {
        gameOverScreen.SetActive(false);
    }
}
