using System.Collections;
using UnityEngine;

/// <summary>
/// The overlay shown when the clock runs out: it covers the screen (overlayComplete), holds, then
/// hides itself.
/// </summary>
public class MatchOverScreen : MonoBehaviour {
    [SerializeField]
    private float coverTime = 1f;

    [SerializeField]
    private float holdTime = 1.5f;

    [HideInInspector]
    public bool overlayComplete;

    private void OnEnable() {
        overlayComplete = false;
        StartCoroutine(Play());
    }

    private IEnumerator Play() {
        yield return new WaitForSeconds(coverTime);
        overlayComplete = true;
        yield return new WaitForSeconds(holdTime);
        gameObject.SetActive(false);
    }
}
