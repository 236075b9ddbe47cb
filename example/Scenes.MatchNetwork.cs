// The match's connection, match flow and the HUD that the flow drives: the network prefabs and
// the scene objects of a match and of quick match.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
	public static partial class Scenes
	{
		/// <summary>
		/// Each prefab is a PhotonView plus its one script, made and registered through NetPrefab
		/// under the name given.
		/// </summary>
		static partial void NetworkPrefabs()
		{
			NetPrefab("NetworkRoomManager", typeof(NetworkRoomManager));
			NetPrefab("DominationManager", typeof(DominationManager));
			NetPrefab("WinnerVehicle", typeof(MatchEndedPlayer));
		}

		static partial void QuickMatchParts()
		{
			// Quick match needs only its manager at the scene root.
			Object("QuickMatchManager", null, typeof(QuickMatchManager));
		}

		/// <summary>
		/// Builds in this order: the network manager, the map (ground, domination points, spawns),
		/// the scene services, then the HUD. The domination points come first because MapSettings
		/// and the HUD's flags both take their count from points.
		/// </summary>
		static partial void MatchNetwork(string map, Transform world, Transform hud)
		{
			Object("NetworkManager", null, typeof(NetworkManager), typeof(InRoomTime));

			// A 200 x 1 x 200 box centred at y = -0.5 puts its top face at y = 0, where the spawns
			// and points stand, over x and z from -100 to 100.
			GameObject ground = Object("Ground", world, typeof(BoxCollider));
			ground.layer = VehFloor;
			ground.tag = "floor";
			ground.transform.position = new Vector3(0f, -0.5f, 0f);
			ground.GetComponent<BoxCollider>().size = new Vector3(200f, 1f, 200f);

			var points = new DominationPoint[3];
			for (int i = 0; i < points.Length; i++)
			{
				GameObject point = Object("DominationPoint" + i, world, typeof(BoxCollider), typeof(DominationPoint));
				// The points stand at x = -30, 0 and 30 on z = 0. Each is a 10 x 4 x 10 trigger on
				// the Zones layer.
				point.transform.position = new Vector3(-30f + 30f * i, 0f, 0f);
				point.layer = Zones;
				point.GetComponent<BoxCollider>().isTrigger = true;
				point.GetComponent<BoxCollider>().size = new Vector3(10f, 4f, 10f);
				points[i] = point.GetComponent<DominationPoint>();
			}
			MapSettings settings = Object("MapSettings", world, typeof(MapSettings)).GetComponent<MapSettings>();
			// Tanks get 8 spots on radius 40, boats 4 on radius 70, helicopters 4 on radius 30 at
			// height 5, and barrels 6 on radius 20. At 70 the boat spots fall in the sea bands
			// that VehMapParts lays from 55 to 90 out from the centre.
			settings.tankSpawn = NetCircle(8, 40f, 0f);
			settings.boatSpawn = NetCircle(4, 70f, 0f);
			settings.heliSpawn = NetCircle(4, 30f, 5f);
			settings.barrelSpawn = NetCircle(6, 20f, 0f);
			settings.barrelAmount = 3;
			settings.dominationPoints = points;

			GameObject airStrike = Object("AirStrikeCamera", world, typeof(Camera), typeof(AirStrikeCamera));
			// The air strike camera starts disabled, so it does not render until switched on. Its
			// script is given the Camera on the same object.
			airStrike.GetComponent<Camera>().enabled = false;
			airStrike.GetComponent<AirStrikeCamera>().cam = airStrike.GetComponent<Camera>();

			// Two tracks, in the order battle then end.
			Object("Music", null, typeof(MusicScript)).GetComponent<MusicScript>().Set("tracks", new[] { AudioClip.Create("battle"), AudioClip.Create("end") });

			// MatchVehicles later looks this manager up with FindObjectOfType to add the paints,
			// so it must exist in the scene before that runs.
			Object("UISpriteManager", null, typeof(UISpriteManager)).GetComponent<UISpriteManager>().sprites
				= new UISpriteManager.UISprites { ranks = Sprites("rank", 10), divisions = Sprites("division", 10) };

			// The HUD.
			CanvasScript canvas = hud.gameObject.AddComponent<CanvasScript>();
			Counter<CashCounter>("Cash", hud);
			Counter<XPCounter>("XP", hud);

			// Ten life bars are built hidden and handed to GamePool. Each bar's fill, flag and
			// name label are set through chained Set calls.
			var bars = new LifeBar[10];
			for (int i = 0; i < bars.Length; i++)
			{
				GameObject bar = NetObject("LifeBar" + i, hud, typeof(LifeBar));
				bars[i] = bar.GetComponent<LifeBar>().Set("fill", Img("LifeBarFill" + i, bar.transform))
					.Set("flag", Img("LifeBarFlag" + i, bar.transform)).Set("playerName", Label("LifeBarName" + i, bar.transform));
				bar.SetActive(false);
			}
			Object("GamePool", null, typeof(GamePool)).GetComponent<GamePool>().lifeBars = bars;

			// The top bar is built before the leaderboard, because the leaderboard's close button
			// calls topBar.Hide.
			TopBar topBar = NetTopBar(hud);

			GameObject flags = NetObject("DominationFlags", hud, typeof(DominationFlags));
			Image barBackground = Img("DominationBar", hud);
			flags.GetComponent<DominationFlags>().Set("barBackGround", barBackground).Set("barFill", Img("DominationBarFill", barBackground.transform));
			// One flag is made per domination point, so the flags follow points.Length.
			for (int i = 0; i < points.Length; i++)
				Img("FlagFill" + i, NetObject("Flag" + i, flags.transform).transform);

			GameObject leaderboard = NetObject("Leaderboard", hud, typeof(GameLeaderboard));
			var rows = new Text[8];
			for (int i = 0; i < rows.Length; i++) rows[i] = Label("LeaderboardRow" + i, leaderboard.transform);
			leaderboard.GetComponent<GameLeaderboard>().Set("rows", rows);
			Button("LeaderboardClose", leaderboard.transform, "CLOSE", topBar.Hide);
			// The skip button starts hidden. Its click goes to HurryButton.OnClickHurry, and
			// CanvasScript gets its object so it can show it.
			Button hurry = Button("HurryButton", leaderboard.transform, "SKIP");
			hurry.gameObject.AddComponent<HurryButton>();
			hurry.onClick.AddListener(hurry.GetComponent<HurryButton>().OnClickHurry);
			hurry.gameObject.SetActive(false);

			// The match-over and tap-to-fire screens start hidden. CanvasScript holds both so it
			// can bring them up.
			GameObject matchOver = NetObject("MatchOver", hud, typeof(MatchOverScreen));
			Label("MatchOverText", matchOver.transform, "MATCH OVER");
			matchOver.SetActive(false);
			GameObject tapOnScreen = NetObject("TapOnScreen", hud);
			Label("TapOnScreenText", tapOnScreen.transform, "TAP TO FIRE");
			tapOnScreen.SetActive(false);
			canvas.matchOverScreen = matchOver.GetComponent<MatchOverScreen>();
			canvas.hurryButton = hurry.gameObject;
			canvas.tapOnScreen = tapOnScreen;

			GameOverScript gameOver = NetObject("GameOver", hud, typeof(GameOverScript)).GetComponent<GameOverScript>();
			// The screen is a child of the GameOver object, and the killer and result labels are
			// children of that screen. It is hidden only after all of them are built.
			gameOver.gameOverScreen = NetObject("GameOverScreen", gameOver.transform);
			Label("GameOverTitle", gameOver.gameOverScreen.transform, "DESTROYED BY");
			gameOver.killerName = Label("GameOverKiller", gameOver.gameOverScreen.transform);
			gameOver.result = Label("GameOverResult", gameOver.gameOverScreen.transform);
			gameOver.gameOverScreen.SetActive(false);
			NetObject("KillMessage", hud, typeof(KillMessage));
			GameObject powerUps = NetObject("PowerUps", hud, typeof(PowerUpUI));
			powerUps.GetComponent<PowerUpUI>().Set("powerUps", Label("PowerUpList", powerUps.transform)).Set("message", Label("PowerUpMessage", powerUps.transform));
			GameObject feed = NetObject("MatchFeed", hud, typeof(MatchNotification));
			// The match feed has four lines.
			var lines = new Text[4];
			for (int i = 0; i < lines.Length; i++) lines[i] = Label("FeedLine" + i, feed.transform);
			feed.GetComponent<MatchNotification>().Set("lines", lines);

			NetResultScreen(hud);
		}

		static TopBar NetTopBar(Transform hud)
		{
			// TopBar is fetched first because the control-mode button's handler,
			// topBar.SwitchControlMode, needs the instance.
			GameObject go = NetObject("TopBar", hud, typeof(TopBar), typeof(BossLifeBar));
			TopBar topBar = go.GetComponent<TopBar>();
			GameObject menu = NetObject("Menu", go.transform);
			Label("LeaveQuestion", menu.transform, "Leave the match?");
			GameObject countDown = NetObject("CountDown", go.transform, typeof(MatchEndCountDown));
			countDown.GetComponent<MatchEndCountDown>().Set("count", Label("CountDownText", countDown.transform));
			// The countdown starts hidden.
			countDown.SetActive(false);
			Button controlMode = Button("ControlModeButton", go.transform, null, topBar.SwitchControlMode);
			Text title = Label("MatchTypeTitle", go.transform);
			// The title label gets a GlitchText, and that component, not the Text, becomes
			// matchTypeTitle.
			title.gameObject.AddComponent<GlitchText>();
			topBar.Set("leaderBtn", Button("LeaderboardButton", go.transform, "RANKING", () => topBar.Show()))
				.Set("quality", Img("Connection", go.transform))
				.Set("menu", menu)
				.Set("yesBtn", Button("LeaveYes", menu.transform, "YES"))
				.Set("noBtn", Button("LeaveNo", menu.transform, "NO"))
				.Set("homeBtn", Button("HomeButton", go.transform, "MENU"))
				.Set("matchEndCountDown", countDown.GetComponent<MatchEndCountDown>())
				.Set("controlModeText", Label("ControlModeText", controlMode.transform));
			topBar.matchTimer = Label("MatchTimer", go.transform);
			topBar.matchTypeTitle = title.GetComponent<GlitchText>();
			topBar.matchTypeDesc = Label("MatchTypeDesc", go.transform);
			// The leave menu is hidden last, after its question and its YES and NO buttons exist.
			menu.SetActive(false);
			return topBar;
		}

		static void NetResultScreen(Transform hud)
		{
			GameObject go = NetObject("ResultScreen", hud, typeof(ResultScreen));
			ResultScreen screen = go.GetComponent<ResultScreen>();

			GameObject title = NetObject("ResultTitleBox", go.transform);
			var rows = new ResultScreenRow[5];
			// One row per ResultRowType value from 0 to 4, named after that value, so the enum
			// must have values 0 through 4.
			for (int i = 0; i < rows.Length; i++)
			{
				var type = (ResultRowType)i;
				GameObject row = NetObject("ResultRow_" + type, go.transform, typeof(ResultScreenRow));
				rows[i] = row.GetComponent<ResultScreenRow>();
				rows[i].type = type;
				rows[i].resultRaw = Label("ResultRaw_" + type, row.transform);
				rows[i].resultXp = Label("ResultXp_" + type, row.transform);
			}

			// The five reward items are handed to rewardsGrid in the order money, diamonds, fuel,
			// league, level.
			GameObject rewardPanel = NetObject("RewardPanel", go.transform);
			GameObject money = NetObject("RewardMoneyItem", rewardPanel.transform);
			GameObject diamonds = NetObject("RewardDiamondsItem", rewardPanel.transform);
			GameObject fuel = NetObject("RewardFuelItem", rewardPanel.transform);
			GameObject league = NetObject("RewardLeagueItem", rewardPanel.transform);
			GameObject level = NetObject("RewardLevelItem", rewardPanel.transform);
			// The division medal sits under the league item and the rank icon under the level
			// item. Each gets its image and labels set.
			GameObject medal = NetObject("DivisionMedal", league.transform, typeof(UIMedalItem));
			medal.GetComponent<UIMedalItem>().Set("medal", Img("DivisionMedalImage", medal.transform))
				.Set("title", Label("DivisionMedalTitle", medal.transform)).Set("description", Label("DivisionName", medal.transform));
			GameObject rank = NetObject("RankIcon", level.transform, typeof(UIRankIcon));
			rank.GetComponent<UIRankIcon>().Set("icon", Img("RankIconImage", rank.transform))
				.Set("rankText", Label("RankNumber", rank.transform)).Set("xpText", Label("RankXp", rank.transform));

			// The VIP offer is kept apart from the button panel, and its GET VIP button lives
			// inside it.
			GameObject vip = NetObject("VipOffer", go.transform);
			GameObject buttons = NetObject("ResultButtons", go.transform);
			Button("ResultContinue", buttons.transform, "CONTINUE", screen.OnClickContinue);
			Button("ResultShare", buttons.transform, "SHARE", screen.OnClickShare);
			Button("ResultVip", vip.transform, "GET VIP", screen.OnClickVIP);

			screen.Set("rightGridRows", rows).Set("rewardsGrid", new[] { money, diamonds, fuel, league, level })
				.Set("vipGos", new[] { vip }).Set("title", title).Set("rewardPanel", rewardPanel).Set("buttonPanel", buttons)
				.Set("rewardDiamonds", Label("RewardDiamonds", diamonds.transform)).Set("rewardMoney", Label("RewardMoney", money.transform))
				.Set("rewardFuel", Label("RewardFuel", fuel.transform)).Set("rewardDivision", Label("RewardDivision", league.transform))
				.Set("divisionIcon", medal.GetComponent<UIMedalItem>()).Set("myLeagueBar", Img("LeagueBar", league.transform))
				.Set("myLevelBar", Img("LevelBar", level.transform)).Set("rankIcon", rank.GetComponent<UIRankIcon>())
				.Set("rewardMoneyVip", Label("VipMoney", vip.transform)).Set("rewardDiamondsVip", Label("VipDiamonds", vip.transform))
				.Set("resultTitle", Label("ResultTitle", title.transform)).Set("leagueTitle", Label("LeagueTitle", league.transform));
		}

		static void NetPrefab(string name, Type script)
		{
			// A PhotonView plus the given script, made an asset and registered under the same
			// name.
			Resources.Register(name, EngineHost.MakeAsset(Object(name, null, typeof(PhotonView), script)));
		}

		// Points evenly on a circle round the map's centre, at a height.
		static Vector3[] NetCircle(int count, float radius, float height)
		{
			var points = new Vector3[count];
			for (int i = 0; i < count; i++)
			{
				float a = i * (float)Math.PI * 2f / count;
				points[i] = new Vector3(Mathf.Cos(a) * radius, height, Mathf.Sin(a) * radius);
			}
			return points;
		}

		static GameObject NetObject(string name, Transform parent, params Type[] components)
		{
			// RectTransform is placed first and the given components are copied after it from
			// index 1. Every HUD object is therefore a UI object, and an empty list gives just a
			// RectTransform.
			var types = new Type[components.Length + 1];
			types[0] = typeof(RectTransform);
			components.CopyTo(types, 1);
			return Object(name, parent, types);
		}
	}
}
