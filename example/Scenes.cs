// The scenes and prefabs of the game, built in code as the editor would have saved them: the
// GameObjects, their components and the serialized fields wired. Only what the scripts look up.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Example
{
	public static partial class Scenes
	{
		// The layer of trigger zones that only vehicles react to ("Ignore Raycast").
		public const int Zones = 2;

		// Build settings: the hangar is scene 2; maps load by name.
		static readonly string[] build = { "login", "loading", "hangar", "quickmatch", "tutorial", "match" };

		public static void Start(string scene)
		{
			SceneManager.scenesInBuild = build;
			SceneManager.build = Build;
			// The project's physics settings: shells (layers 8, 22, 26) pass through one another, the
			// floor and sea (17), the zone triggers (layer 2) and the shore ramps (25) that only
			// vehicles react to. Vehicles (9, 15, 21) keep the height that the game gives them, above
			// the floor or sunk in the sea: the floor only answers their probes.
			int[] shells = { 8, 22, 26 };
			foreach (int shell in shells)
			{
				foreach (int other in shells) Physics.IgnoreLayerCollision(shell, other);
				Physics.IgnoreLayerCollision(shell, VehFloor);
				Physics.IgnoreLayerCollision(shell, Zones);
				Physics.IgnoreLayerCollision(shell, VehRamp);
			}
			foreach (int vehicle in new[] { VehGround, VehWater, VehUnderBridge })
				Physics.IgnoreLayerCollision(vehicle, VehFloor);
			EngineHost.BeginEdit();
			Prefabs();
			GameData();
			EngineHost.EndEdit();
			SceneManager.LoadScene(scene);
			EngineHost.Step();
		}

		static void Build(string scene)
		{
			Console.WriteLine("scene " + scene);
			switch (scene)
			{
				// The login and loading scenes are not part of this build: they lead to the hangar.
				case "login": case "loading": SceneManager.LoadScene("hangar"); break;
				case "hangar": Hangar(); break;
				case "tutorial": Tutorial(); break;
				case "quickmatch": QuickMatch(); break;
				default: Match(scene); break;
			}
		}

		static void Prefabs()
		{
			NetworkPrefabs();
			VehiclePrefabs();
			ProjectilePrefabs();
			PickupPrefabs();
		}

		// Each part of the game adds its objects in a file of its own (Scenes.<Area>.cs).
		static partial void NetworkPrefabs();
		static partial void VehiclePrefabs();
		static partial void ProjectilePrefabs();
		static partial void PickupPrefabs();
		static partial void HangarScreens(Transform canvas);
		static partial void HangarChatArmory(Transform canvas);
		static partial void TutorialParts(Transform canvas);
		static partial void QuickMatchParts();
		static partial void MatchNetwork(string map, Transform world, Transform hud);
		static partial void MatchVehicles(Transform world, Transform hud);
		static partial void MatchHazards(Transform world);
		static partial void MatchHud(Transform world, Transform hud);

		static void Hangar()
		{
			Transform canvas = Object("Canvas", null, typeof(RectTransform), typeof(Canvas)).transform;
			Object("StoreShine", canvas, typeof(RectTransform), typeof(ShineAnimation))
				.GetComponent<ShineAnimation>().Set("frames", Sprites("shine", 3));
			HangarScreens(canvas);
			HangarChatArmory(canvas);
			// Play: the quick match (scene 3) finds a room and loads its map.
			Button("PlayBtn", canvas.Find("BottomBar"), "PLAY").onClick.AddPersistentListener(LoaderScreen.Instance, "LoadScene", 3);
		}

		static void Tutorial()
		{
			Transform canvas = Object("Canvas", null, typeof(RectTransform), typeof(Canvas)).transform;
			GameObject msg = Object("TutorialMsg", canvas, typeof(RectTransform), typeof(FadeScript), typeof(TutorialMsg));
			msg.GetComponent<TutorialMsg>().Set("toFade", msg.GetComponent<FadeScript>())
				.Set("nukeImage", Object("Nuke", msg.transform, typeof(RectTransform), typeof(Image)))
				.Set("ticketImage", Object("Ticket", msg.transform, typeof(RectTransform), typeof(Image)))
				.Set("centered", Label("Centered", msg.transform)).Set("left", Label("Left", msg.transform));
			TutorialParts(canvas);
		}

		static void QuickMatch() { QuickMatchParts(); }

		static void Match(string map)
		{
			Transform world = Object("Map").transform;
			GameObject buoy = Object("Buoy", world, typeof(UpDownPong));
			buoy.GetComponent<UpDownPong>().Set("max", Object("BuoyMax", buoy.transform).transform);
			buoy.transform.Find("BuoyMax").localPosition = Vector3.up * 0.5f;
			Object("Flag", world, typeof(EdgeFixedRotation)).GetComponent<EdgeFixedRotation>().axis = RotationAxis.x;
			Object("Wake", world, typeof(TrailEmitter)).GetComponent<TrailEmitter>().Set("rateOverDistance", 4);

			Transform hud = Object("HUD", null, typeof(RectTransform), typeof(Canvas)).transform;
			Counter<FuelCounter>("Fuel", hud);
			Counter<VipCounter>("Vip", hud);
			MatchNetwork(map, world, hud);
			MatchVehicles(world, hud);
			MatchHazards(world);
			MatchHud(world, hud);
		}

		static void Counter<T>(string name, Transform hud) where T : ScoreCounterBase
		{
			GameObject go = Object(name + "Counter", hud, typeof(RectTransform), typeof(T));
			go.GetComponent<T>().Set("totalTxt", Label(name + "Total", go.transform))
				.Set("addedTxt", Label(name + "Added", go.transform)).Set("center", Object(name + "Center", go.transform, typeof(RectTransform)).transform);
		}

		// Helpers for building: a GameObject under a parent, with components.
		public static GameObject Object(string name, Transform parent = null, params Type[] components)
		{
			var go = new GameObject(name, components);
			if (parent != null) go.transform.SetParent(parent, false);
			return go;
		}

		// Sets a serialized field, as the inspector does, whatever its access.
		public static T Set<T>(this T component, string field, object value) where T : Component
		{
			for (Type t = component.GetType(); t != null; t = t.BaseType)
			{
				var f = t.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
				if (f != null) { f.SetValue(component, value); return component; }
			}
			throw new MissingFieldException(component.GetType().Name, field);
		}

		public static Image Img(string name, Transform parent, Vector3? position = null)
		{
			Image image = Object(name, parent, typeof(RectTransform), typeof(Image)).GetComponent<Image>();
			if (position != null) image.transform.position = position.Value;
			return image;
		}

		// A button as the editor makes one: an Image that it tints, a label, the click wired as the inspector would.
		public static Button Button(string name, Transform parent, string label = null, UnityAction click = null)
		{
			Image image = Img(name, parent);
			Button button = image.gameObject.AddComponent<Button>();
			button.targetGraphic = image;
			if (label != null) Label(name + "Label", button.transform, label);
			if (click != null) button.onClick.AddListener(click);
			return button;
		}

		public static Sprite[] Sprites(string name, int count)
		{
			var sprites = new Sprite[count];
			for (int i = 0; i < count; i++) sprites[i] = Sprite.Create(name + i);
			return sprites;
		}

		public static Text Label(string name, Transform parent, string text = "")
		{
			Text t = Object(name, parent, typeof(RectTransform), typeof(Text)).GetComponent<Text>();
			t.text = text;
			return t;
		}
	}
}
