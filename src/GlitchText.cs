using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A title text shown with a glitch effect (the effect is the renderer's part).
/// </summary>
[RequireComponent(typeof(Text))]
public class GlitchText : MonoBehaviour {
    public void ShowText(string text) {
        GetComponent<Text>().text = text;
        gameObject.SetActive(true);
    }
}
