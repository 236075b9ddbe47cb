using UnityEngine;

/// <summary>
/// The boss's life bar, beside the top bar in boss matches.
/// </summary>
public class BossLifeBar : MonoBehaviour {
}
