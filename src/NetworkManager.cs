/*
 * Takes one client from connecting to Photon to having a vehicle in a match. Start connects to a
 * region, and OnConnectedToMaster tags the player and joins an SQL lobby, or in tutorial mode
 * creates a hidden room. OnJoinedLobby then picks an invite search, a private first match, a
 * rejoin or an SQL-filtered random join, and OnJoinedRoom sets the team and spawns the vehicle
 * through InstaTank. Match settings live in static fields that these callbacks read in turn.
 * Pausing hands the master role to another active human and records the time that resume checks
 * against timeOut, and failures go through DisconnectUser.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.SceneManagement;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>
/// The On-prefixed methods are Photon callbacks called by name, so renaming them stops them from
/// firing; Instance points at the object that last ran Awake.
/// </summary>
public class NetworkManager : MonoBehaviour
{
    /// <summary>
    /// When true, the session runs in Photon offline mode with a hidden two-slot room, a fixed NPC
    /// name seed, the catalog's first vehicle and the tutorial spawn points.
    /// </summary>
    public static ObscuredBool tutorial = false;
    public static MapType mapType = MapType.Normal;
    public static ObscuredInt eventPos = -1;
    /// <summary>
    /// Written into every room and matched exactly by all three SQL filters, so players only meet
    /// others with the same event id.
    /// </summary>
    public static ObscuredInt eventId = -1;

    [Header("Network Manager")]
    [HideInInspector]
    public InRoomTime roomTime;

    /// <summary>
    /// Non-null means this client follows an invite: it searches for rooms whose TeamRed or
    /// TeamBlue equals this string and advertises leaderName as "false". Null means it advertises
    /// its own name plus country instead.
    /// </summary>
    public static string leader = null;
    /// <summary>
    /// Legion averages used as the room's skill and strength when a creator opens a legion room,
    /// and as the centres of the legion search window.
    /// </summary>
    public static int legionMeanDivision = 0;
    public static int legionMeanStrength = 0;
    /// <summary>
    /// A legion creator looks for rooms of other legions and, failing that, creates one; it and
    /// isFollowing also stop Start's region fallback loop after the first attempt.
    /// </summary>
    public static bool isCreator = false;
    public static bool isFollowing = false;
    public static MatchType matchType = MatchType.freeForAll;
    public static Team team = Team.none;

    public static string mapName = string.Empty;
    public static CloudRegionCode region = CloudRegionCode.us;
    public static string countryCode = "US";
    /// <summary>
    /// Seconds allowed away on pause before a resume disconnects; multiplied by 1000 it also
    /// becomes the room and player time-to-live in milliseconds.
    /// </summary>
    public static float timeOut = 10f;
    /// <summary>
    /// Once set, the pause and connection-loss callbacks return early.
    /// </summary>
    public static ObscuredBool matchOver = false;
    public static bool kicked = false;
    /// <summary>
    /// Holds the Photon error code from a failed join, or 1, or a separate fixed value for a client
    /// timeout; set together with kicked.
    /// </summary>
    public static int kickedCode = 0;
    public static bool reconnect = false;
    /// <summary>
    /// When non-empty, OnJoinedLobby rejoins this room by name instead of searching; a failed join
    /// clears it.
    /// </summary>
    public static string quickMatchRoomName = null;
    public static bool isQuickMatch = false;
    /// <summary>
    /// Makes OnJoinedRoom's setup run once per scene and stops Start from reconnecting; Awake
    /// clears it.
    /// </summary>
    public static bool joined = false;

    /// <summary>
    /// Any value other than -1 replaces the vehicle chosen for every NPC in AddNpc.
    /// </summary>
    [SerializeField]
    private int npcForceId = -1;

    [HideInInspector]
    public GameObject currentVehicle;
    
    /// <summary>
    /// Fired once, on the first room join, before NPC names are generated and the vehicle spawns.
    /// </summary>
    public static Action OnEnterMatch;

    /// <summary>
    /// Real time of the last pause, compared on resume and through IsTimeout.
    /// </summary>
    private float pauseTime;
    /// <summary>
    /// Time.time when the invite search began; JoinLeaderMatch gives up 20 s after it.
    /// </summary>
    private float invitedTimeOut;
    /// <summary>
    /// The SQL lobby joined in OnConnectedToMaster and passed to every search and room creation; it
    /// stays null in tutorial mode.
    /// </summary>
    private TypedLobby Lobby;

    private bool IsTimeout
    {
        get
        {
            // Uses realtimeSinceStartup so time spent suspended counts: paused at 100 and resumed
            // at 109 with timeOut 10 gives 9, which is not a timeout.
            return Time.realtimeSinceStartup - pauseTime > timeOut;
        }
    }

    /// <summary>
    /// Read through GetSavedState, keyed by id.
    /// </summary>
    private Dictionary<int, SavedState> savedStates = new Dictionary<int, SavedState>(8);
    /// <summary>
    /// -1 means not read yet; AddNpc loads it once from the room's strength property, and
    /// GetUpgradeLevel aims NPC upgrades at it.
    /// </summary>
    private int npcTargetStrength = -1;

    public static NetworkManager Instance = null;
    
    /// <summary>
    /// True only for legion members, creator or follower, playing team deathmatch or domination.
    /// </summary>
    public static bool IsLegionTeamDeathMatch
    {
        get
        {
            return (isCreator || isFollowing) && (matchType == MatchType.teamDeathMatch || matchType == MatchType.domination);
        }
    }

    public static string battleType
    {
        get
        {
            // Event maps take precedence over the match type; domination, boss and free-for-all
            // all report "deathmatch".
            if (mapType == MapType.Event)
                return "event";

            if (matchType == MatchType.teamDeathMatch)
                return "team";

            return "deathmatch";
        }
    }

    /// <summary>
    /// Static fields keep their values across scene loads, so the per-match flags are reset here,
    /// before Start reads joined.
    /// </summary>
    void Awake()
    {
        MyProfile.Instance.inGameData.Reset();
        reconnect       = false;
        matchOver       = false;
        Instance        = this;
        kicked          = false;
        joined          = false;
        roomTime        = GetComponent<InRoomTime>();
        SetupAnalytics();
    }

    void OnDisable()
    {
        // Leaving the scene or disabling this object closes the Photon connection.
        if (PhotonNetwork.connected)
            PhotonNetwork.Disconnect();
    }

    void Start()
    {
        // Offline mode has to be set before the connection is attempted, so tutorials never reach
        // the servers.
        PhotonNetwork.offlineMode       = tutorial;

        if (!PhotonNetwork.connected && !PhotonNetwork.connecting && !joined)
        {
            PhotonNetwork.autoJoinLobby     = false;
            CloudRegionCode firstRegion     = region;
            // Tries regions in enum order from the chosen one, wrapping round, and stops at the
            // first region whose ConnectToRegion returns true; legion members make one attempt
            // only. With five regions starting at 3, it tries 3, 4, 0, 1 and 2, and then gives up
            // when the index comes back to 3.
            while (!PhotonNetwork.ConnectToRegion(region, Const.VERSION) && (!isCreator && !isFollowing))
            {
                int i                       = (int)region;
                i++;
                // The wrap uses the count of enum names, so it relies on CloudRegionCode values
                // running from 0 without gaps; region keeps the last region tried for later
                // sessions.
                i %= (Enum.GetNames(typeof(CloudRegionCode)).Length);
                region                      = (CloudRegionCode)i;

                if (region == firstRegion)
                {
                    DisconnectUser(true, DisconectReason.failedConnectPhoton, "can't connect to any region");
                    break;
                }
            }
        }
    }

    void OnApplicationQuit()
    {
        // Quitting counts as a forced disconnect, so it also tries to load the hangar and records
        // the battle with the appQuit reason.
        DisconnectUser(true, DisconectReason.appQuit);
    }

    void OnApplicationPause(bool paused)
    {
        // After the match ends, pausing changes nothing, so results stay on screen.
        if (matchOver)
            return;

        if (tutorial)
        {
            // Tutorials just stay offline; there is no room to hand over or rejoin.
            PhotonNetwork.offlineMode         = true;
            return;
        }

        if (paused)
        {
            TransferMasterAndPause();
        }
        else if (Time.realtimeSinceStartup - pauseTime > 110f)
        {
            ConnectionStatus.Instance.Restart();
        }
        else
        {
            if (PhotonNetwork.connected)
            {
                // Still connected but away longer than timeOut: this player is removed rather than
                // resumed.
                if (IsTimeout)
                {
                    DisconnectUser(true, DisconectReason.pauseTimeout);
                    return;
                }

                // Resume sends the same UserPaused RPC that the pause sent, then lets the room
                // manager unhide the match.
                if (currentVehicle != null)
                    currentVehicle.GetComponent<NetworkTank>().photonView.RPC("UserPaused", PhotonTargets.Others);

                NetworkRoomManager.Instance.CheckAndUnHide();
            }
            else if (NetworkRoomManager.Instance && !IsTimeout && PhotonNetwork.ReconnectAndRejoin())
            {
                MyProfile.epValues.reconnect++;

                if (currentVehicle != null)
                    currentVehicle.GetComponent<NetworkTank>().photonView.RPC("UserPaused", PhotonTargets.Others);

                NetworkRoomManager.Instance.CheckAndUnHide();
            }
            else
            {
                // Any resume that can neither continue nor rejoin ends in the hangar.
                DisconnectUser(true, DisconectReason.pauseTimeout2);
            }
        }
    }

    /// <summary>
    /// Starting and used vehicle both begin as the active vehicle, and the analytics values are
    /// cleared first so nothing carries over from the last match.
    /// </summary>
    void SetupAnalytics()
    {
        MyProfile.epValues.Clear();
        MyProfile.epValues.starting_vehicle = (int)MyProfile.Instance.profile.activeVehicle;
        MyProfile.epValues.vehicle_used = (int)MyProfile.Instance.profile.activeVehicle;
        MyProfile.epValues.defend_equip = MyProfile.Instance.profile.activeDefensive;
        MyProfile.epValues.attack_equip = MyProfile.Instance.profile.activeOffensive;
    }

    #region Match Making
    /// <summary>
    /// Properties for a public room, with one value for each key in GetRoomProperties so the lobby
    /// SQL can filter on them. "false" in legion, TeamRed and TeamBlue marks a room that is not a
    /// legion room.
    /// </summary>
    private Hashtable GetExpectedRoomProperties()
    {
        Hashtable properties = new Hashtable();

        properties.Add(RoomProperties.map, mapName);
        properties.Add(RoomProperties.mode, (int)matchType);
        properties.Add(RoomProperties.skillLevel, MyProfile.Instance.profile.division);
        properties.Add(RoomProperties.legion, "false");
        properties.Add(RoomProperties.TeamRed, "false");
        properties.Add(RoomProperties.TeamBlue, "false");
        properties.Add(RoomProperties.type, (int)mapType);
        properties.Add(RoomProperties.eventId, (int)eventId);
        // Random.Range with ints excludes the upper bound, so the seed lies in 0 to 9,999,999;
        // joiners read it to build the same NPC names.
        properties.Add(RoomProperties.npcNamesSeed, UnityEngine.Random.Range(0, 10000000));
        properties.Add(RoomProperties.strength, MyProfile.Instance.profile.GetStrongestVehicle());

        return properties;
    }

    /// <summary>
    /// TeamRed carries the creator's name plus country, the same string followers store in leader,
    /// so CreateSqlInvitedSearchString finds this room; TeamBlue "false" leaves it open for an
    /// opposing legion.
    /// </summary>
    private Hashtable GetExpectedLegionRoomProperties()
    {
        Hashtable properties = new Hashtable();

        properties.Add(RoomProperties.map, mapName);
        properties.Add(RoomProperties.mode, (int)matchType);
        properties.Add(RoomProperties.skillLevel, legionMeanDivision);
        properties.Add(RoomProperties.legion, MyProfile.Instance.profile.legionId.ToString());
        properties.Add(RoomProperties.TeamRed, MyProfile.Instance.profile.name.ToString() + MyProfile.Instance.profile.country.ToString());
        properties.Add(RoomProperties.TeamBlue, "false");
        properties.Add(RoomProperties.type, (int)mapType);
        properties.Add(RoomProperties.eventId, (int)eventId);
        properties.Add(RoomProperties.npcNamesSeed, UnityEngine.Random.Range(0, 10000000));
        properties.Add(RoomProperties.strength, legionMeanStrength);
        
        return properties;
    }

    /// <summary>
    /// Keys exposed to the lobby for SQL filtering; npcNamesSeed is left out, so it is only
    /// readable from inside the room.
    /// </summary>
    private string[] GetRoomProperties()
    {
        return new string[]
        {
            RoomProperties.map,
            RoomProperties.mode,
            RoomProperties.skillLevel,
            RoomProperties.legion,
            RoomProperties.TeamRed,
            RoomProperties.TeamBlue,
            RoomProperties.type,
            RoomProperties.eventId,
            RoomProperties.strength
        };
    }

    /// <summary>
    /// Doubles every double quote so a value stays one quoted SQL string literal: a"b becomes a""b.
    /// Null stays null.
    /// </summary>
    private static string EscapeSql(string value)
    {
        return value == null ? null : value.Replace("\"", "\"\"");
    }

    /// <summary>
    /// Builds a window around the player's division and strongest vehicle. With division 1,
    /// leagueRange 2 and 10 divisions, skill runs from 0 to 3, because -1 is clamped to 0. With
    /// division 9 it runs from 7 to 9. Strength 500 with range 100 gives 400 to 600; only the lower
    /// bound is clamped.
    /// </summary>
    private string CreateSqlSearchString()
    {
        int strength                = MyProfile.Instance.profile.GetStrongestVehicle();

        int divisionMin             = MyProfile.Instance.profile.division - TitleData.matchMaking.leagueRange > 0 ? MyProfile.Instance.profile.division - TitleData.matchMaking.leagueRange : 0;
        int divisionMax             = MyProfile.Instance.profile.division + TitleData.matchMaking.leagueRange < TitleData.division.Length ? MyProfile.Instance.profile.division + TitleData.matchMaking.leagueRange : TitleData.division.Length - 1;

        int strengthMin             = strength - TitleData.matchMaking.strengthRange > 0 ? strength - TitleData.matchMaking.strengthRange : 0;
        int strengthMax             = strength + TitleData.matchMaking.strengthRange;

        return RoomProperties.map + " = \"" + EscapeSql(mapName)
            + "\" AND " + RoomProperties.mode + " = " + (int)matchType
            + " AND " + RoomProperties.skillLevel + " >= " + divisionMin
            + " AND " + RoomProperties.skillLevel + " <= " + divisionMax
            + " AND " + RoomProperties.strength + " >= " + strengthMin
            + " AND " + RoomProperties.strength + " <= " + strengthMax
            + " AND " +  RoomProperties.legion + "= \"false\""
            + " AND " +  RoomProperties.type + " = " + (int)mapType
            + " AND " +  RoomProperties.eventId + " = " + (int)eventId
            + string.Empty;
    }

    /// <summary>
    /// Legion window with no clamping: legionMeanDivision 1 with legionLeagueRange 2 gives -1 to 3.
    /// It skips non-legion rooms and rooms of the player's own legion, and needs TeamBlue "false",
    /// meaning no opponent legion yet.
    /// </summary>
    private string CreateSqlLeaderLegionSearchString()
    {
        return RoomProperties.map + " = \"" + EscapeSql(mapName)
            + "\" AND " + RoomProperties.mode + " = " + (int)matchType
            + " AND " + RoomProperties.skillLevel + " >= " + (legionMeanDivision - TitleData.matchMaking.legionLeagueRange)
            + " AND " + RoomProperties.skillLevel + " <= " + (legionMeanDivision + TitleData.matchMaking.legionLeagueRange)
            + " AND " + RoomProperties.strength + " >= " + (legionMeanStrength - TitleData.matchMaking.legionStrengthRange)
            + " AND " + RoomProperties.strength + " <= " + (legionMeanStrength + TitleData.matchMaking.legionStrengthRange)
            + " AND " + RoomProperties.legion + " != \"false\""
            + " AND " + RoomProperties.legion + " != \""+ EscapeSql(MyProfile.Instance.profile.legionId.ToString()) + "\""
            + " AND " + RoomProperties.TeamBlue + " = \"false\""
            + " AND " + RoomProperties.type + " = " + (int)mapType
            + " AND " + RoomProperties.eventId + " = " + (int)eventId
            + string.Empty;
    }

    /// <summary>
    /// Matches any room where the leader string sits on either team, ignoring skill and strength.
    /// </summary>
    private string CreateSqlInvitedSearchString()
    {
        return RoomProperties.map + " = \"" + EscapeSql(mapName)
            + "\" AND " + RoomProperties.mode + " = " + (int)matchType
            + " AND (" + RoomProperties.TeamBlue + " = \"" + EscapeSql(leader) + "\" OR " + RoomProperties.TeamRed + " = \"" + EscapeSql(leader) + "\")"
            + " AND " + RoomProperties.type + " = " + (int)mapType
            + " AND " + RoomProperties.eventId + " = " + (int)eventId
            + string.Empty;
    }

    /// <summary>
    /// Entry point for match and join any room using SqlFilting
    /// </summary>
    void OnConnectedToMaster()
    {
        // The legion tag is wrapped in brackets; a legion stored as the text "null" is treated the
        // same as no legion.
        string legionName = string.Empty;

        if (MyProfile.Instance.profile.legion != null && MyProfile.Instance.profile.legion != "null")
            legionName = "[" + MyProfile.Instance.profile.legion + "]";

        PhotonPlayer player = PhotonNetwork.player;

        Hashtable userProperties = new Hashtable();

        userProperties.Add("legionName", legionName);
        // A player with no leader advertises itself as leader so members it invites can match on
        // the same string.
        userProperties.Add("leaderName", (leader == null) ? MyProfile.Instance.profile.name.ToString() + MyProfile.Instance.profile.country.ToString() : "false");
        player.SetCustomProperties(userProperties);

        PhotonNetwork.player.NickName = MyProfile.Instance.profile.name.ToString();

        // Only non-tutorial clients enter the SQL lobby; OnJoinedLobby runs from there.
        if (!tutorial)
        {
            Lobby = new TypedLobby("SqlLobby", LobbyType.SqlLobby);
            PhotonNetwork.JoinLobby(Lobby);
        }
        else
        {
            // The tutorial skips matchmaking: a hidden two-slot room in the default lobby, so
            // OnJoinedLobby never runs for it.
            RoomOptions ro = new RoomOptions() { IsVisible = false, MaxPlayers = 2 };
            PhotonNetwork.CreateRoom(null, ro, new TypedLobby() { Type = LobbyType.Default });
        }
    }

    void OnJoinedLobby() // Queue Control Entry
    {
        // Precedence is invite, then first match, then quick-match rejoin, then a filtered random
        // join.
        if (leader != null)
        {
            invitedTimeOut              = Time.time;
            // The 20 s invite budget starts here, and the first search goes out half a second
            // later.
            Invoke("JoinLeaderMatch", 0.5f);
        }
        else
        {
            if (MyProfile.Instance && MyProfile.Instance.firstMatch)
            {
                CreateFirstMatch();
            }
            else
            {
                if (!string.IsNullOrEmpty(quickMatchRoomName))
                {
                    PhotonNetwork.ReJoinRoom(quickMatchRoomName);
                }
                else
                {
                    string sql                  = string.Empty;

                    // Only legion creators search among legion rooms; followers reach the invite
                    // branch above instead.
                    if (isCreator)
                        sql                     = CreateSqlLeaderLegionSearchString();
                    else
                        sql                     = CreateSqlSearchString();
                    
                    // The filter does the matching, so no expected properties are passed; FillRoom
                    // prefers the fullest of the matching rooms.
                    PhotonNetwork.JoinRandomRoom(null, 8, MatchmakingMode.FillRoom, Lobby, sql);
                }
            }
        }
    }

    /// <summary>
    /// When no room matches, a visible eight-player room is created carrying the same properties
    /// that were searched for, so later searchers can find it. Invite followers never create; they
    /// retry half a second later until JoinLeaderMatch's 20 s run out.
    /// </summary>
    void OnPhotonRandomJoinFailed(object[] codeAndMsg)
    {
        RoomOptions ro = new RoomOptions()
        {
            IsVisible = true,
            MaxPlayers = 8,
            IsOpen = true
        };

        ro.CustomRoomPropertiesForLobby = GetRoomProperties();
        // The cast binds before the multiplication: timeOut 10.5 becomes 10 and then 10000 ms.
        ro.EmptyRoomTtl = (int)timeOut * 1000;
        ro.PlayerTtl = (int)timeOut * 1000;

        if (isCreator)
        {
            ro.CustomRoomProperties     = GetExpectedLegionRoomProperties();
            PhotonNetwork.CreateRoom(null, ro, Lobby);
        }
        else if (leader != null)
        {
            Invoke("JoinLeaderMatch", 0.5f);
        }
        else
        {
            ro.CustomRoomProperties     = GetExpectedRoomProperties();
            PhotonNetwork.CreateRoom(null, ro, Lobby);
        }
    }

    /// <summary>
    /// A closed, hidden room for one player, so no one else can join the first match.
    /// </summary>
    private void CreateFirstMatch()
    {
        RoomOptions ro = new RoomOptions()
        {
            IsVisible = false,
            MaxPlayers = 1,
            IsOpen = false
        };

        ro.CustomRoomPropertiesForLobby = GetRoomProperties();
        ro.EmptyRoomTtl = (int)timeOut * 1000;
        ro.PlayerTtl = (int)timeOut * 1000;
        ro.CustomRoomProperties = GetExpectedRoomProperties();
        PhotonNetwork.CreateRoom(null, ro, Lobby);
    }

    void OnJoinedRoom()
    {
        // A rejoin after resume can bring this callback again; the flag keeps a second vehicle and
        // NPC set from being made.
        if (!joined)
        {
            if (OnEnterMatch != null)
                OnEnterMatch();

            // Every client takes the room's shared seed, so NPC names agree; tutorial rooms have
            // no properties and use a fixed seed.
            GamePool.GenerateNpcNames(tutorial ? 666 : int.Parse(PhotonNetwork.room.CustomProperties[RoomProperties.npcNamesSeed].ToString()));

            // Ends any pending invite retry now that a room is joined.
            CancelInvoke("JoinLeaderMatch");

            // In team modes, the master client, which is the creator on a fresh room, takes red.
            if (PhotonNetwork.isMasterClient && matchType != MatchType.freeForAll && matchType != MatchType.boss)
                team = Team.red;

            if (!PhotonNetwork.isMasterClient)
            {
                // Non-master legion members in team modes take the side whose TeamRed or TeamBlue
                // matches their leader; with no leader, as a creator joining another legion's
                // room, they take blue. Everyone else stays at none and InstaTank waits for a
                // team.
                if (isFollowing || isCreator)
                {
                    if (matchType == MatchType.teamDeathMatch || matchType == MatchType.domination)
                    {
                        if (leader != null)
                        {
                            if (PhotonNetwork.room.CustomProperties[RoomProperties.TeamBlue].ToString() == leader)
                                team = Team.blue;

                            if (PhotonNetwork.room.CustomProperties[RoomProperties.TeamRed].ToString() == leader)
                                team = Team.red;
                        }
                        else
                        {
                            team = Team.blue;
                        }
                    }
                }
            }

            InstaTank();

            // In boss mode the master spawns the boss as a scene object, passing its id and the
            // strongest armor times five, truncated.
            if (matchType == MatchType.boss && PhotonNetwork.isMasterClient)
            {
                Vector3 pos = GamePool.Instance.RandomDistantPoint(VehicleType.ground, true);

                object[] data = new object[]
                {
                    Const.KaijuId,
                    (int)(MyProfile.Instance.profile.GetStrongestArmor() * 5f)
                };

                PhotonNetwork.InstantiateSceneObject("Tech/Strike_Godzilla", pos, Quaternion.Euler(0, 180, 0), 0, data);
            }

            if (tutorial)
            {
                // The tutorial adds one NPC per tutorial spawn point, in order.
                for (int i = 0; i < TutorialManager.Instance.npcSpawnPoint.Length; i++)
                {
                    AddNpc(i);
                }
            }

            joined = true;
        }
    }

    void OnPhotonJoinRoomFailed(object[] codeAndMsg)
    {
        // Clearing the name makes the next lobby join search normally instead of retrying the same
        // room.
        if (!string.IsNullOrEmpty(quickMatchRoomName))
            quickMatchRoomName = null;

        // The first element holds Photon's error code; it is kept in kickedCode before returning
        // to the hangar.
        kickedCode = int.Parse(codeAndMsg[0].ToString());
        kicked = true;
        DisconnectUser(true, DisconectReason.joinRoomFail, kickedCode.ToString());
    }

    void JoinLeaderMatch()
    {
        // The 20 s run from OnJoinedLobby; each failed invite search reschedules this method
        // through OnPhotonRandomJoinFailed.
        if (Time.time - invitedTimeOut > 20f)
        {
            DisconnectUser(true, DisconectReason.legionInviteTimeout);
            return;
        }

        // A join that finished during the delay makes the scheduled search unneeded.
        if (!PhotonNetwork.inRoom)
        {
            string sql = CreateSqlInvitedSearchString();

            PhotonNetwork.JoinRandomRoom(null, 8, MatchmakingMode.FillRoom, Lobby, sql);
        }

    }

    /// <summary>
    /// Checks every frame for up to 10 s until a team is assigned, waits one more second, then
    /// calls InstaTank again, which repeats its checks.
    /// </summary>
    IEnumerator WaitForTeamSet()
    {
        float time = Time.time;

        while (team == Team.none)
        {
            if (Time.time - time > 10f)
            {
                DisconnectUser(true, DisconectReason.noMasterResponse);
                yield break;
            }

            yield return null;
        }

        yield return new WaitForSeconds(1f);

        InstaTank();
    }

    /// <summary>
    /// Same pattern for the room manager, which the creator spawns as a scene object; 10 s without
    /// it disconnects.
    /// </summary>
    IEnumerator WaitForRoomManager()
    {
        float time = Time.time;

        while (NetworkRoomManager.Instance == null)
        {
            if (Time.time - time > 10f)
            {
                DisconnectUser(true, DisconectReason.noNetworkRoomManager);
                yield break;
            }

            yield return null;
        }

        yield return new WaitForSeconds(1f);

        InstaTank();
    }

    /// <summary>
    /// Runs only on the client that created the room. Shared managers are spawned as scene objects,
    /// owned by the room rather than by this player, and each is skipped if one already exists.
    /// </summary>
    void OnCreatedRoom()
    {
        if (!PickupsManager.Instance)
        {
            PhotonNetwork.InstantiateSceneObject("PickupsManager", Vector3.zero, Quaternion.identity, 0, null);
        }

        if (!tutorial)
        {
            if (!NetworkRoomManager.Instance)
            {
                PhotonNetwork.InstantiateSceneObject("NetworkRoomManager", Vector3.zero, Quaternion.identity, 0, null);
            }
            
            if (!SquadController.Instance)
            {                
                // Picks a random index among enabled squad settings; with none enabled, index 0 is
                // used. The index is cast to UnitType, so setting i must line up with UnitType
                // value i, and types other than the two below spawn no squad.
                var allowedIndexies = new List<int>(TitleData.squadSettings.Length);
                for (int i = 0; i < TitleData.squadSettings.Length; i++)
                {
                    if (TitleData.squadSettings[i].enabled)
                        allowedIndexies.Add(i);
                }

                int index = 0;
                if (allowedIndexies.Count > 0)
                    index = allowedIndexies[UnityEngine.Random.Range(0, allowedIndexies.Count)];
                
                switch ((UnitType)index)
                {
                    case UnitType.suicideDrone:
                        PhotonNetwork.InstantiateSceneObject("DroneSquadController", Vector3.zero, Quaternion.identity, 0, null);
                        break;
                    case UnitType.suicideSpider:
                        PhotonNetwork.InstantiateSceneObject("SpiderSquadController", Vector3.zero, Quaternion.identity, 0, null);
                        break;
                }
            }
            
        }
        else
        {
            if (!TutorialManager.Instance)
            {
                PhotonNetwork.InstantiateSceneObject("TutorialManager", Vector3.zero, Quaternion.identity, 0, null);
            }
        }

        // Domination needs its manager in both tutorial and normal rooms.
        if (matchType == MatchType.domination)
        {
            if (!DominationManager.Instance)
            {
                PhotonNetwork.InstantiateSceneObject("DominationManager", Vector3.zero, Quaternion.identity, 0, null);
            }
        }
    }
    #endregion
    
    /// <summary>
    /// A pausing master hands the role to the first pooled tank owned by another active, unpaused
    /// human, not an NPC. If there is no such tank, or it is alone, the match is hidden instead.
    /// Every pausing client then notifies the others and stamps pauseTime.
    /// </summary>
    void TransferMasterAndPause()
    {
        if (PhotonNetwork.isMasterClient && !tutorial)
        {
            if (PhotonNetwork.playerList.Length > 1)
            {
                bool set = false;

                if (GamePool.Instance)
                {
                    for (int i = 0; i < GamePool.Instance.networkTank.Count; i++)
                    {
                        NetworkTank tank = GamePool.Instance.networkTank[i];

                        if (tank != null && !tank.userPaused && tank.photonView.ownerId != PhotonNetwork.player.ID
                            && !tank.GetComponent<TankController>().npc && !tank.photonView.owner.IsInactive)
                        {
                            PhotonNetwork.SetMasterClient(tank.photonView.owner);
                            set = true;
                            break;
                        }
                    }
                }

                if (!set && NetworkRoomManager.Instance)
                {
                    NetworkRoomManager.Instance.HideMatch();
                }
            }
            else if (NetworkRoomManager.Instance)
            {
                NetworkRoomManager.Instance.HideMatch();
            }
        }

        if (currentVehicle != null)
            currentVehicle.GetComponent<NetworkTank>().photonView.RPC("UserPaused", PhotonTargets.Others);

        pauseTime = Time.realtimeSinceStartup;
        // Flushes queued messages at once, since the app is about to be suspended and the regular
        // send loop may not run.
        PhotonNetwork.SendOutgoingCommands();
    }

    void OnConnectionFail(DisconnectCause cause)
    {
        if (matchOver)
            return;

        // A client-side timeout gets its own code; every other cause sets kickedCode to 1.
        if (cause == DisconnectCause.DisconnectByClientTimeout)
        {
            kickedCode = 6234324;
        }
            
        kicked = true;
        if (cause != DisconnectCause.DisconnectByClientTimeout)
            kickedCode = 1;
        DisconnectUser(true, DisconectReason.connectionFail, cause.ToString());
    }

    void OnFailedToConnectToPhoton(DisconnectCause cause)
    {
        kicked = true;
        kickedCode = 1;
        DisconnectUser(true, DisconectReason.failedConnectPhoton, cause.ToString());
    }

    /// <summary>
    /// Tries equal levels for all five upgrade slots from 0 up and returns the first whose combat
    /// strength reaches the target plus a random offset. If none reaches it, it returns the top
    /// level. With target 500 and an offset range of 50 each way, the goal falls between 450 and
    /// 550. If levels 0 to 2 give 300, 420 and 510 against a goal of 480, it returns 2. Pattern and
    /// decal arrive already reduced by one.
    /// </summary>
    private uint GetUpgradeLevel(int vehicleId, int pattern, int decal)
    {
        PlayerVehicle veh = new PlayerVehicle();

        uint maxUpgrade = (uint)Catalog.Instance.GetVehicleMaxLevelUpgrade(vehicleId);
        float targetStrength = npcTargetStrength + UnityEngine.Random.Range(-TitleData.npcParams.upgradeStrengthRange.x, TitleData.npcParams.upgradeStrengthRange.y);

        for (uint i = 0; i < maxUpgrade; i++)
        {
            veh.supply = i;
            veh.mobility = i;
            veh.hull = i;
            veh.firePower = i;
            veh.engine = i;

            int strenght = MyProfile.Instance.GetCombatStrength(vehicleId, decal, pattern, veh);

            if (strenght >= targetStrength)
                return i;
        }

        return maxUpgrade - 1;
    }

    /// <summary>
    /// Spawns the local player's vehicle once a room manager exists (except in the tutorial) and a
    /// team is set in team modes; otherwise it starts a coroutine that waits and calls it again.
    /// </summary>
    public void InstaTank()
    {
        if (NetworkRoomManager.Instance == null && !tutorial)
        {
            StartCoroutine(WaitForRoomManager());
            return;
        }

        if (team == Team.none && matchType != MatchType.freeForAll && matchType != MatchType.boss)
        { 
            StartCoroutine(WaitForTeamSet());
            return;
        }

        if (MyProfile.Instance.profile.name != null)
            PhotonNetwork.player.NickName = MyProfile.Instance.profile.name;
        else
            PhotonNetwork.player.NickName = "Player" + PhotonNetwork.player.ID.ToString("00");

        // When the room manager reports unbalanced teams, the player switches to the team it
        // suggests and tells every client, sending id and team as bytes.
        if (NetworkRoomManager.Instance != null && NetworkRoomManager.Instance.AreTeamsUnfair())
        {
            Team newTeam = NetworkRoomManager.Instance.GetTeam();

            if (team != newTeam)
            {
                team = newTeam;

                int id = PhotonNetwork.player.ID;
                NetworkRoomManager.Instance.photonView.RPC("ChangePlayerTeam", PhotonTargets.All, new object[] { (byte)id, (byte)team });
            }
        }

        VehicleType type                        = Catalog.Instance.GetVehicleType((int)MyProfile.Instance.profile.activeVehicle);
        ObscuredPlayerVehicle vehData           = MyProfile.Instance.profile.GetVehicleData(-1);

        // The 13 slots are shared with AddNpc: country, NPC flag, team, NPC id (0 for players),
        // pattern+1 and decal+1 with 0 meaning none, vehicle id, five upgrade levels and an HP
        // bonus. Byte casts drop values above 255.
        object[] data = new object[13];
        data[0] = countryCode;
        data[1] = false;
        data[2] = (byte)team;
        data[3] = (byte)(0);
        data[4] = tutorial? (byte)0 : (byte)(MyProfile.Instance.profile.activePattern + 1);
        data[5] = tutorial ? (byte)(Catalog.Instance.GetFirstVehicle()) : (byte)MyProfile.Instance.profile.activeVehicle;
        data[6] = tutorial ? (byte)0 : (byte)(MyProfile.Instance.profile.activeDecal + 1);
        data[7] = tutorial ? (byte)0 : (byte)(uint)vehData.firePower;
        data[8] = tutorial ? (byte)0 : (byte)(uint)vehData.supply;
        data[9] = tutorial ? (byte)0 : (byte)(uint)vehData.hull;
        data[10] = tutorial ? (byte)0 : (byte)(uint)vehData.engine;
        data[11] = tutorial ? (byte)0 : (byte)(uint)vehData.mobility;
        data[12] = (byte)(tutorial ? 0 : TitleData.GetHPBonus((ulong)MyProfile.Instance.profile.battles));

        // The tutorial always spawns a ground vehicle at its player spawn point; otherwise a
        // random revive point for the vehicle type is used.
        currentVehicle = PhotonNetwork.Instantiate(
            tutorial ? VehicleType.ground.ToString() : type.ToString(),
            tutorial ? TutorialManager.Instance.playerSpawnPoint.position : GamePool.Instance.RandomRevivePoint(type),
            Quaternion.identity, 0, data);

        if (!tutorial)
            TopBar.Instance.ShowMatchType();
    }

    /// <summary>
    /// Spawns near a given position; it skips the room-manager and team waits and the tutorial
    /// substitutions, so GamePool must already exist.
    /// </summary>
    public void InstaTank(Vector3 pos)
    {
        if (MyProfile.Instance.profile.name != null)
            PhotonNetwork.player.NickName = MyProfile.Instance.profile.name;
        else
            PhotonNetwork.player.NickName = "Player" + PhotonNetwork.player.ID.ToString("00");

        if (NetworkRoomManager.Instance != null && NetworkRoomManager.Instance.AreTeamsUnfair())
        {
            Team newTeam = NetworkRoomManager.Instance.GetTeam();

            if (team != newTeam)
            {
                team = newTeam;

                int id = PhotonNetwork.player.ID;
                NetworkRoomManager.Instance.photonView.RPC("ChangePlayerTeam", PhotonTargets.All, new object[] { (byte)id, (byte)team });
            }
        }

        VehicleType type = Catalog.Instance.GetVehicleType((int)MyProfile.Instance.profile.activeVehicle);
        ObscuredPlayerVehicle vehData = MyProfile.Instance.profile.GetVehicleData(-1);

        object[] data = new object[13];
        data[0] = countryCode;
        data[1] = false;
        data[2] = (byte)team;
        data[3] = (byte)(0);
        data[4] = (byte)(MyProfile.Instance.profile.activePattern + 1);
        data[5] = (byte)MyProfile.Instance.profile.activeVehicle;
        data[6] = (byte)(MyProfile.Instance.profile.activeDecal + 1);
        data[7] = (byte)(uint)vehData.firePower;
        data[8] = (byte)(uint)vehData.supply;
        data[9] = (byte)(uint)vehData.hull;
        data[10] = (byte)(uint)vehData.engine;
        data[11] = (byte)(uint)vehData.mobility;
        data[12] = (byte)(tutorial ? 0 : TitleData.GetHPBonus((ulong)MyProfile.Instance.profile.battles));

        currentVehicle = PhotonNetwork.Instantiate(type.ToString(), GamePool.Instance.RandomNearestPoint(type, pos), Quaternion.identity, 0, data);
    }

    /// <summary>
    /// tIndex picks a tutorial spawn point and is read only in tutorial mode.
    /// </summary>
    public void AddNpc(int tIndex = -1)
    {
        if (npcTargetStrength == -1 && !tutorial)
        {
            // Read once from the room's strength property; later NPCs reuse the cached value.
            npcTargetStrength = Int32.Parse(PhotonNetwork.room.CustomProperties[RoomProperties.strength].ToString());
        }

        int vehicle = tutorial ? Catalog.Instance.GetFirstVehicle() : Catalog.Instance.GetRandomVehicle(npcTargetStrength);

        if (npcForceId != -1)
            vehicle = npcForceId;

        VehicleType type = Catalog.Instance.GetVehicleType(vehicle);

        // ID generation
        byte ID = 100;

        // NPC ids stay above 100: it takes the largest of 100 and the ids in use, then adds one.
        // With 101 and 104 in use the new id is 105; with none it is 101.
        for (int i = 0; i < GamePool.Instance.npcIds.Count; i++)
        {
            byte npcId = GamePool.Instance.npcIds[i];

            if (npcId > ID)
                ID = npcId;
        }

        ID++;
        GamePool.Instance.AddNpcId(ID);

        // General
        bool chanceDecal                        = UnityEngine.Random.value > 0.5f;
        // With both flags enabled, about half get a decal only and half a pattern only, and a
        // further rare roll of about 10% gives both. A result of 0 means none.
        bool chanceRare                         = UnityEngine.Random.value > 0.9f;

        int decal                               = TitleData.NPCUseDecal && (chanceDecal || chanceRare) ? Catalog.Instance.GetRandomDecal() + 1 : 0;
        int pattern                             = TitleData.NPCUsePattern && (!chanceDecal || chanceRare) ? Catalog.Instance.GetRandomPattern() + 1 : 0;

        // Subtracting one turns the stored +1 values back into the catalog indexes GetUpgradeLevel
        // expects.
        uint upgradeLevel                       = TitleData.NPCUseUpgrade ? GetUpgradeLevel(vehicle, pattern - 1, decal - 1) : 0;

        object[] data = new object[13];
        data[0] = FlagsManager.GetRandomCountryCode();
        data[1] = true;
        // Tutorial NPCs use team 0; otherwise the room manager picks the NPC's team.
        data[2] = (byte)(tutorial ? 0 : (int)NetworkRoomManager.Instance.GetNPCTeam());
        data[3] = ID;
        data[4] = (byte)(pattern);
        data[5] = (byte)vehicle;
        data[6] = (byte)(decal);
        data[7] = (byte)upgradeLevel;
        data[8] = (byte)upgradeLevel;
        data[9] = (byte)upgradeLevel;
        data[10] = (byte)upgradeLevel;
        data[11] = (byte)upgradeLevel;
        // NPCs get no HP bonus, unlike players.
        data[12] = (byte)0;

        // NPCs are scene objects facing a random direction.
        PhotonNetwork.InstantiateSceneObject(
            type.ToString(),
            tutorial ? TutorialManager.Instance.npcSpawnPoint[tIndex].position : GamePool.Instance.RandomRevivePoint(type),
            Quaternion.Euler(0, UnityEngine.Random.value * 360f, 0), 0, data);
    }

    /// <summary>
    /// Places barrels at distinct spawn points; a repeated index is retried by stepping the counter
    /// back, so barrelAmount must not exceed the number of spawn points or the loop cannot finish.
    /// </summary>
    public void SpawnBarrels()
    {
        if (MapSettings.Instance.barrelSpawn.Length == 0)
            return;

        List<int> usedBarrels = new List<int>();

        for (int i = 0; i < MapSettings.Instance.barrelAmount; i++)
        {
            int rand = UnityEngine.Random.Range(0, MapSettings.Instance.barrelSpawn.Length);

            if (!usedBarrels.Contains(rand))
            {
                object[] data = new object[1];
                // Random.Range with ints excludes 90, so the value is 0 to 89.
                data[0] = (byte)UnityEngine.Random.Range(0, 90);

                PhotonNetwork.InstantiateSceneObject("ExplosiveBarrel",
                    MapSettings.Instance.barrelSpawn[rand], Quaternion.identity, 0, data);

                usedBarrels.Add(rand);
            }
            else
            {
                i--;
            }
        }
    }

    /// <summary>
    /// Removes this player's vehicle, lets a master that is alone destroy every networked object,
    /// then disconnects. Forced calls load scene 2 at once with the loader hidden; otherwise the
    /// loader screen loads it. The reason is stored for the setup screen and sent to analytics.
    /// </summary>
    public void DisconnectUser(bool force, DisconectReason code = DisconectReason.noFuel, string photonError = "N/A")
    {
        if (PhotonNetwork.connected)
        {
            if (currentVehicle != null)
                PhotonNetwork.Destroy(currentVehicle);

            // Clears the room's objects only when no other player remains to take them over.
            if (PhotonNetwork.playerList.Length == 1 && PhotonNetwork.isMasterClient)
                PhotonNetwork.DestroyAll();

            PhotonNetwork.Disconnect();
        }
        
        if (force)
        {
            if (NetworkSetup.Instance)
                NetworkSetup.Instance.disconnectReason = code;

            LoaderScreen.Instance.gameObject.SetActive(false);
            SceneManager.LoadScene(2); // hangar
        }
        else
        {
            LoaderScreen.Instance.LoadScene(2);
        }

        MyAnalytics.TrackBattle(MyProfile.Instance.inGameData, code.ToString(), -1, -1, photonError);

        // The private first match happens once; after any disconnect, matchmaking takes the normal
        // path.
        if (MyProfile.Instance.firstMatch)
        {
            MyProfile.Instance.firstMatch = false;
        }
    }

    /// <summary>
    /// Returns null when no state is stored under the id, so callers can tell "none" from a default
    /// value.
    /// </summary>
    public SavedState? GetSavedState(int id)
    {
        if (!savedStates.ContainsKey(id))
            return null;

        return savedStates[id];
    }
}
