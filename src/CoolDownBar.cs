/*
 * Drives a UI Image's fill from 0 to 1 over a cooldown period. StartCoolDown tints the image and
 * records the start time, and Update advances the fill each frame. When the time is up, Update
 * restores white, plays the recharge sound and clears coolingDown.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class CoolDownBar : MonoBehaviour {
    [HideInInspector]
    public bool coolingDown = false;
    float startTime, delta, time;
    Image img;

    private void Awake() {
        img = GetComponent<Image>();
    }

    private void Update() {
        if (coolingDown) {
            delta = Time.time - startTime;
            // Fill is elapsed time over duration, so with a duration of 2 and 0.5 s elapsed the
            // fill is 0.25.
            img.fillAmount = delta / time;
            if (delta >= time) {
                img.color = Color.white;
                SoundManager.Instance.Play(SoundName.weaponFullRecharge);
                img.fillAmount = 1;
                coolingDown = false;
            }
        }
    }
    public void StartCoolDown(float ti) {
        if (!gameObject.activeInHierarchy) {
            return;
        }
        img.color = ColorManager.Instance.indicatorDisabled;
        startTime = Time.time;
        delta = 0;
        coolingDown = true;
        time = ti;
    }
    public void StopCoolDown() {
        img.color = Color.white;
        img.fillAmount = 1;
        coolingDown = false;
    }
    public void SetFill(float fill) {
        if (!gameObject.activeInHierarchy) {
            return;
        }
        coolingDown = false;
        img.color = ColorManager.Instance.indicatorDisabled;
        img.fillAmount = fill;
    }
}
