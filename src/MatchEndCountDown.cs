using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The big countdown of a match's last seconds.
/// </summary>
public class MatchEndCountDown : MonoBehaviour {
    [SerializeField]
    private Text count;

    public void SetTime(int seconds) {
        count.text = seconds.ToString();
    }
}
