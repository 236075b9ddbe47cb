// The tutorial: a match played offline on the tutorial map, with the tutorial's own overlay (the
// new-weapon banner and the centre it shows the new buttons at, the control-mode popup), the
// companion's panel, and the HUD objects that each tutorial step turns on, off or animates.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Example
{
	public static partial class Scenes
	{
		/// <summary>
		/// Builds the tutorial match: the map with the shared match network, vehicles and HUD, and
		/// then the tutorial overlay on top, with the HUD's stick areas and weapon buttons wired
		/// into the tutorial's step lists.
		/// </summary>
		static partial void TutorialParts(Transform canvas)
		{
			Transform world = Object("Map").transform;
			// These calls come first because the lookups below need the scene to hold an active
			// TouchJoystick, WeaponButtons and EventSystem, and a TutorialMsg under the canvas;
			// otherwise FindObjectOfType and Find return null and the lines that use them throw.
			MatchNetwork("tutorial", world, canvas);
			MatchVehicles(world, canvas);
			MatchHud(world, canvas);
			// The hangar sends a new player here.
			NetworkManager.tutorial = true;

			Transform sticks = UnityEngine.Object.FindObjectOfType<TouchJoystick>().transform;
			WeaponButtons weapons = UnityEngine.Object.FindObjectOfType<WeaponButtons>();
			GameObject move = sticks.Find("LeftStickArea").gameObject;
			GameObject aim = sticks.Find("RightStickArea").gameObject;
			GameObject switchWeapon = weapons.switchBtn.gameObject;
			GameObject superWeapon = weapons.superWeaponBtn.gameObject;

			// The TutorialCanvas must exist before the popup and panel buttons are made, because
			// those buttons are bound to its methods.
			GameObject overlay = Object("TutorialCanvas", canvas, typeof(RectTransform), typeof(Canvas), typeof(TutorialCanvas));
			TutorialCanvas tutorial = overlay.GetComponent<TutorialCanvas>();
			Transform area = Object("NewInputArea", overlay.transform, typeof(RectTransform)).transform;
			// The input area is placed at this fixed position, and the centre created inside it is
			// what the tutorial gets as aniCenter.
			area.position = new Vector3(960f, 540f, 0f);
			Transform centre = Object("NewInputCentre", area, typeof(RectTransform)).transform;
			GameObject banner = Object("NewInputBanner", overlay.transform, typeof(RectTransform), typeof(Animator));
			Label("NewInputText", banner.transform);
			// The banner and the popup below start hidden.
			banner.SetActive(false);

			GameObject popup = Object("ControllerPopup", overlay.transform, typeof(RectTransform));
			Button("ManualButton", popup.transform, "MANUAL AIM", tutorial.OnClickManual);
			Button("AutoButton", popup.transform, "AUTO AIM", tutorial.OnClickAuto);
			popup.SetActive(false);

			// The companion speaks over the HUD, also while the overlay is hidden.
			GameObject npc = Object("NpcPanel", canvas, typeof(RectTransform), typeof(Image), typeof(FadeScript));
			Text npcText = Label("NpcText", npc.transform);
			Button("NpcGotIt", npc.transform, "GOT IT", tutorial.OnClickGoIt);
			npc.SetActive(false);

			// Each hint is an inactive image created under the control it points at.
			GameObject moveHint = TutHint("MoveHint", move.transform);
			GameObject aimHint = TutHint("AimHint", aim.transform);
			GameObject switchHint = TutHint("SwitchHint", switchWeapon.transform);
			GameObject superHint = TutHint("SuperWeaponHint", superWeapon.transform);
			// One empty array is shared by every step that changes nothing, so no list in a step
			// is null.
			var none = new GameObject[0];
			// Passing true includes inactive children, so the move and aim hints, which sit
			// inactive under the stick areas, are also in the fade list.
			var fade = new System.Collections.Generic.List<Graphic>(sticks.GetComponentsInChildren<Graphic>(true));
			fade.AddRange(weapons.GetComponentsInChildren<Graphic>(true));

			// Each step lists objects to turn on, to turn off and to animate on. In states, the
			// first step hides aim and switch and brings in the move stick, and the next hides the
			// move hint and brings in aim, then switch, then nothing. In the HUD states, the hints
			// appear in the order move, aim, switch, aim again and super, each with its control,
			// and the super step also hides the aim hint.
			tutorial.Set("states", new[] {
				TutStep(none, new[] { aim, switchWeapon }, new[] { move }),
				TutStep(none, new[] { moveHint }, new[] { aim }),
				TutStep(none, none, new[] { switchWeapon }),
				TutStep(none, none, none) })
				.Set("tutorialHudStates", new[] {
				TutStep(new[] { moveHint }, none, none),
				TutStep(none, none, none),
				TutStep(new[] { aimHint }, none, new[] { aim }),
				TutStep(new[] { switchHint }, none, new[] { switchWeapon }),
				TutStep(new[] { aimHint }, none, new[] { aim }),
				TutStep(new[] { superHint }, new[] { aimHint }, new[] { superWeapon }),
				TutStep(none, none, none) })
				.Set("aniCenter", centre)
				.Set("objectiveCont", canvas.Find("TutorialMsg").GetComponent<TutorialMsg>())
				.Set("toFade", fade.ToArray())
				.Set("npcAnimator", npc.GetComponent<FadeScript>())
				.Set("npcText", npcText)
				.Set("controllerPopup", popup);
			// These two fields are set directly; the banner's Animator serves as buttonBg.
			tutorial.eventSystem = UnityEngine.Object.FindObjectOfType<EventSystem>().gameObject;
			tutorial.buttonBg = banner.GetComponent<Animator>();
		}

		/// <summary>
		/// Packs three object lists into one step; the arrays are stored as given, not copied.
		/// </summary>
		static TutorialCanvasStates TutStep(GameObject[] turnOn, GameObject[] turnOff, GameObject[] animatedOn)
		{
			return new TutorialCanvasStates { turnOn = turnOn, turnOff = turnOff, animatedOn = animatedOn };
		}

		static GameObject TutHint(string name, Transform over)
		{
			// The hint is created and then deactivated, so it starts hidden.
			GameObject hint = Object(name, over, typeof(RectTransform), typeof(Image));
			hint.SetActive(false);
			return hint;
		}
	}
}
