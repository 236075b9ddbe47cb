using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Opens the popups by type; the open one's description can then be set.
/// </summary>
public class UIPopupManager : MonoBehaviour
{
    public static UIPopupManager Instance;

    // By PopupType; each with its description Text below it.
    [SerializeField] private GameObject[] popups;

    private GameObject current;

    void Awake()
    {
        Instance = this;
    }

    public UIPopupManager ShowPopup(PopupType type)
    {
        current = popups[(int)type];
        current.SetActive(true);
        return this;
    }

    public void SetTextDesc(string text)
    {
        current.GetComponentInChildren<Text>(true).text = text;
    }
}
