/*
 * Runs the end-of-match tally screen from the static InGameData. OnEnable turns the match stats
 * into XP targets, reward texts and bar fill targets, then clears data and starts MainCoroutine.
 * MainCoroutine reveals the title, result rows, reward grid, buttons and finally the VIP offer,
 * spaced by delayBetween. Meanwhile Update counts each visible row's XP up from zero and fills the
 * level and league bars. Update only animates rows the coroutine has already activated, so the
 * reveal order also sets when each count starts. Leaving through Escape, Continue or the VIP
 * button loads the next scene once, guarded by the component's enabled flag.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using I2.Loc;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ResultScreen : MonoBehaviour {
    [Header("Result Screen")]
    [SerializeField]
    private ResultScreenRow[] rightGridRows;

    [SerializeField]
    private GameObject[] rewardsGrid;

    [SerializeField]
    private GameObject[] vipGos;

    [SerializeField]
    private GameObject title;

    [SerializeField]
    private GameObject rewardPanel;

    [SerializeField]
    private GameObject buttonPanel;

    [SerializeField]
    private Text rewardDiamonds;

    [SerializeField]
    private Text rewardMoney;

    [SerializeField]
    private Text rewardFuel;

    [Header("Division")]
    [SerializeField]
    private Text rewardDivision;

    [SerializeField]
    private UIMedalItem divisionIcon;

    [SerializeField]
    private Image myLeagueBar;

    [Header("Level")]
    [SerializeField]
    private Image myLevelBar;

    [SerializeField]
    private UIRankIcon rankIcon;

    [Header("Speed")]
    [SerializeField]
    private float addSpeed = 200f;

    [Header("Rewards")]
    [SerializeField]
    private Text rewardMoneyVip;

    [SerializeField]
    private Text rewardDiamondsVip;

    [Header("Sounds")]
    [SerializeField]
    private SoundName sound = SoundName.tallyScreen;

    /// <summary>
    /// Static match stats read by OnEnable and reset once their values have been copied into the
    /// screen; if still null, OnEnable creates an empty reset instance.
    /// </summary>
    public static InGameData data = null;

    /// <summary>
    /// Interpolation progress per row, running from 0 to 1; once a value reaches 1, Update shows
    /// that row's exact target.
    /// </summary>
    private float killCurrent;

    private float streakCurrent;

    private float suicideCurrent;

    private float paybackCurrent;

    /// <summary>
    /// XP each row counts up to, computed in OnEnable as a stat count times the matching
    /// TitleData.xpMulti factor.
    /// </summary>
    private float killTarget;

    private float streakTarget;

    private float suicideTarget;

    private float paybackTarget;

    private float totalCurrent;

    /// <summary>
    /// Last integer written to each row's XP text, so Update rewrites a text only when its shown
    /// number changes.
    /// </summary>
    private int killCache;

    private int streakCache;

    private int suicideCache;

    private int paybackCache;

    private int totalCache;

    private int tempVal;

    /// <summary>
    /// Fractions the league and level bars fill up to; the level fill keeps its previous value when
    /// the rank is past the last rankTable entry, and both keep theirs when there is no profile.
    /// </summary>
    private float targetLeagueFill = 1f;

    private float targetXpFill = 1f;

    /// <summary>
    /// Seconds of bar animation elapsed; each bar stops updating once its value passes 1.
    /// </summary>
    private float leagueProgress;

    private float xpProgress;

    [SerializeField]
    private float delayBetween = 0.2f;

    /// <summary>
    /// Every Graphic under vipGos, gathered once in Awake so VipFadeIn can change their alpha.
    /// </summary>
    private Graphic[] vipGraphics;

    /// <summary>
    /// Whether MainCoroutine ends by showing the VIP offer.
    /// </summary>
    private bool showVip;

    /// <summary>
    /// Signed league XP change shown in rewardDivision; it is read from this static field rather
    /// than from data.
    /// </summary>
    public static int leagueXP;

    public static ResultScreen Instance;

    [SerializeField]
    private Text resultTitle;

    /// <summary>
    /// Sum of the four row targets, counted up by the total row.
    /// </summary>
    private ObscuredFloat totalTarget = 0f;

    [SerializeField]
    private Text leagueTitle;

    /// <summary>
    /// Registers the instance, localizes the league title and caches the VIP graphics, then
    /// deactivates the object so the screen stays hidden until something activates it.
    /// </summary>
    private void Awake() {
        Instance = this;
        leagueTitle.text = LocalizationManager.GetTermTranslation("Title/MyLeagueTitle").ToUpper();
        List<Graphic> gList = new List<Graphic>();
        for (int j = 0; j < vipGos.Length; j++) {
            // Passing true also collects graphics on inactive children, so the list is complete
            // whatever the current active state.
            var graphics = vipGos[j].GetComponentsInChildren<Graphic>(true);
            for (int k = 0; k < graphics.Length; k++) {
                gList.Add(graphics[k]);
            }
        }
        vipGraphics = gList.ToArray();
        gameObject.SetActive(false);
    }

    private void OnEnable() {
        // The emoji bar is hidden only when the match is over.
        if (NetworkManager.matchOver && EmojiButtons.Instance) {
            EmojiButtons.Instance.gameObject.SetActive(false);
        }
        // With no MyProfile instance the VIP check counts as not VIP, so the offer still shows
        // outside the tutorial.
        showVip = !NetworkManager.tutorial && !(MyProfile.Instance && MyProfile.Instance.VIPEnabled);
        // Everything starts hidden; MainCoroutine then reveals the parts in order.
        title.SetActive(false);
        buttonPanel.SetActive(false);
        rewardPanel.SetActive(false);
        for (int i = 0; i < rightGridRows.Length; i++) {
            rightGridRows[i].gameObject.SetActive(false);
        }
        for (int i = 0; i < rewardsGrid.Length; i++) {
            rewardsGrid[i].SetActive(false);
        }
        ActiveVip(false);
        // Without stats, an empty reset InGameData lets the rest of OnEnable read default values.
        if (data == null) {
            data = new InGameData();
            data.Reset();
        }

        // A result not listed here leaves resultTitle.text as it was.
        switch(data.result) {
            case MatchResult.win:
                resultTitle.text = "<color=#E5CF4AFF>" + LocalizationManager.GetTermTranslation("VICTORY") + "</color>";
                break;
            case MatchResult.lose:
                resultTitle.text = "<color=#CC3E3EFF>" + LocalizationManager.GetTermTranslation("DEFEAT") + "</color>";
                break;
            case MatchResult.tie:
                resultTitle.text = "<color=#FFFFFFFF>" + LocalizationManager.GetTermTranslation("TIE") + "</color>";
                break;
        }

        // The tutorial always reports first place.
        if (NetworkManager.tutorial) {
            data.leaderboardPosition = 1;
        }
        // Only free-for-all and boss matches add a placement line; the term key pads the position
        // to two digits, so position 3 looks up MatchOverPlace03.
        switch (data.matchType) {
            case MatchType.freeForAll:
            case MatchType.boss:
                resultTitle.text += "\n<color=#FFFFFFFF><size=27>" + 
                    LocalizationManager.GetTermTranslation("MatchOverPlace" + data.leaderboardPosition.ToString("00")) + "</size></color> ";
                break;
            default:
                break;
        }

        // Targets are computed before data.Reset at the end of OnEnable, which is why they are
        // kept in fields. Streak XP weights double, triple and mega kills separately, e.g. 2
        // double kills at a factor of 50 give 100.
        killTarget = ((int)data.kill) * TitleData.xpMulti.kills;
        streakTarget = (((int)data.dobleKill) * TitleData.xpMulti.dobleKill) + (((int)data.tripleKill) * TitleData.xpMulti.tripleKill) + (((int)data.megaKill) * TitleData.xpMulti.megaKill);
        paybackTarget = ((int)data.payback) * TitleData.xpMulti.paybacks;
        leagueProgress = 0f;
        xpProgress = 0f;
        suicideTarget = ((int)data.suicide) * TitleData.xpMulti.suicide;
        // Plain sum of the four targets, e.g. 120 kill XP, 100 streak XP, 30 payback XP and 0
        // suicide XP give 250.
        totalTarget = killTarget + streakTarget + paybackTarget + suicideTarget;

        // Progress and caches start at zero, so every row counts up from 0 on each showing.
        killCurrent = 0f;
        streakCurrent = 0f;
        suicideCurrent = 0f;
        paybackCurrent = 0f;
        totalCurrent = 0f;
        killCache = streakCache = suicideCache = paybackCache = totalCache = 0;
        // Reward, division and bar values need the profile; without one those texts keep their
        // previous content.
        if (MyProfile.Instance) {
            rewardDiamonds.text = data.diamond.ToString("N0");
            rewardMoney.text = data.money.ToString("N0");
            // VIP-boosted amounts are computed only when the player lacks VIP and isn't in the
            // tutorial; the index is the VIP level minus one, and each amount is the base reward
            // times one plus that level's extra value.
            if (!MyProfile.Instance.VIPEnabled && !NetworkManager.tutorial) {
                int index = (int)Utils.GetVipLevel(MyProfile.Instance.profile.vp) - 1;
                rewardDiamondsVip.text = ((1 + (TitleData.vipData.extraDm[index])) * (int)data.diamond).ToString("N0");
                rewardMoneyVip.text = ((1 + (TitleData.vipData.extraMn[index])) * (int)data.money).ToString("N0");
            }

            int divisionIndex = MyProfile.Instance.profile.division;
            divisionIcon.SetInfo(UISpriteManager.Instance.sprites.GetDivision(divisionIndex), String.Empty, TitleData.divisionName[divisionIndex], divisionIndex, false);
            // The rank icon takes a zero-based index, hence rank minus one.
            rankIcon.SetInfo((int)Utils.GetRank(MyProfile.Instance.profile.xp) - 1, false, MyProfile.Instance.profile.xp);
            rewardFuel.text = data.fuel.ToString("N0");
            rewardDivision.text = "+ 0";
            // Division is shifted up by one and clamped to 1 .. Length-1, so both division-1 and
            // division are valid indexes; e.g. profile division 2 reads thresholds 2 and 3.
            int division = MyProfile.Instance.profile.division;
            division += 1;
            if (division < 1) {
                division = 1;
            }
            if (division >= TitleData.division.Length) {
                division = TitleData.division.Length - 1;
            }
            int  min =  (int)TitleData.division[division - 1];
            int max = (int)TitleData.division[division];
            // Fill is how far leagueXP sits between the two thresholds: with min 100, max 300 and
            // 250 league XP it is 1 - 50/200 = 0.75.
            targetLeagueFill = 1f- ((max - (int)MyProfile.Instance.profile.leagueXP)  / (float)(max - min));
            int rank = (int)Utils.GetRank(MyProfile.Instance.profile.xp);
            // At the last rank there is no next threshold; otherwise the fill is the same fraction
            // of XP between rankTable[rank-1] and rankTable[rank].
            if (rank < TitleData.rankTable.Length) {
                targetXpFill = 1f - ((TitleData.rankTable[rank] - MyProfile.Instance.profile.xp) / (float)(TitleData.rankTable[rank] - TitleData.rankTable[rank - 1]));
            }
        }

        // Shows leagueXP signed, e.g. 15 as +15 and -15 as -15.
        rewardDivision.text = leagueXP.ToString("+0;-#;");

        // Raw counts are written at once, while each XP text starts at 0 for Update to count up;
        // the total row has no raw count.
        for (int i = 0; i < rightGridRows.Length; i++) {
            switch (rightGridRows[i].type) {
                case ResultRowType.kills:
                    rightGridRows[i].resultRaw.text = data.kill.ToString();
                    rightGridRows[i].resultXp.text = (0).ToString("N0");
                    break;

                case ResultRowType.streaks:
                    rightGridRows[i].resultRaw.text =
                        (((int)data.dobleKill) + ((int)data.tripleKill) + ((int)data.megaKill)).ToString();
                    rightGridRows[i].resultXp.text = (0).ToString("N0");
                    break;

                case ResultRowType.suicides:
                    rightGridRows[i].resultRaw.text = data.suicide.ToString();
                    rightGridRows[i].resultXp.text = (0).ToString("N0");
                    break;

                case ResultRowType.paybacks:
                    rightGridRows[i].resultRaw.text = data.payback.ToString();
                    rightGridRows[i].resultXp.text = (0).ToString("N0");
                    break;

                case ResultRowType.total:
                    rightGridRows[i].resultXp.text = (0).ToString("N0");
                    break;
            }
        }

        // Clears the shared stats only after every value above has been read from them.
        data.Reset();
        StartCoroutine(MainCoroutine());
    }

    private void Update() {
        // Escape leaves the screen the same way the continue button does.
        if (Input.GetKeyDown(KeyCode.Escape)) {
            OnClickContinue();
            return;
        }

        // Rows the coroutine hasn't shown yet are skipped, so their progress stays at zero until
        // they appear.
        for (int i = 0; i < rightGridRows.Length; i++) {
            if (!rightGridRows[i].gameObject.activeSelf) {
                continue;
            }
            switch (rightGridRows[i].type) {
                case ResultRowType.kills:
                    // Progress grows by addSpeed per second and Lerp clamps it, so the shown value
                    // is target times progress; e.g. target 120 at progress 0.5 shows +60. From
                    // progress 1 on, the exact target is shown.
                    if (killCurrent < 1) {
                        killCurrent += Time.deltaTime *addSpeed;
                        tempVal = (int)Mathf.Lerp(0, killTarget, killCurrent);
                    } else {
                        tempVal = (int)killTarget;
                    }
                    // Text is rebuilt only when the integer changes, avoiding a new string every
                    // frame.
                    if (tempVal != killCache) {
                        killCache = tempVal;
                        rightGridRows[i].resultXp.text = tempVal.ToString("+0;-#;");
                    }
                    break;

                case ResultRowType.streaks:
                    if (streakCurrent < 1) {
                        streakCurrent += Time.deltaTime * addSpeed;
                        tempVal = (int)Mathf.Lerp(0, streakTarget, streakCurrent);
                    } else {
                        tempVal = (int)streakTarget;
                    }
                    if (tempVal != streakCache) {
                        streakCache = tempVal;
                        rightGridRows[i].resultXp.text = tempVal.ToString("+0;-#;");
                    }
                    break;

                case ResultRowType.suicides:
                    if (suicideCurrent < 1) {
                        suicideCurrent += Time.deltaTime * addSpeed;
                        tempVal = (int)Mathf.Lerp(0, suicideTarget, suicideCurrent);
                    } else {
                        tempVal = (int)suicideTarget;
                    }
                    if (tempVal != suicideCache) {
                        suicideCache = tempVal;
                        rightGridRows[i].resultXp.text = tempVal.ToString("+0;-#;");
                    }
                    break;

                case ResultRowType.paybacks:
                    if (paybackCurrent < 1) {
                        paybackCurrent += Time.deltaTime * addSpeed;
                        tempVal = (int)Mathf.Lerp(0, paybackTarget, paybackCurrent);
                    } else {
                        tempVal = (int)paybackTarget;
                    }
                    if (tempVal != paybackCache) {
                        paybackCache = tempVal;
                        rightGridRows[i].resultXp.text = tempVal.ToString("+0;-#;");
                    }
                    break;

                // The total row counts up the same way toward totalTarget.
                case ResultRowType.total:
                    if (totalCurrent < 1) {
                        totalCurrent += Time.deltaTime * addSpeed;
                        tempVal = (int)Mathf.Lerp(0, (float)totalTarget, totalCurrent);
                    } else {
                        tempVal = (int)(float)totalTarget;
                    }
                    if (tempVal != totalCache) {
                        totalCache = tempVal;
                        rightGridRows[i].resultXp.text = tempVal.ToString("+0;-#;");
                    }
                    break;
            }
        }
        // Both bars fill from 0 to their targets over about one second, since progress advances by
        // frame time; after it passes 1 the bar is left as it is.
        if (myLevelBar.gameObject.activeInHierarchy && xpProgress <= 1f) {
            myLevelBar.fillAmount = Mathf.Lerp(0f, targetXpFill, xpProgress);
            xpProgress += Time.deltaTime;
        }
        if (myLeagueBar.gameObject.activeInHierarchy && leagueProgress <= 1f) {
            myLeagueBar.fillAmount = Mathf.Lerp(0f, targetLeagueFill, leagueProgress);
            leagueProgress += Time.deltaTime;
        }
    }

    /// <summary>
    /// Shows or hides every VIP object; showing also starts the fade-in, while hiding leaves alpha
    /// untouched.
    /// </summary>
    private void ActiveVip(bool ac) {
        for (int i = 0; i < vipGos.Length; i++) {
            vipGos[i].SetActive(ac);
        }
        if (ac) {
            StartCoroutine(VipFadeIn());
        }
    }

    private IEnumerator VipFadeIn() {
        float startTime = Time.time;
        float progress = 0f;
        while (true) {
            // Alpha rises at twice the elapsed time, so the VIP graphics reach full opacity after
            // half a second; Lerp clamps, so alpha never passes 1.
            progress = (Time.time - startTime) * 2f;
            for (int i = 0; i < vipGraphics.Length; i++) {
                Color col = vipGraphics[i].color;
                col.a = Mathf.Lerp(0f, 1f, progress);
                vipGraphics[i].color = col;
            }
            if (progress >= 1f) {
                yield break;
            }
            yield return null;
        }
    }

    private IEnumerator MainCoroutine() {
        title.SetActive(true);
        yield return new WaitForSeconds(delayBetween);
        // The tally sound plays once, after the first delay and before the rows appear.
        SoundManager.Instance.Play(sound, 0ul);
        // Each row and reward cell appears delayBetween after the previous one; Update starts
        // counting a row as soon as it is active.
        for (int i = 0; i < rightGridRows.Length; i++) {
            rightGridRows[i].gameObject.SetActive(true);
            yield return new WaitForSeconds(delayBetween);
        }
        rewardPanel.SetActive(true);
        for (int i = 0; i < rewardsGrid.Length; i++) {
            rewardsGrid[i].SetActive(true);
            yield return new WaitForSeconds(delayBetween);
        }
        // With the default delayBetween of 0.2, the buttons appear 0.6 s after the last reward
        // cell and the VIP offer 2 s after the buttons.
        yield return new WaitForSeconds(delayBetween * 3f);
        buttonPanel.SetActive(true);
        yield return new WaitForSeconds(delayBetween * 10f);
        // Passing false hides the VIP objects again and starts no fade.
        ActiveVip(showVip);
        yield break;
    }

    /// <summary>
    /// The enabled check makes repeated calls, such as Escape plus a button click, load the scene
    /// only once; disabling also stops Update.
    /// </summary>
    public void OnClickContinue() {
        if (!enabled) {
            return;
        }
        LoaderScreen.Instance.LoadScene(2);
        enabled = false;
    }

    public void OnClickShare() {
        FacebookMgr.Instance.ShareLink();
    }

    /// <summary>
    /// Hands MyProfile a callback that opens the store's VIP section and tracks the store opening
    /// with source results_vip, then leaves the screen the normal way.
    /// </summary>
    public void OnClickVIP() {
        MyProfile.Instance.EnqueueFirst(()=> {
            UIManager.Instance.ShowScreen(ScreenType.Store);
            UIStore.Instance.ShowScreen(StoreItemType.VIP, false);
            MyAnalytics.TrackIAPStoreOpen("results_vip");
        });
        OnClickContinue();
    }
}
