/*
 * Keeps a running score and animates each addition. Add shows a floating signed amount at center,
 * and 1.5 s later Lerp lets Update shrink it toward the parent origin. Once it is small enough it
 * hides; if a total text exists, Update then counts the shown total up at 400 per second until it
 * reaches count, and disables the component.
 */
using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

public class ScoreCounterBase : MonoBehaviour {
    [Header("ScoreCounter - Base")]
    protected ObscuredInt count = 0;

    [SerializeField]
    private Text totalTxt;

    [SerializeField]
    private Text addedTxt;

    [SerializeField]
    private Transform center;

    protected bool useExtra = false;
    /// <summary>
    /// Shown before the counted total, as extraCount(+total), when useExtra is set.
    /// </summary>
    protected long extraCount = -1;

    /// <summary>
    /// Amount still shown in the floating text; a new Add before it shrinks away adds onto it, so
    /// Add(10) then Add(5) shows +15.
    /// </summary>
    private int lastAdded = 0;

    private float totalShowed = 0f;

    private bool lerp;
    private bool lerpFinished;

    private void Update() {
        if (lerpFinished && totalTxt) {
            // The total only counts upward; if count is below the shown value, it snaps straight
            // to count.
            if (totalShowed < count) {
                totalShowed += Time.deltaTime * 400f;
                ShowTotal();
            } else {
                totalShowed = count;
                ShowTotal();
                lerp = false;
                lerpFinished = false;
                enabled = false;
            }
        }
        if (lerp) {
            addedTxt.transform.localPosition = Vector3.Slerp(addedTxt.transform.localPosition, Vector3.zero, Time.deltaTime * 4f);
            addedTxt.transform.localScale = Vector3.Lerp(addedTxt.transform.localScale, new Vector3(0.2f, 0.2f, 0.2f), Time.deltaTime * 4f);
            // Scale starts at one per axis and moves toward 0.2, so the squared length drops under
            // 0.2 when each axis is about 0.26.
            if (addedTxt.transform.localScale.sqrMagnitude < 0.2f) {
                addedTxt.gameObject.SetActive(false);
                lerp = false;
                if (totalTxt) {
                    lerpFinished = true;
                    
                }
                lastAdded = 0;
            }
        }
    }

    protected virtual void Awake () {
        count = 0;
        totalShowed = count;
        ShowTotal();
	}

    internal virtual void Add(ObscuredInt c, bool onlyVisual = false) {
        // onlyVisual shows c without changing count or stacking it onto lastAdded.
        if (!onlyVisual) {
            count = (int)count + (int)c;
            if (lastAdded != 0)
            {
                c = (int)c + lastAdded;
            }
        }
        addedTxt.text = c.ToString("+0;-#");
        addedTxt.gameObject.SetActive(true);
        addedTxt.transform.position = center.position;
        addedTxt.transform.localScale = Vector3.one;
        // Restarts the 1.5 s wait, so the floating text stays up while additions keep arriving.
        if (IsInvoking("Lerp")) {
            CancelInvoke("Lerp");
        }
        Invoke("Lerp", 1.5f);
        lastAdded = c;
        lerp = false;
        lerpFinished = false;
        enabled = true;
    }

    private void Lerp() {
        lerp = true;
    }

    private void ShowTotal() {
        if (!totalTxt) {
            return;
        }
        if (useExtra) {
            totalTxt.text = extraCount.ToString("N0") + "(+" + totalShowed.ToString("N0") + ")";
        } else {
            totalTxt.text = totalShowed.ToString("N0");
        }
    }
}
