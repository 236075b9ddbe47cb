/*
 * Shows domination-mode capture progress. It subscribes to the match-entry event and activates
 * only for domination matches, binding one child image per map domination point. Then, each frame,
 * it eases each point's fill and colour and the overall team score bar toward their targets.
 */
using UnityEngine;
using UnityEngine.UI;

public class DominationFlags : MonoBehaviour {
    [Header("Domination Flags")]
    [SerializeField] Image barBackGround;
    [SerializeField] Image barFill;
    DominationPoint[] points;
    Image[] imgToFill;

    private void Awake() {
        NetworkManager.OnEnterMatch += OnEnterMatch;
        gameObject.SetActive(false);
    }

    private void OnDestroy() {
        NetworkManager.OnEnterMatch -= OnEnterMatch;
    }

    private void Update() {
        for (int i = 0; i < imgToFill.Length; i++) {
            // Fill eases toward |scoring| / captureTime, moving a fraction Time.deltaTime*5 of the
            // gap each frame; the sign of scoring only picks the team.
            imgToFill[i].fillAmount = Mathf.Lerp(imgToFill[i].fillAmount, Mathf.Abs(points[i].scoring / DominationManager.captureTime), Time.deltaTime * 5);
            // Positive scoring counts as blue, and zero or negative as red; the flag shows the
            // blue flag colour when that team is the local player's team.
            Team t = points[i].scoring > 0 ? Team.blue : Team.red;
            if (NetworkManager.team == t) {
                imgToFill[i].color = ColorManager.Instance.blueTeamFlag;
            } else {
                imgToFill[i].color = ColorManager.Instance.redTeamFlag;
            }
        }
        // Skipped while both scores are 0, which avoids dividing by zero; with blue 3 and red 1, a
        // blue player's bar targets 0.75.
        if (DominationManager.redScore + DominationManager.blueScore > 0) {
            if (NetworkManager.team == Team.blue) {
                barFill.fillAmount = Mathf.Lerp(barFill.fillAmount, (float)DominationManager.blueScore / (DominationManager.redScore + DominationManager.blueScore), Time.deltaTime * 5);
            } else {
                barFill.fillAmount = Mathf.Lerp(barFill.fillAmount, (float)DominationManager.redScore / (DominationManager.redScore + DominationManager.blueScore), Time.deltaTime * 5);
            }
        }
    }

    private void OnEnterMatch() {
        if (NetworkManager.matchType != MatchType.domination) {
            gameObject.SetActive(false);
            barBackGround.gameObject.SetActive(false);
            return;
        }
        gameObject.SetActive(true);
        barBackGround.gameObject.SetActive(true);
        barBackGround.color = ColorManager.Instance.redTeamFlag;
        barFill.color = ColorManager.Instance.blueTeamFlag;

        points = MapSettings.Instance.dominationPoints;
        imgToFill = new Image[MapSettings.Instance.dominationPoints.Length];
        for (int i = 0; i < imgToFill.Length; i++) {
            imgToFill[i] = transform.GetChild(i).GetChild(0).GetComponent<Image>();
        }
        if (imgToFill.Length < transform.childCount) {
            for (int i = imgToFill.Length; i < transform.childCount; i++) {
                transform.GetChild(i).gameObject.SetActive(false);
            }
        }
    }
}
