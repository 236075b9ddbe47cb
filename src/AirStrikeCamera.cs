using UnityEngine;

/// <summary>
/// The camera that looks down on an air strike; off unless one is shown.
/// </summary>
public class AirStrikeCamera : MonoBehaviour {
    public static AirStrikeCamera Instance;

    public Camera cam;

    private void Awake() {
        Instance = this;
    }

    public void Disable() {
        cam.enabled = false;
    }
}
