/*
 * Holds a tech button's UI parts; the call-to-action object is hidden on Awake and whenever the
 * button is disabled, and Disable resets the image to the normal colour.
 */
using UnityEngine;
using UnityEngine.UI;

public class TechBtn : MonoBehaviour {
    [Header("Tech Btn")]
    public Text count;

    public Image icon;

    public Button btn;

    public CoolDownBar coolDown;

    public Image img;

    public GameObject cta;

    private void Awake() {
        if (cta.activeSelf) {
            cta.SetActive(false);
        }
    }

    private void OnDisable() {
        if (cta.activeSelf) {
            cta.SetActive(false);
        }
    }

    public void Disable() {
        img.color = ColorManager.Instance.normal;
    }
}
