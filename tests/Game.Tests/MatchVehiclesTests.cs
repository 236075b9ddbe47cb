/*
 * Plays the match scene with the player in a chosen catalog vehicle and checks spawning, driving,
 * weapons, techs, death and respawn, and bot behaviour. StartMatch writes the vehicle into the
 * profile and runs an optional callback before the first frame, where prefab or pool edits still
 * reach spawned objects. It then steps six frames and moves the tank to a fixed point chosen by
 * vehicle type. Tests feed input through Input.SetAxis, Input.Press, Click or Command and advance
 * time with EngineHost. Results are read from the sent RPC list, the object pools, matchInfo and
 * the UI. UseTech and Pooled are shared by the weapon and tech facts.
 */
using System;
using System.Linq;
using UnityEngine;
using Example;
using Xunit;

namespace Game.Tests
{
	public class MatchVehiclesTests : SceneTest
	{
		// A match with the player in a vehicle of the catalog, played until its model is on; the
		// vehicle is then moved to a point of its kind of ground away from the map's moving hazards.
		static NetworkTank StartMatch(int vehicle = 1, Action before = null)
		{
			Load("match");
			MyProfile.Instance.firstMatch = false;
			// The vehicle is added to the profile's data before it is made active, so the active
			// id points at owned data when the scene spawns it.
			MyProfile.Instance.profile.UpdateVehicleData(new PlayerVehicle { id = (uint)vehicle });
			MyProfile.Instance.profile.activeVehicle = (uint)vehicle;
			// The callback runs after Load but before any frame, the last point at which prefab
			// and pool edits are picked up by the spawn.
			if (before != null) before();
			EngineHost.Step(6);
			NetworkTank tank = NetworkManager.Instance.currentVehicle.GetComponent<NetworkTank>();
			// Water vehicles go to x -70 and all others to x -40; later facts measure positions
			// and distances from these points.
			tank.transform.position = tank.tankController.vehicleType == VehicleType.water ? new Vector3(-70f, 0f, 0f) : new Vector3(-40f, 0f, 0f);
			return tank;
		}

		/// <summary>
		/// Makes the tech the active offensive or defensive one, puts one use in stock, refreshes
		/// the weapon buttons so they show it, then clicks the given button.
		/// </summary>
		static void UseTech(string button, int id, bool offensive = false)
		{
			if (offensive) MyProfile.Instance.profile.activeOffensive = id;
			else MyProfile.Instance.profile.activeDefensive = id;
			// One use in stock; facts that spend it expect zero afterwards.
			MyProfile.Instance.profile.techs[id] = 1;
			WeaponButtons.Instance.RefreshSuperWeaponBtn(false);
			Click(button);
		}

		static T Pooled<T>(string pool) where T : Component
		{
			// GetComponentsInChildren without includeInactive skips inactive children, so this
			// returns only a pooled object now in use, or null when none is.
			foreach (T c in Find<ObjectPooler>(pool).GetComponentsInChildren<T>()) return c;
			return null;
		}

		[Fact]
		public void SpawnsFromItsInstantiationData()
		{
			NetworkTank tank = StartMatch();
			VehicleStat stat = VehicleUpgradeTransform.Instance.GetTransformedStats(tank.tankController.stats);
			Assert.Equal(VehicleType.ground, tank.tankController.vehicleType);
			// Expected HP is the upgrade-transformed stat hp raised by TitleData.GetHPBonus
			// percent for the battle count, then cut to int; for example hp 200 with a bonus of 5
			// gives 200 × 1.05 = 210.
			Assert.Equal((int)(stat.hp * (1 + 0.01f * TitleData.GetHPBonus((ulong)MyProfile.Instance.profile.battles))), (int)tank.hp);
			Assert.Equal((int)tank.playerHp, (int)tank.hp);
			Assert.Equal(NetworkManager.countryCode, NetworkRoomManager.matchInfo[tank.MyId()].countryCode);
			// After six frames the real model, not the placeholder, must be on the vehicle.
			Assert.False(tank.GetComponentInChildren<InGameVehicleData>().isPlaceHolder);
			Assert.IsType<CannonWeapon>(tank.tankController.weaponsController.activeWeapon);
			Assert.Same(tank.transform, tank.myLifeBar.player);
			Assert.Same(tank.tankController, CameraSmoothFollow.Instance.tankController);
		}

		[Fact]
		public void ABotsModelKeepsItsOwnSoundAtHalfVolume()
		{
			NetworkTank tank = StartMatch(1, () =>
			{
				// An AudioSource is added to every model prefab before the spawn; the bot's real
				// model must keep its own source but play it at volume 0.5.
				foreach (string model in new[] { "tank", "boat", "heli", "hover" }) Resources.Load<GameObject>("Vehicles/" + model).AddComponent<AudioSource>();
			});
			NetworkTank bot = Bot(tank.transform.position + Vector3.forward * 20f);
			EngineHost.Step(3);
			Assert.Equal(0.5f, bot.GetComponentsInChildren<InGameVehicleData>().Single(d => !d.isPlaceHolder).GetComponent<AudioSource>().volume);
		}

		[Fact]
		public void DrivesWithTheAxis()
		{
			NetworkTank tank = StartMatch();
			Vector3 start = tank.transform.position;
			Input.SetAxis("Vertical", 1f);
			EngineHost.Run(1f);
			// One second at full vertical axis must move the tank more than 2 units along z, play
			// its engine audio and emit track particles.
			Assert.True(tank.transform.position.z > start.z + 2f);
			Assert.True(tank.GetComponent<AudioSource>().isPlaying);
			Assert.True(tank.GetComponentInChildren<TrailEmitter>().GetComponent<ParticleSystem>().emitted > 0);
		}

		[Fact]
		public void AVehicleWithAFourthSnapPointDipsItAtAHit()
		{
			NetworkTank tank = StartMatch(1, () =>
			{
				// A fourth snap point is added 1.5 units forward on the ground prefab before
				// spawn, and snapPoint is replaced with the three existing points plus this one.
				VehicleSnap snap = ((GameObject)Resources.Load("ground", typeof(GameObject))).GetComponent<VehicleSnap>();
				Transform fourth = new GameObject("Snap3").transform;
				fourth.SetParent(snap.transform);
				fourth.localPosition = new Vector3(0f, 0f, 1.5f);
				snap.Set("snapPoint", new[] { snap.transform.Find("Snap0"), snap.transform.Find("Snap1"), snap.transform.Find("Snap2"), fourth });
			});
			tank.AddImpactForce(Vector3.forward, WeaponType.cannon);
			EngineHost.Step();
			// One frame after the impact the added point sits below zero locally, so the dip also
			// moves a fourth point.
			Assert.True(tank.transform.Find("Snap3").localPosition.y < 0f);
		}

		[Fact]
		public void ATankStopsAtTheShoreRampThatItMakesSolid()
		{
			NetworkTank tank = StartMatch();
			// Driving forward from z 45, the tank must stop between z 50.9 and 51.2 and stay
			// alive; by contrast, the ground vehicle placed at z 75 in the stranding fact is
			// destroyed.
			tank.transform.position = new Vector3(-40f, 0f, 45f);
			Input.SetAxis("Vertical", 1f);
			EngineHost.Run(5f);
			Assert.InRange(tank.transform.position.z, 50.9f, 51.2f);
			Assert.False(tank.dead);
		}

		[Fact]
		public void CannonFiresPooledShellsThroughItsRpcThenCoolsDown()
		{
			CannonWeapon cannon = StartMatch().GetComponent<CannonWeapon>();
			Input.Press("Fire3");
			EngineHost.Step();
			Assert.NotEmpty(Sent("CannonShoot"));
			Assert.NotNull(Pooled<BulletScript>("bullets"));
			// The shot sets canShoot false and starts the cooldown bar; both must clear once
			// weapon.wait has passed, with 0.1 seconds added for frame rounding.
			Assert.False(cannon.canShoot);
			Assert.True(WeaponButtons.Instance.secondayCoolDownBar.coolingDown);
			EngineHost.Run(cannon.weapon.wait + 0.1f);
			Assert.True(cannon.canShoot);
			Assert.False(WeaponButtons.Instance.secondayCoolDownBar.coolingDown);
		}

		[Fact]
		public void ACannonThatDiesInItsBurstCanFireAgainAtOnce()
		{
			NetworkTank tank = StartMatch(2);
			CannonWeapon cannon = tank.GetComponent<CannonWeapon>();
			// Vehicle 2's cannon fires bursts of more than one shell, so dying mid-burst is
			// possible.
			Assert.True(cannon.weapon.burst > 1);
			Input.Press("Fire3");
			EngineHost.Step();
			// Death comes one frame into the burst; after delay × burst seconds, the span of the
			// burst, the cannon must be able to shoot again.
			tank.tankController.weaponsController.Dead();
			EngineHost.Run(cannon.weapon.delay * cannon.weapon.burst);
			Assert.True(cannon.canShoot);
		}

		[Fact]
		public void InAutoModeTheCannonFiresWhileTheFireButtonIsHeld()
		{
			CannonWeapon cannon = StartMatch().GetComponent<CannonWeapon>();
			Click("ControlModeButton");
			// ControlModeButton switches the player to auto-target mode.
			Assert.True(MyProfile.autoTarget);
			Command("press", "AutoFireButton");
			Assert.NotEmpty(Sent("CannonShoot"));
			Command("release");
			// Sent RPCs are cleared after release, so the final check sees only shots made after
			// the button was let go.
			PhotonNetwork.sentRpcs.Clear();
			EngineHost.Run(cannon.weapon.wait + 0.1f);
			Assert.Empty(Sent("CannonShoot"));
		}

		[Fact]
		public void SpreadGunShellsFlyApartFromTheMuzzle()
		{
			NetworkTank tank = StartMatch();
			tank.tankController.weaponsController.AddExtraWeapon(110);
			Input.Press("Fire3");
			EngineHost.Run(0.3f);
			BulletScript[] shells = Find<ObjectPooler>("spreadGunBullet").GetComponentsInChildren<BulletScript>();
			Assert.Equal(5, shells.Length);
			// The extra weapon must fire five shells from the spreadGunBullet pool within 0.3
			// seconds, each enabled and over 3 units from the tank.
			Assert.All(shells, s => Assert.True(s.enabled && Vector3.Distance(s.transform.position, tank.transform.position) > 3f));
		}

		[Fact]
		public void SwitchedToTheMissileItFiresOneThatStartsAtItsMinimumSpeed()
		{
			NetworkTank tank = StartMatch();
			Click("SwitchWeapon");
			MissileWeapon launcher = tank.GetComponent<MissileWeapon>();
			Assert.Same(launcher, tank.tankController.weaponsController.activeWeapon);
			Input.Press("Fire3");
			EngineHost.Step();
			Assert.NotEmpty(Sent("MissileShoot"));
			// A freshly fired missile starts at the launcher's minSpeed.
			Assert.Equal(launcher.weapon.minSpeed, Pooled<MissileScript>("missiles").speed);
		}

		[Fact]
		public void HomingMissileSteersAtItsShotsRateFromTheFirstFlight()
		{
			NetworkTank boat = StartMatch(2);
			// The bot stands 10 units away, turned 30 degrees about the vertical axis from
			// straight ahead.
			NetworkTank bot = Bot(boat.transform.position + Quaternion.Euler(0f, 30f, 0f) * Vector3.forward * 10f);
			Click("SwitchWeapon");
			boat.GetComponent<HomingMissileWeapon>().weapon.minError = 2f;
			Input.Press("Fire3");
			EngineHost.Step();
			Transform missile = Pooled<HomingMissile>("homingMissile").transform;
			Vector3 toBot = bot.transform.position - missile.position;
			toBot.y = 0f;
			Vector3 before = missile.forward;
			// Expected turn over one frame is the flattened angle to the bot times 2 times 0.02;
			// for example 30 degrees gives 1.2 degrees, and the measured turn must fall within 20
			// percent of it.
			float expected = Vector3.Angle(before, toBot) * 2f * 0.02f;
			EngineHost.Step();
			Assert.InRange(Vector3.Angle(before, missile.forward), expected * 0.8f, expected * 1.2f);
		}

		[Fact]
		public void GrenadeLauncherFiresPooledGrenadesThroughItsRpc()
		{
			GrenadeLauncherWeapon launcher = StartMatch(4).GetComponent<GrenadeLauncherWeapon>();
			Input.Press("Fire3");
			EngineHost.Step();
			Assert.NotEmpty(Sent("GrenadeShoot"));
			Assert.NotNull(Pooled<GrenadeScript>("grenade"));
			Assert.False(launcher.canShoot);
		}

		[Fact]
		public void HomingMissileWaitsItsCoolDownBeforeTheNextShot()
		{
			NetworkTank boat = StartMatch(2);
			Click("SwitchWeapon");
			// Six presses half a second apart span three seconds, yet only one HomingMissileShoot
			// from the boat is expected, so the cooldown outlasts them all.
			for (int i = 0; i < 6; i++)
			{
				Input.Press("Fire3");
				EngineHost.Run(0.5f);
			}
			Assert.Single(Sent("HomingMissileShoot", boat));
		}

		[Fact]
		public void GrenadeFliesToABotAheadAndHurtsIt()
		{
			NetworkTank hover = StartMatch(4);
			// The bot is placed 10 units along the turret's forward, in the grenade's path, and
			// 1.6 seconds are allowed for flight and impact.
			NetworkTank bot = Bot(hover.transform.position + hover.GetComponent<GrenadeLauncherWeapon>().turret.forward * 10f);
			int hp = bot.hp;
			Input.Press("Fire3");
			EngineHost.Run(1.6f);
			Assert.True(bot.hp < hp);
		}

		[Fact]
		public void GrenadeBouncesOnTheFloorThenExplodes()
		{
			StartMatch(4);
			Input.Press("Fire3");
			EngineHost.Step();
			GrenadeScript grenade = Pooled<GrenadeScript>("grenade");
			Transform t = grenade.transform;
			// lowest starts at 1, and afterBounce records heights only once the grenade has
			// reached 0.1 or lower, so a value above 0.2 shows it rose again after touching down.
			float lowest = 1f, afterBounce = 0f;
			for (int i = 0; i < 60; i++)
			{
				EngineHost.Step();
				lowest = Mathf.Min(lowest, t.position.y);
				if (lowest <= 0.1f) afterBounce = Mathf.Max(afterBounce, t.position.y);
			}
			// Precision 3 expects the grenade's lowest point at 0.1.
			Assert.Equal(0.1f, lowest, 3);
			Assert.True(afterBounce > 0.2f);
			EngineHost.Run(2f);
			Assert.True(grenade.exploded);
			Assert.True(t.Find("Explosion").gameObject.activeSelf);
		}

		[Fact]
		public void AGrenadeWithoutAColliderExplodesAndGoesBackToItsPool()
		{
			StartMatch(4, () =>
			{
				// Every collider in the grenade pool, inactive ones included, is destroyed before
				// the first frame, so the grenade can hit nothing; it must still explode within 2
				// seconds and go inactive, back in its pool, 3 seconds later.
				foreach (Collider c in Find<ObjectPooler>("grenade").GetComponentsInChildren<Collider>(true)) UnityEngine.Object.Destroy(c);
			});
			Input.Press("Fire3");
			EngineHost.Step();
			GrenadeScript grenade = Pooled<GrenadeScript>("grenade");
			EngineHost.Run(2f);
			Assert.True(grenade.exploded);
			EngineHost.Run(3f);
			Assert.False(grenade.gameObject.activeSelf);
		}

		[Fact]
		public void GrenadeLauncherDropsItsPendingCoolDownAtDeath()
		{
			NetworkTank hover = StartMatch(4);
			GrenadeLauncherWeapon launcher = hover.GetComponent<GrenadeLauncherWeapon>();
			Input.Press("Fire3");
			EngineHost.Step();
			// Killing the hover one frame after the shot must leave the launcher ready and with no
			// CoolDown invoke still pending.
			Hit(hover, -100, hover.MyId());
			Assert.True(launcher.canShoot);
			Assert.False(launcher.IsInvoking("CoolDown"));
		}

		[Fact]
		public void ShieldDashHitsTheEnemyInFrontThenReloads()
		{
			NetworkTank tank = StartMatch(4);
			NetworkTank bot = Bot(tank.transform.position + Vector3.forward * 1.5f);
			Click("SwitchWeapon");
			Input.Press("Fire3");
			// The bot stands 1.5 units ahead; three frames after the switched weapon fires, the
			// dash must have been sent, shown its effect and hurt the bot.
			EngineHost.Step(3);
			Assert.NotEmpty(Sent("ShieldDash"));
			Assert.NotNull(GameObject.Find("DashEffect"));
			Assert.True((int)bot.hp < (int)bot.playerHp);
			// After 0.6 seconds control is back and the primary cooldown is running.
			EngineHost.Run(0.6f);
			Assert.True(tank.tankController.enabled);
			Assert.True(WeaponButtons.Instance.primaryCoolDownBar.coolingDown);
		}

		[Fact]
		public void LethalDamageCreditsTheKillerAndThePlayerComesBackShielded()
		{
			NetworkTank tank = StartMatch();
			NetworkTank bot = Bot(tank.transform.position + Vector3.forward * 20f);
			// Damage of playerHp plus 10, credited to the bot, is lethal.
			Hit(tank, tank.playerHp + 10, bot.MyId());
			Assert.True(tank.dead);
			Assert.Equal(1, (int)NetworkRoomManager.matchInfo[bot.MyId()].kills);
			Assert.Equal(1, (int)NetworkRoomManager.matchInfo[tank.MyId()].deads);
			Assert.Same(bot.transform, CameraSmoothFollow.Instance.killer);
			Assert.True(GameOverScript.Instance.gameOverScreen.activeSelf);
			Assert.Equal(NetworkRoomManager.matchInfo[bot.MyId()].name, Text("GameOverKiller"));
			Assert.Equal("0 - 1", Text("GameOverResult"));
			EngineHost.Run(3.5f);
			// Unity's overloaded == makes the destroyed tank equal null; the player's new vehicle
			// must be alive, take reduced damage (shieldMulti below 1) and have the game-over
			// screen closed.
			Assert.True(tank == null);
			TankController back = NetworkManager.Instance.currentVehicle.GetComponent<TankController>();
			Assert.False(back.GetComponent<NetworkTank>().dead);
			Assert.True(back.shieldMulti < 1f);
			Assert.False(GameOverScript.Instance.gameOverScreen.activeSelf);
		}

		[Fact]
		public void StrandedOnWaterAGroundVehicleIsDestroyedAsItsOwnKill()
		{
			NetworkTank tank = StartMatch();
			// z 75 is water, where a ground vehicle is destroyed within 1.6 seconds with the death
			// credited to itself.
			tank.transform.position = new Vector3(0f, 0f, 75f);
			EngineHost.Run(1.6f);
			Assert.True(tank.dead);
			Player me = NetworkRoomManager.matchInfo[tank.MyId()];
			Assert.Equal(1, (int)me.deads);
			Assert.Equal(0, (int)me.kills);
			// Dying by its own hand gives no kill, one death and exactly the suicide XP value.
			Assert.Equal(TitleData.xpMulti.suicide, (int)me.xp);
		}

		[Fact]
		public void MedkitTechHealsThroughTheDefensiveButton()
		{
			NetworkTank tank = StartMatch();
			Hit(tank, 100, Const.EnviromentPhotonId);
			int hurt = tank.hp;
			UseTech("DefensiveTech", (int)Tech.medkit);
			Assert.Contains(Sent("ActiveTech"), r => (byte)r.args[0] == (byte)Tech.medkit);
			// Healing adds the medkit tech's armor value to the hurt hp; for example hurt 150 with
			// armor 50 gives 200.
			Assert.Equal(hurt + (int)Catalog.Instance.GetTech((int)Tech.medkit).armor, (int)tank.hp);
			Assert.Equal(0, MyProfile.Instance.profile.techs[(int)Tech.medkit]);
		}

		[Fact]
		public void ShieldTechCutsTheDamageTaken()
		{
			NetworkTank tank = StartMatch();
			UseTech("DefensiveTech", (int)Tech.shield);
			Hit(tank, 100, Const.EnviromentPhotonId);
			// With the shield active, a hit of 100 must take only 30 off full hp.
			Assert.Equal((int)tank.playerHp - 30, (int)tank.hp);
		}

		[Fact]
		public void EmpSlowsTheFireOfEnemiesInRangeForItsTime()
		{
			NetworkTank tank = StartMatch();
			WeaponsController enemy = Bot(tank.transform.position + Vector3.right * 5f).tankController.weaponsController;
			UseTech("DefensiveTech", (int)Tech.emp);
			// Precision 3 absorbs float rounding in the delay modifier, which must be 5 for the
			// bot 5 units away and back to 1 after 3.1 seconds.
			Assert.Equal(5f, (float)enemy.bulletDelayMod, 3);
			EngineHost.Run(3.1f);
			Assert.Equal(1f, (float)enemy.bulletDelayMod, 3);
		}

		[Fact]
		public void SuperWeaponButtonThrowsTheMineAsThePlayers()
		{
			NetworkTank tank = StartMatch();
			UseTech("SuperWeapon", (int)Tech.mine, true);
			// The mine records the player's id as its shooter, so kills by it are credited to the
			// player, and the stock drops to zero.
			Assert.Equal(tank.MyId(), (byte)UnityEngine.Object.FindObjectOfType<MineScript>().shooterId);
			Assert.Equal(0, MyProfile.Instance.profile.techs[(int)Tech.mine]);
		}

		[Fact]
		public void AmphibianTakesToTheWaterAndBack()
		{
			NetworkTank hover = StartMatch(4);
			// z 57 is water: two frames there make the amphibian a water vehicle at height -0.5,
			// and z 53 turns it back into a ground one.
			hover.transform.position = new Vector3(0f, 0f, 57f);
			EngineHost.Step(2);
			Assert.Equal(VehicleType.water, hover.tankController.vehicleType);
			Assert.Equal(-0.5f, hover.transform.position.y);
			hover.transform.position = new Vector3(0f, 0f, 53f);
			EngineHost.Step(2);
			Assert.Equal(VehicleType.ground, hover.tankController.vehicleType);
		}

		[Fact]
		public void BotDrivesToItsEnemy()
		{
			NetworkTank tank = StartMatch();
			NetworkManager.Instance.AddNpc();
			// AddNpc appends to npcs, so the last entry is the bot just added.
			Transform bot = GamePool.Instance.npcs[GamePool.Instance.npcs.Count - 1].transform;
			bot.position = tank.transform.position + Vector3.forward * 20f;
			// Facing back points the bot at the player 20 units behind it; after one second it
			// must be within 17 units.
			bot.rotation = Quaternion.LookRotation(Vector3.back);
			EngineHost.Run(1f);
			Assert.True(Vector3.Distance(bot.position, tank.transform.position) < 17f);
		}

		[Fact]
		public void BotDrivesOntoAPickupInItsVisionRange()
		{
			NetworkTank tank = StartMatch();
			NetworkTank bot = Bot(tank.transform.position + Vector3.forward * 20f);
			// The bot's driving component is switched on so that it moves on its own toward the
			// money pickup placed 6 units to its side.
			bot.tankController.npcVehicle.enabled = true;
			PickupsManager.Instance.AddPickup(PickUpList.money, bot.transform.position + Vector3.right * 6f);
			EngineHost.Run(3f);
			Assert.Contains(Sent("PowerUpPicked", bot), r => (byte)r.args[0] == (byte)PickUpList.money);
		}

		[Fact]
		public void AutoAimTurnsToACloserEnemyWhileFireIsNotHeld()
		{
			NetworkTank tank = StartMatch();
			MyProfile.autoTarget = true;
			CannonWeapon cannon = tank.GetComponent<CannonWeapon>();
			NetworkTank far = Bot(tank.transform.position + Vector3.forward * 12f);
			EngineHost.Run(1f);
			Assert.Same(far.transform, cannon.lockedTarget);
			NetworkTank near = Bot(tank.transform.position + Vector3.right * 4f);
			EngineHost.Run(1f);
			// A nearer bot 4 units away must replace the locked target 12 units away while fire is
			// not held.
			Assert.Same(near.transform, cannon.lockedTarget);
		}
	}
}
