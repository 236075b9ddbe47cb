using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	public class MatchHazardsTests : SceneTest
	{
		// The match from the start, run until the player's vehicle and as many bots are in.
		static NetworkTank InMatch(int bots)
		{
			Load("match");
			for (int i = 0; i < 3000 && (Me() == null || Bots().Length < bots); i++) EngineHost.Step();
			return Me();
		}

		static NetworkTank Me() { return GamePool.Instance ? GamePool.Instance.networkTank.Find(t => t.IsMineAndNotNpc) : null; }

		static NetworkTank[] Bots() { return GamePool.Instance.networkTank.Where(t => t.tankController.npc && !t.dead).ToArray(); }

		// A bot whose driver stops, put where the test needs it.
		static NetworkTank Hold(NetworkTank bot, Vector3 at)
		{
			bot.tankController.npcVehicle.enabled = false;
			bot.transform.position = at;
			return bot;
		}

		// Frames go by while the bots' fire keeps the player's vehicle alive.
		static void Run(float seconds, NetworkTank keep)
		{
			for (float t = 0f; t < seconds; t += EngineHost.frameDelta)
			{
				keep.hp = keep.playerHp;
				EngineHost.Step();
			}
		}

		static PhotonNetwork.SentRpc[] Sent(string method, Component on)
		{
			return PhotonNetwork.sentRpcs.Where(r => r.methodName == method && r.view == on.GetComponent<PhotonView>()).ToArray();
		}

		// A pooled shell fired as the owner's cannon fires it.
		static void Shell(Vector3 from, Vector3 direction, int damage, int shooter)
		{
			GameObject go = ObjectPooler.bullets.GetPooledObject();
			go.transform.position = from;
			go.transform.rotation = Quaternion.LookRotation(direction);
			go.layer = 8;
			go.SetActive(true);
			BulletScript shell = go.GetComponent<BulletScript>();
			shell.hitMask = GameParams.Instance.bulletGroundMask;
			shell.prevPos = from;
			shell.SetState(0, CurrentPowerUp.none);
			shell.destroyTime = 1f;
			shell.velocity = direction * 30f;
			shell.isMine = true;
			shell.bulletDamage = damage;
			shell.shooterId = shooter;
			shell.shooterType = VehicleType.ground;
			shell.rig.isKinematic = false;
			shell.collide.isTrigger = false;
			shell.type = WeaponType.cannon;
		}

		static float Bonus(NetworkTank target) { return TitleData.GetDamageBonus(VehicleType.ground, target.tankController.preferedType); }

		[Fact]
		public void ShellDamagesTheVehicleItHits()
		{
			NetworkTank me = InMatch(1);
			NetworkTank bot = Hold(Bots()[0], new Vector3(-15f, 0f, -35f));
			Shell(new Vector3(-15f, 0.25f, -39f), Vector3.forward, 17, me.MyId());
			Run(0.3f, me);
			var hit = Sent("AddDamage", bot).Single(r => (byte)r.args[1] == me.MyId());
			Assert.Equal((short)(17 * Bonus(bot)), hit.args[0]);
			Assert.Equal((byte)WeaponType.cannon, hit.args[2]);
		}

		[Fact]
		public void MissileSplashDamagesVehiclesRoundTheAimPoint()
		{
			NetworkTank me = InMatch(1);
			NetworkTank bot = Hold(Bots()[0], new Vector3(-15f, 0f, -35f));
			MissileScript missile = ObjectPooler.missiles.GetPooledObject().GetComponent<MissileScript>();
			missile.transform.position = new Vector3(-15f, 0.25f, -42f);
			missile.type = WeaponType.missile;
			missile.shooterType = VehicleType.ground;
			missile.SetState(0, CurrentPowerUp.none);
			missile.target = new Vector3(-14f, 0.05f, -35f);
			missile.startSpeed = 5f;
			missile.acceleration = 20f;
			missile.gameObject.SetActive(true);
			missile.isMine = true;
			missile.bulletDamage = 13;
			missile.shooterId = me.MyId();
			Run(4f, me);
			var hit = Sent("AddDamage", bot).Single(r => (byte)r.args[1] == me.MyId());
			Assert.Equal((short)(13 * Bonus(bot)), hit.args[0]);
			Assert.Equal((byte)WeaponType.missile, hit.args[2]);
		}

		[Fact]
		public void MissileSetsOffAtTheStartSpeedItsWeaponGave()
		{
			Load("match");
			MissileScript missile = ObjectPooler.missiles.GetPooledObject().GetComponent<MissileScript>();
			missile.startSpeed = 5f;
			missile.gameObject.SetActive(true);
			Assert.Equal(5f, missile.speed);
		}

		[Fact]
		public void HomingMissileTurnsAfterItsTarget()
		{
			Load("match");
			Transform target = new GameObject("Target").transform;
			target.position = new Vector3(10f, 0f, 45f);
			GameObject go = ObjectPooler.homingMissile.GetPooledObject();
			go.transform.position = new Vector3(0f, 0.25f, 30f);
			go.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
			go.SetActive(true);
			HomingMissile missile = go.GetComponent<HomingMissile>();
			missile.SetState(0, CurrentPowerUp.none);
			missile.speed = 1f;
			missile.acceleration = 10f;
			missile.target = target;
			missile.steeringStart = 4f;
			missile.prevPos = go.transform.position;
			EngineHost.Run(1f);
			Vector3 toTarget = target.position - go.transform.position;
			toTarget.y = 0f;
			Assert.True(Vector3.Angle(go.transform.forward, toTarget) < 10f);
		}

		[Fact]
		public void GrenadeBouncesOnTheFloorThenExplodes()
		{
			Load("match");
			GameObject go = ObjectPooler.grenade.GetPooledObject();
			go.transform.position = new Vector3(0f, 0.25f, 30f);
			go.SetActive(true);
			GrenadeScript grenade = go.GetComponent<GrenadeScript>();
			grenade.SetState(0, CurrentPowerUp.none);
			grenade.speed = 6f;
			grenade.acceleration = -3f;
			grenade.direction = Vector3.right;
			grenade.destroyTime = 3f;
			float lowest = 1f, afterBounce = 0f;
			for (int i = 0; i < 100; i++)
			{
				EngineHost.Step();
				lowest = Mathf.Min(lowest, go.transform.position.y);
				if (lowest <= 0.1f) afterBounce = Mathf.Max(afterBounce, go.transform.position.y);
			}
			Assert.Equal(0.1f, lowest, 3);
			Assert.True(afterBounce > 0.2f);
			EngineHost.Run(2f);
			Assert.True(grenade.exploded);
			Assert.True(go.transform.Find("Explosion").gameObject.activeSelf);
		}

		[Fact]
		public void MineSettlesThenBlowsOnceUnderEnemies()
		{
			NetworkTank me = InMatch(2);
			GameObject go = PhotonNetwork.Instantiate("Tech/Mine", new Vector3(-15f, 0f, -35f), Quaternion.identity, 0, new object[] { (byte)me.MyId() });
			Run(1.5f, me);
			Assert.True(go.GetComponent<MineScript>().onPosition);
			Assert.True(go.transform.Find("deployLand").gameObject.activeSelf);
			NetworkTank[] bots = Bots().Take(2).ToArray();
			Hold(bots[0], go.transform.position + Vector3.right);
			Hold(bots[1], go.transform.position + Vector3.left);
			Run(0.1f, me);
			Assert.Single(Sent("MineExplode", go.transform));
			foreach (NetworkTank bot in bots)
				Assert.Equal((short)-Catalog.Instance.GetTech(TechCategory.miner_damage).attack,
					Sent("AddDamage", bot).Single(r => (byte)r.args[2] == (byte)WeaponType.mine).args[0]);
		}

		[Fact]
		public void MedicDroneHealsItsOwner()
		{
			NetworkTank me = InMatch(0);
			me.hp = 100;
			GameObject go = PhotonNetwork.Instantiate("Tech/DroneMedic", me.transform.position, Quaternion.identity, 0, new object[] { (byte)me.MyId(), PhotonNetwork.time });
			for (int i = 0; i < 100 && Sent("DroneAction", go.transform).Length == 0; i++) EngineHost.Step();
			Assert.Equal(100 + Catalog.Instance.GetTech((int)Tech.droneMedic).attack, (int)me.hp);
		}

		[Fact]
		public void SuicideDroneChasesTheKillerAndBlowsOnIt()
		{
			NetworkTank me = InMatch(1);
			NetworkTank bot = Hold(Bots()[0], me.transform.position + new Vector3(5f, 0f, 0f));
			GameObject go = PhotonNetwork.Instantiate("Tech/DroneSuicide", me.transform.position, Quaternion.identity, 0, new object[] { (byte)me.MyId(), PhotonNetwork.time });
			EngineHost.Step(10);
			me.photonView.RPC("AddDamage", PhotonTargets.All, (short)-100, (byte)bot.MyId(), (byte)WeaponType.cannon, (byte)0);
			EngineHost.Step();
			Assert.Equal(new object[] { (byte)0, (byte)bot.MyId() }, Sent("DroneAction", go.transform).Single().args);
			for (int i = 0; i < 150 && Sent("DroneAction", go.transform).Length == 1; i++) EngineHost.Step();
			var blast = Sent("AddDamage", bot).Single(r => (byte)r.args[2] == (byte)WeaponType.droneSuicide);
			Assert.Equal((byte)me.MyId(), blast.args[1]);
			Assert.Equal((short)-Catalog.Instance.GetTech((int)Tech.droneSuicide).attack, blast.args[0]);
			Assert.Empty(Sent("AddDroneDamage", go.transform));
		}

		[Fact]
		public void TurretShootsAtAVisibleEnemyUntilDestroyedThenItsBarGoes()
		{
			NetworkTank me = InMatch(1);
			Vector3 at = new Vector3(-15f, 0f, -35f);
			GameObject go = PhotonNetwork.Instantiate("Tech/DefenseTurret", at, Quaternion.identity, 0, new object[] { (byte)me.MyId() });
			NetworkTank bot = Hold(Bots()[0], at + new Vector3(5f, 0f, 0f));
			Run(4.5f, me);
			SuperWeaponMachineGun gun = go.GetComponent<SuperWeaponMachineGun>();
			Assert.True(gun.shooting);
			Assert.NotEmpty(Sent("StartSuperWeaponMachineGun", go.transform));
			Assert.True(Vector3.Angle(gun.turret.forward, Vector3.right) < 5f);

			LifeBar bar = GamePool.Instance.lifeBars.Single(b => b.player == go.transform);
			go.GetPhotonView().RPC("AddTurretDamage", PhotonTargets.All, (short)-100, (byte)bot.MyId(), (byte)WeaponType.cannon);
			int hits = Sent("AddDamage", bot).Count(r => (byte)r.args[2] == (byte)WeaponType.MMG);
			Assert.NotEqual(0, hits);
			EngineHost.Step();
			Assert.False(bar.gameObject.activeSelf);
			Run(3f, me);
			Assert.Equal(hits, Sent("AddDamage", bot).Count(r => (byte)r.args[2] == (byte)WeaponType.MMG));
		}

		[Fact]
		public void TurretTakesPercentDamageOnlyOnceDeployed()
		{
			NetworkTank me = InMatch(0);
			GameObject go = PhotonNetwork.Instantiate("Tech/DefenseTurret", new Vector3(-15f, 0f, -35f), Quaternion.identity, 0, new object[] { (byte)me.MyId() });
			PhotonView view = go.GetComponent<PhotonView>();
			view.RPC("AddTurretDamage", PhotonTargets.All, (short)-50, (byte)200, (byte)WeaponType.cannon);
			Run(2.5f, me);
			Assert.True(go.transform.Find("Intact").gameObject.activeSelf);
			view.RPC("AddTurretDamage", PhotonTargets.All, (short)-50, (byte)200, (byte)WeaponType.cannon);
			Assert.True(go.transform.Find("Damaged").gameObject.activeSelf);
			Assert.False(go.transform.Find("Intact").gameObject.activeSelf);
		}

		[Fact]
		public void SquadHuntsThePlayer()
		{
			NetworkTank me = InMatch(0);
			for (int i = 0; i < 1000 && (!SquadController.Instance || Sent("SetNewTarget", SquadController.Instance).Length == 0); i++) Run(0.02f, me);
			SquadController squad = SquadController.Instance;
			Assert.Equal(me.transform, squad.target);
			SquadUnitBase unit = squad.unit.First(u => u.alive);
			float before = (unit.transform.position - me.transform.position).magnitude;
			Run(1f, me);
			Assert.True((unit.transform.position - me.transform.position).magnitude < before - 1f);
		}

		[Fact]
		public void SquadServedToANewcomerRespawnsOnceWhenItDies()
		{
			NetworkTank me = InMatch(0);
			for (int i = 0; i < 1000 && (!SquadController.Instance || Sent("SetNewTarget", SquadController.Instance).Length == 0); i++) Run(0.02f, me);
			SquadController squad = SquadController.Instance;
			foreach (SquadUnitBase unit in squad.unit) unit.AddDamage(-1);
			// A newcomer whose vehicle is in: the owner spawns the dead squad by it.
			squad.SendMessage("OnPhotonPlayerConnected", PhotonNetwork.player);
			Run(1f, me);
			foreach (SquadUnitBase unit in squad.unit) unit.AddDamage(-1);
			int spawns = Sent("SpawnSquad", squad).Length;
			Run(TitleData.squadSettings.Max(s => s.respawnTime) + 3f, me);
			Assert.Equal(spawns + 1, Sent("SpawnSquad", squad).Length);
		}

		[Fact]
		public void DebuffZoneSlowsTheVehiclesInIt()
		{
			NetworkTank me = InMatch(0);
			DebuffZone zone = Object.FindObjectOfType<DebuffZone>();
			for (int i = 0; i < 1000 && Sent("DebuffActivate", zone).Length == 0; i++) Run(0.02f, me);
			me.transform.position = zone.transform.position;
			Run(3f, me);
			Assert.Contains(PlayerState.debuffRadiation.ToString(), Find<Text>("PowerUpList").text);
		}

		[Fact]
		public void VolcanoBombHitsTheVehicleItFallsOn()
		{
			NetworkTank me = InMatch(0);
			VolcanoBombs volcano = Object.FindObjectOfType<VolcanoBombs>();
			for (int i = 0; i < 1500 && Sent("VolcanoExplode", volcano).Length == 0; i++) Run(0.02f, me);
			Transform bomb = volcano.transform.Find("Bomb0");
			for (int i = 0; i < 500 && !bomb.GetChild(1).gameObject.activeSelf && !bomb.GetChild(2).gameObject.activeSelf; i++)
			{
				me.transform.position = new Vector3(bomb.position.x, 0f, bomb.position.z);
				Run(0.02f, me);
			}
			Assert.Contains(Sent("AddDamage", me), r => (byte)r.args[1] == Const.EnviromentPhotonId && (short)r.args[0] == -20);
		}

		[Fact]
		public void BrokenPropShowsItsStateAndTellsTheOthers()
		{
			NetworkTank me = InMatch(0);
			DestructibleProp crate = Find<DestructibleProp>("Crate1");
			Shell(crate.transform.position + new Vector3(0f, 0.25f, -4f), Vector3.forward, 40, me.MyId());
			Run(0.3f, me);
			Assert.Equal(PropState.destroyed, crate.currentState);
			Assert.True(crate.transform.Find("Destroyed").gameObject.activeSelf);
			var told = Sent("ChangeState", Object.FindObjectOfType<DestructiblePropManager>()).Single();
			Assert.Equal(PhotonTargets.Others, told.target);
			Assert.Equal(new object[] { (byte)PropState.destroyed, (byte)1 }, told.args);
		}

		[Fact]
		public void MasterSendsPropStatesToAJoiner()
		{
			InMatch(0);
			Find<DestructibleProp>("Crate0").SetState(PropState.damaged, false, false);
			PhotonPlayer joiner = PhotonNetwork.AddRemotePlayer("Joiner");
			EngineHost.Step(2);
			var sent = Sent("ReceiveAll", Object.FindObjectOfType<DestructiblePropManager>()).Single();
			Assert.Equal(joiner, sent.player);
			Assert.Equal(new byte[] { (byte)PropState.damaged, (byte)PropState.intact }, sent.args[0]);
		}

		[Fact]
		public void BarrelBlastHurtsVehiclesNearbyOnTheShootersCredit()
		{
			NetworkTank me = InMatch(1);
			GameObject barrel = GamePool.Instance.barrels.First(b => b.name.StartsWith("ExplosiveBarrel"));
			NetworkTank bot = Hold(Bots()[0], barrel.transform.position + new Vector3(2f, 0f, 0f));
			barrel.GetPhotonView().RPC("Explode", PhotonTargets.All, (short)10, (byte)me.MyId(), false);
			var hit = Sent("AddDamage", bot).Single(r => (byte)r.args[2] == (byte)WeaponType.explosiveBarrel);
			Assert.Equal((byte)me.MyId(), hit.args[1]);
			Assert.DoesNotContain(barrel, GamePool.Instance.barrels);
			Run(3.5f, me);
			Assert.True(barrel == null);
		}

		[Fact]
		public void GasTruckTellsAClientWhereItIsOnItsPath()
		{
			InMatch(0);
			PhotonPlayer client = PhotonNetwork.AddRemotePlayer("Client");
			BarrelScript truck = Find<BarrelScript>("GasTruck");
			truck.photonView.RPC("SendDataToMe", PhotonNetwork.masterClient, (byte)client.ID);
			var answer = Sent("PathData", truck).Single();
			Assert.Equal(client, answer.player);
			Assert.True(truck.transform.position == (Vector3)answer.args[1]);

			// A client sent the data goes where the master's mover is.
			truck.photonView.RPC("PathData", PhotonTargets.All, (byte)2, new Vector3(35f, 0f, -30f), Vector3.back * 3f, 180f);
			Assert.True(new Vector3(35f, 0f, -30f) == truck.transform.position);
			Assert.Equal(2, truck.GetComponent<SyncedPathFollow>().current);
		}

		[Fact]
		public void AfterAPauseThePatrolBoatIsWhereTheRoomTimePutsIt()
		{
			InMatch(0);
			EngineHost.Run(10f);
			foreach (string command in new[] { "pause", "wait 5", "resume" })
				Example.Program.Command(command.Split(' '));
			float x = -30f + 2f * NetworkManager.Instance.roomTime.RoomTimestamp / 1000f;
			Assert.InRange(GameObject.Find("PatrolBoat").transform.position.x, x - 0.5f, x + 0.5f);
		}

		[Fact]
		public void DroneGoesDownAtAnyHit()
		{
			NetworkTank me = InMatch(0);
			GameObject go = PhotonNetwork.Instantiate("Tech/DroneMedic", me.transform.position, Quaternion.identity, 0, new object[] { (byte)me.MyId(), PhotonNetwork.time });
			go.GetPhotonView().RPC("AddDroneDamage", PhotonTargets.All, (short)1, (byte)200);
			Assert.True(go.GetComponent<DroneScript>().dead);
			Assert.True(go.transform.Find("Death").gameObject.activeSelf);
			Run(3.5f, me);
			Assert.True(go == null);
		}

		[Fact]
		public void PropFallingInWaterSplashesOnce()
		{
			Load("match");
			EngineHost.Step(2);
			Assert.False(Find<PropOverWaterCheck>("Driftwood").GetComponent<Collider>().enabled);
			Assert.Single(ObjectPooler.waterSplash.GetComponentsInChildren<Transform>(), t => t.parent == ObjectPooler.waterSplash.transform && t.gameObject.activeSelf);
		}
	}
}
