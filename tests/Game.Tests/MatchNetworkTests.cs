/*
 * Drives the match scene through the test host's simulated Photon network and checks matchmaking,
 * room setup, scoring, pausing, rejoining and leaving. Most facts call StartMatch, which loads the
 * scene, sets the profile's battle count and steps four frames so that a room and the player's
 * vehicle exist. Other setup is written into static NetworkManager fields or listed rooms before
 * any frame runs. Time advances only through EngineHost.Step and Run, so every assertion sees a
 * fixed number of frames or seconds. Scores are pushed straight into
 * NetworkRoomManager.AddKillDead as killer id, victim id and weapon, and read back from the static
 * matchInfo keyed by player id.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Example;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Settings such as matchType, mapName or quickMatchRoomName are written before the scene is
	/// loaded or stepped, because the room is chosen during the first frames that follow.
	/// </summary>
	public class MatchNetworkTests : SceneTest
	{
		// The match scene, played until the player is in a room with a vehicle; a returning
		// player's unless the player has no battle yet.
		static void StartMatch(bool firstMatch = false)
		{
			Load("match");
			// Zero battles gives the first-match path, a hidden and closed room of one; three is
			// any count above zero. It is set after Load and before stepping, so the value is
			// already in place when the room is chosen.
			MyProfile.Instance.profile.battles = firstMatch ? 0 : 3;
			// Four frames are enough here to connect, create or join a room and spawn the player's
			// vehicle.
			EngineHost.Step(4);
		}

		[Fact]
		public void AReturningPlayerConnectsAndCreatesARoomWhenNoneMatches()
		{
			StartMatch();
			// No room was listed, so the player is expected to create one and therefore be its
			// master client.
			Assert.True(PhotonNetwork.isMasterClient);
			Assert.True(PhotonNetwork.room.IsVisible);
			Assert.Equal(8, PhotonNetwork.room.MaxPlayers);
			// The room's strength property must equal the profile's strongest vehicle, the value
			// other players' filters can match against.
			Assert.Equal(MyProfile.Instance.profile.GetStrongestVehicle(), PhotonNetwork.room.CustomProperties[RoomProperties.strength]);
			Assert.NotNull(NetworkRoomManager.Instance);
			Assert.NotNull(NetworkManager.Instance.currentVehicle);
			Assert.Equal("FREE FOR ALL", Text("MatchTypeTitle"));
			Assert.Equal("Destroy the most enemies before time runs out", Text("MatchTypeDesc"));
		}

		[Fact]
		public void JoinsAListedRoomThatTheFilterMatches()
		{
			// The map is set before Load so that only the desert listing passes the room filter.
			NetworkManager.mapName = "desert";
			Load("match");
			// Clearing firstMatch after Load and before any frame keeps the player out of the
			// closed first-match room, so a listed room can be joined.
			MyProfile.Instance.firstMatch = false;
			ListRoom("arctic room", "arctic");
			ListRoom("desert room", "desert");
			EngineHost.Step(4);
			Assert.Equal("desert room", PhotonNetwork.room.Name);
			// Joining a room someone else listed leaves the player as a non-master client.
			Assert.False(PhotonNetwork.isMasterClient);
		}

		[Fact]
		public void TriesTheNextRegionWhenOneFails()
		{
			// Connecting to the us region is made to fail, so the player must end up in a room
			// through the next region tried, asia.
			PhotonNetwork.failingRegions.Add(CloudRegionCode.us);
			StartMatch();
			Assert.Equal(CloudRegionCode.asia, NetworkManager.region);
			Assert.True(PhotonNetwork.inRoom);
		}

		[Fact]
		public void TheTopBarShowsTheClockAndTheConnection()
		{
			// The ping set here must reach the player's matchInfo entry and turn the connection
			// icon yellow (1, 1, 0).
			PhotonNetwork.ping = 200;
			StartMatch();
			EngineHost.Run(2.5f);
			Assert.Equal("04:57", Text("MatchTimer"));
			Assert.Equal(200, NetworkRoomManager.matchInfo[PhotonNetwork.player.ID].ping);
			Assert.True(new Color(1f, 1f, 0f) == Find<Image>("Connection").color);
		}

		[Fact]
		public void WhenTheClockRunsOutTheResultScreenShowsTheMatch()
		{
			// A first match is played so that the last checks can show the firstMatch flag was
			// cleared by the end.
			StartMatch(firstMatch: true);
			EngineHost.Run(11f);
			byte me = (byte)PhotonNetwork.player.ID, bot = GamePool.Instance.npcIds[0];
			// Killer and victim are both the player, which is counted as the one suicide.
			NetworkRoomManager.Instance.AddKillDead(me, me, (byte)WeaponType.cannon);
			// The bot kills the player, so the player's next kill of that bot is the one payback.
			NetworkRoomManager.Instance.AddKillDead(bot, me, (byte)WeaponType.cannon);
			// Four kills in a row are expected to give four kills and three streaks.
			for (int i = 0; i < 4; i++)
				NetworkRoomManager.Instance.AddKillDead(me, bot, (byte)WeaponType.cannon);
			// ForceEnd is sent to all clients to end the match at once; 32 more seconds then cover
			// the ending up to the result screen.
			NetworkRoomManager.Instance.photonView.RPC("ForceEnd", PhotonTargets.All);
			EngineHost.Run(32f);
			Assert.Contains("VICTORY", Text("ResultTitle"));
			Assert.Contains("You finished 1st", Text("ResultTitle"));
			Assert.Equal("4", Text("ResultRaw_kills"));
			Assert.Equal("3", Text("ResultRaw_streaks"));
			Assert.Equal("1", Text("ResultRaw_suicides"));
			Assert.Equal("1", Text("ResultRaw_paybacks"));
			// The XP total is shown with a plus sign and the integer part of the player's
			// matchInfo xp.
			Assert.Equal("+" + (int)NetworkRoomManager.matchInfo[me].xp, Text("ResultXp_total"));
			Assert.Equal("+20", Text("RewardDivision"));
			Assert.False(MyProfile.Instance.firstMatch);
			Click("ResultContinue");
			Assert.True(InHangar());
			// After returning to the hangar exactly one FlagsDictionary is expected in the loaded
			// scenes.
			Assert.Single(UnityEngine.Object.FindObjectsOfType<FlagsDictionary>());
		}

		[Fact]
		public void AtTheEndNothingSpawnsAndTheMapsGasTruckOnlyHides()
		{
			// Console output is captured for the whole match and restored in finally even if a
			// step throws, so the log can be searched afterwards.
			TextWriter stdout = Console.Out;
			var log = new StringWriter();
			Console.SetOut(log);
			try
			{
				StartMatch();
				EngineHost.Run(17f);
				NetworkRoomManager.Instance.photonView.RPC("ForceEnd", PhotonTargets.All);
				EngineHost.Run(40f);
			}
			finally { Console.SetOut(stdout); }
			Assert.Empty(GamePool.Instance.vehicles);
			// Unity's GameObject.Find skips inactive objects, so a truck that was only hidden
			// reads as null here.
			Assert.Null(GameObject.Find("GasTruck"));
			// No network-remove line may appear in the log, which shows the truck was hidden
			// rather than removed over the network.
			Assert.DoesNotContain("network-remove", log.ToString());
		}

		[Fact]
		public void ADestroyedBotComesBackWithItsIdAndPlace()
		{
			StartMatch();
			EngineHost.Run(17f);
			// The id is kept because the bot's object itself is destroyed by the hit.
			NetworkTank bot = GamePool.Instance.networkTank.First(t => t.tankController.npc);
			int id = bot.npcId;
			Hit(bot, -100, PhotonNetwork.player.ID);
			EngineHost.Run(3.5f);
			// Unity's overloaded == makes a destroyed object equal null, so the old instance must
			// be gone while a new live tank carries the same npcId.
			Assert.True(bot == null);
			Assert.Contains(GamePool.Instance.networkTank, t => t.npcId == id && !t.dead);
			Assert.Contains((byte)id, GamePool.Instance.npcIds);
			// The scoreboard still holds eight entries, so the respawned bot takes its old entry
			// rather than adding one.
			Assert.Equal(8, NetworkRoomManager.matchInfo.Count);
			Assert.Equal(GamePool.NpcName(id % 100), NetworkRoomManager.matchInfo[id].name);
		}

		[Fact]
		public void ANewVehicleDoesNotSpawnOnTheOneIn()
		{
			StartMatch();
			Vector3 player = NetworkManager.Instance.currentVehicle.transform.position;
			// Four frames in, only the player's tank is networked, so the revive points are tested
			// against it alone.
			Assert.Single(GamePool.Instance.networkTank);
			// Twenty random ground revive points are drawn; each must lie more than 6 units from
			// the player (squared distance 36).
			for (int i = 0; i < 20; i++)
				Assert.True((GamePool.Instance.RandomRevivePoint(VehicleType.ground) - player).sqrMagnitude > 36f);
		}

		[Fact]
		public void TheBossKaijuIsAPlayerWhoseKillsCount()
		{
			NetworkManager.matchType = MatchType.boss;
			StartMatch();
			byte me = (byte)PhotonNetwork.player.ID;
			// The Kaiju has its own matchInfo entry under Const.KaijuId, so its kills count like a
			// player's and it heads the feed line.
			Assert.Equal("Kaiju", NetworkRoomManager.matchInfo[Const.KaijuId].name);
			NetworkRoomManager.Instance.AddKillDead(Const.KaijuId, me, (byte)WeaponType.godzilla);
			Assert.Equal(1, (int)NetworkRoomManager.matchInfo[Const.KaijuId].kills);
			Assert.Equal(1, (int)NetworkRoomManager.matchInfo[me].deads);
			Assert.StartsWith("Kaiju ", Text("FeedLine0"));
		}

		[Fact]
		public void PauseHidesTheRoomAndResumeOpensIt()
		{
			StartMatch();
			Command("pause");
			// A second pause throws ArgumentException, so pause is accepted only from the unpaused
			// state, and resume only from the paused one.
			Assert.Throws<ArgumentException>(() => Command("pause"));
			Assert.False(PhotonNetwork.room.IsOpen);
			Command("resume");
			Assert.Throws<ArgumentException>(() => Command("resume"));
			Assert.True(PhotonNetwork.room.IsOpen);
			// One UserPaused RPC is expected per accepted command, two in all; the rejected
			// repeats send nothing.
			Assert.Equal(2, Sent("UserPaused").Length);
		}

		[Fact]
		public void LeavingFromTheMenuGoesToTheHangar()
		{
			StartMatch();
			Click("HomeButton");
			// LeaveYes confirms the leave dialog opened by HomeButton; the player must then be
			// disconnected and the last tracked analytics event must be the leave.
			Click("LeaveYes");
			Assert.True(InHangar());
			Assert.False(PhotonNetwork.connected);
			Assert.StartsWith("battle: playerLeaveGame", MyAnalytics.tracked.Last());
		}

		[Fact]
		public void AReturningPlayersQuickMatchPlaysTheRoomItFound()
		{
			Load("quickmatch");
			MyProfile.Instance.profile.battles = 3;
			ListRoom("arctic room", "arctic");
			ListRoom("desert room", "desert");
			EngineHost.Run(1f);
			// Either listing may be the one whose map matches NetworkManager.mapName, so the
			// expected room name is built from that field.
			Assert.Equal(NetworkManager.mapName + " room", PhotonNetwork.room.Name);
			Assert.False(PhotonNetwork.isMasterClient);
		}

		[Fact]
		public void KillsCountWithStreaksAndPaybacks()
		{
			StartMatch();
			// Five seconds give the bots time to spawn, so npcIds holds at least two ids.
			EngineHost.Run(5f);
			byte me = (byte)PhotonNetwork.player.ID, bot1 = GamePool.Instance.npcIds[0], bot2 = GamePool.Instance.npcIds[1];
			NetworkRoomManager room = NetworkRoomManager.Instance;
			room.AddKillDead(me, bot1, (byte)WeaponType.cannon);
			room.AddKillDead(me, bot2, (byte)WeaponType.cannon);
			// bot1 kills the player between the player's kills, so the following kill of bot1 is a
			// payback.
			room.AddKillDead(bot1, me, (byte)WeaponType.cannon);
			room.AddKillDead(me, bot1, (byte)WeaponType.cannon);
			Player mine = NetworkRoomManager.matchInfo[me];
			Assert.Equal(3, (int)mine.kills);
			Assert.Equal(1, (int)mine.deads);
			// The expected XP is written as one term per kill: 10 for the first kill and 15 for
			// each of the next two.
			Assert.Equal(10 + 15 + 15, (int)mine.xp);
			Assert.Equal(1, (int)NetworkRoomManager.matchInfo[bot1].kills);
			// The newest feed line reads killer name, weapon in brackets, then victim name.
			Assert.Equal(mine.name + " [Cannon] " + NetworkRoomManager.matchInfo[bot1].name, Text("FeedLine0"));
		}

		[Fact]
		public void AJoinerTakesABotsPlaceAndGetsTheScores()
		{
			StartMatch();
			// Seventeen seconds fill the room to eight vehicles with bots.
			EngineHost.Run(17f);
			Assert.Equal(8, GamePool.Instance.vehicles.Count);
			PhotonPlayer bob = PhotonNetwork.AddRemotePlayer("Bob");
			// Two frames after Bob joins, one bot has given up its place, leaving seven, and Bob
			// has been sent an UpdateInfo RPC with the scores.
			EngineHost.Step(2);
			Assert.Equal(7, GamePool.Instance.vehicles.Count);
			Assert.Contains(Sent("UpdateInfo"), r => r.player == bob);
		}

		[Fact]
		public void TheDominationBarsShowAHeldFlag()
		{
			NetworkManager.matchType = MatchType.domination;
			Load("match");
			MyProfile.Instance.firstMatch = false;
			// A room without bots, so that only the player stands on the flag.
			((GameObject)Resources.Load("NetworkRoomManager", typeof(GameObject))).GetComponent<NetworkRoomManager>().Set("maxNpcCount", 1);
			EngineHost.Step(4);
			// The player's vehicle is placed straight onto the second domination point, the one
			// whose bars are checked below.
			NetworkManager.Instance.currentVehicle.transform.position = MapSettings.Instance.dominationPoints[1].transform.position;
			EngineHost.Run(6.5f);
			Assert.Equal(-DominationManager.captureTime, MapSettings.Instance.dominationPoints[1].scoring);
			Assert.True(DominationManager.redScore > 0);
			Assert.True(Find<Image>("FlagFill1").fillAmount > 0.9f);
			Assert.True(Find<Image>("DominationBarFill").fillAmount > 0.9f);
		}

		[Fact]
		public void TheFirstMatchIsAClosedRoomOfOne()
		{
			StartMatch(firstMatch: true);
			Assert.False(PhotonNetwork.room.IsVisible);
			Assert.False(PhotonNetwork.room.IsOpen);
			Assert.Equal(1, PhotonNetwork.room.MaxPlayers);
		}

		[Fact]
		public void TeammatesGetNoCreditForEachOther()
		{
			NetworkManager.matchType = MatchType.teamDeathMatch;
			StartMatch();
			// Seven seconds fill both teams, so at least one other entry shares the player's team.
			EngineHost.Run(7f);
			int me = PhotonNetwork.player.ID;
			// The ally is the first other matchInfo entry on NetworkManager.team; killing it must
			// give no kill and no XP, although the ally still records a death.
			int ally = NetworkRoomManager.matchInfo.First(p => p.Key != me && p.Value.team == NetworkManager.team).Key;
			NetworkRoomManager.Instance.AddKillDead((byte)me, (byte)ally, (byte)WeaponType.cannon);
			Assert.Equal(0, (int)NetworkRoomManager.matchInfo[me].kills);
			Assert.Equal(0, (int)NetworkRoomManager.matchInfo[me].xp);
			Assert.Equal(1, (int)NetworkRoomManager.matchInfo[ally].deads);
		}

		[Fact]
		public void AShellOfAPlayerWhoLeftStillDestroys()
		{
			NetworkManager.matchType = MatchType.teamDeathMatch;
			StartMatch();
			PhotonPlayer bob = PhotonNetwork.AddRemotePlayer("Bob");
			EngineHost.Step(2);
			// Bob joins and leaves two frames apart, so his id no longer belongs to a player in
			// the room when his damage lands.
			PhotonNetwork.RemoveRemotePlayer(bob);
			EngineHost.Step(2);
			NetworkTank me = NetworkManager.Instance.currentVehicle.GetComponent<NetworkTank>();
			Hit(me, -100, bob.ID);
			Assert.True(me.dead);
			Player mine = NetworkRoomManager.matchInfo[PhotonNetwork.player.ID];
			Assert.Equal(1, (int)mine.deads);
			// The departed killer has no name to show, so the feed line starts directly with the
			// weapon.
			Assert.Equal(" [Cannon] " + mine.name, Text("FeedLine0"));
		}

		[Fact]
		public void APauseLongerThanTheTimeoutEndsTheMatch()
		{
			StartMatch();
			Command("pause");
			// Waiting one second past NetworkManager.timeOut while paused must end the match by
			// the time resume is issued, returning to the hangar with pauseTimeout.
			Command("wait", (NetworkManager.timeOut + 1f).ToString());
			Command("resume");
			Assert.True(InHangar());
			Assert.Equal(DisconectReason.pauseTimeout, NetworkSetup.Instance.disconnectReason);
		}

		[Fact]
		public void AFailedQuickMatchRejoinIsForgotten()
		{
			// A quick-match room name that no listing has makes the join fail; one more frame
			// after StartMatch lands the player in the hangar.
			NetworkManager.quickMatchRoomName = "gone";
			StartMatch();
			EngineHost.Step();
			Assert.True(InHangar());
			Assert.Equal(DisconectReason.joinRoomFail, NetworkSetup.Instance.disconnectReason);
			// Loading the match scene again must reach a room, which shows the failed room name
			// was not kept for the next attempt.
			UnityEngine.SceneManagement.SceneManager.LoadScene("match");
			EngineHost.Step(5);
			Assert.True(PhotonNetwork.inRoom);
		}

		[Fact]
		public void AnInviteThatTimesOutSendsNoMoreJoins()
		{
			// Following a leader starts the player in the invite flow; 21 seconds let that wait
			// run out and send the player back with legionInviteTimeout.
			NetworkManager.leader = "BossUS";
			NetworkManager.isFollowing = true;
			TextWriter stdout = Console.Out;
			var log = new StringWriter();
			Console.SetOut(log);
			try
			{
				Load("match");
				EngineHost.Run(21f);
			}
			finally { Console.SetOut(stdout); }
			Assert.True(InHangar());
			Assert.Equal(DisconectReason.legionInviteTimeout, NetworkSetup.Instance.disconnectReason);
			// The captured log must show no failed JoinRandomRoom after the timeout, so no further
			// join was attempted.
			Assert.DoesNotContain("JoinRandomRoom failed", log.ToString());
		}

		[Fact]
		public void RestartingTheBotLoopKeepsItsPace()
		{
			StartMatch();
			EngineHost.Run(3f);
			// Counted three seconds in; two restarts in a row must add exactly two vehicles over
			// the next 4.5 seconds, so restarting twice does not speed up spawning.
			int before = GamePool.Instance.vehicles.Count;
			NetworkRoomManager.Instance.RestartNPC();
			NetworkRoomManager.Instance.RestartNPC();
			EngineHost.Run(4.5f);
			Assert.Equal(before + 2, GamePool.Instance.vehicles.Count);
		}
	}
}
