using UnityEngine;

/// <summary>
/// The match HUD's canvas: the screens and buttons that the match flow and the weapons switch.
/// </summary>
public class CanvasScript : MonoBehaviour {
    public static CanvasScript Instance;

    public MatchOverScreen matchOverScreen;

    public GameObject hurryButton;

    public GameObject tapOnScreen;

    private void Awake() {
        Instance = this;
    }
}
