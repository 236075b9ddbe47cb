/*
 * Runs one networked match on each client: it keeps a static scoreboard keyed by participant id,
 * counts down the match clock from the shared room time, tops up NPC vehicles on the master, and
 * plays the end-of-match sequence. Awake resets the static state unless this is a reconnect. Start
 * begins the NPC loop and a repeating ping broadcast. FixedUpdate drives the clock, room hiding,
 * master handover and end detection. Scoreboard rows arrive through the AddPlayer and UpdateInfo
 * RPCs, change through the kill, death and team calls, and are read by the team pickers and
 * UpdateFirstPlace. When time runs out, MatchEnded is built as a plain enumerator and stepped by
 * hand from Update.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class NetworkRoomManager : Photon.MonoBehaviour
{
	/// <summary>
	/// Match length in seconds. The clock shows maxTime minus the elapsed room time, so 300 with 45
	/// seconds elapsed shows 04:15.
	/// </summary>
	[Header ("NetworkRoom Manager")]
	[SerializeField]
	private uint
		maxTime = 300;

	/// <summary>
	/// Vehicle count that AddingNpc fills up to; boss matches stop one short of it.
	/// </summary>
	[SerializeField]
	private int
		maxNpcCount = 8;

	/// <summary>
	/// Id of the single player with the highest xp, or -1 on a draw or an empty scoreboard; written
	/// only by UpdateFirstPlace.
	/// </summary>
	public static int
		bestPlayer = -1;
        
	/// <summary>
	/// Real time at Awake; FixedUpdate uses it to spot a clock that is already near zero within the
	/// first 10 seconds.
	/// </summary>
	private float
		timeDobleCheck;

	/// <summary>
	/// Whole seconds left, recomputed every FixedUpdate.
	/// </summary>
	private int
		matchTime;

	/// <summary>
	/// Scoreboard of every participant keyed by id. As AddPlayer's branches show, ids under 100 are
	/// Photon players, ids from 100 up to the kaiju id are NPCs, and higher ids are the kaiju or
	/// the environment. It is static, so it survives a reconnect, when Awake does not clear it.
	/// </summary>
	public static Dictionary<CodeStage.AntiCheat.ObscuredTypes.ObscuredInt, Player>
		matchInfo = new Dictionary<CodeStage.AntiCheat.ObscuredTypes.ObscuredInt, Player> ();

	public static bool
		firstBlood = false,
		gasTruckIsLoaded = false;

	public static MatchEndedPlayer
		winner;

	/// <summary>
	/// Set in Awake, so the most recently woken manager is the one returned.
	/// </summary>
	public static NetworkRoomManager
		Instance = null;

	/// <summary>
	/// Time of the last master-handover check; FixedUpdate runs CheckAndTransferMaster at most once
	/// every 10 seconds.
	/// </summary>
	private float
		pingCheckTime;

	/// <summary>
	/// Invoked after every first-place recompute so that listeners can redraw the leaderboard.
	/// </summary>
	public System.Action
		LeaderBoardUpdate;

	/// <summary>
	/// Set when MatchEnded is created; together with matchOver it moves control from FixedUpdate to
	/// Update.
	/// </summary>
	private bool
		matchEndCoroutineIsRunning = false;

	/// <summary>
	/// The MatchEnded enumerator. It is never passed to StartCoroutine, so Update advances it one
	/// step per frame and StopAllCoroutines does not affect it.
	/// </summary>
	private IEnumerator
		runningCoroutine = null;

	private Coroutine
		npcLoop;

	private void Awake ()
	{
		Instance = this;

		// On a reconnect, the scoreboard, first blood and match-over flags are kept as they were.
		if (!NetworkManager.reconnect) {
			matchInfo.Clear ();
			firstBlood = false;
			NetworkManager.matchOver = false;
		}

		timeDobleCheck = Time.realtimeSinceStartup;
		pingCheckTime = Time.time;
	}

	private void Start ()
	{
		// Shows the remaining time at once; maxTime 300 with a room time of 60 gives 240 seconds,
		// displayed as 04:00.
		TimeSpan ts = TimeSpan.FromSeconds (maxTime - NetworkManager.Instance.roomTime.RoomTime);
		TopBar.Instance.matchTimer.text = string.Format ("{0:D2}:{1:D2}", ts.Minutes, ts.Seconds);

		// Only the master spawns barrels, and only on a fresh join.
		if (PhotonNetwork.isMasterClient && !NetworkManager.reconnect) {
			NetworkManager.Instance.SpawnBarrels ();
		}

		// Clears any earlier NPC loop and ping schedule before starting new ones, so two of each
		// never run on this component.
		StopAllCoroutines ();
		CancelInvoke ("SendPing");
		npcLoop = StartCoroutine (AddingNpc ());
		// Broadcasts this client's ping every 5 seconds, starting after 1 second.
		InvokeRepeating ("SendPing", 1f, 5);

	}

	private void Update ()
	{
		// Steps the hand-driven MatchEnded once per frame. When it finishes, the component
		// disables itself, which also stops Update and FixedUpdate.
		if (matchEndCoroutineIsRunning && NetworkManager.matchOver) {
			if (!runningCoroutine.MoveNext ()) {
				enabled = false;
				matchEndCoroutineIsRunning = false;
			}
		}
	}

	private void FixedUpdate ()
	{
		// Does nothing once the end sequence has started, before the room time is set, or while
		// the server timestamp is still zero.
		if ((matchEndCoroutineIsRunning && NetworkManager.matchOver) ||
		    !NetworkManager.Instance.roomTime.IsRoomTimeSet || PhotonNetwork.ServerTimestamp == 0) {
			return;
		}

		// Non-master clients wait until the room time is marked ok; the master marks it further
		// down.
		if (!PhotonNetwork.isMasterClient && !NetworkManager.Instance.roomTime.isOk) {
			return;
		}

		matchTime = (int)(maxTime - NetworkManager.Instance.roomTime.RoomTime);

		TopBar.Instance.SetTime (matchTime);

		// In the last 28 seconds there are two cases. Within 10 real seconds of Awake on a fresh
		// join, the master calls ResetTimestamp(0) and skips the rest of this tick instead of
		// ending the match; for example, 20 seconds left three seconds after Awake. Otherwise the
		// end music track starts once.
		if (matchTime <= 28) {
			if (!NetworkManager.reconnect && timeDobleCheck + 10 > Time.realtimeSinceStartup && PhotonNetwork.isMasterClient) {
				NetworkManager.Instance.roomTime.ResetTimestamp (0);
				return;
			}
			if (MusicScript.Instance != null && MusicScript.Instance.currentTrack != Track.end) {
				MusicScript.Instance.Change (Track.end);
			}
		}

		// The master marks the room time ok only after the early-reset check above has passed for
		// this tick.
		if (PhotonNetwork.isMasterClient && !NetworkManager.Instance.roomTime.isOk) {
			NetworkManager.Instance.roomTime.SetIsOk ();
		}

		// Once the elapsed room time passes this mode's hide threshold, the master closes and
		// hides the room so that no one can join late. CheckAndUnHide reopens it only while the
		// time is below the threshold.
		if (PhotonNetwork.isMasterClient && PhotonNetwork.room.IsOpen) {
			if (!NetworkManager.IsLegionTeamDeathMatch && NetworkManager.Instance.roomTime.RoomTime > TitleData.matchHideTime
			    || NetworkManager.IsLegionTeamDeathMatch && NetworkManager.Instance.roomTime.RoomTime > TitleData.legionMatchHideTime) {
				HideMatch ();
			}
		}

		// On the first tick at zero, MatchEnded is created and run to its first yield here. That
		// step sets matchOver, so afterwards this method returns at the top and Update drives the
		// rest.
		if (matchTime <= 0) {
			if (!NetworkManager.matchOver) {
				matchEndCoroutineIsRunning = true;
				runningCoroutine = MatchEnded ();
				runningCoroutine.MoveNext ();
			}
			return;
		}

		if (Time.time - pingCheckTime > 10) {
			pingCheckTime = Time.time;
			CheckAndTransferMaster ();
		}

		//for epValue
		MyProfile.epValues.matchmaking_time += Time.deltaTime;
		// Inside FixedUpdate, Time.deltaTime is the fixed step, so these totals add up the seconds
		// played with auto aim or manual aim.
		if (MyProfile.autoTarget) {
			MyProfile.epValues.auto_aim_used += Time.deltaTime;
		} else {
			MyProfile.epValues.manual_aim_used += Time.deltaTime;
		}
	}

	/// <summary>
	/// Runs on every client, but only the master adds an NPC, one every 2 seconds. It stops when
	/// the match ends or the vehicle count reaches maxNpcCount, less one in boss matches; with 8, a
	/// boss match stops at 7 vehicles.
	/// </summary>
	private IEnumerator AddingNpc ()
	{
		yield return new WaitForSeconds (2f);
		while (true) {
			// In legion team deathmatch no NPCs are added while the room is still open or visible;
			// the loop polls every 5 seconds until it is hidden.
			if (NetworkManager.IsLegionTeamDeathMatch && (PhotonNetwork.room.IsOpen || PhotonNetwork.room.IsVisible)) {
				yield return new WaitForSeconds (5f);
				continue;
			}

			// After this break the loop is finished for good; RestartNPC starts a new one.
			if (NetworkManager.matchOver || GamePool.Instance.vehicles.Count >= maxNpcCount - (NetworkManager.matchType == MatchType.boss ? 1 : 0))
				break;

			if (PhotonNetwork.isMasterClient) {
				NetworkManager.Instance.AddNpc (-1);
			}
			
			yield return new WaitForSeconds (2f);
		}
	}

	/// <summary>
	/// Scans with &gt;=, so a later entry with equal xp takes the lead and flags a draw, and a
	/// strictly higher one clears the flag. Xp 50, 80, 80 gives a draw and -1, while 80, 80, 90
	/// picks the third player. If everyone has 0 xp, the first entry already sets the draw, so the
	/// result is -1.
	/// </summary>
	private void UpdateFirstPlace ()
	{
		int
			bestXp = 0,
			_bestPlayer = -1;
		bool
			isDraw = false;
		foreach (KeyValuePair<CodeStage.AntiCheat.ObscuredTypes.ObscuredInt, Player> player in matchInfo) {
			if (player.Value.xp >= bestXp) {
				isDraw = player.Value.xp == bestXp;
				bestXp = player.Value.xp;
				_bestPlayer = player.Key;
			}
		}
		if (isDraw)
			_bestPlayer = -1;

		bestPlayer = _bestPlayer;

		if (LeaderBoardUpdate != null) {
			LeaderBoardUpdate ();
		}
	}

	/// <summary>
	/// Master only. Finds the human player (id under 100) with the lowest reported ping below 500.
	/// Entries still at the default 500 never qualify.
	/// </summary>
	private void CheckAndTransferMaster ()
	{
		if (!PhotonNetwork.isMasterClient) {
			return;
		}

		int
			newOwnerId = -1,
			minPing = 500;
		foreach (KeyValuePair<CodeStage.AntiCheat.ObscuredTypes.ObscuredInt, Player> player in matchInfo) {
			if (player.Value.ping < minPing && player.Key < 100) {
				minPing = player.Value.ping;
				newOwnerId = player.Key;
			}
		}

		if (newOwnerId == PhotonNetwork.player.ID || newOwnerId == -1)
			return;

		// Hands over only if that ping beats the master's own by more than 50 ms, for example 40
		// against 120. The owner must also have an unpaused, non-NPC tank.
		if (minPing + 50 < PhotonNetwork.GetPing ()) {
			for (int i = 0; i < GamePool.Instance.networkTank.Count; ++i) {
				NetworkTank
					netTank = GamePool.Instance.networkTank [i];

				if (!netTank.userPaused && netTank.photonView.ownerId == newOwnerId && !netTank.tankController.npc) {

					PhotonNetwork.SetMasterClient (netTank.photonView.owner);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Updates the local connection indicator, then sends the ping to every client including this
	/// one, where GetPing stores it for CheckAndTransferMaster.
	/// </summary>
	private void SendPing ()
	{
		int
			ping = PhotonNetwork.GetPing ();
		TopBar.Instance.CheckConnection (ping);
		photonView.RPC ("GetPing", PhotonTargets.All, (byte)PhotonNetwork.player.ID, (short)ping);
	}

	/// <summary>
	/// Pings from ids not yet on the scoreboard are dropped.
	/// </summary>
	[PunRPC]
	private void GetPing (byte playerId, short p)
	{
		int
			player = playerId;
		if (matchInfo.ContainsKey (player)) {
			matchInfo [player].ping = p;
		}
	}

	/// <summary>
	/// Multiplies the match cash and diamonds by 1 plus the VIP bonus, then adds the division bonus
	/// and, on a win, the event reward, each scaled the same way. The VIP level is capped at the
	/// table length and read 1-based, so level 3 reads index 2.
	/// </summary>
	private void CalculateRewards ()
	{
		float
			moneyBonus = 0f,
			diamondBonus = 0f;

		if (MyProfile.Instance.VIPEnabled) {
			int
				vipLevel = (int)Utils.GetVipLevel (MyProfile.Instance.profile.vp);
			if (vipLevel > TitleData.vipData.extraMn.Length)
				vipLevel = TitleData.vipData.extraMn.Length;
			moneyBonus = TitleData.vipData.extraMn [vipLevel - 1];
			diamondBonus = TitleData.vipData.extraDm [vipLevel - 1];
		}

		// Cash of 100 with a 0.2 money bonus gives 120 money before the extra bonuses.
		MyProfile.Instance.inGameData.money = Mathf.RoundToInt ((int)CashCounter.cash * (1f + moneyBonus));
		MyProfile.Instance.inGameData.diamond = Mathf.RoundToInt ((int)DiamondCounter.diamond * (1f + diamondBonus));
		// The division bonus is scaled too, so a bonus of 50 with 0.2 adds 60.
		MyProfile.Instance.inGameData.money = (int)MyProfile.Instance.inGameData.money + Mathf.RoundToInt ((1f + moneyBonus) * TitleData.bonus [MyProfile.Instance.profile.division]);

		if (MyProfile.Instance.inGameData.result == MatchResult.win) {
			RewardType
				rewardType;
			int
				amount = TitleData.GetEventReward (out rewardType);
			// The event reward goes to diamonds or money by its type; any other type adds nothing
			// here.
			switch (rewardType) {
			case RewardType.Diamonds:
				MyProfile.Instance.inGameData.diamond = (int)MyProfile.Instance.inGameData.diamond + Mathf.RoundToInt ((1f + diamondBonus) * amount);
				break;
			case RewardType.Money:
				MyProfile.Instance.inGameData.money = (int)MyProfile.Instance.inGameData.money + Mathf.RoundToInt ((1f + moneyBonus) * amount);
				break;
			}
		}
	}

	#region Match Info
	/// <summary>
	/// Master only. A joiner without a nickname is ignored. With 8 vehicles present, the newest NPC
	/// and its scoreboard entry are removed to make room. In a room this client created, a joiner
	/// with a leader name takes the blue team slot if it is still "false", and is disconnected
	/// otherwise. Admitted players are sent the scoreboard.
	/// </summary>
	private void OnPhotonPlayerConnected (PhotonPlayer newPlayer)
	{
		if (PhotonNetwork.isMasterClient) {
			if (string.IsNullOrEmpty (newPlayer.NickName)) {
				return;
			}
			if (GamePool.Instance.vehicles.Count >= 8) {
				KickNpc (true);
			}

			if (NetworkManager.isCreator && (string)newPlayer.CustomProperties ["leaderName"] != "false") {
				if (((string)PhotonNetwork.room.CustomProperties [RoomProperties.TeamBlue]) == "false") {
					PhotonNetwork.room.SetCustomProperties (new ExitGames.Client.Photon.Hashtable { { RoomProperties.TeamBlue, (string)newPlayer.CustomProperties ["leaderName"] } });
				} else {
					PhotonNetwork.CloseConnection (newPlayer);
					return;
				}
			}

			SendInfo (newPlayer);
		} 
	}

	private void OnPhotonPlayerDisconnected (PhotonPlayer otherPlayer)
	{
		UserDisconnected (otherPlayer);
	}

	/// <summary>
	/// Packs the scoreboard into parallel arrays in dictionary order, with index i describing one
	/// entry, and sends them only to the given player. Country codes are joined with a trailing
	/// comma, so two entries give "US,DE," and UpdateInfo's Split yields one extra empty element
	/// that it never reads.
	/// </summary>
	private void SendInfo (PhotonPlayer player)
	{
		int
			i,
			count = matchInfo.Count;
		byte[]
			ids = new byte[count],
			kills = new byte[count],
			deads = new byte[count],
			teams = new byte[count],
			killStrike = new byte[count],
			lastKiller = new byte[count],
			ranks = new byte[count];

		int[]
			xp = new int[count];

		System.Text.StringBuilder
			countryCodes = new System.Text.StringBuilder ();

		i = 0;
		foreach (KeyValuePair<CodeStage.AntiCheat.ObscuredTypes.ObscuredInt, Player> x in matchInfo) {
			ids [i] = (byte)(int)x.Key;
			deads [i] = (byte)(int)x.Value.deads;
			kills [i] = (byte)(int)x.Value.kills;
			xp [i] = x.Value.xp;
			lastKiller [i] = (byte)(int)x.Value.lastKiller;
			killStrike [i] = (byte)(int)x.Value.killStrikeCount;
			countryCodes.Append (x.Value.countryCode);
			countryCodes.Append (",");
			teams [i] = (byte)x.Value.team;
			ranks [i] = (byte)x.Value.rank;
			++i;
		}
		photonView.RPC ("UpdateInfo", player, ids, kills, xp, killStrike, lastKiller, deads, teams, ranks, countryCodes.ToString (), firstBlood);
	}

	/// <summary>
	/// Returns the live entry or a new default that is not added to the scoreboard, so changes to
	/// it are not kept. In the tutorial, the default's name comes from the id modulo 100, so 105
	/// uses NPC name 5.
	/// </summary>
	public static Player GetPlayer (int playerId)
	{
		return matchInfo.ContainsKey (playerId) ? matchInfo [playerId] : new Player {
			name = NetworkManager.tutorial ? GamePool.NpcName (playerId % 100) : string.Empty,
			legionName = string.Empty,
			kills = 0,
			deads = 0,
			countryCode = "US",
			ping = 500,
			team = Team.none,
			rank = 1,
			iKilled = 0,
			killedMe = 0
		};
	}

	/// <summary>
	/// Registers a participant once; repeat calls are ignored. The name comes from the Photon
	/// player for ids under 100, from the NPC names below the kaiju id, and from the super weapon
	/// name for the kaiju; anything above gets an empty name. Any other human joining clears the
	/// bot_battle flag.
	/// </summary>
	[PunRPC]
	private void AddPlayer (byte player, string cCode, byte t, byte r)
	{
		int
			p = player;
		if (matchInfo.ContainsKey (p)) {
			return;
		}

		string
			name;

		string
			legionName = string.Empty;

		if (player < 100) {		//player
			if (player != PhotonNetwork.player.ID)
				MyProfile.epValues.bot_battle = false;
			name = PhotonPlayer.Find (p).NickName;
			legionName = (string)PhotonPlayer.Find (p).CustomProperties ["legionName"];
		} else if (player < Const.KaijuId) {		//npc
			name = GamePool.NpcName (player % 100);
		} else if (player == Const.KaijuId) {		//kaiju
			name = GamePool.SuperWeaponName (WeaponType.godzilla);
		} else {
			name = string.Empty;			//enviroment
		}
		MatchNotification.Instance.AddNotification (name + " " + I2.Loc.LocalizationManager.GetTermTranslation ("Network/JoinedTheGame"));
		matchInfo.Add (p, new Player {
			name = name,
			legionName = legionName,
			kills = 0,
			deads = 0,
			countryCode = cCode,
			ping = 500,
			team = (Team)t,
			rank = r,
			killedMe = 0,
			iKilled = 0
		});
	}

	/// <summary>
	/// Unknown ids are ignored.
	/// </summary>
	[PunRPC]
	public void ChangePlayerTeam (byte player, byte team)
	{
		if (!matchInfo.ContainsKey (player))
			return;

		matchInfo [player].team = (Team)team;
	}

	/// <summary>
	/// Passes a timestamp (maxTime - 20) seconds before the current server time in milliseconds,
	/// which is 280000 ms earlier for 300; FixedUpdate then works from ResetTimestamp's result.
	/// </summary>
	[PunRPC]
	private void ForceEnd ()
	{
		NetworkManager.Instance.roomTime.ResetTimestamp (PhotonNetwork.ServerTimestamp - ((int)maxTime - 20) * 1000);
	}

	/// <summary>
	/// Merges the master's snapshot. Only ids not already present are added, so existing rows keep
	/// their local values. Names are built as in AddPlayer, except the kaiju uses a localized term.
	/// Afterwards first place is recomputed, and a client that is neither creator nor following
	/// takes the team that GetTeam picks.
	/// </summary>
	[PunRPC]
	private void UpdateInfo (byte[] ids, byte[] kills, int[] xp, byte[] killStrike, byte[] lastKiller, byte[] deads, byte[] teams, byte[] ranks, string countryCodes, bool fb)
	{
		int
			count = ids.Length;
		string[]
			codes = countryCodes.Split (',');

		for (int i = 0; i < count; ++i) {
			int
				key = ids [i];
			if (!matchInfo.ContainsKey (key)) {
				matchInfo.Add (key,
                    new Player {
						name = key < 100 ? PhotonPlayer.Find (key).NickName : (key == Const.KaijuId ? I2.Loc.LocalizationManager.GetTermTranslation ("Weapon/godzilla") : GamePool.NpcName (key % 100)),
						legionName = key < 100 ? (string)PhotonPlayer.Find (key).CustomProperties ["legionName"] : string.Empty,
						kills = kills [i],
						deads = deads [i],
						xp = xp [i],
						killStrikeCount = killStrike [i],
						lastKiller = lastKiller [i],
						countryCode = codes [i],
						ping = 500,
						team = (Team)teams [i],
						rank = ranks [i],
						killedMe = 0,
						iKilled = 0
					});
			}
		}

		firstBlood = fb;
		UpdateFirstPlace ();

		if (!NetworkManager.isCreator && !NetworkManager.isFollowing) {
			NetworkManager.team = GetTeam ();
		}
	}

	/// <summary>
	/// An id is always on its own team, and in boss and free-for-all nobody else is. In team modes
	/// an unknown id counts as a teammate, so AddKillDead gives no credit for it.
	/// </summary>
	public bool SameTeam (int i, int j)
	{
		if (i == j)
			return true;
		switch (NetworkManager.matchType) {
		case MatchType.boss:
		case MatchType.freeForAll:
			return false;
		default:
			if (!matchInfo.ContainsKey (i) || !matchInfo.ContainsKey (j)) {
				return true;
			}
			if (matchInfo [i].team == matchInfo [j].team) {
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Records that ene destroyed pla with weaponId. The killer scores only if it is not the
	/// environment and the victim is itself or an opponent. The victim's side runs whenever the
	/// victim is known, then first place and the kill feed update.
	/// </summary>
	public void AddKillDead (byte ene, byte pla, byte weaponId)
	{
		int
			enemy = ene;
		int
			player = pla;

		if (enemy != Const.EnviromentPhotonId && (enemy == player || !SameTeam (enemy, player))) {
			if (!matchInfo.ContainsKey (enemy)) {
				return;
			}

			bool
				isMy = enemy == PhotonNetwork.player.ID;

			int
				xpEarned = 0;

			if (enemy != player) {
				matchInfo [enemy].kills++;

				//strikes
				matchInfo [enemy].killStrikeCount++;

				xpEarned += TitleData.xpMulti.kills;
				//kill for a payback
				if (matchInfo [enemy].lastKiller == player) {
					xpEarned += TitleData.xpMulti.paybacks;
					matchInfo [enemy].lastKiller = 250;

					if (isMy) {
						InGameTask.Instance.AddProgress (IGTask.payback, 1);
						MyProfile.Instance.inGameData.payback++;
					}
				}
				//bonus strikes
				if (matchInfo [enemy].killStrikeCount >= 4) {
					xpEarned += TitleData.xpMulti.megaKill;

					if (isMy) {
						InGameTask.Instance.AddProgress (IGTask.megaKill, 1);
						InGameTask.Instance.AddProgress (IGTask.megaKillRow, 1);
						MyProfile.Instance.inGameData.megaKill++;
					}
				} else if (matchInfo [enemy].killStrikeCount == 3) {
					xpEarned += TitleData.xpMulti.tripleKill;

					if (isMy) {
						InGameTask.Instance.AddProgress (IGTask.tripleKill, 1);
						MyProfile.Instance.inGameData.tripleKill++;
					}
				} else if (matchInfo [enemy].killStrikeCount == 2) {
					xpEarned += TitleData.xpMulti.dobleKill;

					if (isMy) {
						InGameTask.Instance.AddProgress (IGTask.doubleKill, 1);
						MyProfile.Instance.inGameData.dobleKill++;
					}
				}

				// Task progress and the head-to-head count are tracked only when the local player
				// is the killer; the weapon category picks the weapon task.
				if (isMy) {
					 
					if (weaponId == (byte)WeaponType.explosiveBarrel)
						InGameTask.Instance.AddProgress (IGTask.gasTank, 1);
					else if (weaponId == (byte)WeaponType.gasTruck)
						InGameTask.Instance.AddProgress (IGTask.gasTruck, 1);
					else if (weaponId == (byte)WeaponType.cannon ||
					         weaponId == (byte)WeaponType.missile ||
					         weaponId == (byte)WeaponType.homingMissile ||
					         weaponId == (byte)WeaponType.grenadeLauncher ||
					         weaponId == (byte)WeaponType.lightCannon ||
					         weaponId == (byte)WeaponType.lightMissile)
						InGameTask.Instance.AddProgress (IGTask.secondaryWeapon, 1);
					else if (weaponId == (byte)WeaponType.LMG ||
					         weaponId == (byte)WeaponType.MMG ||
					         weaponId == (byte)WeaponType.HMG ||
					         weaponId == (byte)WeaponType.flameThrower ||
					         weaponId == (byte)WeaponType.flakCannon ||
					         weaponId == (byte)WeaponType.shield)
						InGameTask.Instance.AddProgress (IGTask.primaryWeapon, 1);

					InGameTask.Instance.AddProgress (IGTask.kill, 1);
					InGameTask.Instance.AddProgress (IGTask.noMoveKill, 1);
					InGameTask.Instance.AddProgress (IGTask.killTime, 1);
					InGameTask.Instance.AddProgress (IGTask.twoVehicles, 1);
					InGameTask.Instance.AddProgress (IGTask.noDamage, 1);

					//number of kills in this match
					if (matchInfo.ContainsKey (player))
						matchInfo [player].iKilled++;
				}

				//kill for myself (killed)
				if (player == PhotonNetwork.player.ID) {
					// When the local player is the victim, the killer's killedMe count rises and
					// the mega-kill-in-a-row task resets.
					matchInfo [enemy].killedMe++;
					InGameTask.Instance.ResetProgress (IGTask.megaKillRow);
				}
			} else {
				xpEarned += TitleData.xpMulti.suicide;

				if (isMy)
					MyProfile.Instance.inGameData.suicide++;
			}

			// Xp is added once per event; for the local killer it is also shown, and the longest
			// streak is kept.
			matchInfo [enemy].xp += xpEarned;

			if (isMy) {
				XPCounter.Instance.Add (xpEarned);
				if (matchInfo [enemy].killStrikeCount > MyProfile.Instance.inGameData.maxStrike)
					MyProfile.Instance.inGameData.maxStrike = matchInfo [enemy].killStrikeCount;
			}
		}

		// This part also runs when the killer got no credit, such as a teammate kill or the
		// environment.
		if (!matchInfo.ContainsKey (player)) {
			return;
		}
		matchInfo [player].deads++;
		// A suicide leaves lastKiller unchanged, while the streak always resets.
		if (enemy != player) {
			matchInfo [player].lastKiller = enemy;
		}
		matchInfo [player].killStrikeCount = 0;

		UpdateFirstPlace ();

		// Environment kills show the super weapon name, taken from weaponId, as the killer.
		if (enemy != Const.EnviromentPhotonId)
			MatchNotification.Instance.AddLine (GetPlayer (enemy).name, matchInfo [player].name, weaponId);
		else
			MatchNotification.Instance.AddLine (GamePool.SuperWeaponName ((WeaponType)weaponId), matchInfo [player].name, weaponId);
	}

	/// <summary>
	/// Head-to-head score as "iKilled - killedMe", for example "3 - 1", or empty for an unknown id.
	/// </summary>
	public string GetGameOverResult (int enemyId)
	{
		return matchInfo.ContainsKey (enemyId) ? matchInfo [enemyId].iKilled + " - " + matchInfo [enemyId].killedMe : string.Empty;
	}

	/// <summary>
	/// Destroying a super weapon gives normal kill xp to a known player; an environment kill only
	/// adds the feed line.
	/// </summary>
	public void SupportDestroy (byte ene, byte weaponId, WeaponType superWeaponId)
	{
		int
			enemy = ene;

		if (enemy != Const.EnviromentPhotonId) {
			if (!matchInfo.ContainsKey (enemy)) {
				return;
			}
			matchInfo [enemy].xp += TitleData.xpMulti.kills;
			if (enemy == PhotonNetwork.player.ID) {
				XPCounter.Instance.Add (TitleData.xpMulti.kills);
			}
			MatchNotification.Instance.AddLine (matchInfo [enemy].name, GamePool.SuperWeaponName (superWeaponId), weaponId);
		} else {
			MatchNotification.Instance.AddLine (GamePool.SuperWeaponName ((WeaponType)weaponId), GamePool.SuperWeaponName (superWeaponId), weaponId);
		}
	}

	/// <summary>
	/// Checked only in team modes, and never for legion creators or followers. Teams are unfair
	/// when red and blue differ by 2 or more, so 4 to 2 is unfair and 3 to 2 is not; players with
	/// no team are not counted.
	/// </summary>
	public bool AreTeamsUnfair ()
	{
		if (NetworkManager.isFollowing || NetworkManager.isCreator)
			return false;

		switch (NetworkManager.matchType) {
		case MatchType.boss:
		case MatchType.freeForAll:
			return false;
		default:
			int
				red = 0,
				blue = 0;

			foreach (Player player in matchInfo.Values) {
				switch (player.team) {
				case Team.red:
					++red;
					break;
				case Team.blue:
					++blue;
					break;
				}
			}
				
			return (Mathf.Abs (red - blue) >= 2);
		}
	}

	/// <summary>
	/// Normal players join the smaller team, with ties going to red. Creators and followers get
	/// blue in an empty room. Otherwise they join the team of the first entry with their legion
	/// name that already has a team, or red if none has.
	/// </summary>
	public Team GetTeam ()
	{
		switch (NetworkManager.matchType) {
		case MatchType.boss:
		case MatchType.freeForAll:
			return Team.none;
		default:
			int
				red = 0,
				blue = 0;

			foreach (Player player in matchInfo.Values) {
				switch (player.team) {
				case Team.red:
					++red;
					break;
				case Team.blue:
					++blue;
					break;
				}
			}

			if (NetworkManager.isFollowing || NetworkManager.isCreator) {
				if (red == 0 && blue == 0) {
					return Team.blue;
				} else {
					
					foreach (Player player in matchInfo.Values) {		//searching for leader

						if (player.legionName == (string)PhotonNetwork.player.CustomProperties ["legionName"]) {
							
							if (player.team != Team.none) {
								return player.team;
							} 
								
						}
					}
					return Team.red;
				}
			}

			if (red > blue)
				return Team.blue;
			return Team.red;
		}
	}

	/// <summary>
	/// Same smaller-team rule as GetTeam without the legion cases: 3 red and 2 blue gives blue.
	/// </summary>
	public Team GetNPCTeam ()
	{
		switch (NetworkManager.matchType) {
		case MatchType.boss:
		case MatchType.freeForAll:
			return Team.none;
		default:
			int
				red = 0,
				blue = 0;

			foreach (Player player in matchInfo.Values) {
				switch (player.team) {
				case Team.red:
					++red;
					break;
				case Team.blue:
					++blue;
					break;
				}
			}

			if (red > blue)
				return Team.blue;
			return Team.red;
		}
	}

	/// <summary>
	/// Ignored after the match is over, so the final scoreboard stays intact for the results.
	/// </summary>
	public void RemovePlayer (int playerId)
	{
		if (!matchInfo.ContainsKey (playerId) || NetworkManager.matchOver) {
			return;
		}

		if (MatchNotification.Instance != null) {
			MatchNotification.Instance.AddNotification (matchInfo [playerId].name + " " + I2.Loc.LocalizationManager.GetTermTranslation ("Network/LeftTheGame"));
		}
		matchInfo.Remove (playerId);
		UpdateFirstPlace ();
	}

	/// <summary>
	/// Reopens a hidden room only on the master, with fewer than 8 vehicles, and while the elapsed
	/// time is still below the mode's hide threshold.
	/// </summary>
	public void CheckAndUnHide ()
	{
		if (PhotonNetwork.isMasterClient && GamePool.Instance.vehicles.Count < 8) {
			if (!NetworkManager.IsLegionTeamDeathMatch && NetworkManager.Instance.roomTime.RoomTime < TitleData.matchHideTime ||
				NetworkManager.IsLegionTeamDeathMatch && NetworkManager.Instance.roomTime.RoomTime < TitleData.legionMatchHideTime) {
				PhotonNetwork.room.IsOpen = true;
				PhotonNetwork.room.IsVisible = true;
			}
		}
	}

	/// <summary>
	/// Returns early if the room is already closed, so repeated calls from FixedUpdate change
	/// nothing.
	/// </summary>
	public void HideMatch ()
	{
		if (!PhotonNetwork.room.IsOpen) {
			return;
		}
		PhotonNetwork.room.IsVisible = false;
		PhotonNetwork.room.IsOpen = false;
	}

	#endregion
	/// <summary>
	/// Destroys the last NPC in the pool through Photon; with removeId, its scoreboard entry is
	/// removed first.
	/// </summary>
	public void KickNpc (bool removeId = false)
	{
		if (GamePool.Instance.npcs.Count == 0)
			return;
		NPCVehicle
			npc = GamePool.Instance.npcs [GamePool.Instance.npcs.Count - 1];
		if (removeId) {
			RemovePlayer (npc.GetComponent<NetworkTank> ().npcId);
		}
		PhotonNetwork.Destroy (npc.gameObject);

	}

	/// <summary>
	/// Stopping a missing or finished loop may throw, and that is ignored before a new loop starts.
	/// </summary>
	public void RestartNPC ()
	{
		try {
			StopCoroutine (npcLoop);
		} catch {
		}
		npcLoop = StartCoroutine (AddingNpc ());
	}

	/// <summary>
	/// Finds the leaving player's tank. It is destroyed through Photon if this client owns it and
	/// killed locally otherwise. The scoreboard row is then dropped unless the match is over.
	/// </summary>
	public void UserDisconnected (PhotonPlayer p)
	{
		for (int i = 0; i < GamePool.Instance.vehicles.Count; ++i) {
			NetworkTank
				tank = GamePool.Instance.networkTank [i];
			if (tank.MyId () == p.ID) {
				if (tank.photonView.isMine)					
					PhotonNetwork.Destroy (tank.gameObject);
				else
					tank.Dead ();
				break;
			}
		}
		if (!NetworkManager.matchOver) {
			RemovePlayer (p.ID);
		}
	}

	/// <summary>
	/// The first step runs from FixedUpdate. It sets matchOver, stops pings, hides the in-match UI,
	/// shows the leaderboard, computes rewards and copies them for the result screen; the master
	/// also spawns the winner vehicle. Later steps wait for the overlay, destroy network objects,
	/// wait for the screen to close, then allow hurry for up to 5 seconds.
	/// </summary>
	private IEnumerator MatchEnded ()
	{
		//stop camera
		if (AirStrikeCamera.Instance.cam.enabled) {
			AirStrikeCamera.Instance.Disable ();
		}

		NetworkManager.matchOver = true;
		CancelInvoke ("SendPing");
		//hide emoji button, lifebar, kill message, powerUp message and joystick/topbar
		if (EmojiButtons.Instance)
			EmojiButtons.Instance.gameObject.SetActive (false);
		for (int i = 0; i < GamePool.Instance.lifeBars.Length; ++i) {
			GamePool.Instance.lifeBars [i].player = null;
			GamePool.Instance.lifeBars [i].gameObject.SetActive (false);
		}
		GameOverScript.Instance.Hide ();
		KillMessage.Instance.gameObject.SetActive (false);
		PowerUpUI.Instance.gameObject.SetActive (false);
		MatchNotification.Instance.gameObject.SetActive (false);
		TouchJoystick.Instance.gameObject.SetActive (false);
		TopBar.Instance.gameObject.SetActive (false);

		GameLeaderboard.Instance.ShowLeaderBoardInfo (true);

		GUIInGameTask.Instance.Hide ();

		// Must run before the Clone below so the result screen gets the final money and diamond
		// amounts.
		CalculateRewards ();

		ResultScreen.data = MyProfile.Instance.inGameData.Clone ();

		// An exception from MatchOverCall is ignored so that the rest of the sequence still runs.
		try {
			MyProfile.Instance.MatchOverCall ();
		} catch {
		}

		CanvasScript.Instance.matchOverScreen.gameObject.SetActive (true);
		CanvasScript.Instance.hurryButton.SetActive (true);

		if (PhotonNetwork.isMasterClient) {
			PhotonNetwork.InstantiateSceneObject ("WinnerVehicle", Vector3.zero, Quaternion.identity, 0, null);
		}

		// Network objects are destroyed only once the overlay has finished covering the screen.
		while (!CanvasScript.Instance.matchOverScreen.overlayComplete) {
			yield return null;
		}

		//destroy Objects
		DestroyAllNetworkObjects ();

		while (CanvasScript.Instance.matchOverScreen.gameObject.activeSelf) {
			yield return null;
		}

		HurryButton.Instance.HurryReset ();

		//allow hurry up for 5 seconds
		float
			tim = Time.time;
		// Ends after 5 seconds or as soon as hurry is pressed.
		while (Time.time - tim <= 5f && !HurryButton.hurryUp) {
			yield return null;
		}

		EmojiManager.Instance.StopAll ();
		GameLeaderboard.Instance.ShowLeaderBoardInfo (false);

	}

	/// <summary>
	/// Each pool is copied to an array first, so the loops are unaffected if destroying alters a
	/// pool. Objects this client owns are destroyed through Photon and others are only deactivated;
	/// barrels also need a positive instantiation id, so placed scene barrels are only deactivated.
	/// </summary>
	private void DestroyAllNetworkObjects ()
	{
		var
			barrels = GamePool.Instance.barrels.ToArray ();
		for (int i = 0; i < barrels.Length; ++i) {

			if (barrels [i] == null)
				continue;

			if (barrels [i].GetPhotonView () != null && barrels [i].GetPhotonView ().isMine && barrels [i].GetPhotonView ().instantiationId > 0) {
				PhotonNetwork.Destroy (barrels [i]);
			} else {
				barrels [i].SetActive (false);
			}
		}

		var
			superWeapons = GamePool.Instance.superWeapons.ToArray ();
		for (int i = 0; i < superWeapons.Length; ++i) {

			if (superWeapons [i] == null)
				continue;

			if (superWeapons [i].GetPhotonView () != null && superWeapons [i].GetPhotonView ().isMine) {
				PhotonNetwork.Destroy (superWeapons [i]);
			} else {
				superWeapons [i].SetActive (false);
			}
		}

		foreach (var tank in GamePool.Instance.vehicles.ToArray ()) {
			
			if (tank == null)
				continue;
			
			if (tank.GetPhotonView () != null && tank.GetPhotonView ().isMine) {
				PhotonNetwork.Destroy (tank);
			} else {
				tank.SetActive (false);
			}
		}

		// Only the master removes the pickups manager from the network.
		if (PhotonNetwork.isMasterClient && PickupsManager.Instance) {
			PhotonNetwork.Destroy (PickupsManager.Instance.gameObject);
		}
	}
}
