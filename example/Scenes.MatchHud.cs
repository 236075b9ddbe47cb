// The part of a match that the player handles and sees besides the vehicles: the pickup and the
// tutorial prefabs, the joysticks, the diamond counter, the task list, the emoji bar, the pickup
// spawn points with their timers, a camouflage bush and the effect managers.
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Example
{
	public static partial class Scenes
	{
		/// <summary>
		/// The pickup prefab is built and set on the manager before the manager is made an asset
		/// and registered. The PhotonView on both managers puts them on the network, and each is
		/// registered under the name it is later loaded by.
		/// </summary>
		static partial void PickupPrefabs()
		{
			GameObject manager = Object("PickupsManager", null, typeof(PhotonView), typeof(PickupsManager));
			manager.GetComponent<PickupsManager>().Set("pickupPrefab", HudPickup());
			Resources.Register("PickupsManager", EngineHost.MakeAsset(manager));
			Resources.Register("TutorialManager", EngineHost.MakeAsset(HudTutorialManager()));
		}

		// One model per kind; the power-ups share a box whose texture offset and effect follow the type.
		static GameObject HudPickup()
		{
			// A trigger collider, so vehicles pass through the pickup rather than being blocked by
			// it; the "pickup" tag and the Zones layer are how it is told apart.
			GameObject go = Object("Pickup", null, typeof(BoxCollider), typeof(PickUpScript));
			go.tag = "pickup";
			go.layer = Zones;
			go.GetComponent<BoxCollider>().isTrigger = true;
			PickUpScript pickup = go.GetComponent<PickUpScript>();
			GameObject powerUp = Object("PowerUp", go.transform);
			Object("PowerUpBox", powerUp.transform, typeof(MeshRenderer));
			Object("PowerUpIcon", powerUp.transform, typeof(MeshRenderer));
			Transform effects = Object("PowerUpEffects", powerUp.transform).transform;
			// Both arrays run from index 0 to the value of PickUpList.medkit, so medkit must stay
			// the last kind that uses the shared box; a kind after it would have no offset and no
			// effect.
			var offsets = new Vector2[(int)PickUpList.medkit + 1];
			for (int i = 0; i < offsets.Length; i++)
			{
				// The box texture moves 0.2 along U for each kind: kind 0 gets (0, 0), kind 3 gets
				// (0.6, 0), and kind 5 would reach (1.0, 0).
				offsets[i] = new Vector2(0.2f * i, 0f);
				// Each effect starts inactive and is named after its PickUpList value. Its place
				// among the children of PowerUpEffects matches the index of its offset.
				Object("PowerUpEffect_" + (PickUpList)i, effects, typeof(ParticleSystem)).SetActive(false);
			}
			pickup.Set("offsets", offsets).Set("powerUp", powerUp).Set("effects", effects);
			// Kinds with a model of their own skip the shared box. Each model is set on the field
			// named after it, so these strings must match PickUpScript's field names.
			foreach (string model in new[] { "money", "diamond", "fuel", "vip", "spreadGun", "spreadBomb", "megaExplosion", "turtle", "kaiju" })
				pickup.Set(model, Object("Pickup_" + model, go.transform, typeof(MeshRenderer)));
			return EngineHost.MakeAsset(go);
		}

		// The tutorial map's points, and the camera of the helicopter crash that brings the weapons.
		static GameObject HudTutorialManager()
		{
			GameObject go = Object("TutorialManager", null, typeof(PhotonView), typeof(TutorialManager));
			TutorialManager manager = go.GetComponent<TutorialManager>();
			// Player spawn at (-30, 0, -30); the three supply points line up just north of it.
			manager.playerSpawnPoint = HudPoint("PlayerSpawn", go.transform, new Vector3(-30f, 0f, -30f));
			// Bot 1 ahead of the crates in the cannon's reach, bot 5 in the missile's reach of it.
			var npcs = new[] { new Vector3(-30f, 0f, 5f), new Vector3(-42f, 0f, 8f), new Vector3(-36f, 0f, 18f), new Vector3(-24f, 0f, 18f), new Vector3(-18f, 0f, 0f) };
			manager.npcSpawnPoint = new Transform[npcs.Length];
			for (int i = 0; i < npcs.Length; i++)
				manager.npcSpawnPoint[i] = HudPoint("NpcSpawn" + (i + 1), go.transform, npcs[i]);
			// The supply points sit at x = -30, at z = -25, -20 and -15 for i = 0, 1 and 2.
			var supplies = new Transform[3];
			for (int i = 0; i < supplies.Length; i++)
				supplies[i] = HudPoint("Supply" + (i + 1), go.transform, new Vector3(-30f, 0f, -25f + 5f * i));
			manager.Set("supplyPoints", supplies);
			GameObject heli = Object("HeliCrashCamera", go.transform, typeof(Animator), typeof(HeliCrashCamera));
			// The Animator starts disabled, so the crash animation does not run as soon as the
			// object loads.
			heli.GetComponent<Animator>().enabled = false;
			manager.heliCrashCamera = heli.GetComponent<HeliCrashCamera>();
			return go;
		}

		/// <summary>
		/// Builds the shared HUD under hud and the pickup points, effects and bush under world. The
		/// EventSystem sits at the scene root, and without it none of the HUD's buttons or
		/// joysticks receive input.
		/// </summary>
		static partial void MatchHud(Transform world, Transform hud)
		{
			// The hangar's choice; the tutorial scene sets it again after building its match.
			NetworkManager.tutorial = false;
			Object("EventSystem", null, typeof(EventSystem));
			HudJoysticks(hud);
			Counter<DiamondCounter>("Diamond", hud);
			HudTasks(hud);
			HudEmojis(hud);
			HudPickupPoints(world);
			HudEffects(world);

			// The "camo" tag marks the bush. Its 6 x 2 x 6 trigger centred at (25, 0, -25) covers
			// x 22 to 28 and z -28 to -22.
			GameObject bush = Object("Bush", world, typeof(BoxCollider), typeof(CamoAmount));
			bush.tag = "camo";
			bush.transform.position = new Vector3(25f, 0f, -25f);
			bush.GetComponent<BoxCollider>().isTrigger = true;
			bush.GetComponent<BoxCollider>().size = new Vector3(6f, 2f, 6f);
		}

		static void HudJoysticks(Transform hud)
		{
			// The stick areas sit at (300, 300) and (1620, 300). The auto-fire button has the same
			// position as the right area and is created after it, so it lies over that area.
			GameObject go = Object("Joysticks", hud, typeof(RectTransform), typeof(TouchJoystick));
			Image left = Img("LeftStickArea", go.transform, new Vector3(300f, 300f, 0f));
			Image right = Img("RightStickArea", go.transform, new Vector3(1620f, 300f, 0f));
			GameObject autoFire = Img("AutoFireButton", go.transform, new Vector3(1620f, 300f, 0f)).gameObject;
			autoFire.AddComponent<AutoTargetButton>();
			// Each knob is a child of its area, so it is placed relative to that area; the
			// component gets both centres, both knobs and the auto-fire button through chained Set
			// calls.
			go.GetComponent<TouchJoystick>().Set("centerLeftImage", left).Set("joystickLeftImage", Img("LeftStick", left.transform))
				.Set("centerRightImage", right).Set("joystickRightImage", Img("RightStick", right.transform))
				.Set("autoFireButton", autoFire);
		}

		static void HudTasks(Transform hud)
		{
			GameObject go = Object("Tasks", hud, typeof(RectTransform), typeof(GUIInGameTask));
			Transform grid = Object("TaskList", go.transform, typeof(RectTransform)).transform;
			// The row is built with no parent and made an asset, so GUIInGameTask gets it as a
			// prefab for each task. Its tick starts hidden, so a fresh row shows as not done.
			GameObject row = Object("TaskRow", null, typeof(RectTransform), typeof(GUIInGameTaskItem));
			GameObject tick = Img("TaskTick", row.transform).gameObject;
			tick.SetActive(false);
			row.GetComponent<GUIInGameTaskItem>().Set("txt", Label("TaskText", row.transform)).Set("checkBoxTicket", tick);
			go.GetComponent<GUIInGameTask>().Set("title", Label("TaskTitle", grid)).Set("taskCount", Label("TaskCount", grid))
				.Set("grid", grid).Set("taskItemPrefab", EngineHost.MakeAsset(row));
		}

		static void HudEmojis(Transform hud)
		{
			// The emoji assets and the buttons are both sized from previews.Length, so emoji i,
			// preview i and button i always belong together.
			Sprite[] previews = Sprites("emoji", 4);
			var emojis = new GameObject[previews.Length];
			for (int i = 0; i < previews.Length; i++)
				emojis[i] = EngineHost.MakeAsset(Object("Emoji" + i, null, typeof(MeshRenderer)));
			GameObject manager = Object("EmojiManager", null, typeof(EmojiManager));
			manager.GetComponent<EmojiManager>().emojiPreview = previews;
			manager.GetComponent<EmojiManager>().Set("emojis", emojis);

			// The fan opens to the left, a button each 45 degrees from up, as the pick reads the drag.
			Vector3 centre = new Vector3(1800f, 700f, 0f);
			GameObject bar = Img("EmojiBar", hud, centre).gameObject;
			bar.AddComponent<EmojiButtons>();
			var buttons = new Button[previews.Length];
			for (int i = 0; i < buttons.Length; i++)
				buttons[i] = Button("EmojiButton" + i, bar.transform);
			bar.GetComponent<EmojiButtons>().Set("btns", buttons).Set("bg", Img("EmojiFan", bar.transform))
				.Set("center", Object("EmojiCenter", bar.transform, typeof(RectTransform)).transform)
				.Set("startPoint", Img("EmojiStart", bar.transform, centre + Vector3.up * 150f).rectTransform)
				.Set("speedCurve", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.25f, 1f)))
				.Set("dist", -45f);
			// EmojiCenter is created without a position, so it is moved onto the bar's centre. The
			// angles are then measured from the same point the bar is drawn around.
			bar.transform.Find("EmojiCenter").position = centre;
		}

		static void HudPickupPoints(Transform world)
		{
			// The points stand at the corners of a 30 x 30 square. x flips with i % 2 and z flips
			// at i = 2: i = 0 gives (-15, -15), 1 gives (15, -15), 2 gives (-15, 15) and 3 gives
			// (15, 15).
			for (int i = 0; i < 4; i++)
			{
				GameObject point = Object("PickupSpawnPoint" + i, world, typeof(PickupSpawnPoint));
				point.transform.position = new Vector3(i % 2 == 0 ? -15f : 15f, 0f, i < 2 ? -15f : 15f);
				// Each point's respawn delay is taken from the range 3 to 6.
				point.GetComponent<PickupSpawnPoint>().minMaxTime = new Vector2(3f, 6f);
			}
			// The timer is a UI prefab with a RectTransform and an Image. PickupsTimers gets it to
			// make one timer per use.
			GameObject timer = EngineHost.MakeAsset(Object("PickupTimer", null, typeof(RectTransform), typeof(Image)));
			Object("PickupsTimers", world, typeof(PickupsTimers)).GetComponent<PickupsTimers>().Set("prefab", timer);
		}

		static void HudEffects(Transform world)
		{
			// A flash for each weapon that has one, by power-up and, without one, by level.
			GameObject flash = Object("MuzzleFlash", null, typeof(ParticleSystem), typeof(MuzzleFireScript));
			EngineHost.MakeAsset(flash);
			var flashes = new System.Collections.Generic.List<MuzzleStruct>();
			foreach (WeaponType type in new[] { WeaponType.cannon, WeaponType.lightCannon, WeaponType.missile, WeaponType.lightMissile, WeaponType.homingMissile, WeaponType.grenadeLauncher })
				foreach (CurrentPowerUp powerUp in Enum.GetValues(typeof(CurrentPowerUp)))
					for (int level = 0; level < (powerUp == CurrentPowerUp.none ? 4 : 1); level++)
						flashes.Add(new MuzzleStruct { type = type, powerUp = powerUp, level = level, pSystem = flash });
			Object("MuzzleFireManager", null, typeof(MuzzleFireManager)).GetComponent<MuzzleFireManager>().Set("muzzleFire", flashes.ToArray());

			// The effects on a player, in PlayerState order.
			var states = (PlayerState[])Enum.GetValues(typeof(PlayerState));
			var vfx = new GameObject[states.Length];
			for (int i = 0; i < states.Length; i++)
				vfx[i] = EngineHost.MakeAsset(Object("VFX_" + states[i], null, typeof(ParticleSystem)));
			Object("PlayerVFXPool", null, typeof(PlayerVFXPool)).GetComponent<PlayerVFXPool>().Set("prefabs", vfx);

			// Both sparks sit in the world and hand their particle child to the script as "ps".
			// Only the vehicle spark has a sound, the cannon hit.
			GameObject spark = Object("HitSpark", world, typeof(HitSpark));
			spark.GetComponent<HitSpark>().Set("ps", Object("HitSparkParticles", spark.transform, typeof(ParticleSystem)).GetComponent<ParticleSystem>());
			GameObject vehicleSpark = Object("HitSparkVehicle", world, typeof(HitSparkVehicle));
			vehicleSpark.GetComponent<HitSparkVehicle>().Set("ps", Object("HitSparkVehicleParticles", vehicleSpark.transform, typeof(ParticleSystem)).GetComponent<ParticleSystem>())
				.Set("hasSound", true).Set("sound", SoundName.cannonHit);

			// The map's own effects, shown as the player's settings say; the geyser's animation bursts it.
			GameObject effects = Object("MapEffects", world, typeof(EffectManager));
			Object("Smoke", effects.transform, typeof(ParticleSystem));
			// The geyser's AnimationEmitter gets the particle system on its own object; the smoke
			// has no script.
			GameObject geyser = Object("Geyser", effects.transform, typeof(ParticleSystem), typeof(AnimationEmitter));
			geyser.GetComponent<AnimationEmitter>().Set("ps", geyser.GetComponent<ParticleSystem>());
		}

		/// <summary>
		/// Sets the world position, not the local one, so the parent's placement does not shift the
		/// point.
		/// </summary>
		static Transform HudPoint(string name, Transform parent, Vector3 position)
		{
			Transform t = Object(name, parent).transform;
			t.position = position;
			return t;
		}
	}
}
