using System;
using System.Collections.Generic;
using System.Linq;
using PlayFab;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	public class MatchHudTests : SceneTest
	{
		const string Tasks = "{\"success\":true,\"task\":{\"type\":[\"kill\",\"goldCollector\"],\"target\":[1,3],\"id\":7,\"reward\":\"t5\"}}";
		const string Turret = "{\"itemId\":\"t5\",\"amount\":2,\"instanceId\":\"i7\",\"expiration\":0}";

		public override void Dispose()
		{
			foreach (string function in new[] { "enterMatch", "taskCompleted", "equipItem" })
				PlayFabClientAPI.RegisterCloudScript(function, null);
			base.Dispose();
		}

		[Fact]
		public void MasterSpawnsPickupsAtFreePointsAndAVehicleCollectsThem()
		{
			Load("match");
			PickUpScript pickup = null;
			Assert.True(RunUntil(() => (pickup = UnityEngine.Object.FindObjectsOfType<PickUpScript>().FirstOrDefault(p => p.enabled)) != null, 20f));
			PickupSpawnPoint point = PickupsManager.Instance.GetClosestSpawnPoint(pickup.transform.position);
			Assert.False(point.available);

			Player().transform.position = pickup.transform.position;
			EngineHost.Step(2);
			Assert.False(pickup.gameObject.activeSelf);
			Assert.True(point.available);
		}

		[Fact]
		public void ADestroyedVehicleDropsACurrencyWhereItDied()
		{
			Load("match");
			Assert.True(RunUntil(() => Player() != null, 5f));
			NetworkManager.Instance.AddNpc();
			EngineHost.Step();
			NetworkTank bot = GamePool.Instance.npcs[GamePool.Instance.npcs.Count - 1].GetComponent<NetworkTank>();
			Vector3 at = bot.transform.position;
			bot.photonView.RPC("AddDamage", PhotonTargets.All, (short)-100, (byte)Player().GetComponent<NetworkTank>().MyId(), (byte)WeaponType.cannon, (byte)0);
			Assert.Contains(UnityEngine.Object.FindObjectsOfType<PickUpScript>(), p => p.type >= PickUpList.money && Mathf.Abs(p.transform.position.x - at.x) + Mathf.Abs(p.transform.position.z - at.z) < 0.01f);
		}

		[Fact]
		public void AJoinerGetsTheTypesOfPickupsStillWaitingToShow()
		{
			Load("match");
			Assert.True(RunUntil(() => UnityEngine.Object.FindObjectsOfType<PickUpScript>().Any(p => !p.enabled), 20f));
			PhotonNetwork.AddRemotePlayer("Joiner");
			EngineHost.Step(2);
			object[] sent = PhotonNetwork.sentRpcs.Single(r => r.methodName == "GetPickupsData").args;
			short[] ids = (short[])sent[0];
			for (int i = 0; i < ids.Length; i++)
				Assert.Equal(PhotonNetwork.sentRpcs.Last(r => r.methodName == "AddPickupInternal" && (short)r.args[0] == ids[i]).args[1], ((byte[])sent[2])[i]);
		}

		[Fact]
		public void QuickMatchDrawsTheDominationEventOfItsMap()
		{
			Load("quickmatch");
			MyProfile.Instance.firstMatch = false;
			var properties = new ExitGames.Client.Photon.Hashtable
			{
				{ RoomProperties.map, "arctic" }, { RoomProperties.mode, (int)MatchType.domination }, { RoomProperties.skillLevel, 0 },
				{ RoomProperties.strength, MyProfile.Instance.profile.GetStrongestVehicle() }, { RoomProperties.legion, "false" },
				{ RoomProperties.type, (int)MapType.Event }, { RoomProperties.eventId, 2 }, { RoomProperties.npcNamesSeed, 7 }
			};
			PhotonNetwork.AddRoom("domination room", new RoomOptions { MaxPlayers = 8, PlayerTtl = 10000, CustomRoomProperties = properties,
				CustomRoomPropertiesForLobby = properties.Keys.Cast<string>().ToArray() }, new TypedLobby("SqlLobby", LobbyType.SqlLobby), "Ann");
			Assert.True(RunUntil(() => PhotonNetwork.room != null, 5f));
			Assert.Equal("domination room", PhotonNetwork.room.Name);
			Assert.Equal(MatchType.domination, NetworkManager.matchType);
		}

		[Fact]
		public void AWonMedkitIsTitledAndPlacedAsAMedkit()
		{
			Load("match");
			PlayFabClientAPI.RegisterCloudScript("enterMatch", p => Tasks.Replace("t5", "t4"));
			PlayFabClientAPI.RegisterCloudScript("taskCompleted", p => Turret.Replace("t5", "t4"));
			PlayFabClientAPI.RegisterCloudScript("equipItem", p => null);
			EngineHost.Run(1f);
			Assert.Equal("COMPLETE THE TASKS TO WIN: MEDKIT", Find<Text>("TaskTitle").text);
			InGameTask.Instance.AddProgress(IGTask.kill);
			DiamondCounter.Instance.Add(3);
			Assert.Equal(4, MyProfile.Instance.profile.activeDefensive);
			Assert.True(WeaponButtons.Instance.defensiveBtn.gameObject.activeSelf);
			Assert.False(WeaponButtons.Instance.superWeaponBtn.gameObject.activeSelf);
		}

		[Fact]
		public void DiamondCounterAddsTheMatchGainToTheProfilesDiamonds()
		{
			Load("match");
			string profile = MyProfile.Instance.profile.diamond.ToString("N0");
			Assert.Equal(profile + "(+0)", Find<Text>("DiamondTotal").text);
			DiamondCounter.Instance.Add(3);
			Assert.Equal("+3", Find<Text>("DiamondAdded").text);
			EngineHost.Run(3f);
			Assert.Equal(profile + "(+3)", Find<Text>("DiamondTotal").text);
		}

		[Fact]
		public void TasksCountProgressShowTheListAndClaimTheReward()
		{
			var equipped = new List<string>();
			Load("match");
			PlayFabClientAPI.RegisterCloudScript("enterMatch", p => Tasks);
			PlayFabClientAPI.RegisterCloudScript("taskCompleted", p => Turret);
			PlayFabClientAPI.RegisterCloudScript("equipItem", p => { equipped.Add(((Dictionary<string, string>)p)["id"]); return null; });
			EngineHost.Run(1f);
			Assert.Equal("COMPLETE THE TASKS TO WIN: TURRET", Find<Text>("TaskTitle").text);
			Assert.Equal(new[] { "Destroy enemies 0/1", "Collect diamonds 0/3" }, TaskRows());

			InGameTask.Instance.AddProgress(IGTask.kill);
			Assert.Equal("1/2", Find<Text>("TaskCount").text);
			DiamondCounter.Instance.Add(3);
			Assert.Equal(new[] { "Destroy enemies 1/1", "Collect diamonds 3/3" }, TaskRows());
			Assert.Equal("2/2", Find<Text>("TaskCount").text);
			Assert.Equal(new[] { "t5" }, equipped);
			Assert.Equal(5, MyProfile.Instance.profile.activeOffensive);
			Assert.Equal(2, MyProfile.Instance.profile.techs[5]);
			Assert.True(WeaponButtons.Instance.superWeaponBtn.gameObject.activeSelf);

			EngineHost.Run(7f);
			Assert.Null(Find<Text>("TaskCount"));
		}

		[Fact]
		public void PickedEmojiShowsOverThePlayersVehicleForEveryone()
		{
			Load("match");
			Assert.True(RunUntil(() => Player() != null, 5f));
			Command("press", "EmojiBar");
			EngineHost.Run(0.5f);
			Assert.True(Find<Button>("EmojiButton1").gameObject.activeSelf);

			// 63 degrees left of up: the second emoji.
			Command("drag", "-100", "50");
			Command("release");
			Transform emoji = Player().transform.Find("Emoji1(Clone)");
			Assert.NotNull(emoji);
			Assert.True(emoji.gameObject.activeSelf);
			Assert.Contains(PhotonNetwork.sentRpcs, r => r.methodName == "PlayEmoji" && r.target == PhotonTargets.All);
		}

		[Fact]
		public void CannonShotFlashesAtTheMuzzleBriefly()
		{
			Load("match");
			Assert.True(RunUntil(() => Player() != null, 5f));
			EngineHost.Run(1f);
			Input.Press("Fire3");
			EngineHost.Step();
			Transform muzzle = Player().weaponsController.activeWeapon.muzzleFire;
			Transform flash = muzzle.Find("MuzzleFlash(Clone)");
			Assert.True(flash.gameObject.activeSelf);
			EngineHost.Run(0.1f);
			Assert.False(flash.gameObject.activeSelf);
		}

		[Fact]
		public void PowerUpEffectFollowsTheVehicleUntilItsTimeRunsOut()
		{
			Load("match");
			// A new player's first match: a returning player's fills with bots that may end the vehicle first.
			MyProfile.Instance.profile.battles = 0;
			Assert.True(RunUntil(() => Player() != null, 5f));
			EngineHost.Run(1f);
			TankController player = Player();
			player.SpeedBoostPicked(1.5f, 2f);
			EngineHost.Step();
			GameObject vfx = UnityEngine.Object.FindObjectsOfType<ParticleSystem>().Select(p => p.gameObject).Single(g => g.name == "VFX_playerSpeedMulti(Clone)");
			Transform pivot = player.GetComponent<NetworkTank>().effectPivots;
			player.transform.position += Vector3.right * 3f;
			EngineHost.Step();
			Assert.True(pivot.position == vfx.transform.position);
			EngineHost.Run(PickUps.pickups[PickUpList.playerSpeedMulti].time);
			// The pool may have handed the effect on to a bot that picked a boost since.
			Assert.False(vfx.activeSelf && pivot.position == vfx.transform.position);
		}

		[Fact]
		public void MapEffectsAndTheirBurstsFollowTheEffectsSetting()
		{
			Load("match");
			AnimationEmitter geyser = Find<AnimationEmitter>("Geyser");
			geyser.Emit();
			Assert.Equal(2, geyser.GetComponent<ParticleSystem>().emitted);

			MyProfile.Instance.Effects = false;
			UnityEngine.SceneManagement.SceneManager.LoadScene("match");
			EngineHost.Step();
			Assert.Null(Find<ParticleSystem>("Smoke"));
			geyser = EffectManager.Instance.GetComponentInChildren<AnimationEmitter>(true);
			geyser.Emit();
			Assert.Equal(0, geyser.GetComponent<ParticleSystem>().emitted);
		}

		[Fact]
		public void TutorialWalksThroughMovingBothWeaponsAndTheSuperWeaponOffline()
		{
			Load("tutorial");
			MyProfile.Instance.profile.division = 0;
			Assert.True(RunUntil(() => Find<Text>("NpcText") != null, 5f));
			Assert.True(PhotonNetwork.offlineMode);
			Assert.Equal("Welcome commander! Drive with the left stick and pick up the supply crates.", Find<Text>("NpcText").text);
			Click("NpcGotIt");
			Assert.Equal("Collect the supply crates", Find<Text>("Centered").text);
			Assert.True(Find<Image>("LeftStickArea").gameObject.activeSelf);

			Input.SetAxis("Vertical", 1f);
			EngineHost.Run(0.5f);
			Input.SetAxis("Vertical", 0f);
			foreach (PickUpScript crate in UnityEngine.Object.FindObjectsOfType<PickUpScript>())
			{
				Player().transform.position = crate.transform.position;
				EngineHost.Step(2);
			}
			Assert.Equal("Well done!", Find<Text>("Left").text);

			// The helicopter crash brings the primary weapon; then the control mode is asked.
			Assert.True(RunUntil(() => Find<Button>("ManualButton") != null, 15f));
			Assert.True(Find<Image>("RightStickArea").gameObject.activeSelf);
			Assert.Equal("Destroy " + GamePool.NpcName(1), Find<Text>("Centered").text);
			Click("ManualButton");
			Kill(101);

			// The new weapon's banner turns the event system off: its button takes no click until it ends.
			WeaponBase primary = Player().weaponsController.activeWeapon;
			Assert.True(RunUntil(() => TutorialCanvas.Instance.animating && Find<Button>("SwitchWeapon") != null, 10f));
			Assert.Throws<ArgumentException>(() => Click("SwitchWeapon"));
			Assert.Same(primary, Player().weaponsController.activeWeapon);

			Assert.True(RunUntil(() => Find<Text>("Centered") != null && Find<Text>("Centered").text == "Destroy " + GamePool.NpcName(5), 10f));
			Click("SwitchWeapon");
			Assert.False(WeaponButtons.Instance.switchBtn.interactable);
			// The secondary weapon's missiles land on bot 5, offline with no room manager.
			NetworkTank bot5 = GamePool.Instance.networkTank.Single(t => t.npcId == 105);
			Assert.True(RunUntil(() =>
			{
				MissileAim.Instance.transform.position = bot5.transform.position;
				Input.Press("Fire3");
				return bot5.dead;
			}, 60f));
			Assert.True(WeaponButtons.Instance.switchBtn.interactable);

			Assert.True(RunUntil(() => Find<Text>("Left") != null && Find<Text>("Left").text == "Launch the super weapon", 10f));
			Assert.True(WeaponButtons.Instance.superWeaponBtn.gameObject.activeSelf);
			Click("SuperWeapon");

			Assert.True(RunUntil(() => Find<Text>("NpcText") != null, 5f));
			Assert.Equal("The area is clear. Well fought commander!", Find<Text>("NpcText").text);
			Click("NpcGotIt");
			Assert.Equal("<color=#E5CF4AFF>VICTORY</color>\n<color=#FFFFFFFF><size=27>You finished 1st</size></color> ", Find<Text>("ResultTitle").text);
			Assert.True(RunUntil(() => Find<Button>("ResultContinue") != null, 5f));
			Assert.Equal("5", Find<Text>("ResultRaw_kills").text);
			Assert.Equal("30", Find<Text>("RewardMoney").text);
			Click("ResultContinue");
			Assert.True(RunUntil(() => Find<ShineAnimation>("StoreShine") != null, 5f));
		}

		[Fact]
		public void TouchSticksDriveAndAimAndLiftingTheAimStickFires()
		{
			Load("match");
			Assert.True(RunUntil(() => Player() != null, 5f));
			Vector3 start = Player().transform.position;
			Command("touch", "0", "300", "300");
			Command("move", "0", "300", "400");
			EngineHost.Run(1f);
			Assert.True(Player().transform.position.z > start.z + 2f);
			Command("lift", "0");

			Command("touch", "1", "1620", "300");
			Command("move", "1", "1720", "300");
			EngineHost.Run(0.5f);
			Assert.Equal(90f, Player().weaponsController.activeWeapon.turret.eulerAngles.y, 0);
			Command("lift", "1");
			Assert.Contains(PhotonNetwork.sentRpcs, r => r.methodName == "CannonShoot");

			// A tap on the UI (the emoji bar) is no aim point; one on the map is.
			Command("touch", "2", "1800", "700");
			Assert.Equal(Vector2.zero, TouchJoystick.touchPos);
			Command("lift", "2");
			Command("touch", "3", "1000", "700");
			Assert.Equal(new Vector2(1000f, 700f), TouchJoystick.touchPos);
		}

		// The rules the jobs rest on.

		[Fact]
		public void DeathResetsEveryUnfinishedStreakTaskButNotAFinishedOne()
		{
			Load("match");
			InGameTask.Instance.Set(new ServerTask { type = new[] { "megaKillRow", "megaKillRow" }, target = new[] { 1, 2 }, id = 3, reward = "d2" });
			InGameTask.Instance.AddProgress(IGTask.megaKillRow);
			InGameTask.Instance.ResetProgress(IGTask.megaKillRow);
			Assert.Equal(1, (int)InGameTask.Instance.activeTask[0].count);
			Assert.Equal(0, (int)InGameTask.Instance.activeTask[1].count);
		}

		[Fact]
		public void AFailedRewardClaimIsRetriedOnTheNextProgress()
		{
			bool down = true;
			Load("match");
			PlayFabClientAPI.RegisterCloudScript("taskCompleted", p => { if (down) throw new Exception("timeout"); return Turret; });
			InGameTask.Instance.Set(new ServerTask { type = new[] { "kill" }, target = new[] { 1 }, id = 4, reward = "t5" });
			InGameTask.Instance.AddProgress(IGTask.kill);
			Assert.False(MyProfile.Instance.profile.techs.ContainsKey(5));
			down = false;
			InGameTask.Instance.AddProgress(IGTask.kill);
			Assert.Equal(2, MyProfile.Instance.profile.techs[5]);
		}

		[Fact]
		public void SpreadBombFiresItsShellsEvenlyRoundTheVehicle()
		{
			Load("match");
			Assert.True(RunUntil(() => Player() != null, 5f));
			PickupsManager.SpreadBombExplode(1, Player());
			int[] angles = UnityEngine.Object.FindObjectsOfType<BulletScript>().Where(b => b.type == WeaponType.spreadBomb)
				.Select(b => Mathf.RoundToInt(b.transform.eulerAngles.y) % 360).OrderBy(a => a).ToArray();
			int shells = (int)PickUps.pickups[PickUpList.spreadBomb].time;
			Assert.Equal(Enumerable.Range(0, shells).Select(i => 360 / shells * i).ToArray(), angles);
		}

		static TankController Player()
		{
			return CameraSmoothFollow.Instance ? CameraSmoothFollow.Instance.tankController : null;
		}

		static bool RunUntil(Func<bool> done, float seconds)
		{
			for (float t = 0f; t < seconds; t += EngineHost.frameDelta)
			{
				if (done()) return true;
				EngineHost.Step();
			}
			return done();
		}

		static void Click(string button)
		{
			Assert.True(Example.Program.Command(new[] { "click", button }));
		}

		static void Command(params string[] words) { Assert.True(Example.Program.Command(words)); }

		static string[] TaskRows()
		{
			return UnityEngine.Object.FindObjectsOfType<GUIInGameTaskItem>().Select(i => i.txt.text).ToArray();
		}

		// Damage from the player that destroys the bot, as a hit of any weapon sends it.
		static void Kill(int bot)
		{
			NetworkTank tank = GamePool.Instance.networkTank.Single(t => t.tankController.npc && t.npcId == bot);
			tank.photonView.RPC("AddDamage", PhotonTargets.All, (short)30000, (byte)Player().GetComponent<NetworkTank>().MyId(), (byte)WeaponType.cannon, (byte)0);
			EngineHost.Step();
		}
	}
}
