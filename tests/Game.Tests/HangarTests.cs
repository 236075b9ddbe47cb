/*
 * Drives the hangar scene through its buttons and checks what the UI and the shared profile show
 * afterwards: leaderboards filled from registered cloud-script answers, honor lists and popups,
 * language and vehicle switching, the garage camera and full-screen mode, and starting a quick
 * match. Each test starts from a freshly loaded hangar and edits the same profile object that the
 * hangar's singleton holds, so those edits reach the UI. Cloud-script handlers are registered
 * before the click that opens the view, so the answer is in place when it is asked for. Dispose
 * empties the static honor popup stack so that a reward pushed in one test is not still queued in
 * the next.
 */
using System.Collections.Generic;
using System.Linq;
using PlayFab;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	public class HangarTests : SceneTest
	{
		/// <summary>
		/// The leaderboard and honor scripts that WithoutTheCloudScriptTheLeaderboardShowsNoRows
		/// registers with a null handler, one by one.
		/// </summary>
		static readonly string[] cloudScripts = { "getMyLeagueLeaderBoard", "getGlobalLeaderboard", "getWeeklyLeaderboard", "getLegionLeaderboard", "collectHonorReward" };

		/// <summary>
		/// Read from the singleton after the scene loads, so a test's changes to division or honors
		/// are the values the hangar UI reads.
		/// </summary>
		MyProfile.Profile profile;

		public HangarTests()
		{
			// xUnit creates a new instance for each test, so every test runs against a freshly
			// loaded hangar.
			Load("hangar");
			profile = MyProfile.Instance.profile;
		}

		public override void Dispose()
		{
			// The stack is static and outlives the scene, so it has to be cleared before the base
			// disposal ends the test.
			UIHonorPopup.stack.Clear();
			base.Dispose();
		}

		/// <summary>
		/// The display name is the id, so rows read as "position id score". leagueXP and division
		/// default to 0 for the global, weekly and legion lists, which show xp instead.
		/// </summary>
		static LeaderboardUser User(string id, ulong xp, ulong leagueXP = 0, int division = 0)
		{
			return new LeaderboardUser { id = id, name = id, country = "US", xp = xp, leagueXP = leagueXP, division = division };
		}

		// The active rows of a grid, in the order shown: "position name score".
		static string[] Rows(string grid)
		{
			// GetComponentsInChildren skips inactive children by default, so pooled rows that were
			// left hidden are not counted.
			return Find<UILeaderboardPresenter>(grid).GetComponentsInChildren<UILeaderboardItem>()
				.Select(r => r.textPlayerPos.text + " " + r.textPlayerName.text + " " + r.textPlayerScore.text).ToArray();
		}

		[Fact]
		public void TheGarageCameraTurnsWithTheMouseAxisAndABadValueIsRefused()
		{
			// A non-numeric value must throw ArgumentException. With 1 held, the orbit's yaw
			// afterwards equals speed × frameDelta to three decimals, which means exactly one
			// frame of turning was applied.
			Assert.Throws<System.ArgumentException>(() => Command("axis", "Mouse", "X", "fast"));
			Command("axis", "Mouse", "X", "1");
			Assert.Equal(DragMouseOrbit.Instance.speed * EngineHost.frameDelta, DragMouseOrbit.Instance.transform.eulerAngles.y, 3);
		}

		[Fact]
		public void PlayLoadsAMapThroughTheQuickMatch()
		{
			Click("PlayBtn");
			// The manager exists right after the click. The map name and the room property are
			// checked only after three seconds have run.
			Assert.NotNull(Object.FindObjectOfType<QuickMatchManager>());
			EngineHost.Run(3f);
			// The chosen map must be one of the downloaded maps, and the same name must be written
			// into the room's map property.
			Assert.Contains(NetworkManager.mapName, AssetsDownloader.Instance.mapsData.Select(m => m.name));
			Assert.Equal(NetworkManager.mapName, PhotonNetwork.room.CustomProperties[RoomProperties.map]);
			Assert.NotNull(NetworkManager.Instance.currentVehicle);
		}

		// The room just left stays open for a rejoin only: Play at once starts a new match with the player's vehicle.
		[Fact]
		public void PlayAgainAfterLeavingAMatchStartsASecondOne()
		{
			Click("PlayBtn");
			EngineHost.Run(3f);
			// The room's name is kept to prove that the second Play makes a new room rather than
			// rejoining this one.
			string left = PhotonNetwork.room.Name;
			Click("HomeButton");
			Click("LeaveYes");
			Click("PlayBtn");
			// The Instance check comes first because reading currentVehicle would fail on a
			// missing or destroyed manager. The wait is up to ten seconds.
			Assert.True(RunUntil(() => NetworkManager.Instance && NetworkManager.Instance.currentVehicle != null, 10f));
			Assert.NotEqual(left, PhotonNetwork.room.Name);
			Assert.NotNull(NetworkRoomManager.Instance);
		}

		[Fact]
		public void LeagueLeaderboardListsTheDivisionAndMarksThePlayer()
		{
			// The expected borders "100 - 300" and the name "Bronze" are the ones shown for
			// division 1.
			profile.division = 1;
			PlayFabClientAPI.RegisterCloudScript("getMyLeagueLeaderBoard", p => new MyLeagueLeaderBoard
			{
				myLeagueLeaderBoard = new[] { User("ann", 5000, 290, 1), User(profile.id, 300, 150, 1), User("bob", 100, 120, 1) }
			});
			Click("LeaderboardBtn");
			// The league rows show leagueXP, not xp, so ann's 5000 xp appears as 290. Rows appear
			// in the order the answer gives them.
			Assert.Equal(new[] { "1 ann 290", "2 " + profile.id + " 150", "3 bob 120" }, Rows("LeagueGrid"));
			Assert.Equal("100 - 300", Text("DivisionBorders"));
			Assert.Equal("Bronze", Text("LeagueDivision"));
			// items[1] is the player's row, the second entry of the answer. It alone is
			// highlighted and carries the rank1 icon.
			UILeaderboardItem own = Find<UILeaderboardPresenter>("LeagueGrid").items[1];
			Assert.True(own.transform.Find("Highlight").gameObject.activeSelf);
			Assert.Equal("rank1", own.imgRank.sprite.name);
			// While the leaderboard is open, the garage orbit must refuse drags.
			Assert.False(DragMouseOrbit.Instance.CanDrag);
		}

		[Fact]
		public void TabsShowTheGlobalWeeklyAndLegionLists()
		{
			PlayFabClientAPI.RegisterCloudScript("getGlobalLeaderboard", p => new GlobalLeaderboard { globalLeaderboard = new[] { User("ann", 90000), User("bob", 800) } });
			PlayFabClientAPI.RegisterCloudScript("getWeeklyLeaderboard", p => new WeeklyLeaderBoard { weeklyLeaderboard = new[] { User("cid", 700) } });
			PlayFabClientAPI.RegisterCloudScript("getLegionLeaderboard", p => new LegionLeaderBoard { legionLeaderboard = new[] { User("wolves", 12000) } });
			Click("LeaderboardBtn");
			Click("LeaderboardTabGlobal");
			// xp is shown with thousands separators, so 90000 reads as "90,000". The selected
			// tab's button is made non-interactable.
			Assert.Equal(new[] { "1 ann 90,000", "2 bob 800" }, Rows("GlobalGrid"));
			Assert.False(Find<Button>("LeaderboardTabGlobal").interactable);
			Click("LeaderboardTabWeekly");
			Assert.Equal(new[] { "1 cid 700" }, Rows("WeeklyGrid"));
			// Once the weekly tab is chosen, the global grid is gone from Find, so only one grid
			// is shown at a time.
			Assert.Null(Find<UILeaderboardPresenter>("GlobalGrid"));
			Click("LeaderboardTabLegion");
			Assert.Equal(new[] { "1 wolves 12,000" }, Rows("LegionGrid"));
		}

		[Fact]
		public void WithoutTheCloudScriptTheLeaderboardShowsNoRows()
		{
			// With every script registered as null, the borders still show, the global grid has no
			// rows, and the loading image is no longer shown.
			foreach (string name in cloudScripts)
				PlayFabClientAPI.RegisterCloudScript(name, null);
			Click("LeaderboardBtn");
			Assert.Equal("100 - 300", Text("DivisionBorders"));
			Click("LeaderboardTabGlobal");
			Assert.Empty(Rows("GlobalGrid"));
			Assert.Null(Find<Image>("LeaderboardLoading"));
		}

		[Fact]
		public void HonorListsTheAchievementsAndCollectsAReward()
		{
			// Worked out before the click: collecting reward 0 adds 500 to the money, shown with
			// "N0" grouping.
			string money = (profile.money + 500).ToString("N0");
			Click("HonorBtn");
			// Slot 0 is the kills honor, with a 500 reward ready to collect. Slot 1 is the rank
			// honor at 2 of 3. HonorItem2 stays hidden because only two honors are listed.
			Assert.Equal("Destroyer", Text("HonorName0"));
			Assert.Equal("x 500", Text("HonorReward0"));
			Assert.Equal("Reach the rank of Sergeant.", Text("HonorDesc1"));
			Assert.Equal("2/3", Text("HonorProgress1"));
			Assert.Null(Find<UIHonorItem>("HonorItem2"));
			// After collecting, slot 0 moves on to the next tier of the same honor: 100 kills, 12
			// of them made so far. Its collect button goes away.
			Click("HonorCollect0");
			Assert.Equal(money, Text("Money"));
			Assert.Null(Find<Button>("HonorCollect0"));
			Assert.Equal("Destroy 100 enemies.", Text("HonorDesc0"));
			Assert.Equal("12/100", Text("HonorProgress0"));
		}

		[Fact]
		public void HonorPopupShowsAPushedRewardAndCollectsIt()
		{
			var asked = new List<object>();
			// Records every request and answers success false. The popup still closes and the
			// queue flag still clears.
			PlayFabClientAPI.RegisterCloudScript("collectHonorReward", p => { asked.Add(p); return new { success = false }; });
			// Pushes the "mas" honor at tier 0. queueActionIsActive is set so that the test can
			// see Collect clear it.
			UIHonorPopup.Push("mas", 0);
			MyProfile.Instance.queueActionIsActive = true;
			// Transform.Find reaches the popup while it is inactive. Activating it makes it show
			// the pushed entry.
			GameObject popup = Find<Canvas>("Canvas").transform.Find("HonorPopup").gameObject;
			popup.SetActive(true);
			Assert.Equal("Climb the Ranks", Text("PopupTitle"));
			Assert.Equal("1,000", Text("PopupReward"));
			Assert.Equal("POINTS: 10", Text("PopupPoints"));
			Click("PopupCollect");
			// The request carries the honor key and the tier, the tier written as a string.
			Assert.Equal(new Dictionary<string, string> { { "key", "mas" }, { "id", "0" } }, asked.Single());
			Assert.False(popup.activeSelf);
			Assert.False(MyProfile.Instance.queueActionIsActive);
		}

		// The match's kills reach the next tier of both honors (kills, and the rank that their xp
		// gives): the hangar's queue shows their popups one after the other.
		[Fact]
		public void AMatchThatReachesHonorTiersShowsTheirPopups()
		{
			// Sets the match's kills to whatever brings the kills honor to exactly 100. For
			// example, with 12 recorded, 88 kills are added.
			MyProfile.Instance.inGameData.kill = 100 - (int)profile.honorItems["kills"];
			// Each reached tier queues a popup. One Step shows the rank honor first; after
			// Collect, another Step shows the kills honor with its reward of 10.
			MyProfile.Instance.MatchOverCall();
			EngineHost.Step();
			Assert.Equal("Climb the Ranks", Text("PopupTitle"));
			Click("PopupCollect");
			EngineHost.Step();
			Assert.Equal("Destroyer", Text("PopupTitle"));
			Assert.Equal("10", Text("PopupReward"));
		}

		[Fact]
		public void LanguageSwitchMarksTheCurrentLanguage()
		{
			Click("LanguageBtn");
			// English starts ticked. Picking Spanish swaps the ticks, turns the chosen button
			// green and the other gray.
			Assert.True(Find<Image>("TickEnglish").enabled);
			Click("LanguageSpanish");
			Assert.Equal("Spanish", I2.Loc.LocalizationManager.CurrentLanguage);
			Assert.True(Find<Image>("TickSpanish").enabled);
			Assert.False(Find<Image>("TickEnglish").enabled);
			Assert.Equal(Color.green, Find<Image>("LanguageSpanish").color);
			Assert.Equal(Color.gray, Find<Image>("LanguageEnglish").color);
		}

		[Fact]
		public void VehicleSwitchStepsThroughTheOwnedVehicles()
		{
			// One step right from the starting vehicle makes vehicle 2 active: the boat, with its
			// screenshot and primary weapon sprite. Two steps left from there land on the
			// hovercraft.
			Click("SwitchRight");
			Assert.Equal(2u, profile.activeVehicle);
			Assert.Equal("BOAT", Text("VehicleName"));
			Assert.Equal("boat", Find<RawImage>("VehicleScreenshot").texture.name);
			Assert.Equal("lightCannon", Find<Image>("PrimaryWeapon").sprite.name);
			Click("SwitchLeft");
			Click("SwitchLeft");
			Assert.Equal("HOVERCRAFT", Text("VehicleName"));
		}

		[Fact]
		public void GarageFullScreenSlidesTheBarsAwayAndBack()
		{
			RectTransform top = Find<RectTransform>("TopBar");
			GameObject eventSystem = UIManager.Instance.eventSystem;
			// The event system is off while the bars slide. After 0.6 s the top bar sits 200 up
			// and input is back on; Back returns the bar to zero.
			Click("GarageFullScreenBtn");
			Assert.False(eventSystem.activeSelf);
			EngineHost.Run(0.6f);
			Assert.Equal(new Vector2(0f, 200f), top.anchoredPosition);
			Assert.True(eventSystem.activeSelf);
			Click("GarageBackBtn");
			EngineHost.Run(0.6f);
			Assert.Equal(Vector2.zero, top.anchoredPosition);
		}

		[Fact]
		public void VehicleTesterShowsOneVehicleAtATime()
		{
			// Only the picked vehicle stays active under Garage. It keeps its mesh but has no
			// BoxCollider, and its test button turns green.
			Click("TestVehicle2");
			Transform garage = GameObject.Find("Garage").transform;
			Assert.Equal(new[] { "Boat" }, garage.Cast<Transform>().Where(v => v.gameObject.activeSelf).Select(v => v.name).ToArray());
			Assert.Equal("Boat", Text("DebugVehicle"));
			Assert.NotNull(garage.Find("Boat").GetComponentInChildren<MeshRenderer>());
			Assert.Null(garage.Find("Boat").GetComponentInChildren<BoxCollider>());
			Assert.Equal(Color.green, Find<Image>("TestVehicle2").color);
		}

		// The top division has no ceiling: everyone at or above its lower border is listed.
		[Fact]
		public void TopDivisionListsEveryoneAboveItsBorder()
		{
			// The last index is the top division. Its borders show as the lower value followed by
			// " + ", with no upper value.
			profile.division = TitleData.division.Length - 1;
			PlayFabClientAPI.RegisterCloudScript("getMyLeagueLeaderBoard", p => new MyLeagueLeaderBoard
			{
				myLeagueLeaderBoard = new[] { User("ann", 9000, 7000, profile.division), User("bob", 9000, 4600, profile.division), User("low", 90, 4400, 8) }
			});
			Click("LeaderboardBtn");
			Assert.Equal("4,500 + ", Text("DivisionBorders"));
			Assert.Equal(new[] { "1 ann 7,000", "2 bob 4,600" }, Rows("LeagueGrid"));
		}

		// The shown rows placed as the grid's layout places them, one under the other: shown again, the
		// list scrolls to the player's row, the second shown, past the skipped entry's hidden one.
		[Fact]
		public void LeagueListScrollsToThePlayersRow()
		{
			profile.division = 1;
			PlayFabClientAPI.RegisterCloudScript("getMyLeagueLeaderBoard", p => new MyLeagueLeaderBoard
			{
				myLeagueLeaderBoard = new[] { User("ann", 5000, 290, 1), User("low", 90, 20, 0), User(profile.id, 300, 150, 1) }
			});
			Click("LeaderboardBtn");
			Transform grid = Find<UILeaderboardPresenter>("LeagueGrid").transform;
			int shown = 0;
			// Places the active rows 50 apart, top to bottom, as a vertical layout would, which
			// puts the player's row at -50.
			foreach (Transform row in grid)
				if (row.gameObject.activeSelf)
					row.localPosition = new Vector3(0f, -50f * shown++, 0f);
			// Leaving the league tab and coming back shows the list again. The grid then moves up
			// by 50, which brings the player's row to the top.
			Click("LeaderboardTabGlobal");
			Click("LeaderboardTabLeague");
			Assert.Equal(50f, grid.localPosition.y);
		}

		// UIHonorItem.Refresh: a slot that showed a finished honor, reused for an unfinished one, drops
		// "COMPLETED" and shows the reward again.
		[Fact]
		public void ReusedHonorSlotDropsTheCompletedMark()
		{
			// On the first visit slot 1 shows COMPLETED. After mas's collected tier is set to 1,
			// the same slot is reused for the unfinished Climb the Ranks; it must drop the done
			// mark and show its x 20 reward.
			profile.honorItems["kills"] = 1000;
			profile.honorCollected["kills"] = 3;
			profile.honorItems["mas"] = 3;
			Click("HonorBtn");
			Assert.Equal("COMPLETED", Text("HonorDone1"));
			Click("CloseHonor");
			profile.honorCollected["mas"] = 1;
			Click("HonorBtn");
			Assert.Equal("Climb the Ranks", Text("HonorName1"));
			Assert.Null(Find<Text>("HonorDone1"));
			Assert.Equal("x 20", Text("HonorReward1"));
			Assert.Equal("COMPLETED", Text("HonorDone0"));
		}

		// The title data gains an honor between visits: the item hidden on the first shows it.
		[Fact]
		public void AnHonorAddedBetweenVisitsShowsInTheItemHiddenBefore()
		{
			// Kept so the honor can be restored after the first visit. Item 1, hidden on that
			// visit, must show it on the second.
			List<HonorItem> mas = TitleData.honor["mas"];
			TitleData.honor.Remove("mas");
			Click("HonorBtn");
			Assert.Null(Find<UIHonorItem>("HonorItem1"));
			Click("CloseHonor");
			TitleData.honor["mas"] = mas;
			Click("HonorBtn");
			Assert.Equal("Climb the Ranks", Text("HonorName1"));
		}

		// A pool of one item: the collectable honor takes it, and the one in progress is left out.
		[Fact]
		public void HonorsBeyondThePooledItemsAreLeftOut()
		{
			// Hiding items 1 and 2 leaves a pool of one item. The honor with a reward to collect
			// takes that item.
			Transform content = Find<Canvas>("Canvas").transform.Find("Honor/HonorContent");
			content.Find("HonorItem1").gameObject.SetActive(false);
			content.Find("HonorItem2").gameObject.SetActive(false);
			Click("HonorBtn");
			Assert.Equal("Destroyer", Text("HonorName0"));
			Assert.NotNull(Find<Button>("HonorCollect0"));
		}
	}
}
