/*
 * Plays the match, tutorial and quick-match scenes and checks the HUD and the data behind it:
 * pickups spawned and collected, in-match tasks with their cloud-script answers, diamonds, emojis,
 * weapon effects and touch controls. Tasks and Turret are canned JSON answers for the enterMatch
 * and taskCompleted scripts, and some tests swap the reward id inside them. The handlers are
 * registered before the scene's first second runs, after which the task title is read.
 * EmptyTechSlots clears both tech slots beforehand so that a won tech can take one.
 */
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
		/// <summary>
		/// Two goals, one kill and three diamonds, with t5 as the reward.
		/// </summary>
		const string Tasks = "{\"success\":true,\"task\":{\"type\":[\"kill\",\"goldCollector\"],\"target\":[1,3],\"id\":7,\"reward\":\"t5\"}}";
		/// <summary>
		/// The granted reward: 2 of item t5, which becomes a count of 2 in profile.techs.
		/// </summary>
		const string Turret = "{\"itemId\":\"t5\",\"amount\":2,\"instanceId\":\"i7\",\"expiration\":0}";

		[Fact]
		public void MasterSpawnsPickupsAtFreePointsAndAVehicleCollectsThem()
		{
			Load("match");
			PickUpScript pickup = null;
			// Waits up to 20 s for an enabled pickup; its closest spawn point must be taken.
			Assert.True(RunUntil(() => (pickup = UnityEngine.Object.FindObjectsOfType<PickUpScript>().FirstOrDefault(p => p.enabled)) != null, 20f));
			PickupSpawnPoint point = PickupsManager.Instance.GetClosestSpawnPoint(pickup.transform.position);
			Assert.False(point.available);

			// Driving onto the pickup collects it: the pickup hides and its point becomes free
			// again.
			Player().transform.position = pickup.transform.position;
			EngineHost.Step(2);
			Assert.False(pickup.gameObject.activeSelf);
			Assert.True(point.available);
		}

		[Fact]
		public void AReusedPickupShowsOnlyItsNewTypesEffect()
		{
			InMatch();
			PhotonView view = PickupsManager.Instance.photonView;
			// The same id 900 is reused with another type. Only the shield effect may remain under
			// it.
			view.RPC("AddPickupInternal", PhotonTargets.All, (short)900, (byte)PickUpList.damageMulti, Vector2.zero, 0f);
			view.RPC("RemovePickupInternal", PhotonTargets.All, (short)900);
			view.RPC("AddPickupInternal", PhotonTargets.All, (short)900, (byte)PickUpList.shieldMulti, Vector2.zero, 0f);
			PickUpScript pickup = UnityEngine.Object.FindObjectsOfType<PickUpScript>().Single(p => p.id == 900);
			Assert.Equal(new[] { "PowerUpEffect_shieldMulti" }, pickup.GetComponentsInChildren<ParticleSystem>().Select(e => e.name));
		}

		[Fact]
		public void ADestroyedVehicleDropsACurrencyWhereItDied()
		{
			NetworkTank me = InMatch();
			// Adds a bot and takes the last npc. -100 from the player kills it, and a currency
			// pickup must appear where it died, within 0.01 summed over x and z.
			NetworkManager.Instance.AddNpc();
			EngineHost.Step();
			NetworkTank bot = GamePool.Instance.npcs[GamePool.Instance.npcs.Count - 1].GetComponent<NetworkTank>();
			Vector3 at = bot.transform.position;
			Hit(bot, -100, me.MyId());
			Assert.Contains(UnityEngine.Object.FindObjectsOfType<PickUpScript>(), p => p.type >= PickUpList.money && Mathf.Abs(p.transform.position.x - at.x) + Mathf.Abs(p.transform.position.z - at.z) < 0.01f);
		}

		[Fact]
		public void AJoinerGetsTheTypesOfPickupsStillWaitingToShow()
		{
			Load("match");
			// Waits for a disabled pickup, one not yet shown. A joiner is then sent ids and types,
			// each type matching the last AddPickupInternal for that id.
			Assert.True(RunUntil(() => UnityEngine.Object.FindObjectsOfType<PickUpScript>().Any(p => !p.enabled), 20f));
			PhotonNetwork.AddRemotePlayer("Joiner");
			EngineHost.Step(2);
			object[] sent = Sent("GetPickupsData").Single().args;
			short[] ids = (short[])sent[0];
			for (int i = 0; i < ids.Length; i++)
				Assert.Equal(Sent("AddPickupInternal").Last(r => (short)r.args[0] == ids[i]).args[1], ((byte[])sent[2])[i]);
		}

		[Fact]
		public void QuickMatchDrawsTheDominationEventOfItsMap()
		{
			Load("quickmatch");
			MyProfile.Instance.firstMatch = false;
			// With firstMatch cleared, the quick match must join the listed domination event room.
			ListRoom("domination room", "arctic", MatchType.domination, MapType.Event, 2);
			Assert.True(RunUntil(() => PhotonNetwork.room != null, 5f));
			Assert.Equal("domination room", PhotonNetwork.room.Name);
			Assert.Equal(MatchType.domination, NetworkManager.matchType);
		}

		[Fact]
		public void AWonMedkitIsTitledAndPlacedAsAMedkit()
		{
			Load("match");
			EmptyTechSlots();
			// Swapping the reward to t4 makes the won tech the medkit.
			PlayFabClientAPI.RegisterCloudScript("enterMatch", p => Tasks.Replace("t5", "t4"));
			PlayFabClientAPI.RegisterCloudScript("taskCompleted", p => Turret.Replace("t5", "t4"));
			PlayFabClientAPI.RegisterCloudScript("equipItem", p => null);
			EngineHost.Run(1f);
			Assert.Equal("COMPLETE THE TASKS TO WIN: MEDKIT", Text("TaskTitle"));
			InGameTask.Instance.AddProgress(IGTask.kill);
			DiamondCounter.Instance.Add(3);
			// Finishing both goals puts the medkit in the empty defensive slot. The super weapon
			// button stays hidden.
			Assert.Equal((int)Tech.medkit, MyProfile.Instance.profile.activeDefensive);
			Assert.True(WeaponButtons.Instance.defensiveBtn.gameObject.activeSelf);
			Assert.False(WeaponButtons.Instance.superWeaponBtn.gameObject.activeSelf);
		}

		[Fact]
		public void DiamondCounterAddsTheMatchGainToTheProfilesDiamonds()
		{
			Load("match");
			// The total shows the profile's diamonds with the match gain in brackets. Add shows +3
			// at once, and the total catches up within 3 s.
			string diamonds = MyProfile.Instance.profile.diamond.ToString("N0");
			Assert.Equal(diamonds + "(+0)", Text("DiamondTotal"));
			DiamondCounter.Instance.Add(3);
			Assert.Equal("+3", Text("DiamondAdded"));
			EngineHost.Run(3f);
			Assert.Equal(diamonds + "(+3)", Text("DiamondTotal"));
		}

		[Fact]
		public void TasksCountProgressShowTheListAndClaimTheReward()
		{
			var equipped = new List<string>();
			Load("match");
			EmptyTechSlots();
			PlayFabClientAPI.RegisterCloudScript("enterMatch", p => Tasks);
			PlayFabClientAPI.RegisterCloudScript("taskCompleted", p => Turret);
			// Records the id of each equipped item.
			PlayFabClientAPI.RegisterCloudScript("equipItem", p => { equipped.Add(((Dictionary<string, string>)p)["id"]); return null; });
			EngineHost.Run(1f);
			Assert.Equal("COMPLETE THE TASKS TO WIN: TURRET", Text("TaskTitle"));
			Assert.Equal(new[] { "Destroy enemies 0/1", "Collect diamonds 0/3" }, TaskRows());

			InGameTask.Instance.AddProgress(IGTask.kill);
			// The count reads finished tasks out of all tasks.
			Assert.Equal("1/2", Text("TaskCount"));
			DiamondCounter.Instance.Add(3);
			Assert.Equal(new[] { "Destroy enemies 1/1", "Collect diamonds 3/3" }, TaskRows());
			Assert.Equal("2/2", Text("TaskCount"));
			// Completing the tasks equips t5 once, putting the turret in the offensive slot with
			// the granted amount of 2.
			Assert.Equal(new[] { "t5" }, equipped);
			Assert.Equal((int)Tech.defenseTurret, MyProfile.Instance.profile.activeOffensive);
			Assert.Equal(2, MyProfile.Instance.profile.techs[(int)Tech.defenseTurret]);
			Assert.True(WeaponButtons.Instance.superWeaponBtn.gameObject.activeSelf);

			// Seven seconds after completion the task panel is gone.
			EngineHost.Run(7f);
			Assert.Null(Find<Text>("TaskCount"));
		}

		[Fact]
		public void PickedEmojiShowsOverThePlayersVehicleForEveryone()
		{
			InMatch();
			Command("press", "EmojiBar");
			EngineHost.Run(0.5f);
			Assert.True(Find<Button>("EmojiButton1").gameObject.activeSelf);

			// 63 degrees left of up: the second emoji.
			Command("drag", "-100", "50");
			Command("release");
			Transform emoji = Player().transform.Find("Emoji1(Clone)");
			Assert.NotNull(emoji);
			Assert.True(emoji.gameObject.activeSelf);
			// The emoji is sent to All, so every client shows it.
			Assert.Contains(Sent("PlayEmoji"), r => r.target == PhotonTargets.All);
		}

		// The stopped emoji went with the wreck: the vehicle that comes back shows a new one.
		[Fact]
		public void AnEmojiShowsOverTheVehicleThatComesBackAfterADeath()
		{
			NetworkTank me = InMatch();
			me.photonView.RPC("PlayEmoji", PhotonTargets.All, (byte)1);
			// The emoji is stopped on a vehicle that then dies. The vehicle that comes back must
			// show a new emoji.
			EmojiManager.Instance.StopEmoji(me.transform);
			Hit(me, -100, Const.EnviromentPhotonId);
			Assert.True(RunUntil(() => Player() != null && Player().gameObject != me.gameObject, 10f));
			Player().GetComponent<NetworkTank>().photonView.RPC("PlayEmoji", PhotonTargets.All, (byte)1);
			Assert.True(Player().transform.Find("Emoji1(Clone)").gameObject.activeInHierarchy);
		}

		[Fact]
		public void CannonShotFlashesAtTheMuzzleBriefly()
		{
			InMatch();
			EngineHost.Run(1f);
			Input.Press("Fire3");
			EngineHost.Step();
			Transform muzzle = Player().weaponsController.activeWeapon.muzzleFire;
			Transform flash = muzzle.Find("MuzzleFlash(Clone)");
			Assert.True(flash.gameObject.activeSelf);
			// The muzzle flash shows on the shot frame and is off again 0.1 s later.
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
			// After the vehicle moves 3 to the right, the boost effect must sit on effectPivots.
			player.SpeedBoostPicked(1.5f, 2f);
			EngineHost.Step();
			GameObject vfx = UnityEngine.Object.FindObjectsOfType<ParticleSystem>().Select(p => p.gameObject).Single(g => g.name == "VFX_playerSpeedMulti(Clone)");
			Transform pivot = player.GetComponent<NetworkTank>().effectPivots;
			player.transform.position += Vector3.right * 3f;
			EngineHost.Step();
			Assert.True(pivot.position == vfx.transform.position);
			// Runs out the pickup's time; the effect must no longer be active on this vehicle.
			EngineHost.Run(PickUps.pickups[PickUpList.playerSpeedMulti].time);
			// The pool may have handed the effect on to a bot that picked a boost since.
			Assert.False(vfx.activeSelf && pivot.position == vfx.transform.position);
		}

		[Fact]
		public void MapEffectsAndTheirBurstsFollowTheEffectsSetting()
		{
			Load("match");
			AnimationEmitter geyser = Find<AnimationEmitter>("Geyser");
			// With effects on, one Emit gives 2 particles. After reloading with effects off, Smoke
			// is gone and Emit gives 0.
			geyser.Emit();
			Assert.Equal(2, geyser.GetComponent<ParticleSystem>().emitted);

			MyProfile.Instance.Effects = false;
			UnityEngine.SceneManagement.SceneManager.LoadScene("match");
			EngineHost.Step();
			Assert.Null(Find<ParticleSystem>("Smoke"));
			// Searched with includeInactive true because the emitter is off.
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
			// The tutorial runs in offline mode.
			Assert.True(PhotonNetwork.offlineMode);
			Assert.Equal("Welcome commander! Drive with the left stick and pick up the supply crates.", Text("NpcText"));
			Click("NpcGotIt");
			Assert.Equal("Collect the supply crates", Text("Centered"));
			Assert.True(Find<Image>("LeftStickArea").gameObject.activeSelf);

			Input.SetAxis("Vertical", 1f);
			EngineHost.Run(0.5f);
			Input.SetAxis("Vertical", 0f);
			// Each crate is collected by placing the player on it for two frames.
			foreach (PickUpScript crate in UnityEngine.Object.FindObjectsOfType<PickUpScript>())
			{
				Player().transform.position = crate.transform.position;
				EngineHost.Step(2);
			}
			Assert.Equal("Well done!", Text("Left"));

			// The helicopter crash brings the primary weapon; then the control mode is asked.
			Assert.True(RunUntil(() => Find<Button>("ManualButton") != null, 15f));
			Assert.True(Find<Image>("RightStickArea").gameObject.activeSelf);
			Assert.Equal("Destroy " + GamePool.NpcName(1), Text("Centered"));
			Click("ManualButton");
			// Damage from the player that destroys bot 1.
			Hit(GamePool.Instance.networkTank.Single(t => t.npcId == 101), 30000, Player().GetComponent<NetworkTank>().MyId());
			EngineHost.Step();

			// The new weapon's banner turns the event system off: its button takes no click until it ends.
			WeaponBase primary = Player().weaponsController.activeWeapon;
			Assert.True(RunUntil(() => TutorialCanvas.Instance.animating && Find<Button>("SwitchWeapon") != null, 10f));
			// Click throws while the event system is off, and the active weapon stays the same.
			Assert.Throws<ArgumentException>(() => Click("SwitchWeapon"));
			Assert.Same(primary, Player().weaponsController.activeWeapon);

			Assert.True(RunUntil(() => Find<Text>("Centered") != null && Text("Centered") == "Destroy " + GamePool.NpcName(5), 10f));
			Click("SwitchWeapon");
			Assert.False(WeaponButtons.Instance.switchBtn.interactable);
			// The secondary weapon's missiles land on bot 5, offline with no room manager.
			NetworkTank bot5 = GamePool.Instance.networkTank.Single(t => t.npcId == 105);
			// Aims at bot 5 and fires every frame until it dies. The switch button is locked
			// meanwhile and comes back afterwards.
			Assert.True(RunUntil(() =>
			{
				MissileAim.Instance.transform.position = bot5.transform.position;
				Input.Press("Fire3");
				return bot5.dead;
			}, 60f));
			Assert.True(WeaponButtons.Instance.switchBtn.interactable);

			Assert.True(RunUntil(() => Find<Text>("Left") != null && Text("Left") == "Launch the super weapon", 10f));
			Assert.True(WeaponButtons.Instance.superWeaponBtn.gameObject.activeSelf);
			Click("SuperWeapon");

			Assert.True(RunUntil(() => Find<Text>("NpcText") != null, 5f));
			Assert.Equal("The area is clear. Well fought commander!", Text("NpcText"));
			Click("NpcGotIt");
			// The victory title, 5 kills and a money reward of 30 are shown; Continue returns to
			// the hangar.
			Assert.Equal("<color=#E5CF4AFF>VICTORY</color>\n<color=#FFFFFFFF><size=27>You finished 1st</size></color> ", Text("ResultTitle"));
			Assert.True(RunUntil(() => Find<Button>("ResultContinue") != null, 5f));
			Assert.Equal("5", Text("ResultRaw_kills"));
			Assert.Equal("30", Text("RewardMoney"));
			Click("ResultContinue");
			Assert.True(RunUntil(InHangar, 5f));
		}

		[Fact]
		public void TouchSticksDriveAndAimAndLiftingTheAimStickFires()
		{
			InMatch();
			Vector3 start = Player().transform.position;
			// Touch 0, moved 100 up on the left side, drives forward along +z.
			Command("touch", "0", "300", "300");
			Command("move", "0", "300", "400");
			EngineHost.Run(1f);
			Assert.True(Player().transform.position.z > start.z + 2f);
			Command("lift", "0");

			// Touch 1, moved 100 right on the right side, turns the turret to 90°. Lifting it
			// fires.
			Command("touch", "1", "1620", "300");
			Command("move", "1", "1720", "300");
			EngineHost.Run(0.5f);
			Assert.Equal(90f, Player().weaponsController.activeWeapon.turret.eulerAngles.y, 0);
			Command("lift", "1");
			Assert.NotEmpty(Sent("CannonShoot"));

			// A tap on the UI (the emoji bar) is no aim point; one on the map is.
			Command("touch", "2", "1800", "700");
			// (1800, 700) lies over the emoji bar, so touchPos stays zero; (1000, 700) is on the
			// map and is taken.
			Assert.Equal(Vector2.zero, TouchJoystick.touchPos);
			Command("lift", "2");
			Command("touch", "3", "1000", "700");
			Assert.Equal(new Vector2(1000f, 700f), TouchJoystick.touchPos);
		}

		[Fact]
		public void DeathResetsEveryUnfinishedStreakTaskButNotAFinishedOne()
		{
			Load("match");
			// Two streak tasks with targets 1 and 2. One progress finishes the first, and the
			// reset zeroes only the second.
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
			// The handler throws while down. The claim is made again on the next progress and then
			// succeeds.
			PlayFabClientAPI.RegisterCloudScript("taskCompleted", p => { if (down) throw new Exception("timeout"); return Turret; });
			InGameTask.Instance.Set(new ServerTask { type = new[] { "kill" }, target = new[] { 1 }, id = 4, reward = "t5" });
			InGameTask.Instance.AddProgress(IGTask.kill);
			Assert.False(MyProfile.Instance.profile.techs.ContainsKey((int)Tech.defenseTurret));
			down = false;
			InGameTask.Instance.AddProgress(IGTask.kill);
			Assert.Equal(2, MyProfile.Instance.profile.techs[(int)Tech.defenseTurret]);
		}

		[Fact]
		public void SpreadBombFiresItsShellsEvenlyRoundTheVehicle()
		{
			InMatch();
			// The shell count is the spreadBomb's time value, spaced 360 / n apart by integer
			// division. For example, 8 shells sit at 0, 45, … 315.
			PickupsManager.SpreadBombExplode(1, Player());
			int[] angles = UnityEngine.Object.FindObjectsOfType<BulletScript>().Where(b => b.type == WeaponType.spreadBomb)
				.Select(b => Mathf.RoundToInt(b.transform.eulerAngles.y) % 360).OrderBy(a => a).ToArray();
			int shells = (int)PickUps.pickups[PickUpList.spreadBomb].time;
			Assert.Equal(Enumerable.Range(0, shells).Select(i => 360 / shells * i).ToArray(), angles);
		}

		// A won tech takes a slot only when its category's is empty.
		static void EmptyTechSlots()
		{
			// -1 marks an empty slot.
			MyProfile.Instance.profile.activeOffensive = MyProfile.Instance.profile.activeDefensive = -1;
		}

		static string[] TaskRows()
		{
			// The text of each task row on the HUD.
			return UnityEngine.Object.FindObjectsOfType<GUIInGameTaskItem>().Select(i => i.txt.text).ToArray();
		}
	}
}
