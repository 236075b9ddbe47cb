/*
 * OnEnable subscribes Refresh to the room's LeaderBoardUpdate event and OnDisable removes it, so
 * the rows are redrawn only while the panel is active. Showing the board writes the result into
 * MyProfile's in-game data first, and hiding it opens the result screen only once
 * NetworkManager.matchOver is set.
 */
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The match standings, best XP first, kept up to date while shown. At the end of the match it
/// gives the player's place and result to the match data, and when it is put away the result
/// screen opens.
/// </summary>
public class GameLeaderboard : MonoBehaviour {
    public static GameLeaderboard Instance;

    [Header("Game Leaderboard")]
    [SerializeField]
    private Text[] rows;

    private NetworkRoomManager room;

    private void Awake() {
        Instance = this;
        // Starts hidden, but Instance is already set, so other code can call ShowLeaderBoardInfo
        // on the inactive object.
        gameObject.SetActive(false);
    }

    private void OnEnable() {
        // The room is cached so OnDisable unsubscribes from the same instance that was subscribed
        // to.
        room = NetworkRoomManager.Instance;
        if (room) {
            room.LeaderBoardUpdate += Refresh;
        }
        // Draws once right away, so the rows are current even if no update event arrives.
        Refresh();
    }

    private void OnDisable() {
        if (room) {
            room.LeaderBoardUpdate -= Refresh;
        }
    }

    public void ShowLeaderBoardInfo(bool show) {
        if (show) {
            // The result is recomputed every time the board is shown, before it becomes visible.
            SetMatchResult();
            gameObject.SetActive(true);
        } else {
            gameObject.SetActive(false);
            if (NetworkManager.matchOver) {
                ResultScreen.Instance.gameObject.SetActive(true);
            }
        }
    }

    private void Refresh() {
        List<Player> standings = new List<Player>(NetworkRoomManager.matchInfo.Values);
        // Sorts by xp descending by comparing b to a; List.Sort is not stable, so players with
        // equal xp may appear in either order.
        standings.Sort((a, b) => ((int)b.xp).CompareTo((int)a.xp));
        for (int i = 0; i < rows.Length; i++) {
            // Rows beyond the number of players are hidden, and players beyond the number of rows
            // are not listed.
            rows[i].gameObject.SetActive(i < standings.Count);
            if (i < standings.Count) {
                Player p = standings[i];
                // For example, third place with 4 kills, 2 deaths and 150 xp reads "3. name  4/2
                // 150".
                rows[i].text = (i + 1) + ". " + p.name + "  " + (int)p.kills + "/" + (int)p.deads + "  " + (int)p.xp;
            }
        }
    }

    private void SetMatchResult() {
        InGameData data = MyProfile.Instance.inGameData;
        Player mine = NetworkRoomManager.GetPlayer(PhotonNetwork.player.ID);
        int better = 0;
        int equal = 0;
        foreach (Player p in NetworkRoomManager.matchInfo.Values) {
            if (p == mine) {
                continue;
            }
            if (p.xp > mine.xp) {
                better++;
            } else if (p.xp == mine.xp) {
                equal++;
            }
        }
        data.matchType = NetworkManager.matchType;
        data.kill = mine.kills;
        // Only players with strictly more xp push the place down, so equal xp shares a place: with
        // xp 50, 50 and 30, both 50s get place 1 and the 30 gets place 3.
        data.leaderboardPosition = better + 1;

        // Any team value other than red counts as blue.
        Team own = NetworkManager.team == Team.red ? Team.red : Team.blue;
        switch (NetworkManager.matchType) {
            case MatchType.teamDeathMatch:
                data.result = Compare(TeamKills(own), TeamKills(own == Team.red ? Team.blue : Team.red));
                break;
            case MatchType.domination:
                data.result = own == Team.red ? Compare(DominationManager.redScore, DominationManager.blueScore) : Compare(DominationManager.blueScore, DominationManager.redScore);
                break;
            default:
                // Lose if anyone has more xp, otherwise tie if someone has the same, otherwise
                // win; with xp 50, 50 and 30, both 50s tie.
                data.result = better > 0 ? MatchResult.lose : (equal > 0 ? MatchResult.tie : MatchResult.win);
                break;
        }
    }

    private static int TeamKills(Team team) {
        int kills = 0;
        foreach (Player p in NetworkRoomManager.matchInfo.Values) {
            if (p.team == team) {
                kills += p.kills;
            }
        }
        return kills;
    }

    /// <summary>
    /// Compares two scores with the player's own first; equal scores give a tie.
    /// </summary>
    private static MatchResult Compare(int mine, int theirs) {
        return mine > theirs ? MatchResult.win : (mine < theirs ? MatchResult.lose : MatchResult.tie);
    }
}
