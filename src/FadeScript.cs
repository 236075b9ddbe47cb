/*
 * Fades every Graphic under this object, inactive ones included, between zero alpha and the alpha
 * each had at Awake. Fade runs one coroutine at a time, stopping any earlier one, while ShowForce
 * jumps straight to the end state.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class FadeScript : MonoBehaviour {
    private Graphic[] grap;
    private float[] ori;
    [Header("Fade Script")]
    public bool disableOnOut = true;

    protected virtual void Awake() {
        grap = GetComponentsInChildren<Graphic>(true);
        ori = new float[grap.Length];
        for (int i = 0; i < grap.Length; i++) {
            // Alphas are recorded only here, so later edits to a graphic's alpha do not change the
            // value it fades back to.
            ori[i] = grap[i].color.a;
        }
    }

    IEnumerator Fad(bool fadeIn, float speed) {
        float startTime = Time.time;
        float start = 0, end = 1, progress = 0;
        if (!fadeIn) {
            start = 1;
            end = 0;
        }
        Color c;
        for (int i = 0; i < grap.Length; i++) {
            c = grap[i].color;
            if (!fadeIn) {
                c.a = ori[i];
            } else {
                c.a = start;
            }
            grap[i].color = c;
        }
        while (true) {
            // At the default speed of 4, the fade completes after 0.25 s; Lerp clamps progress
            // above 1.
            progress = (Time.time - startTime) * speed;
            for (int i = 0; i < grap.Length; i++) {
                c = grap[i].color;
                if (fadeIn) {
                    end = ori[i];
                } else {
                    start = ori[i];
                }
                c.a = Mathf.Lerp(start, end, progress);
                grap[i].color = c;
            }
            if (progress >= 1) {
                // Only fade-outs deactivate the object, and only when disableOnOut is set.
                if (!fadeIn && disableOnOut) {
                    gameObject.SetActive(false);
                }
                break;
            }
            yield return null;
        }
    }
    public void Fade(bool fadeIn, float speed = 4) {
        // Coroutines cannot run on an inactive object, so on an inactive object this call does
        // nothing.
        if (gameObject.activeSelf) {
            StopAllCoroutines();
            StartCoroutine(Fad(fadeIn, speed));
        }
    }

    /// <summary>
    /// Sets alpha at once without animation, stopping any running fade.
    /// </summary>
    public void ShowForce(bool fadeIn) {
        if (gameObject.activeSelf) {
            StopAllCoroutines();
        }
        Color c;
        for (int i = 0; i < grap.Length; i++) {
            c = grap[i].color;
            if (fadeIn) {
                c.a = ori[i];
            } else {
                c.a = 0;
            }
            grap[i].color = c;
        }
    }
}
