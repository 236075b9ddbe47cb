// The hangar's screens: the bars with their buttons, the vehicle switch, the leaderboards, the
// honors, the languages, and the vehicle tester's debug garage.
using System;
using I2.Loc;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Example
{
	public static partial class Scenes
	{
		/// <summary>
		/// Builds the hangar under the canvas in a fixed order: the sound and UI managers, then the
		/// garage and its camera, then the two bars, then each screen together with the bottom-bar
		/// button that opens it. HangarChatArmory later looks up several of these objects by name,
		/// including UIManager, SoundManager, TopBar, BottomBar and HonorPopup, so their names must
		/// stay as they are.
		/// </summary>
		static partial void HangarScreens(Transform canvas)
		{
			// The EventSystem is made first so that UIManagers can hand its GameObject to the
			// UIManager component.
			GameObject eventSystem = Object("EventSystem", null, typeof(EventSystem));
			SoundManager sound = Object("SoundManager", null, typeof(SoundManager)).GetComponent<SoundManager>();
			// The mixer list is replaced by a single group named "UI".
			sound.mixers = new[] { new AudioMixerGroup { name = "UI" } };
			// This sets the click sound as the only entry. HangarChatArmory reads it back with
			// GetInfo(SoundName.button_click) and replaces the whole array, so the click must be
			// registered here first.
			sound.Set("sounds", new[] { new SoundInfo { name = SoundName.button_click, clip = AudioClip.Create("button_click") } });
			UIManagers(canvas, eventSystem);

			// This empty object is both the camera's orbit target and the parent of every vehicle
			// that VehicleTester creates.
			Transform garage = Object("Garage").transform;
			Object("MainCamera", null, typeof(Camera), typeof(DragMouseOrbit)).GetComponent<DragMouseOrbit>().target = garage;

			// Both bars are bare RectTransforms on the canvas. Other buttons are parented to them,
			// and HangarChatArmory finds them as "TopBar" and "BottomBar".
			GameObject topBar = Object("TopBar", canvas, typeof(RectTransform));
			GameObject bottomBar = Object("BottomBar", canvas, typeof(RectTransform));
			UIAnimationManager bars = Object("UIAnimationManager", canvas, typeof(UIAnimationManager)).GetComponent<UIAnimationManager>();
			// Set fills the animation manager's fields by name. tbTarget and bbTarget get mirrored
			// offsets of +200 and -200 on the vertical axis, and both bars move at an animation
			// speed of 2.
			bars.Set("panelTopBar", topBar.transform).Set("tbTarget", new Vector2(0f, 200f))
				.Set("panelBottomBar", bottomBar.transform).Set("bbTarget", new Vector2(0f, -200f)).Set("animationSpeed", 2f);
			// The full-screen button sits on the bottom bar, while the back button below it is
			// parented to the canvas itself rather than to either bar.
			Button("GarageFullScreenBtn", bottomBar.transform).onClick.AddListener(bars.StartGarageFullScreen);
			Button("GarageBackBtn", canvas).onClick.AddListener(bars.StopGarageFullScreen);

			SwitchVehicle(bottomBar.transform);
			// The argument is evaluated first, so each screen is built and hidden before its
			// opening button is added to the bottom bar.
			Opens(bottomBar.transform, "LeaderboardBtn", Leaderboard(canvas));
			Opens(bottomBar.transform, "HonorBtn", Honor(canvas));
			// The honor popup has no opening button, and HangarChatArmory needs it to exist before
			// it builds the popup list.
			HonorPopup(canvas);
			Opens(bottomBar.transform, "LanguageBtn", Languages(canvas));
			// Runs last and adds the tester's vehicles under the garage made above.
			VehicleTester(canvas, garage);
		}

		// The shared UI singletons, first under the canvas so that the screens find them awake.
		static void UIManagers(Transform canvas, GameObject eventSystem)
		{
			// All four manager components share one GameObject, so a single GetComponent call on
			// it finds any of them.
			GameObject go = Object("UIManager", canvas, typeof(UIManager), typeof(UISpriteManager), typeof(UIColorManager), typeof(FlagsManager));
			go.transform.SetAsFirstSibling();
			go.GetComponent<UIManager>().eventSystem = eventSystem;
			// Rank and division sprites are sized to the lengths of TitleData.rankTable and
			// TitleData.division, one sprite per entry. Weapon sprites are made from the
			// WeaponType names in declared order, so index i matches the i-th name.
			go.GetComponent<UISpriteManager>().sprites = new UISpriteManager.UISprites
			{
				leagueScoreIcon = Sprite.Create("leagueScore"), xp = Sprite.Create("xp"), mn = Sprite.Create("money"), dm = Sprite.Create("diamond"),
				ranks = Sprites("rank", TitleData.rankTable.Length), divisions = Sprites("division", TitleData.division.Length),
				weapons = Array.ConvertAll(Enum.GetNames(typeof(WeaponType)), Sprite.Create)
			};
			// Only the two language colours are set here. HangarChatArmory later writes memberJoin
			// and memberLeave into this same cols object, so this assignment must come first.
			go.GetComponent<UIColorManager>().cols = new UIColorManager.UIColors { languageBgSelected = Color.green, languageBgUnselected = Color.gray };
		}

		static void SwitchVehicle(Transform parent)
		{
			// Registers one texture per catalog vehicle, using the lowercased name for both the
			// path and the texture. For example, a vehicle named "Tank" is registered at
			// "Screenshots/tank" as a texture named "tank".
			foreach (VehicleData v in CatalogVehicles())
				Resources.Register("Screenshots/" + v.name.ToLower(), new Texture { name = v.name.ToLower() });
			GameObject go = Object("SwitchVehicle", parent, typeof(RectTransform), typeof(SwitchVehicleBtn));
			// Fills SwitchVehicleBtn's fields by name: the RawImage screenshot, the two weapon
			// images, the left and right buttons, and the name label, all children of the switch
			// object.
			go.GetComponent<SwitchVehicleBtn>().Set("vehicleImage", Object("VehicleScreenshot", go.transform, typeof(RectTransform), typeof(RawImage)).GetComponent<RawImage>())
				.Set("primaryWeapon", Img("PrimaryWeapon", go.transform)).Set("secondaryWeapon", Img("SecondaryWeapon", go.transform))
				.Set("leftBtn", Button("SwitchLeft", go.transform)).Set("rightBtn", Button("SwitchRight", go.transform))
				.Set("vehicleName", Label("VehicleName", go.transform));
		}

		static GameObject Leaderboard(Transform canvas)
		{
			GameObject go = Object("Leaderboard", canvas, typeof(RectTransform), typeof(UILeaderboard));
			// The leaderboard starts hidden; only the LeaderboardBtn made in HangarScreens shows
			// it.
			go.SetActive(false);
			Transform t = go.transform;
			// Three root row prefabs: one generic row shared by Global and Weekly, plus separate
			// rows for League and Legion.
			GameObject row = LeaderboardRow("Row"), leagueRow = LeaderboardRow("LeagueRow"), legionRow = LeaderboardRow("LegionRow");

			GameObject tabs = Object("LeaderboardTabs", t, typeof(RectTransform));
			string[] names = { "League", "Global", "Weekly", "Legion" };
			GameObject[] screens = new GameObject[names.Length];
			// Holds only three entries, because the fourth (Legion) presenter goes to a UILegion
			// component instead.
			UILeaderboardPresenter[] presenters = new UILeaderboardPresenter[3];
			for (int i = 0; i < names.Length; i++)
			{
				// Each tab's category is its loop index cast to LeaderboardCategory, so the
				// "League" tab gets (LeaderboardCategory)0 and the "Legion" tab gets
				// (LeaderboardCategory)3.
				UILeaderboardCategory tab = Button("LeaderboardTab" + names[i], tabs.transform).gameObject.AddComponent<UILeaderboardCategory>().Set("category", (LeaderboardCategory)i);
				tab.GetComponent<Button>().onClick.AddListener(tab.OnClickCategory);
				screens[i] = Object(names[i] + "Screen", t, typeof(RectTransform));
				GameObject grid = Object(names[i] + "Grid", screens[i].transform, typeof(RectTransform), typeof(UILeaderboardPresenter));
				// Index 0 gets leagueRow, index 3 gets legionRow, and indices 1 and 2 both use the
				// shared row.
				grid.GetComponent<UILeaderboardPresenter>().Set("item", i == 0 ? leagueRow : i == 3 ? legionRow : row);
				if (i < 3)
					presenters[i] = grid.GetComponent<UILeaderboardPresenter>();
				else
					screens[i].AddComponent<UILegion>().Set("presenter", grid.GetComponent<UILeaderboardPresenter>());
			}

			// The division stats, the medal and the drop labels live only on the League screen.
			Transform league = screens[0].transform;
			GameObject stats = Object("DivisionStats", league, typeof(RectTransform));
			UIMedalItem medal = Object("DivisionMedal", stats.transform, typeof(RectTransform), typeof(Image), typeof(UIMedalItem)).GetComponent<UIMedalItem>();
			medal.Set("medal", medal.GetComponent<Image>()).Set("title", Label("MedalTitle", medal.transform)).Set("description", Label("MedalDescription", medal.transform));
			// presenters[0], [1] and [2] become the My League, Global and Weekly grids. The
			// screens array keeps all four screens, Legion included.
			go.GetComponent<UILeaderboard>().Set("lbItem", row).Set("lbItemMyLeague", leagueRow).Set("lbItemAlliance", legionRow)
				.Set("gridMyLeague", presenters[0].transform).Set("gridGlobal", presenters[1].transform).Set("gridWeekly", presenters[2].transform)
				.Set("loadingIcon", Img("LeaderboardLoading", t).gameObject)
				.Set("leagueBonusText", Label("LeagueBonus", stats.transform)).Set("leagueDivision", Label("LeagueDivision", stats.transform))
				.Set("divisionMedal", medal).Set("divisionStats", stats).Set("divisionBorders", Label("DivisionBorders", stats.transform))
				.Set("moneyDrop", Label("MoneyDrop", stats.transform)).Set("diamondDrop", Label("DiamondDrop", stats.transform))
				.Set("presenters", presenters).Set("screens", screens).Set("tabs", tabs);
			Closes(t, "CloseLeaderboard", go);
			return go;
		}

		// A leaderboard row (prefab).
		static GameObject LeaderboardRow(string name)
		{
			// Created with no parent so it stands alone; MakeAsset below turns it into the prefab.
			GameObject go = Object(name, null, typeof(RectTransform), typeof(UILeaderboardItem));
			Transform t = go.transform;
			GameObject highlight = Img("Highlight", t).gameObject;
			// The highlight starts hidden.
			highlight.SetActive(false);
			UILeaderboardItem item = go.GetComponent<UILeaderboardItem>();
			item.imgScore = Img("ScoreIcon", t);
			item.imgFlag = Img("Flag", t);
			item.imgRank = Img("Rank", t);
			item.imgLeague = Img("LeagueIcon", t);
			item.onlineStatus = Img("Online", t);
			item.textPlayerPos = Label("Pos", t);
			item.textPlayerName = Label("Name", t);
			item.textPlayerScore = Label("Score", t);
			item.textPlayerLeague = Label("League", t);
			item.Set("highlight", highlight);
			// The caller keeps MakeAsset's return value, and that is the object handed to the
			// presenters as their row.
			return EngineHost.MakeAsset(go);
		}

		// A ScrollRect over pooled items; the third is left over for the two honors of the title data.
		static GameObject Honor(Transform canvas)
		{
			GameObject go = Object("Honor", canvas, typeof(RectTransform), typeof(ScrollRect), typeof(UIHonor));
			go.SetActive(false);
			Transform content = Object("HonorContent", go.transform, typeof(RectTransform)).transform;
			// The cast holds because the content object was created with a RectTransform.
			go.GetComponent<ScrollRect>().content = (RectTransform)content;
			for (int i = 0; i < 3; i++)
			{
				// Every child of an item carries the item's index in its name, for example
				// HonorName0 and HonorStars0.
				UIHonorItem item = Object("HonorItem" + i, content, typeof(RectTransform), typeof(UIHonorItem)).GetComponent<UIHonorItem>();
				Transform t = item.transform;
				item.textAchName = Label("HonorName" + i, t);
				// Only the name label gets a Localize component; the description, reward and
				// progress labels do not.
				item.textAchName.gameObject.AddComponent<Localize>();
				item.textAchDesc = Label("HonorDesc" + i, t);
				item.textAchReward = Label("HonorReward" + i, t);
				item.rewardIcon = Img("HonorRewardIcon" + i, t);
				item.stars = Object("HonorStars" + i, t, typeof(RectTransform)).transform;
				// Three bare star images under each item's stars transform.
				for (int s = 0; s < 3; s++)
					Img("Star" + s, item.stars);
				Transform bar = Object("HonorProgressBar" + i, t, typeof(RectTransform)).transform;
				item.fillProgress = Img("HonorFill" + i, bar);
				item.textProgress = Label("HonorProgress" + i, t);
				item.btnCollect = Button("HonorCollect" + i, t);
				// The collect button and the "COMPLETED" text both start hidden.
				item.btnCollect.gameObject.SetActive(false);
				item.textDone = Label("HonorDone" + i, t, "COMPLETED").gameObject;
				item.textDone.SetActive(false);
			}
			Closes(go.transform, "CloseHonor", go);
			return go;
		}

		// Shown when a reward is pushed to it; its stars light their first child.
		static void HonorPopup(Transform canvas)
		{
			GameObject go = Object("HonorPopup", canvas, typeof(RectTransform), typeof(UIHonorPopup));
			go.SetActive(false);
			Transform t = go.transform;
			Transform stars = Object("PopupStars", t, typeof(RectTransform)).transform;
			// Each star is a holder object with a single "PopupStarOn" image as its child.
			for (int s = 0; s < 3; s++)
				Img("PopupStarOn" + s, Object("PopupStar" + s, stars, typeof(RectTransform)).transform);
			// The popup stays hidden and has no close button of its own; PopupCollect is the only
			// button it gets.
			go.GetComponent<UIHonorPopup>().Set("title", Label("PopupTitle", t)).Set("description", Label("PopupDescription", t))
				.Set("rewardIcon", Img("PopupRewardIcon", t)).Set("rewardText", Label("PopupReward", t)).Set("pointsText", Label("PopupPoints", t))
				.Set("stars", stars).Set("collectBtn", Button("PopupCollect", t));
		}

		static GameObject Languages(Transform canvas)
		{
			GameObject go = Object("Languages", canvas, typeof(RectTransform));
			go.SetActive(false);
			// Each pair is an internal name and a display name. For example, {"Spanish",
			// "Español"} creates the object "LanguageSpanish", sets SetLanguage._Language to
			// "Spanish", and shows "Español" on its label.
			string[][] languages = { new[] { "English", "English" }, new[] { "Spanish", "Español" } };
			foreach (string[] l in languages)
			{
				GameObject entry = Object("Language" + l[0], go.transform, typeof(RectTransform), typeof(Image), typeof(Button), typeof(SetLanguage), typeof(UILanguage));
				entry.GetComponent<SetLanguage>()._Language = l[0];
				// A click calls ApplyLanguage on the entry's own SetLanguage component.
				entry.GetComponent<Button>().onClick.AddListener(entry.GetComponent<SetLanguage>().ApplyLanguage);
				// The entry's own Image is its background, and a child image serves as the tick.
				entry.GetComponent<UILanguage>().Set("bgImage", entry.GetComponent<Image>()).Set("tickImage", Img("Tick" + l[0], entry.transform));
				Label("Language" + l[0] + "Name", entry.transform, l[1]);
			}
			Closes(go.transform, "CloseLanguages", go);
			return go;
		}

		// The debug garage: a button per catalog vehicle shows that vehicle's model alone.
		static void VehicleTester(Transform canvas, Transform garage)
		{
			// Uses the same catalog walk as SwitchVehicle, so the tester and the switch list the
			// same vehicles.
			VehicleData[] catalog = CatalogVehicles();
			GameObject[] vehicles = new GameObject[catalog.Length];
			for (int i = 0; i < catalog.Length; i++)
			{
				string model = "Vehicles/" + catalog[i].name.ToLower();
				// A model is registered only when nothing loads from that path yet, so an existing
				// model is never replaced. For example, a vehicle named "Tank" is checked at
				// "Vehicles/tank".
				if (Resources.Load<GameObject>(model) == null)
					Resources.Register(model, EngineHost.MakeAsset(Object(catalog[i].name + "Model", null, typeof(MeshRenderer), typeof(BoxCollider))));
				// Each vehicle placeholder sits under the garage, and its DummyVehicleLoader gets
				// the catalog id rather than the array index.
				vehicles[i] = Object(catalog[i].name, garage, typeof(DummyVehicleLoader));
				vehicles[i].GetComponent<DummyVehicleLoader>().Set("vehicleId", catalog[i].id);
			}
			GameObject debug = Object("DebugButtons", canvas, typeof(RectTransform), typeof(DebugButtons));
			// DebugButtons and VehicleTester share the same vehicles array, so index i means the
			// same vehicle in both.
			debug.GetComponent<DebugButtons>().Set("vehicles", vehicles).Set("vehicleName", Label("DebugVehicle", debug.transform));
			VehicleTester tester = Object("VehicleTester", canvas, typeof(RectTransform), typeof(VehicleTester)).GetComponent<VehicleTester>();
			tester.vehicles = vehicles;
			for (int i = 0; i < vehicles.Length; i++)
			{
				// The lambda needs its own copy for each pass. A C# for-loop variable is shared
				// across iterations, so capturing i directly would make every button call
				// ToggleVehicle(vehicles.Length).
				int id = i;
				// Button names use the catalog id, while the toggle uses the array index.
				Button b = Button("TestVehicle" + catalog[i].id, tester.transform);
				Label("TestVehicleName" + catalog[i].id, b.transform);
				b.onClick.AddListener(() => tester.ToggleVehicle(id));
			}
		}

		static VehicleData[] CatalogVehicles()
		{
			var vehicles = new System.Collections.Generic.List<VehicleData>();
			// Walks the ids upward from GetFirstVehicle and stops at the first id for which
			// GetVehicle returns null. For example, with a first id of 1 and vehicles at 1, 2 and
			// 3 but none at 4, it returns three vehicles. A gap in the ids ends the list early,
			// and the list is empty if the first id has no vehicle.
			for (int id = Catalog.Instance.GetFirstVehicle(); Catalog.Instance.GetVehicle(id) != null; id++)
				vehicles.Add(Catalog.Instance.GetVehicle(id));
			return vehicles.ToArray();
		}

		// A button that the editor wired to GameObject.SetActive(true) of a screen, or (false).
		static void Opens(Transform parent, string name, GameObject screen)
		{
			Button(name, parent).onClick.AddListener(() => screen.SetActive(true));
		}

		static void Closes(Transform parent, string name, GameObject screen)
		{
			// The close button is placed inside the screen it hides, and the lambda captures that
			// screen.
			Button(name, parent).onClick.AddListener(() => screen.SetActive(false));
		}
	}
}
