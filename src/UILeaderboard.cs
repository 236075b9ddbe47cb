/*
 * Shows the league, global and weekly leaderboards. Each is fetched from a PlayFab CloudScript
 * function for up to 100 entries and written into a pool of rows owned by the matching presenter;
 * the legion tab is handed to UILegion. Each fetched list is cached in a field, so switching back
 * to a tab redraws without a request. The caches are cleared on enable and disable, so each
 * opening fetches again. While the board is open, camera dragging through DragMouseOrbit is turned
 * off.
 */
using PlayFab;
using PlayFab.ClientModels;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using WorldWarTwo;
using DG.Tweening;

public class UILeaderboard : UIBaseMultiScreen
{
  [Header("Leaderboard - Prefabs")]
  public GameObject lbItem; // Global and Weekly
  public GameObject lbItemMyLeague;
  public GameObject lbItemAlliance;

  [Header("Leaderboard - Grids")]
  [SerializeField]
  private Transform gridMyLeague;
  [SerializeField]
  private Transform gridGlobal;
  [SerializeField]
  private Transform gridWeekly;

  [Header("Leaderboard - Loading")]
  [SerializeField]
  private GameObject loadingIcon;

  [Header("Leaderboard - My League")]
  [SerializeField]
  private Text leagueBonusText;
  [SerializeField]
  private Text leagueDivision;
  [SerializeField]
  private UIMedalItem divisionMedal;
  [SerializeField]
  private GameObject divisionStats;
  [SerializeField]
  private Text divisionBorders;

  [Header("Leaderboard - Rewards")]
  [SerializeField]
  private Text moneyDrop;
  [SerializeField]
  private Text diamondDrop;

  [Header("Leaderboard - Presenters")]
  [SerializeField]
  private UILeaderboardPresenter[] presenters;

  /// <summary>
  /// Each presenter must hold this many rows: HideAllItems and the trailing loop of UpdateItems
  /// touch items 0 to 99, matching the results value sent to every CloudScript function.
  /// </summary>
  const int maxItems = 100;

  public static UILeaderboard Instance;

  /// <summary>
  /// Per-tab caches of the last fetched list. Null means the list has not been fetched during this
  /// opening, which makes the Get methods send a request.
  /// </summary>
  LeaderboardUser[] globalPlayers;
  LeaderboardUser[] weeklyPlayers;
  LeaderboardUser[] leaguePlayers;

  protected override void Awake()
  {
    Instance = this;

    // Ugly - Only reason to not make it the base class is the complexity of that
    base.Awake();
  }

  void OnEnable()
  {
    // Opens on the league tab and starts its fetch. The caches are null at this point, either by
    // default or from OnDisable, so a request is sent.
    ShowScreen((int)LeaderboardCategory.MyLeague); // init

    GetLeagueLeaderboard();

    DragMouseOrbit.Instance.CanDrag = false;

    globalPlayers = null;
    weeklyPlayers = null;
    leaguePlayers = null;
  }

  void OnDisable()
  {
    DragMouseOrbit.Instance.CanDrag = true;

    globalPlayers = null;
    weeklyPlayers = null;
    leaguePlayers = null;
  }

  public void ShowLeaderboard(int category)
  {
    // Values follow LeaderboardCategory; any other value does nothing.
    switch (category)
    {
      case (int)LeaderboardCategory.MyLeague: GetLeagueLeaderboard(); break;
      case (int)LeaderboardCategory.Global: GetGlobalLeaderBoard(); break;
      case (int)LeaderboardCategory.Weekly: GetWeeklyLeaderBoard(); break;
      case (int)LeaderboardCategory.Legion: UILegion.Instance.GetLeaderBoard(); break;

      default: break;
    }
  }

  /// <summary>
  /// Shows the leaderboard loading icon and hides all items
  /// </summary>
  private void ShowLoading(MWLeaderboardType lbType)
  {
    HideAllItems(lbType);
    loadingIcon.SetActive(true);
  }

  /// <summary>
  /// Hides the leaderboard loading icon
  /// </summary>
  private void HideLoading()
  {
    loadingIcon.SetActive(false);
  }

  private void GetLeagueLeaderboard()
  {
    divisionStats.SetActive(true);

    // All league figures index TitleData arrays by the player's division number.
    leagueBonusText.text = TitleData.bonus[MyProfile.Instance.profile.division].ToString("N0");
    leagueDivision.text = TitleData.divisionName[MyProfile.Instance.profile.division];
    divisionMedal.SetInfo(UISpriteManager.Instance.sprites.GetDivision(MyProfile.Instance.profile.division), string.Empty, string.Empty, MyProfile.Instance.profile.division, false);
    moneyDrop.text = "+ " + TitleData.mnDrop[MyProfile.Instance.profile.division].ToString("N0");
    diamondDrop.text = "+ " + TitleData.dmDrop[MyProfile.Instance.profile.division].ToString("N0");

    // In the last division only the lower bound shows, as in "50,000 + ". Otherwise the text runs
    // up to the next division's floor, as in "10,000 - 20,000".
    if (MyProfile.Instance.profile.division >= TitleData.division.Length - 1)
    {
      divisionBorders.text = TitleData.division[TitleData.division.Length - 1].ToString("N0") + " + ";
    }
    else
    {
      divisionBorders.text = TitleData.division[MyProfile.Instance.profile.division].ToString("N0") + " - " + TitleData.division[MyProfile.Instance.profile.division + 1].ToString("N0");
    }

    // A cached list is redrawn without a request.
    if (leaguePlayers != null)
    {
      UpdateItems(MWLeaderboardType.MyLeague, leaguePlayers, gridMyLeague, UISpriteManager.Instance.sprites.leagueScoreIcon, true);
      return;
    }

    ShowLoading(MWLeaderboardType.MyLeague);

    ExecuteCloudScriptRequest req = new ExecuteCloudScriptRequest();
    MyProfile.SetCloudScriptRevision(ref req);
    req.FunctionName = "getMyLeagueLeaderBoard";
    req.FunctionParameter = new Dictionary<string, string>()
    {
      { "results", "100" }
    };

    PlayFabClientAPI.ExecuteCloudScript(req, (result) =>
    {
      // The function result is JSON text, parsed with JsonUtility into a wrapper that holds the
      // array.
      MyLeagueLeaderBoard lb = JsonUtility.FromJson<MyLeagueLeaderBoard>(result.FunctionResult.ToString());

      UpdateItems(MWLeaderboardType.MyLeague, lb.myLeagueLeaderBoard, gridMyLeague, UISpriteManager.Instance.sprites.leagueScoreIcon, true);
      // Only successful responses are cached. On error the field stays null, so the next visit to
      // the tab retries.
      leaguePlayers = lb.myLeagueLeaderBoard;
    }, (error) =>
    {
      Debug.Log("error");
      HideLoading();
    });
  }

  private void GetWeeklyLeaderBoard()
  {
    if (weeklyPlayers != null)
    {
      UpdateItems(MWLeaderboardType.Weekly, weeklyPlayers, gridWeekly, UISpriteManager.Instance.sprites.xp);
      return;
    }

    ShowLoading(MWLeaderboardType.Weekly);

    ExecuteCloudScriptRequest req = new ExecuteCloudScriptRequest();
    MyProfile.SetCloudScriptRevision(ref req);
    req.FunctionName = "getWeeklyLeaderboard";
    req.FunctionParameter = new Dictionary<string, string>()
    {
      { "results", "100" }
    };

    PlayFabClientAPI.ExecuteCloudScript(req, (result) =>
    {
      WeeklyLeaderBoard lb = JsonUtility.FromJson<WeeklyLeaderBoard>(result.FunctionResult.ToString());

      UpdateItems(MWLeaderboardType.Weekly, lb.weeklyLeaderboard, gridWeekly, UISpriteManager.Instance.sprites.xp);
      weeklyPlayers = lb.weeklyLeaderboard;
    }, (error) =>
    {
      HideLoading();
    });
  }

  private void GetGlobalLeaderBoard()
  {
    if (globalPlayers != null)
    {
      UpdateItems(MWLeaderboardType.Global, globalPlayers, gridGlobal, UISpriteManager.Instance.sprites.xp);
      return;
    }

    ShowLoading(MWLeaderboardType.Global);

    ExecuteCloudScriptRequest req = new ExecuteCloudScriptRequest();
    MyProfile.SetCloudScriptRevision(ref req);
    req.FunctionName = "getGlobalLeaderboard";
    req.FunctionParameter = new Dictionary<string, string>()
    {
      { "results", "100" }
    };

    PlayFabClientAPI.ExecuteCloudScript(req, (result) =>
    {
      GlobalLeaderboard lb = JsonUtility.FromJson<GlobalLeaderboard>(result.FunctionResult.ToString());

      UpdateItems(MWLeaderboardType.Global, lb.globalLeaderboard, gridGlobal, UISpriteManager.Instance.sprites.xp);
      globalPlayers = lb.globalLeaderboard;
    }, (error) =>
    {
      HideLoading();
    });
  }

  private void HideAllItems(MWLeaderboardType lbType)
  {
    for (int i = 0; i < maxItems; i++)
    {
      UILeaderboardItem item = GetLbItem(lbType, i);
      item.gameObject.SetActive(false);
    }
  }

  /// <summary>
  /// Returns row id of the presenter at index lbType, so the presenters array must follow the
  /// MWLeaderboardType order. A presenter that has no items yet is set up on first use through
  /// PreAwake.
  /// </summary>
  private UILeaderboardItem GetLbItem(MWLeaderboardType lbType, int id)
  {
    if (presenters[(int)lbType].items.Length == 0)
    {
      // Hasnt be initialized yet, due to performance/other reasons
      presenters[(int)lbType].PreAwake();
    }

    return presenters[(int)lbType].items[id];
  }

  private void UpdateItems(MWLeaderboardType lbType, LeaderboardUser[] users, Transform grid, Sprite sprite, bool isLeague = false)
  {
    GameObject go;
    int selectedUserPos = -1;
    UILeaderboardItem item;

    // League entries outside this XP range are skipped; the top division has no ceiling.
    ulong minLeague = TitleData.division[MyProfile.Instance.profile.division];
    ulong maxLeague = ulong.MaxValue;

    // pos counts only the rows actually shown, so entries skipped for being outside the league
    // range leave no gap in the numbering.
    int pos = 1;
    if (MyProfile.Instance.profile.division < TitleData.division.Length - 1)
      maxLeague = TitleData.division[MyProfile.Instance.profile.division + 1];

    for (int i = 0; i < users.Length; i++)
    {
      // Both bounds are inclusive: an XP equal to the next division's floor still shows in this
      // league.
      if (isLeague && (users[i].leagueXP > maxLeague || users[i].leagueXP < minLeague))
        continue;

      item = GetLbItem(lbType, i);

      go = item.gameObject;

      go.SetActive(true);
      // Set as last sibling in case the list is switched replacing items in the grid
      go.transform.SetAsLastSibling();
      // Reset Scale, if double tab is used and a new user is used, the scale will bug out
      go.transform.localScale = Vector3.one;

      item.imgScore.sprite = sprite;
      item.textPlayerPos.text = pos.ToString();
      item.textPlayerName.text = users[i].name;
      item.imgFlag.sprite = FlagsManager.Instance.GetFlag(users[i].country);

      // The player's own row is highlighted, and its displayed position is kept for scrolling.
      if (users[i].id == MyProfile.Instance.profile.id)
      {
        item.Highlight();
        selectedUserPos = pos;
      }

      // League rows show league XP and use ItemType.Leaderboard3; the other rows show total XP and
      // use Leaderboard1.
      item.textPlayerScore.text = isLeague ? Utils.GetFormattedNumber(users[i].leagueXP) : Utils.GetFormattedNumber(users[i].xp);
      item.type = isLeague ? ItemType.Leaderboard3 : ItemType.Leaderboard1;
      item.Id = users[i].id;
      // Rank sprites are zero-based, so the rank derived from total XP is shifted down by one.
      item.imgRank.sprite = UISpriteManager.Instance.sprites.GetRank((int)Utils.GetRank(users[i].xp) - 1);
      item.imgLeague.sprite = UISpriteManager.Instance.sprites.GetDivision(users[i].division);

      item.textPlayerLeague.text = TitleData.divisionName[users[i].division];

      // onlineStatus is optional; Unity's object truth test skips rows that have none.
      if (item.onlineStatus)
        item.onlineStatus.color = users[i].alive ? Color.green : Color.gray;

      pos++;
    }

    // Still items left, need to hide
    for (int i = users.Length; i < maxItems; i++)
    {
      // Rows from users.Length upward are hidden, so leftovers from a longer earlier list
      // disappear.
      go = GetLbItem(lbType, i).gameObject;
      go.SetActive(false);
    }

    HideLoading();

    // Example: 3 rows shown in a grid of 10 children leaves pos at 4, so the player at position 1
    // maps to child 10 - 4 + 1 = 7, the first of children 7 to 9.
    if (selectedUserPos != -1)
    {
      // Forces a layout pass so the child positions read next are current.
      Canvas.ForceUpdateCanvases();
      // Scrolls so the player's own row is at the top; the rows shown are the grid's last children,
      // in order, so the 1-based selectedUserPos counts from the first of them.
      grid.localPosition = new Vector3(grid.localPosition.x, Mathf.Abs(grid.GetChild(grid.childCount - pos + selectedUserPos).localPosition.y), grid.localPosition.z);
    }
  }
}
