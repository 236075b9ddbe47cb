/*
 * Drives the in-match top bar: the leave-game menu, leaderboard toggling, connection-quality
 * colour, match timer and countdown, control-mode label and match-type title. Awake sets the
 * static Instance and wires the buttons, and tutorial matches hide the home and leaderboard
 * buttons and the control-mode panel. Escape and the home button toggle the menu. Opening the menu
 * hides the leaderboard through Hide, which does nothing once the match is over.
 */
using System;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class TopBar : MonoBehaviour {
    [Header("Top Bar")]
    [SerializeField]
    private Button leaderBtn;

    [SerializeField]
    private Image quality;

    [SerializeField]
    private GameObject menu;

    [SerializeField]
    private Button yesBtn;

    [SerializeField]
    private Button noBtn;

    [SerializeField]
    private Button homeBtn;

    [SerializeField]
    private MatchEndCountDown matchEndCountDown;

    [HideInInspector]
    public BossLifeBar bossLifeBar;

    [SerializeField]
    internal Text controlModeText;

    public Text matchTimer;
    public GlitchText matchTypeTitle;
    public Text matchTypeDesc;

    private TimeSpan timeSpan;

    private int secondsCache;

    /// <summary>
    /// Reused for every timer string and cleared after each use, so SetTime needs no new builder
    /// per call.
    /// </summary>
    private System.Text.StringBuilder matchTimerSb = new System.Text.StringBuilder(50);

    public static TopBar Instance = null;

    private void Awake() {
        Instance = this;
        bossLifeBar = GetComponent<BossLifeBar>();
        yesBtn.onClick.AddListener(()=> {
            SoundManager.Instance.Play(SoundName.button_click, 0ul);
            // Confirming leaves the match by disconnecting with the playerLeaveGame reason.
            NetworkManager.Instance.DisconnectUser(false, DisconectReason.playerLeaveGame, "N/A");
        });
        noBtn.onClick.AddListener(()=> {
            SoundManager.Instance.Play(SoundName.button_click, 0ul);
            ShowHideMenu(); 
        });
        if (!NetworkManager.tutorial) {
            homeBtn.onClick.AddListener(()=> {
                SoundManager.Instance.Play(SoundName.button_click, 0ul);
                ShowHideMenu();
            });
        } else {
            homeBtn.gameObject.SetActive(false);
            ShowLeaderboardBtn(false);
        }
        if (NetworkManager.tutorial) {
            controlModeText.text = "MANUAL";
            controlModeText.transform.parent.gameObject.SetActive(false);
        } else {
            controlModeText.text = MyProfile.autoTarget ? "AUTO" : "MANUAL";
        }
    }

    private void OnDisable() {
        menu.SetActive(false);
        leaderBtn.gameObject.SetActive(false);
    }

    private void Update() {
        // Escape only toggles the menu during a running, non-tutorial match.
        if (Input.GetKeyDown(KeyCode.Escape) && !NetworkManager.matchOver && !NetworkManager.tutorial) {
            ShowHideMenu();
        }
    }

    public void CheckConnection(int p) {
        // The first 50 of the ping count as perfect; the rest maps green through yellow at 150 to
        // red at 300, e.g. p = 125 gives 75 and colour (0.5, 1, 0).
        float ping = p;
        if (ping > 50) {
            ping -= 50;
        } else {
            ping = 0;
        }
        if (ping < 150f) {
            quality.color = new Color(ping / 150f, 1f, 0f);
        } else {
            quality.color = new Color(1f, 1 - ((ping - 150f) / 150f), 0f);
        }
    }

    public void Show(bool gameOver = false) {
        GameLeaderboard.Instance.gameObject.SetActive(true);
        // At game over the in-game task panel is left as it is.
        if (!gameOver) {
            GUIInGameTask.Instance.Show(false);
        }

        if (menu.activeSelf) {
            menu.SetActive(false);
        }
    }

    public void Hide() {
        // After the match ends, the leaderboard stays visible.
        if (NetworkManager.matchOver) {
            return;
        }
        GUIInGameTask.Instance.Hide();
        GameLeaderboard.Instance.gameObject.SetActive(false);
    }

    public void ShowLeaderboardBtn(bool b) {
        // In the tutorial the leaderboard button can be hidden but never shown.
        if (NetworkManager.tutorial && b) {
            return;
        }
        leaderBtn.gameObject.SetActive(b);
    }

    public void SetTime(int seconds) {
        // Repeated seconds are ignored; since secondsCache starts at 0, a first call with 0
        // changes nothing.
        if (seconds == secondsCache) {
            return;
        }
        secondsCache = seconds;
        // Outside the tutorial, the last ten seconds drive the end-of-match countdown.
        if (seconds <= 10 && !NetworkManager.tutorial) {
            if (!matchEndCountDown.gameObject.activeSelf) {
                matchEndCountDown.gameObject.SetActive(true);
            }
            matchEndCountDown.SetTime(seconds);
        }
        timeSpan = TimeSpan.FromSeconds(seconds);
        // Builds mm:ss with zero padding, e.g. 75 seconds gives 01:15.
        if (timeSpan.Minutes < 10) {
            matchTimerSb.Append("0");
        }
        matchTimerSb.Append(timeSpan.Minutes);
        matchTimerSb.Append(":");
        if (timeSpan.Seconds < 10) {
            matchTimerSb.Append("0");
        }
        matchTimerSb.Append(timeSpan.Seconds);
        matchTimer.text = matchTimerSb.ToString();
        matchTimerSb.Length = 0;
        // The countdown hides once time runs out.
        if (seconds <= 0 && matchEndCountDown.gameObject.activeSelf) {
            matchEndCountDown.gameObject.SetActive(false);
        }
    }

    public void SwitchControlMode() {
        MyProfile.autoTarget = !MyProfile.autoTarget;
        TouchJoystick.Instance.SetControlMode();
        controlModeText.text = MyProfile.autoTarget ? "AUTO" : "MANUAL";
    }

    public void ShowMatchType() {
        // Term keys use the match type's integer value, e.g. GameMode/2 and
        // GameMode/2_WinCondition.
        matchTypeTitle.ShowText(LocalizationManager.GetTermTranslation("GameMode/" + ((int)NetworkManager.matchType).ToString("0")).ToUpper());
        matchTypeDesc.text = LocalizationManager.GetTermTranslation("GameMode/" + ((int)NetworkManager.matchType).ToString("0") + "_WinCondition");
    }

    private void ShowHideMenu() {
        if (menu.activeSelf) {
            menu.SetActive(false);
        } else {
            menu.SetActive(true);
            if (GameLeaderboard.Instance.gameObject.activeSelf) {
                Hide();
            }
        }
    }
}
