/*
 * Shows the in-game task list. Setup builds one item per active task and records alphas, and Show
 * refreshes texts, checkmarks and the completed count. Show can also start a fade that hides the
 * list after five seconds, and ResetAlpha restores alphas so the next Show is fully visible.
 * Nothing is shown while the game-over screen is up.
 */
using System.Collections;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class GUIInGameTask : MonoBehaviour {
    [SerializeField] Text title;
    [SerializeField] Text taskCount;
    [SerializeField] Transform grid;
    [SerializeField] GUIInGameTaskItem popup;
    [SerializeField] GameObject taskItemPrefab;
    GUIInGameTaskItem[] items;
    float[] originalAlpha;
    Graphic[] toFade;
    bool fading;

    internal static GUIInGameTask Instance;

    private void Awake() {
        Instance = this;
        grid.gameObject.SetActive(false);
    }

    internal void Setup() {
        switch (InGameTask.Instance.rewardType) {
            case RewardType.Tech:
                // Only Tech rewards set the title; the other reward types leave it unchanged.
                title.text = string.Format(LocalizationManager.GetTermTranslation("InGameTask/Title"), LocalizationManager.GetTermTranslation("Tech/" + (Tech)InGameTask.Instance.rewardId + "_short")).ToUpper();
                break;
            case RewardType.Decal:
                break;
            case RewardType.Pattern:
                break;
        }

        items = new GUIInGameTaskItem[InGameTask.Instance.activeTask.Length];
        for (int i = 0; i < InGameTask.Instance.activeTask.Length; i++) {
            items[i] = Instantiate(taskItemPrefab, grid, false).GetComponent<GUIInGameTaskItem>();
        }

        // The snapshot is taken after the items are created so their graphics fade too; graphics
        // added later are not tracked.
        toFade = grid.GetComponentsInChildren<Graphic>(true);
        originalAlpha = new float[toFade.Length];
        for (int i = 0; i < toFade.Length; i++) {
            originalAlpha[i] = toFade[i].color.a;
        }
        Show(true);

        SoundManager.Instance.Play(SoundName.inGameTaskAppear);        
    }

    internal void Show(bool fadeOut = false) {
        // Before Setup, items is null, so Show just returns; the game-over check also hides a list
        // that is still visible.
        if (items == null || items.Length == 0 || GameOverScript.Instance.gameOverScreen.activeSelf) {
            if (GameOverScript.Instance.gameOverScreen.activeSelf && grid.gameObject.activeSelf) {
                grid.gameObject.SetActive(false);
            }
            return;
        }

        for (int i = 0; i < InGameTask.Instance.activeTask.Length; i++) {
            items[i].txt.text = string.Format(LocalizationManager.GetTermTranslation("InGameTask/" + InGameTask.Instance.activeTask[i].type), InGameTask.Instance.activeTask[i].count + "/" + InGameTask.Instance.activeTask[i].target);
            if (items[i].checkBoxTicket.activeSelf != InGameTask.Instance.activeTask[i].Completed) {
                items[i].checkBoxTicket.SetActive(InGameTask.Instance.activeTask[i].Completed);
            }
        }
        taskCount.text = InGameTask.Instance.GetCompletedCount() + "/" + InGameTask.Instance.activeTask.Length;

        // A new Show cancels a running fade and restores full alpha, so repeated updates keep the
        // list on screen and restart the timer when fadeOut is set.
        if (fading) {
            StopAllCoroutines();
            ResetAlpha();
        }
        if (!grid.gameObject.activeSelf) {
            grid.gameObject.SetActive(true);
        }

        if (fadeOut) {
            StartCoroutine(FadeOut());
        }
    }

    internal void ShowPopup(InGameTask.Task t) {
        SoundManager.Instance.Play(SoundName.inGameTaskComplete);
        Show(true);
    }

    internal void Hide() {
        if (grid.gameObject.activeSelf) {
            grid.gameObject.SetActive(false);
        }
    }

    IEnumerator FadeOut() {
        fading = true;
        // The list stays for 5 seconds, then fades to zero over about one second before hiding.
        yield return new WaitForSeconds(5);
        float time = Time.time;
        float progress = 0;
        while (progress < 1) {
            // progress is elapsed seconds, so the fade lasts one second; Lerp clamps values past
            // 1.
            progress = Time.time - time;
            for (int i = 0; i < toFade.Length; i++) {
                Color c = toFade[i].color;
                c.a = Mathf.Lerp(originalAlpha[i], 0, progress);
                toFade[i].color = c;
            }
            yield return null;
        }
        Hide();
        // Alpha is reset after hiding so the grid is visible the next time it is activated.
        ResetAlpha();
        fading = false;
    }

    void ResetAlpha() {
        Color c;
        for (int i = 0; i < toFade.Length; i++) {
            c = toFade[i].color;
            c.a = originalAlpha[i];
            toFade[i].color = c;
        }
    }
}
