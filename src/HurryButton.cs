using UnityEngine;

/// <summary>
/// Shown at the end of a match: pressing it skips the wait before the results (hurryUp).
/// </summary>
public class HurryButton : MonoBehaviour {
    public static HurryButton Instance;

    public static bool hurryUp;

    private void Awake() {
        Instance = this;
    }

    public void HurryReset() {
        hurryUp = false;
    }

    public void OnClickHurry() {
        hurryUp = true;
    }
}
