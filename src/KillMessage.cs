using UnityEngine;

/// <summary>
/// The kill message of the HUD. lastKiller is the id of whoever last destroyed the player.
/// </summary>
public class KillMessage : MonoBehaviour {
    public static KillMessage Instance;

    public static int lastKiller;

    private void Awake() {
        Instance = this;
    }
}
