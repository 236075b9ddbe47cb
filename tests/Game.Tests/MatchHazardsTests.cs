/*
 * Runs match scenarios with bots, techs, props and map hazards, and checks the damage and state
 * RPCs each one sends, read back through Sent. The local Run helper resets the player's hp every
 * frame so that bot fire cannot end the vehicle mid-scenario; Fire presses the fire input and runs
 * briefly. Expected damage is worked out from the weapon or tech data and the type bonus, so the
 * checks follow the title data rather than fixed numbers. AddDamage arguments are read as damage,
 * then attacker id, then weapon type.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class MatchHazardsTests : SceneTest
	{
		// Frames go by, the player's vehicle kept at full hp against the bots' fire, for the seconds or
		// until done.
		static void Run(float seconds, NetworkTank keep, System.Func<bool> done = null)
		{
			// The condition is evaluated every frame, which is what resets hp each frame. With no
			// done given it never returns true, so the full time runs.
			RunUntil(() =>
			{
				keep.hp = keep.playerHp;
				return done != null && done();
			}, seconds);
		}

		// The player's cannon fires at what is ahead of its turret.
		static CannonWeapon Fire(NetworkTank me)
		{
			Input.Press("Fire3");
			Run(0.3f, me);
			return me.GetComponent<CannonWeapon>();
		}

		/// <summary>
		/// The multiplier for the ground player's weapons against the target's preferred type,
		/// taken from title data.
		/// </summary>
		static float Bonus(NetworkTank target) { return TitleData.GetDamageBonus(VehicleType.ground, target.tankController.preferedType); }

		[Fact]
		public void ShellDamagesTheVehicleItHits()
		{
			NetworkTank me = InMatch();
			// The bot is placed 5 units along the turret's forward, directly in the shell's line.
			NetworkTank bot = Bot(me.transform.position + me.GetComponent<CannonWeapon>().turret.forward * 5f);
			CannonWeapon cannon = Fire(me);
			// Single also proves that the player's shell hit the bot exactly once.
			var hit = Sent("AddDamage", bot).Single(r => (byte)r.args[1] == me.MyId());
			// The damage is cast to int before the bonus is applied, and the product is then
			// truncated to short.
			Assert.Equal((short)((int)cannon.weapon.damage * Bonus(bot)), hit.args[0]);
			Assert.Equal((byte)WeaponType.cannon, hit.args[2]);
		}

		[Fact]
		public void MissileSplashDamagesVehiclesRoundTheAimPoint()
		{
			NetworkTank me = InMatch();
			NetworkTank bot = Bot(me.transform.position + new Vector3(0f, 0f, 10f));
			// Switches to the missile weapon and places the aim marker on the bot, so the splash
			// is centred on it.
			Click("SwitchWeapon");
			MissileAim.Instance.transform.position = bot.transform.position;
			Input.Press("Fire3");
			Run(4f, me);
			var hit = Sent("AddDamage", bot).Single(r => (byte)r.args[1] == me.MyId());
			Assert.Equal((short)((int)me.GetComponent<MissileWeapon>().weapon.damage * Bonus(bot)), hit.args[0]);
			Assert.Equal((byte)WeaponType.missile, hit.args[2]);
		}

		[Fact]
		public void MineSettlesThenBlowsOnceUnderEnemies()
		{
			NetworkTank me = InMatch();
			NetworkTank[] bots = { Bot(new Vector3(-35f, 0f, -35f)), Bot(new Vector3(5f, 0f, -35f)) };
			// The mine is spawned between the two bots, with the player's id as its owner data.
			// After 1.5 s it has settled and shows its land deploy effect.
			GameObject go = PhotonNetwork.Instantiate("Tech/Mine", new Vector3(-15f, 0f, -35f), Quaternion.identity, 0, new object[] { (byte)me.MyId() });
			Run(1.5f, me);
			Assert.True(go.GetComponent<MineScript>().onPosition);
			Assert.True(go.transform.Find("deployLand").gameObject.activeSelf);
			// Both bots are put one unit to either side of the settled mine. There must be one
			// explosion RPC, and each bot takes minus the miner tech's attack.
			bots[0].transform.position = go.transform.position + Vector3.right;
			bots[1].transform.position = go.transform.position + Vector3.left;
			Run(0.1f, me);
			Assert.Single(Sent("MineExplode", go.transform));
			foreach (NetworkTank bot in bots)
				Assert.Equal((short)-Catalog.Instance.GetTech(TechCategory.miner_damage).attack,
					Sent("AddDamage", bot).Single(r => (byte)r.args[2] == (byte)WeaponType.mine).args[0]);
		}

		[Fact]
		public void MedicDroneHealsItsOwner()
		{
			NetworkTank me = InMatch();
			// hp is lowered so the heal can be seen. The drone's data is the owner id and the room
			// time.
			me.hp = 100;
			GameObject go = PhotonNetwork.Instantiate("Tech/DroneMedic", me.transform.position, Quaternion.identity, 0, new object[] { (byte)me.MyId(), PhotonNetwork.time });
			RunUntil(() => Sent("DroneAction", go.transform).Length > 0, 2f);
			// One drone action adds the medic tech's attack to the owner's hp.
			Assert.Equal(100 + Catalog.Instance.GetTech((int)Tech.droneMedic).attack, (int)me.hp);
		}

		[Fact]
		public void SuicideDroneChasesTheKillerAndBlowsOnIt()
		{
			NetworkTank me = InMatch();
			NetworkTank bot = Bot(me.transform.position + new Vector3(5f, 0f, 0f));
			GameObject go = PhotonNetwork.Instantiate("Tech/DroneSuicide", me.transform.position, Quaternion.identity, 0, new object[] { (byte)me.MyId(), PhotonNetwork.time });
			// Ten frames let the drone start before its owner is killed by the bot.
			EngineHost.Step(10);
			Hit(me, -100, bot.MyId());
			EngineHost.Step();
			// The first action is 0, aimed at the killer's id.
			Assert.Equal(new object[] { (byte)0, (byte)bot.MyId() }, Sent("DroneAction", go.transform).Single().args);
			// After the next action, the bot is moved 10 away for two frames and then back. The
			// blast must still find it.
			RunUntil(() => Sent("DroneAction", go.transform).Length != 1, 3f);
			Vector3 at = bot.transform.position;
			bot.transform.position += Vector3.right * 10f;
			EngineHost.Step(2);
			bot.transform.position = at;
			EngineHost.Step(2);
			// The blast credits the drone's owner with minus the suicide tech's attack, and no
			// damage is sent to the drone itself.
			var blast = Sent("AddDamage", bot).Single(r => (byte)r.args[2] == (byte)WeaponType.droneSuicide);
			Assert.Equal((byte)me.MyId(), blast.args[1]);
			Assert.Equal((short)-Catalog.Instance.GetTech((int)Tech.droneSuicide).attack, blast.args[0]);
			Assert.Empty(Sent("AddDroneDamage", go.transform));
		}

		[Fact]
		public void TurretShootsAtAVisibleEnemyUntilDestroyedThenItsBarGoes()
		{
			NetworkTank me = InMatch();
			Vector3 at = new Vector3(-15f, 0f, -35f);
			GameObject go = PhotonNetwork.Instantiate("Tech/DefenseTurret", at, Quaternion.identity, 0, new object[] { (byte)me.MyId() });
			// The bot is 5 units along +x, so the turret's forward must turn to within 5° of
			// Vector3.right.
			NetworkTank bot = Bot(at + new Vector3(5f, 0f, 0f));
			Run(4.5f, me);
			SuperWeaponMachineGun gun = go.GetComponent<SuperWeaponMachineGun>();
			Assert.True(gun.shooting);
			Assert.NotEmpty(Sent("StartSuperWeaponMachineGun", go.transform));
			Assert.True(Vector3.Angle(gun.turret.forward, Vector3.right) < 5f);

			// The life bar is looked up while the turret stands. The -100 hit destroys the turret,
			// and the bar must be gone one frame later.
			LifeBar bar = GamePool.Instance.lifeBars.Single(b => b.player == go.transform);
			go.GetPhotonView().RPC("AddTurretDamage", PhotonTargets.All, (short)-100, (byte)bot.MyId(), (byte)WeaponType.cannon);
			// Hits counted now must not grow after destruction: three more seconds add no
			// machine-gun damage.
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
			NetworkTank me = InMatch();
			GameObject go = PhotonNetwork.Instantiate("Tech/DefenseTurret", new Vector3(-15f, 0f, -35f), Quaternion.identity, 0, new object[] { (byte)me.MyId() });
			PhotonView view = go.GetComponent<PhotonView>();
			// A hit landed before deployment leaves the turret Intact after 2.5 s. The same hit
			// once deployed switches it to Damaged.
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
			NetworkTank me = InMatch();
			// Waits up to 20 s for the squad to exist and pick a target. Instance is checked first
			// because it may not exist yet.
			Run(20f, me, () => SquadController.Instance && Sent("SetNewTarget", SquadController.Instance).Length > 0);
			SquadController squad = SquadController.Instance;
			Assert.Equal(me.transform, squad.target);
			SquadUnitBase unit = squad.unit.First(u => u.alive);
			// The distance to the first living unit must shrink by more than 1 within one second.
			float before = (unit.transform.position - me.transform.position).magnitude;
			Run(1f, me);
			Assert.True((unit.transform.position - me.transform.position).magnitude < before - 1f);
		}

		[Fact]
		public void SquadServedToANewcomerRespawnsOnceWhenItDies()
		{
			NetworkTank me = InMatch();
			Run(20f, me, () => SquadController.Instance && Sent("SetNewTarget", SquadController.Instance).Length > 0);
			SquadController squad = SquadController.Instance;
			// -1 damage per unit wipes the squad. spawns is the count of SpawnSquad calls so far.
			foreach (SquadUnitBase unit in squad.unit) unit.AddDamage(-1);
			int spawns = Sent("SpawnSquad", squad).Length;
			// A newcomer and its vehicle, as its client's instantiation arrives here (the views under
			// its ids): the owner spawns the dead squad by it.
			PhotonPlayer newcomer = PhotonNetwork.AddRemotePlayer("Newcomer");
			EngineHost.BeginEdit();
			foreach (PhotonView view in PhotonNetwork.Instantiate("ground", me.transform.position, Quaternion.identity, 0, me.photonView.instantiationData).GetComponentsInChildren<PhotonView>())
				view.viewID += (newcomer.ID - PhotonNetwork.player.ID) * PhotonNetwork.MAX_VIEW_IDS;
			EngineHost.EndEdit();
			Run(1f, me);
			// The newcomer's vehicle brings exactly one respawn. A second wipe respawns the squad
			// once more after the longest respawn time plus 3 s.
			Assert.Equal(spawns + 1, Sent("SpawnSquad", squad).Length);
			foreach (SquadUnitBase unit in squad.unit) unit.AddDamage(-1);
			Run(TitleData.squadSettings.Max(s => s.respawnTime) + 3f, me);
			Assert.Equal(spawns + 2, Sent("SpawnSquad", squad).Length);
		}

		[Fact]
		public void DebuffZoneSlowsTheVehiclesInIt()
		{
			NetworkTank me = InMatch();
			DebuffZone zone = Object.FindObjectOfType<DebuffZone>();
			// Waits for the zone to activate, then parks the player at its centre. The radiation
			// debuff must appear in the power-up list.
			Run(20f, me, () => Sent("DebuffActivate", zone).Length > 0);
			me.transform.position = zone.transform.position;
			Run(3f, me);
			Assert.Contains(PlayerState.debuffRadiation.ToString(), Text("PowerUpList"));
		}

		[Fact]
		public void VolcanoBombHitsTheVehicleItFallsOn()
		{
			NetworkTank me = InMatch();
			VolcanoBombs volcano = Object.FindObjectOfType<VolcanoBombs>();
			// Waits up to 30 s for the first volley. The player is then kept under Bomb0 until its
			// child 1 or child 2 effect shows.
			Run(30f, me, () => Sent("VolcanoExplode", volcano).Length > 0);
			Transform bomb = volcano.transform.Find("Bomb0");
			Run(10f, me, () =>
			{
				me.transform.position = new Vector3(bomb.position.x, 0f, bomb.position.z);
				return bomb.GetChild(1).gameObject.activeSelf || bomb.GetChild(2).gameObject.activeSelf;
			});
			// Environment id with -20 marks the bomb's hit on the player.
			Assert.Contains(Sent("AddDamage", me), r => (byte)r.args[1] == Const.EnviromentPhotonId && (short)r.args[0] == -20);

			// No bomb bursts at the crater: each starts above the ground.
			Vector2 far = new Vector2(volcano.transform.position.x + 20f, volcano.transform.position.z);
			// Five volleys are aimed 20 units off the crater. 0.02 s after each one, no Land or
			// Water effect may be active.
			for (int volley = 0; volley < 5; volley++)
			{
				volcano.photonView.RPC("VolcanoExplode", PhotonTargets.All, new[] { far, far, far, far });
				Run(0.02f, me);
				Assert.All(bomb.parent.GetComponentsInChildren<Transform>().Where(b => b.name == "Land" || b.name == "Water"), b => Assert.False(b.gameObject.activeSelf));
			}
		}

		// A pickup's blast (112) and the volcano's bombs (120) are named in the feed; a kill by the
		// environment names its weapon on the death screen, as the feed does.
		[Fact]
		public void PickupBlastAndEnvironmentKillsAreNamedInTheFeedAndOnTheDeathScreen()
		{
			NetworkTank me = InMatch();
			NetworkTank bot = Bot(me.transform.position + new Vector3(30f, 0f, 0f));
			bot.photonView.RPC("AddDamage", PhotonTargets.All, (short)-100, (byte)me.MyId(), (byte)112, (byte)0);
			Assert.Equal(NetworkRoomManager.matchInfo[me.MyId()].name + " [Mega Explosion] " + NetworkRoomManager.matchInfo[bot.MyId()].name, Text("FeedLine0"));
			me.photonView.RPC("AddDamage", PhotonTargets.All, (short)-100, Const.EnviromentPhotonId, (byte)120, (byte)0);
			Assert.Equal("Environment [Environment] " + NetworkRoomManager.matchInfo[me.MyId()].name, Text("FeedLine0"));
			Assert.Equal("Environment", Text("GameOverKiller"));
		}

		[Fact]
		public void BrokenPropShowsItsStateAndTellsTheOthers()
		{
			NetworkTank me = InMatch();
			DestructibleProp crate = Find<DestructibleProp>("Crate1");
			// The player is placed 4 units behind the crate along the turret's forward, so the
			// shells hit it.
			me.transform.position = crate.transform.position - me.GetComponent<CannonWeapon>().turret.forward * 4f;
			// The first shell breaks it to half, the next one through.
			Run(Fire(me).weapon.wait, me);
			Fire(me);
			Assert.Equal(PropState.destroyed, crate.currentState);
			Assert.True(crate.transform.Find("Destroyed").gameObject.activeSelf);
			var told = Sent("ChangeState", Object.FindObjectOfType<DestructiblePropManager>());
			// Exactly two ChangeState calls, damaged then destroyed, each sent to Others with 1 as
			// its second argument.
			Assert.Equal(new[] { PropState.damaged, PropState.destroyed }, told.Select(r => (PropState)(byte)r.args[0]));
			Assert.All(told, r => Assert.Equal(PhotonTargets.Others, r.target));
			Assert.All(told, r => Assert.Equal((byte)1, r.args[1]));
		}

		[Fact]
		public void MasterSendsPropStatesToAJoiner()
		{
			InMatch();
			// Damaged locally with both flags false. The joiner gets every prop's state, one byte
			// per prop, in order.
			Find<DestructibleProp>("Crate0").SetState(PropState.damaged, false, false);
			PhotonPlayer joiner = PhotonNetwork.AddRemotePlayer("Joiner");
			EngineHost.Step(2);
			var sent = Sent("ReceiveAll", Object.FindObjectOfType<DestructiblePropManager>()).Single();
			Assert.Equal(joiner, sent.player);
			Assert.Equal(new byte[] { (byte)PropState.damaged, (byte)PropState.intact }, sent.args[0]);
			// A joiner takes them: a slot that the master has empty goes.
			sent.view.RPC("ReceiveAll", PhotonTargets.All, new byte[] { 254, (byte)PropState.damaged });
			EngineHost.Step();
			Assert.Null(GameObject.Find("Crate0"));
			Assert.Equal(PropState.damaged, Find<DestructibleProp>("Crate1").currentState);
		}

		[Fact]
		public void BarrelBlastHurtsVehiclesNearbyOnTheShootersCredit()
		{
			NetworkTank me = InMatch();
			GameObject barrel = GamePool.Instance.barrels.First(b => b.name.StartsWith("ExplosiveBarrel"));
			NetworkTank bot = Bot(barrel.transform.position + new Vector3(2f, 0f, 0f));
			// The bot 2 units away is hit on the shooter's credit. The barrel leaves the pool at
			// once, and Unity's == reports it destroyed within 3.5 s.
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
			InMatch();
			PhotonPlayer client = PhotonNetwork.AddRemotePlayer("Client");
			BarrelScript truck = Find<BarrelScript>("GasTruck");
			// The client asks the master with its own id. The single answer goes to that client
			// and carries the truck's current position.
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
			InMatch();
			EngineHost.Run(10f);
			Command("pause");
			Command("wait", "5");
			Command("resume");
			// The expected x is -30 plus 2 for each second of room time. After the pause the boat
			// must be within 0.5 of that.
			float x = -30f + 2f * NetworkManager.Instance.roomTime.RoomTimestamp / 1000f;
			Assert.InRange(GameObject.Find("PatrolBoat").transform.position.x, x - 0.5f, x + 0.5f);
		}

		[Fact]
		public void DroneGoesDownAtAnyHit()
		{
			NetworkTank me = InMatch();
			GameObject go = PhotonNetwork.Instantiate("Tech/DroneMedic", me.transform.position, Quaternion.identity, 0, new object[] { (byte)me.MyId(), PhotonNetwork.time });
			// Even positive damage of 1 kills the drone and shows its death effect; it is
			// destroyed within 3.5 s.
			go.GetPhotonView().RPC("AddDroneDamage", PhotonTargets.All, (short)1, (byte)200);
			Assert.True(go.GetComponent<DroneScript>().dead);
			Assert.True(go.transform.Find("Death").gameObject.activeSelf);
			Run(3.5f, me);
			Assert.True(go == null);
		}

		[Fact]
		public void PropFallingInWaterSplashesOnce()
		{
			// The scene is loaded directly, not through InMatch. After two frames the driftwood
			// over water has its collider off, and exactly one pooled splash is active.
			Load("match");
			EngineHost.Step(2);
			Assert.False(Find<PropOverWaterCheck>("Driftwood").GetComponent<Collider>().enabled);
			Assert.Single(ObjectPooler.waterSplash.GetComponentsInChildren<Transform>(), t => t.parent == ObjectPooler.waterSplash.transform && t.gameObject.activeSelf);
		}
	}
}
