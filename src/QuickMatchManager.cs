/*
 * Finds or makes a quick match. Awake builds a list of map, mode and event options from maps that
 * are loaded and unlocked at the player's level. Once connected, the manager joins an SQL lobby
 * and tries JoinRandomRoom with a random option, removing that option each time. Every failure
 * tries another option. When all options are used up, it picks a weighted random map, refills the
 * options for that map and loads the game without a room. LoadGame copies the chosen fields into
 * NetworkManager statics for the loaded scene.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

public class QuickMatchManager : MonoBehaviour {

	private MatchType matchType;
	private int eventId;
	private MapType mapType;
	private string mapName;
    private TypedLobby Lobby = new TypedLobby("SqlLobby", LobbyType.SqlLobby);
    private List<RandomModeOption> randomModeOptions = new List<RandomModeOption>();

	/// <summary>
	/// Maps are weighted by chance. For example, chances of 1 and 3 give 25% and 75%. maps[0]
	/// covers a roll that rounding leaves past the last band, and at least one map must be
	/// eligible.
	/// </summary>
	private string GetRandomMap {
		get {
			List<MapData> maps = new List<MapData> (5);
			float totalChance = 0;
			ObscuredInt level = Utils.GetLevel (MyProfile.Instance.profile.xp);
			for (int i = 0; i < AssetsDownloader.Instance.mapsData.Length; i++) {
				if (AssetsDownloader.Instance.mapsData [i].tier <= level && AssetsDownloader.Instance.mapsData [i].loaded == true) {
					maps.Add (AssetsDownloader.Instance.mapsData [i]);
					totalChance += AssetsDownloader.Instance.mapsData [i].chance;
				}
			}
			float rnd = UnityEngine.Random.value;
			float chance = 0;
			for (int i = 0; i < maps.Count; i++) {
				chance += maps [i].chance / totalChance;
				if (rnd < chance)
				{
					return maps [i].name;
				}
			}
			return maps[0].name;
		}
	}

	void Awake() {
		ObscuredInt level = Utils.GetLevel (MyProfile.Instance.profile.xp);
		for (int i = 0; i < AssetsDownloader.Instance.mapsData.Length; i++) {
			if (AssetsDownloader.Instance.mapsData [i].tier <= level && AssetsDownloader.Instance.mapsData [i].loaded == true) {
				string map = AssetsDownloader.Instance.mapsData [i].name;
				int[] events = TitleData.GetActiveEvents (map);
				for (int e = 0; e < events.Length; e++) {
					randomModeOptions.Add (new RandomModeOption (){ eventId = events [e], matchType = TitleData.GetEventMatchType (events [e]), map = map});
				}
				// Each map always offers free-for-all and team deathmatch without an event, in
				// addition to its active events.
				randomModeOptions.Add (new RandomModeOption (){ eventId = -1, matchType = MatchType.freeForAll, map = map});
				randomModeOptions.Add (new RandomModeOption (){ eventId = -1, matchType = MatchType.teamDeathMatch, map = map});
			}
		}
		NetworkManager.isQuickMatch = true;
	}

	void Start() {
		if (PhotonNetwork.connected == false && PhotonNetwork.connecting == false) {
			CloudRegionCode r = NetworkManager.region;
			CloudRegionCode firstRegion = r;
			PhotonNetwork.autoJoinLobby = false;
			// Regions are tried in enum order, wrapping around. If the loop comes back to the
			// first region, every region refused and scene 2 is loaded.
			while (PhotonNetwork.ConnectToRegion (r, Const.VERSION) == false) {
				int k = (int)r;
				k++;
				k %= System.Enum.GetNames(typeof(CloudRegionCode)).Length;
				r = (CloudRegionCode)k;
				if (r == firstRegion) {
					NetworkSetup.Instance.disconnectReason = DisconectReason.failedConnectPhoton;
					SceneManager.LoadScene (2);
					return;
				}
			}
			NetworkManager.region = r;
		}
	}

	void OnConnectedToMaster()
	{
		PhotonNetwork.JoinLobby(Lobby);
	}

    void OnJoinedLobby()
    {
        SetRandomMode();
        string sqlLobbyStrin = CreateSqlSearchString();
        // The room allows up to 8 players and uses FillRoom matchmaking, with the SQL filter built
        // from the chosen option.
        PhotonNetwork.JoinRandomRoom(null, 8, MatchmakingMode.FillRoom, Lobby, sqlLobbyStrin, null);
    }

    void OnJoinedRoom() {
		NetworkManager.quickMatchRoomName = PhotonNetwork.room.Name;
		LoadGame ();
	}

	void OnPhotonRandomJoinFailed(object[] codeAndMsg) {
		if (SetRandomMode ()) {
			string sqlLobbyStrin = CreateSqlSearchString();
			PhotonNetwork.JoinRandomRoom(null, 8, MatchmakingMode.FillRoom, Lobby, sqlLobbyStrin, null);
		} else {
			string map = GetRandomMap;
			int[] events = TitleData.GetActiveEvents (map);
			for (int e = 0; e < events.Length; e++) {
				randomModeOptions.Add (new RandomModeOption (){ eventId = events [e], matchType = TitleData.GetEventMatchType (events [e]), map = map});
			}
			randomModeOptions.Add (new RandomModeOption (){ eventId = -1, matchType = MatchType.freeForAll, map = map});
			randomModeOptions.Add (new RandomModeOption (){ eventId = -1, matchType = MatchType.teamDeathMatch, map = map});
			// This picks one of the options just added for the random map, so the game loads with
			// its mode and event.
			SetRandomMode ();
			LoadGame ();
		}
	}

	void OnFailedToConnectToPhoton(DisconnectCause cause) {
		if (PhotonNetwork.connected == true || PhotonNetwork.connecting == true)
			PhotonNetwork.Disconnect ();
		NetworkSetup.Instance.disconnectReason = DisconectReason.failedConnectPhoton;
		SceneManager.LoadScene (2);
	}

	void LoadGame() {
		if (PhotonNetwork.connected == true || PhotonNetwork.connecting == true)
			PhotonNetwork.Disconnect ();
		NetworkManager.mapName = mapName;
		NetworkManager.matchType = matchType;
		NetworkManager.eventId = eventId;
		NetworkManager.mapType = mapType;
		LoaderScreen.Instance.LoadScene (mapName, true);
	}

	bool SetRandomMode() {
		if (randomModeOptions.Count == 0)
			return false;
		int rand = UnityEngine.Random.Range(0, randomModeOptions.Count);
		matchType = randomModeOptions[rand].matchType;
		eventId = randomModeOptions[rand].eventId;
		// An eventId of -1 marks an option without an event, so it maps to a normal map type.
		mapType = eventId == -1 ? MapType.Normal : MapType.Event;
		mapName = randomModeOptions [rand].map;
		randomModeOptions.RemoveAt (rand);
		return true;
	}

    string CreateSqlSearchString()
    {
        int strength = MyProfile.Instance.profile.GetStrongestVehicle();
        // The league window is clamped to valid divisions. With division 3 and range 2, rooms from
        // 1 to 5 match. Near the top, the upper bound stops at the last index.
        int lDown = MyProfile.Instance.profile.division - TitleData.matchMaking.leagueRange > 0 ? MyProfile.Instance.profile.division - TitleData.matchMaking.leagueRange : 0;
        int lUp = (MyProfile.Instance.profile.division + TitleData.matchMaking.leagueRange < TitleData.division.Length) ? MyProfile.Instance.profile.division + TitleData.matchMaking.leagueRange : TitleData.division.Length - 1;
        // The strength window is clamped at zero only at the bottom. The upper bound is not
        // capped.
        int sDown = strength - TitleData.matchMaking.strengthRange > 0 ? strength - TitleData.matchMaking.strengthRange : 0;
        int sUp = strength + TitleData.matchMaking.strengthRange;
        // Doubling any double quote keeps a map name from ending the quoted SQL literal early.
        string safeMapName = (mapName ?? string.Empty).Replace("\"", "\"\"");
        return RoomProperties.map + " = \"" + safeMapName + "\" AND "
                + RoomProperties.mode + " = " + (int)matchType + " AND "
                + RoomProperties.skillLevel + " >= " + lDown + " AND " + RoomProperties.skillLevel + " <= " + lUp + " AND "
            + RoomProperties.strength + " >= " + sDown + " AND " + RoomProperties.strength + " <= " + sUp + " AND "
            + RoomProperties.legion + "= \"false\" AND "
            + RoomProperties.type + " = " + (int)mapType + " AND "
            + RoomProperties.eventId + " = " + eventId;
    }
}
