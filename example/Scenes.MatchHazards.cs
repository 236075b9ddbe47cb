// Projectiles, support units, hazards and props: the pooled projectiles (loaded by name into the
// pools), the tech that the tech buttons spawn, the barrel and the squads; and in a match a debuff
// zone, a volcano, breakable props and two movers on paths.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

namespace Example
{
	public static partial class Scenes
	{
		/// <summary>
		/// Every prefab here is registered by name or path. The projectile names are the names they
		/// are registered under.
		/// </summary>
		static partial void ProjectilePrefabs()
		{
			// These three bullets share BulletScript and differ only in name.
			Projectile("Bullet", typeof(BulletScript));
			Projectile("LightBullet", typeof(BulletScript));
			Projectile("SpreadGunBullet", typeof(BulletScript));
			Projectile("HomingMissile", typeof(HomingMissile));
			Projectile("Grenade", typeof(GrenadeScript));
			Missile("Missile");
			Missile("LightMissile");

			// The mine has a NavMeshObstacle next to its PhotonView.
			GameObject mine = Object("Mine", null, typeof(PhotonView), typeof(NavMeshObstacle), typeof(MineScript));
			MineScript ms = mine.GetComponent<MineScript>();
			// Thrown forward at 2, slowing to a stop in one second, as it lands.
			ms.speed = 2f;
			ms.acceleration = -2f;
			// Each look is a child named after its key and is written into the field with that
			// same name.
			foreach (string look in new[] { "airborne", "deployLand", "deploySea", "explodeLand", "explodeSea" })
				ms.Set(look, Object(look, mine.transform));
			Resources.Register("Tech/Mine", EngineHost.MakeAsset(mine));

			// Both drones use one builder and differ only in their Tech value and registration
			// path.
			Drone("Tech/DroneMedic", Tech.droneMedic);
			Drone("Tech/DroneSuicide", Tech.droneSuicide);
			Turret();

			// The barrel is tagged "barrel", and its collider is raised by 0.5 so its centre sits
			// above the pivot.
			GameObject barrel = Object("ExplosiveBarrel", null, typeof(PhotonView), typeof(BoxCollider), typeof(BarrelScript));
			barrel.tag = "barrel";
			barrel.GetComponent<BoxCollider>().center = new Vector3(0f, 0.5f, 0f);
			barrel.GetComponent<BarrelScript>().Set("body", Object("Body", barrel.transform)).Set("explosion", Object("Explosion", barrel.transform));
			Resources.Register("ExplosiveBarrel", EngineHost.MakeAsset(barrel));

			Squad("DroneSquadController", UnitType.suicideDrone, "SquadDrone");
			Squad("SpiderSquadController", UnitType.suicideSpider, "SquadSpider");
		}

		// A pooled shell, homing missile or grenade: a body moved by its script, one look for every
		// level and power-up.
		static void Projectile(string name, Type script)
		{
			// Gravity is off, and the collider is a 0.2 cube.
			GameObject go = Object(name, null, typeof(Rigidbody), typeof(BoxCollider), script);
			go.GetComponent<Rigidbody>().useGravity = false;
			go.GetComponent<BoxCollider>().size = Vector3.one * 0.2f;
			// The script is looked up by its Type, and its states array holds a single
			// BulletState.
			go.GetComponent(script).Set("states", new[] { Looks(go.transform) });
			Resources.Register(name, EngineHost.MakeAsset(go));
		}

		static void Missile(string name)
		{
			GameObject go = Object(name, null, typeof(MissileScript));
			go.GetComponent<MissileScript>().Set("states", new[] { Looks(go.transform) })
				.Set("groundExplosion", Part("GroundExplosion", go.transform)).Set("waterExplosion", Part("WaterExplosion", go.transform));
			Resources.Register(name, EngineHost.MakeAsset(go));
		}

		static BulletState Looks(Transform projectile)
		{
			GameObject body = Part("Body", projectile), trail = Part("Trail", projectile), explosion = Part("Explosion", projectile);
			// The three children are created once and referenced nine times, so every slot shares
			// the same body, trail and explosion.
			return new BulletState
			{
				bodyDefault = body, trailDefault = trail, explosionDefault = explosion,
				bodyHaste = body, trailHaste = trail, explosionHaste = explosion,
				bodyDamage = body, trailDamage = trail, explosionDamage = explosion
			};
		}

		// A child that starts hidden.
		static GameObject Part(string name, Transform parent)
		{
			GameObject go = Object(name, parent);
			go.SetActive(false);
			return go;
		}

		static void Drone(string path, Tech type)
		{
			// The drone object is named after its Tech value; for example, Tech.droneMedic gives
			// "droneMedic".
			GameObject go = Object(type.ToString(), null, typeof(PhotonView), typeof(Rigidbody), typeof(BoxCollider), typeof(DroneScript));
			go.tag = "drone";
			go.GetComponent<Rigidbody>().useGravity = false;
			go.GetComponent<BoxCollider>().size = Vector3.one * 0.5f;
			DroneScript drone = go.GetComponent<DroneScript>();
			// Each drone has a visible body and two hidden children for its effect and its death.
			drone.type = type;
			drone.Set("body", Object("Body", go.transform)).Set("effect", Part("Effect", go.transform))
				.Set("death", Part("Death", go.transform));
			Resources.Register(path, EngineHost.MakeAsset(go));
		}

		// The turret: a gun that turns on the body, its looks from deploying to destroyed, and the
		// deploy animation's listener.
		static void Turret()
		{
			GameObject go = Object("DefenseTurret", null, typeof(PhotonView), typeof(BoxCollider), typeof(SuperWeaponMachineGun), typeof(DefenseTurret));
			go.tag = "defenseturret";
			go.GetComponent<BoxCollider>().center = new Vector3(0f, 0.5f, 0f);
			Transform turret = Object("Turret", go.transform).transform;
			// The bullet particles sit on the turning turret, 0.25 up and 0.6 forward from it.
			GameObject bullets = Object("Bullets", turret, typeof(ParticleSystem), typeof(SuperWeaponMachineGunCollision));
			bullets.transform.localPosition = new Vector3(0f, 0.25f, 0.6f);
			SuperWeaponMachineGun gun = go.GetComponent<SuperWeaponMachineGun>();
			gun.weaponName = WeaponType.MMG;
			gun.turret = turret;
			// Index 0 is Deploying through index 4 Destroyed; all five start hidden.
			var states = new GameObject[5];
			string[] looks = { "Deploying", "Intact", "Damaged", "Critical", "Destroyed" };
			for (int i = 0; i < states.Length; i++) states[i] = Part(looks[i], go.transform);
			DefenseTurret dt = go.GetComponent<DefenseTurret>();
			dt.Set("techType", Tech.defenseTurret).Set("states", states)
				.Set("deployListener", Object("Deploy", go.transform, typeof(TurretDeployListener)).GetComponent<TurretDeployListener>());
			// The PhotonView observes only the DefenseTurret component.
			go.GetComponent<PhotonView>().ObservedComponents = new List<Component> { dt };
			Resources.Register("Tech/DefenseTurret", EngineHost.MakeAsset(go));
		}

		// A squad controller and its unit: a drone or a spider that blows up on the tank it touches.
		static void Squad(string name, UnitType type, string unitName)
		{
			GameObject unit = Object(unitName, null, typeof(Rigidbody), typeof(BoxCollider), typeof(SuicideUnit));
			unit.tag = "squadUnit";
			unit.GetComponent<Rigidbody>().useGravity = false;
			unit.GetComponent<BoxCollider>().size = Vector3.one * 0.6f;
			unit.GetComponent<SuicideUnit>().Set("body", Object("Body", unit.transform)).Set("explosion", Part("Explosion", unit.transform));
			// The unit is never registered itself; it is reachable only through the controller's
			// settings.
			EngineHost.MakeAsset(unit);

			GameObject go = Object(name, null, typeof(PhotonView), typeof(SquadController));
			// The settings pair the unit type with the unit prefab.
			go.GetComponent<SquadController>().Set("settings", new SquadController.UnitSettings { type = type, prefab = unit });
			Resources.Register(name, EngineHost.MakeAsset(go));
		}

		// Scene objects with a PhotonView get their view ids in the editor: 981 to 984 here.
		static partial void MatchHazards(Transform world)
		{
			Transform area = Object("DebuffArea", world).transform;
			// The debuff area sits at (10, 0, 10) inside the world.
			area.localPosition = new Vector3(10f, 0f, 10f);
			GameObject zone = Object("DebuffZone", area, typeof(PhotonView), typeof(DebuffZone));
			zone.GetComponent<PhotonView>().viewID = 981;
			// The zone has an affect radius of 4 and a spawn radius of 5. Its delay and duration
			// ranges are both 5 to 10, and its marker lasts 2.
			zone.GetComponent<DebuffZone>().Set("type", DebuffType.movement).Set("affectRadius", 4f).Set("localSpawnRadius", 5f)
				.Set("markerDuration", 2f).Set("delayTime", new Vector2(5f, 10f)).Set("durationTime", new Vector2(5f, 10f))
				.Set("marker", Object("Marker", zone.transform)).Set("effect", Object("Effect", zone.transform)).Set("waterEffect", Object("WaterEffect", zone.transform));

			GameObject volcano = Object("Volcano", world, typeof(PhotonView), typeof(VolcanoBombs));
			// The crater is above the ground: the bombs start within a unit of it.
			volcano.transform.localPosition = new Vector3(-15f, 3f, 15f);
			volcano.GetComponent<PhotonView>().viewID = 982;
			// Four bombs, each with Flying, Land and Water children. The markers are children of
			// the volcano, not of the bombs.
			var bombs = new Bomb[4];
			for (int i = 0; i < bombs.Length; i++)
			{
				Transform bomb = Object("Bomb" + i, volcano.transform).transform;
				Object("Flying", bomb);
				Object("Land", bomb);
				Object("Water", bomb);
				bombs[i] = new Bomb { bomb = bomb, marker = Object("BombMarker" + i, volcano.transform) };
			}
			// The damage is passed as a short. The minimum spawn amount is 2 of the four bombs,
			// and the delay range is 10 to 20.
			volcano.GetComponent<VolcanoBombs>().Set("explosionRadius", 3f).Set("explosionDamage", (short)20).Set("spawnMinAmount", 2)
				.Set("timeDelay", new Vector2(10f, 20f)).Set("bombs", bombs);

			Transform props = Object("Props", world, typeof(PropsManager)).transform;
			// Only the two crates are handed to the sync manager; the driftwood is not in
			// syncedProps.
			DestructibleProp[] synced = { Crate("Crate0", props, new Vector3(5f, 0f, -5f)), Crate("Crate1", props, new Vector3(-5f, 0f, -5f)) };
			GameObject drift = Object("Driftwood", props, typeof(Rigidbody), typeof(BoxCollider), typeof(PropOverWaterCheck));
			// The driftwood is placed at world z 60, with gravity off.
			drift.transform.position = new Vector3(0f, 0f, 60f);
			drift.GetComponent<Rigidbody>().useGravity = false;
			GameObject sync = Object("PropSync", world, typeof(PhotonView), typeof(DestructiblePropManager));
			sync.GetComponent<PhotonView>().viewID = 983;
			sync.GetComponent<DestructiblePropManager>().syncedProps = synced;

			GameObject boat = Object("PatrolBoat", world, typeof(SyncedPathFollow));
			// The boat runs between two points 60 apart along x, at z 62, with a movement speed of
			// 2.
			boat.GetComponent<SyncedPathFollow>().Set("movementSpeed", 2f).points
				= new[] { new Vector3(-30f, 0f, 62f), new Vector3(30f, 0f, 62f) };

			GameObject truck = Object("GasTruck", world, typeof(PhotonView), typeof(BoxCollider), typeof(SyncedPathFollow), typeof(BarrelScript));
			truck.tag = "barrel";
			truck.GetComponent<PhotonView>().viewID = 984;
			truck.GetComponent<BoxCollider>().size = new Vector3(1f, 1f, 2f);
			// The truck's four points are the corners of a 10 by 10 square, from (25, -25) to (35,
			// -35).
			truck.GetComponent<SyncedPathFollow>().Set("movementSpeed", 3f).Set("lookAtSpeed", 2f).points
				= new[] { new Vector3(25f, 0f, -25f), new Vector3(35f, 0f, -25f), new Vector3(35f, 0f, -35f), new Vector3(25f, 0f, -35f) };
			// The truck reuses BarrelScript and the "barrel" tag, with type gasTruck and 3 hp.
			truck.GetComponent<BarrelScript>().Set("type", WeaponType.gasTruck).Set("hp", 3)
				.Set("body", Object("Body", truck.transform)).Set("explosion", Object("Explosion", truck.transform));
		}

		// A crate that breaks in two steps, with a look per state.
		static DestructibleProp Crate(string name, Transform props, Vector3 position)
		{
			GameObject go = Object(name, props, typeof(BoxCollider), typeof(DestructibleProp));
			go.tag = "destructibleProp";
			go.transform.position = position;
			go.GetComponent<BoxCollider>().center = new Vector3(0f, 0.5f, 0f);
			// Intact starts visible, while Damaged and Destroyed start hidden through Part. The
			// states array is ordered Intact, Damaged, Destroyed.
			GameObject[] states = { Object("Intact", go.transform), Part("Damaged", go.transform), Part("Destroyed", go.transform) };
			return go.GetComponent<DestructibleProp>().Set("states", states)
				.Set("particle", Object("Dust", go.transform, typeof(ParticleSystem)).GetComponent<ParticleSystem>());
		}
	}
}
