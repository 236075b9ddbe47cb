// The vehicles and their weapons: the vehicle prefabs by type, the vehicles' models (loaded by name
// through AssetsDownloader), the shield and the kaiju; and in a match the camera, the weapon HUD,
// the aim markers, the pools of projectiles and effects, the sounds, the layers, and the map's
// water, shore ramps, bridge and sand.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
	public static partial class Scenes
	{
		// Layers: 0 props and support units, 9 ground vehicles, 15 water and sky vehicles (and the
		// player's layer after a bridge), 21 vehicles under a bridge, 17 the floor probe, 25 shore ramps.
		const int VehGround = 9, VehWater = 15, VehUnderBridge = 21, VehFloor = 17, VehRamp = 25;

		static partial void VehiclePrefabs()
		{
			// Ground vehicles carry cannon, missile, grenade launcher and shield. Water and sky
			// vehicles share layer 15 but differ in their secondary weapon.
			VehiclePrefab(VehicleType.ground, VehGround, VehWeapon<CannonWeapon>(WeaponType.cannon, true), VehWeapon<MissileWeapon>(WeaponType.missile, false),
				VehWeapon<GrenadeLauncherWeapon>(WeaponType.grenadeLauncher, true), VehWeapon<ShieldWeapon>(WeaponType.shield, true));
			VehiclePrefab(VehicleType.water, VehWater, VehWeapon<CannonWeapon>(WeaponType.lightCannon, true), VehWeapon<HomingMissileWeapon>(WeaponType.homingMissile, false));
			GameObject sky = VehiclePrefab(VehicleType.sky, VehWater, VehWeapon<CannonWeapon>(WeaponType.lightCannon, true), VehWeapon<MissileWeapon>(WeaponType.lightMissile, false));
			// Only the sky vehicle gets an AimLine, and its machine gun is the aim line's own
			// transform.
			GameObject aim = Object("AimLine", sky.transform, typeof(LineRenderer), typeof(AimLine));
			aim.GetComponent<AimLine>().Set("machineGun", aim.transform);

			// Only the hover model is amphibious, so only it gets a separate water explosion.
			VehicleModel("tank", false);
			VehicleModel("boat", false);
			VehicleModel("heli", false);
			VehicleModel("hover", true);

			// The shield is a 2 x 1 x 2 trigger. Its dash effect starts hidden.
			GameObject shield = Object("Shield", null, typeof(BoxCollider), typeof(ShieldScript));
			shield.GetComponent<BoxCollider>().isTrigger = true;
			shield.GetComponent<BoxCollider>().size = new Vector3(2f, 1f, 2f);
			GameObject dash = Object("DashEffect", shield.transform);
			dash.SetActive(false);
			shield.GetComponent<ShieldScript>().Set("dashEffect", dash);
			Resources.Register("Weapons/Shield", EngineHost.MakeAsset(shield));

			// The kinematic Rigidbody keeps physics forces from moving the kaiju; the "monster"
			// tag marks it.
			GameObject kaiju = Object("Strike_Godzilla", null, typeof(PhotonView), typeof(Rigidbody), typeof(BoxCollider), typeof(SuperWeaponMachineGun), typeof(NPCMonster));
			kaiju.tag = "monster";
			kaiju.GetComponent<Rigidbody>().isKinematic = true;
			kaiju.GetComponent<BoxCollider>().size = new Vector3(3f, 4f, 3f);
			Object("Body", kaiju.transform, typeof(Animator), typeof(BossAnim));
			Transform turret = Object("Turret", kaiju.transform).transform;
			// The turret sits 1 up and 1.5 forward on the body, and the gun's particles are its
			// child.
			turret.localPosition = new Vector3(0f, 1f, 1.5f);
			Object("Gun", turret, typeof(ParticleSystem), typeof(SuperWeaponMachineGunCollision));
			SuperWeaponMachineGun gun = kaiju.GetComponent<SuperWeaponMachineGun>();
			gun.weaponName = WeaponType.godzilla;
			gun.weaponBase = WeaponType.HMG;
			gun.turret = turret;
			Resources.Register("Tech/Strike_Godzilla", EngineHost.MakeAsset(kaiju));
		}

		// A vehicle of a type: identity, driving, weapons (off until the model arrives), the body's
		// snap points, the placeholder shown until the model loads, and the trails.
		static GameObject VehiclePrefab(VehicleType type, int layer, params Action<GameObject>[] weapons)
		{
			// TankController goes first, so that when the vehicle goes it leaves the pool while its
			// NetworkTank is still there to be found.
			GameObject go = Object(type.ToString(), null, typeof(PhotonView), typeof(TankController), typeof(NetworkTank), typeof(WeaponsController),
				typeof(Rigidbody), typeof(BoxCollider), typeof(VehicleSnap));
			// Every vehicle type carries the "tank" tag, and only the layer tells them apart.
			go.tag = "tank";
			go.layer = layer;
			// Gravity is off, and together with the frozen Y this keeps the height the game sets.
			go.GetComponent<Rigidbody>().useGravity = false;
			// The game keeps a vehicle's height: on the ground, sunk in the sea, in the sky.
			go.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezePositionY;
			go.GetComponent<BoxCollider>().size = new Vector3(1f, 1f, 2f);
			go.GetComponent<TankController>().Set("sAcceleration", 20f).Set("sDrag", 2f).Set("sInertia", 0.5f);
			// The weapon actions run in the order given. Each adds its component disabled.
			foreach (Action<GameObject> add in weapons) add(go);
			// Every type also gets a primary SpreadGun, disabled like the others.
			go.AddComponent<SpreadGun>().type = WeaponType.spreadGun;
			go.GetComponent<SpreadGun>().primary = true;
			go.GetComponent<SpreadGun>().enabled = false;

			var snap = new Transform[3];
			// Two front snap points at x = ±0.5, z = 0.7, and one at the back centre, z = -0.7.
			Vector3[] at = { new Vector3(-0.5f, 0f, 0.7f), new Vector3(0.5f, 0f, 0.7f), new Vector3(0f, 0f, -0.7f) };
			for (int i = 0; i < snap.Length; i++)
			{
				snap[i] = Object("Snap" + i, go.transform).transform;
				snap[i].localPosition = at[i];
			}
			go.GetComponent<VehicleSnap>().Set("snapPoint", snap);

			// The placeholder is flagged as one, and its own MeshRenderer stands as its
			// vehicleDetail.
			GameObject placeholder = Object("Placeholder", go.transform, typeof(MeshRenderer), typeof(InGameVehicleData));
			InGameVehicleData data = placeholder.GetComponent<InGameVehicleData>();
			data.isPlaceHolder = true;
			data.vehicleDetail = new VehicleDetailMesh { renderer = placeholder.GetComponent<MeshRenderer>() };

			GameObject trails = Object("Trails", go.transform, typeof(TrailsList));
			// Trails are indexed and named by casting i to TerrainType, so that enum's values are
			// taken to run from 0 to Length - 1.
			var trail = new GameObject[Enum.GetValues(typeof(TerrainType)).Length];
			for (int i = 0; i < trail.Length; i++)
			{
				trail[i] = Object("Trail_" + (TerrainType)i, trails.transform, typeof(ParticleSystem), typeof(TrailEmitter));
				trail[i].GetComponent<TrailEmitter>().Set("rateOverDistance", 4);
			}
			trails.GetComponent<TrailsList>().Set("trails", trail);

			// Registered under the type's name, such as "ground". The object is returned so the
			// sky type can add its aim line.
			Resources.Register(type.ToString(), EngineHost.MakeAsset(go));
			return go;
		}

		static Action<GameObject> VehWeapon<T>(WeaponType type, bool primary) where T : WeaponBase
		{
			// The weapon is added only once VehiclePrefab runs the action on the new object; it
			// starts disabled.
			return go =>
			{
				T weapon = go.AddComponent<T>();
				weapon.type = type;
				weapon.primary = primary;
				weapon.enabled = false;
			};
		}

		// A vehicle's model: the painted body, a turret per weapon with its muzzle and spawn point,
		// the effect pivots, the explosions, the shadow.
		static void VehicleModel(string name, bool amphibian)
		{
			GameObject go = Object(name, null, typeof(InGameVehicleData));
			InGameVehicleData data = go.GetComponent<InGameVehicleData>();
			data.vehicleDetail = new VehicleDetailMesh { renderer = Object("Body", go.transform, typeof(MeshRenderer)).GetComponent<MeshRenderer>() };
			data.primaryWeapon = VehTurret("PrimaryTurret", go.transform);
			data.secondaryWeapon = VehTurret("SecondaryTurret", go.transform);
			data.effectPivots = Object("EffectPivots", go.transform).transform;
			// The collider's size matches the 1 x 1 x 2 box on the vehicle prefabs, with its
			// centre raised 0.5.
			data.colliderCenter = new Vector3(0f, 0.5f, 0f);
			data.colliderSize = new Vector3(1f, 1f, 2f);
			data.explotionContainer = Object("Explosion", go.transform).transform;
			// The explosion container starts hidden.
			data.explotionContainer.gameObject.SetActive(false);
			data.shadowContainer = Object("Shadow", go.transform).transform;
			if (amphibian)
			{
				data.explosionContainerWater = Object("ExplosionWater", go.transform).transform;
				data.explosionContainerWater.gameObject.SetActive(false);
			}
			Resources.Register("Vehicles/" + name, EngineHost.MakeAsset(go));
		}

		static InGameWeaponSetting VehTurret(string name, Transform model)
		{
			Transform turret = Object(name, model).transform;
			// Both turrets stand 0.5 up at the model's centre. The muzzle is 1.2 ahead, and the
			// bullet spawn point is 0.25 below the muzzle.
			turret.localPosition = new Vector3(0f, 0.5f, 0f);
			Transform muzzle = Object(name + "Muzzle", turret).transform;
			muzzle.localPosition = new Vector3(0f, 0f, 1.2f);
			Transform spawn = Object(name + "SpawnPoint", turret).transform;
			spawn.localPosition = new Vector3(0f, -0.25f, 1.2f);
			return new InGameWeaponSetting { turret = turret, muzzfleFire = muzzle, bulletSpawnPoint = spawn };
		}

		static partial void MatchVehicles(Transform world, Transform hud)
		{
			// Woken before the indicator, which colours itself in Awake.
			Object("ColorManager", world, typeof(ColorManager));

			GameParams layers = Object("GameParams", world, typeof(GameParams)).GetComponent<GameParams>();
			// << binds tighter than |, so this is bits 0, 9 and 15: 1 + 512 + 32768 = 33281.
			int open = 1 << 0 | 1 << VehGround | 1 << VehWater;
			layers.groundShootMask = open;
			layers.waterShootMask = open;
			layers.skyShootMask = open;
			// The under-bridge masks hold only layer 21 (2097152), and the floor mask only layer
			// 17 (131072).
			layers.waterUnderBridge = 1 << VehUnderBridge;
			layers.bulletGroundMask = open;
			layers.bulletWaterMask = open;
			layers.bulletUnderBridgeMask = 1 << VehUnderBridge;
			layers.floor = 1 << VehFloor;

			SoundManager sounds = Object("SoundManager", null, typeof(SoundManager)).GetComponent<SoundManager>();
			// One SoundInfo per SoundName, indexed by the value cast from i, with a clip named
			// after the value.
			var infos = new SoundInfo[Enum.GetValues(typeof(SoundName)).Length];
			for (int i = 0; i < infos.Length; i++)
				infos[i] = new SoundInfo { name = (SoundName)i, clip = AudioClip.Create(((SoundName)i).ToString()) };
			// A single mixer group named Effects.
			sounds.mixers = new[] { new UnityEngine.Audio.AudioMixerGroup { name = "Effects" } };
			sounds.Set("sounds", infos);

			Transform pools = Object("Pools", world).transform;
			// Each pool's name is also its object's name. Seven projectile prefabs are loaded by
			// name, and the three effect prefabs are made empty here.
			VehPool("bullets", Resources.Load<GameObject>("Bullet"), pools);
			VehPool("lightBullets", Resources.Load<GameObject>("LightBullet"), pools);
			VehPool("spreadGunBullet", Resources.Load<GameObject>("SpreadGunBullet"), pools);
			VehPool("missiles", Resources.Load<GameObject>("Missile"), pools);
			VehPool("lightMissiles", Resources.Load<GameObject>("LightMissile"), pools);
			VehPool("homingMissile", Resources.Load<GameObject>("HomingMissile"), pools);
			VehPool("grenade", Resources.Load<GameObject>("Grenade"), pools);
			VehPool("shieldHit", EngineHost.MakeAsset(Object("ShieldHit")), pools);
			VehPool("megaExplosion", EngineHost.MakeAsset(Object("MegaExplosion")), pools);
			VehPool("waterSplash", EngineHost.MakeAsset(Object("WaterSplash")), pools);

			GameObject camera = Object("MainCamera", null, typeof(Camera), typeof(CameraSmoothFollow));
			// Pitched 60 degrees down from (0, 14, -7), the view's centre line meets y = 0 after
			// 14 / sin 60 ≈ 16.2 units, near (0, 0, 1).
			camera.transform.position = new Vector3(0f, 14f, -7f);
			camera.transform.rotation = Quaternion.Euler(60f, 0f, 0f);
			camera.GetComponent<CameraSmoothFollow>().cam = camera.GetComponent<Camera>();

			GameObject missileAim = Object("MissileAim", world, typeof(MissileAim));
			GameObject release = Object("Release", missileAim.transform, typeof(TextMesh));
			// The release text starts hidden; the aim gets a new Material of its own.
			release.SetActive(false);
			missileAim.GetComponent<MissileAim>().Set("normal", Object("AimNormal", missileAim.transform)).Set("lightGO", Object("AimLight", missileAim.transform))
				.Set("release", release).Set("mat", new Material());

			GameObject indicator = Object("WeaponIndicator", world, typeof(WeaponIndicator));
			indicator.GetComponent<WeaponIndicator>().Set("circle", Object("Circle", indicator.transform, typeof(MeshRenderer)).transform)
				.Set("arrow", Object("Arrow", indicator.transform, typeof(MeshRenderer)).transform);

			GameObject miniMap = Object("MiniMap", hud, typeof(RectTransform), typeof(MiniMap));
			miniMap.GetComponent<MiniMap>().Set("playerIcon", Object("MiniMapPlayer", miniMap.transform, typeof(RectTransform)).GetComponent<RectTransform>());

			GameObject buttons = Object("WeaponButtons", hud, typeof(RectTransform), typeof(WeaponButtons));
			WeaponButtons weaponButtons = buttons.GetComponent<WeaponButtons>();
			weaponButtons.primaryCoolDownBar = VehCoolDown("PrimaryCoolDown", buttons.transform);
			weaponButtons.secondayCoolDownBar = VehCoolDown("SecondaryCoolDown", buttons.transform);
			// The switch button is a plain UI button, while the tech buttons are built through
			// VehTechButton.
			weaponButtons.switchBtn = Object("SwitchWeapon", buttons.transform, typeof(RectTransform), typeof(Image), typeof(Button)).GetComponent<Button>();
			weaponButtons.defensiveBtn = VehTechButton("DefensiveTech", buttons.transform);
			weaponButtons.superWeaponBtn = VehTechButton("SuperWeapon", buttons.transform);

			// The paints of the vehicles' models, by catalog index, kept with the UI's sprites.
			JObject catalog = JObject.Parse(Resources.Load<TextAsset>("Catalog").text);
			// Needs a UISpriteManager already in the scene; MatchNetwork creates one.
			UISpriteManager.UISprites paints = UnityEngine.Object.FindObjectOfType<UISpriteManager>().sprites;
			paints.patterns = VehPaints(catalog["patterns"]);
			paints.decals = VehPaints(catalog["decals"]);

			VehMapParts(world);
		}

		static Texture[] VehPaints(JToken items)
		{
			// Each item becomes a Texture named by its "bName", in catalog order, so a paint's
			// catalog index is its index here.
			return items.Select(item => new Texture { name = (string)item["bName"] }).ToArray();
		}

		static void VehPool(string poolName, GameObject prefab, Transform pools)
		{
			// The pool's poolName is the same string as its object's name.
			Object(poolName, pools, typeof(ObjectPooler)).GetComponent<ObjectPooler>().Set("poolName", poolName).Set("pooledObject", prefab);
		}

		static CoolDownBar VehCoolDown(string name, Transform parent)
		{
			return Object(name, parent, typeof(RectTransform), typeof(Image), typeof(CoolDownBar)).GetComponent<CoolDownBar>();
		}

		static TechBtn VehTechButton(string name, Transform parent)
		{
			// Its Button, background Image, icon, count label, cooldown bar and call-to-action
			// child are all wired into TechBtn.
			GameObject go = Object(name, parent, typeof(RectTransform), typeof(Image), typeof(Button), typeof(TechBtn));
			TechBtn tech = go.GetComponent<TechBtn>();
			tech.btn = go.GetComponent<Button>();
			tech.img = go.GetComponent<Image>();
			tech.icon = Object(name + "Icon", go.transform, typeof(RectTransform), typeof(Image)).GetComponent<Image>();
			tech.count = Label(name + "Count", go.transform);
			tech.coolDown = VehCoolDown(name + "CoolDown", go.transform);
			tech.cta = Object(name + "CTA", go.transform, typeof(RectTransform));
			return tech;
		}

		// The sea round the land (the boats' spawn ring), ramps along its shores, a bridge and a sand
		// patch.
		static void VehMapParts(Transform world)
		{
			// The north and south seas cover z 55 to 90 over x -90 to 90. The east and west seas
			// cover x 55 to 90 over z -55 to 55, so the corners belong to the north and south
			// bands. Each is a solid slab from y -0.41 to 0.01 on the floor layer.
			VehZone("SeaNorth", world, new Vector3(0f, -0.2f, 72.5f), new Vector3(180f, 0.42f, 35f), "water", VehFloor, false);
			VehZone("SeaSouth", world, new Vector3(0f, -0.2f, -72.5f), new Vector3(180f, 0.42f, 35f), "water", VehFloor, false);
			VehZone("SeaEast", world, new Vector3(72.5f, -0.2f, 0f), new Vector3(35f, 0.42f, 110f), "water", VehFloor, false);
			VehZone("SeaWest", world, new Vector3(-72.5f, -0.2f, 0f), new Vector3(35f, 0.42f, 110f), "water", VehFloor, false);
			// Each ramp is a 6-wide trigger centred on the sea's inner edge at 55, so it spans 52
			// to 58 over both land and water.
			VehZone("ShoreNorth", world, new Vector3(0f, 0f, 55f), new Vector3(110f, 1f, 6f), "rampl", VehRamp, true);
			VehZone("ShoreSouth", world, new Vector3(0f, 0f, -55f), new Vector3(110f, 1f, 6f), "rampl", VehRamp, true);
			VehZone("ShoreEast", world, new Vector3(55f, 0f, 0f), new Vector3(6f, 1f, 110f), "rampl", VehRamp, true);
			VehZone("ShoreWest", world, new Vector3(-55f, 0f, 0f), new Vector3(6f, 1f, 110f), "rampl", VehRamp, true);
			// The bridge is a 4 x 10 trigger at (0, 0, -20) tagged "underBridge", on the Zones
			// layer.
			VehZone("Bridge", world, new Vector3(0f, 0f, -20f), new Vector3(4f, 1f, 10f), "underBridge", Zones, true);
			GameObject sand = VehZone("Sand", world, new Vector3(20f, 0f, 20f), new Vector3(10f, 1f, 10f), "terrain", Zones, true);
			// Only the sand has a TerrainInfo, which gives it its terrain type and a noise factor
			// of 0.1.
			sand.AddComponent<TerrainInfo>().terrainType = TerrainType.sand;
			sand.GetComponent<TerrainInfo>().noiseFactor = 0.1f;
		}

		static GameObject VehZone(string name, Transform world, Vector3 center, Vector3 size, string tag, int layer, bool trigger)
		{
			GameObject go = Object(name, world, typeof(BoxCollider));
			go.tag = tag;
			go.layer = layer;
			// Sets the world position, and the object is returned so callers can add to it, as the
			// sand does.
			go.transform.position = center;
			go.GetComponent<BoxCollider>().size = size;
			go.GetComponent<BoxCollider>().isTrigger = trigger;
			return go;
		}
	}
}
