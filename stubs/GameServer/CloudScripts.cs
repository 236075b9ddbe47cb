// Stand-in for the game's server, its cloud scripts (not the server): every function that the game
// calls through PlayFabClientAPI.ExecuteCloudScript, answered from the request, one player's record
// (Player.json beside this file, read anew at each registration and kept in memory) and the game's
// title data and catalog, with plain rules. Its clock is the host's: the time at registration, on
// by the engine's real time, so that waiting and pausing move it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PlayFab;
using UnityEngine;

namespace GameServer
{
	public static class CloudScripts
	{
		class Data
		{
			public MyProfile.Profile player;
			public Legion legion;
		}

		// The legion's stored chat (messages, join requests, matches, member movements), members and help requests.
		class Legion
		{
			public string id, name, country;
			public List<LeaderboardUser> members;
			public List<ChatFormat> chat;
			public List<HelpRequest> helpRequests;
		}

		class HelpRequest
		{
			public ChatFormat chat;
			public List<string> helpers;
		}

		// The record's vehicles are written as the plain vehicles that the server sends.
		class VehicleConverter : JsonConverter
		{
			public override bool CanConvert(Type type) { return type == typeof(ObscuredPlayerVehicle); }
			public override bool CanWrite { get { return false; } }
			public override object ReadJson(JsonReader reader, Type type, object existing, JsonSerializer serializer) { return new ObscuredPlayerVehicle(serializer.Deserialize<PlayerVehicle>(reader)); }
			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) { throw new NotSupportedException(); }
		}

		static readonly JsonSerializer serializer = JsonSerializer.Create(new JsonSerializerSettings { Converters = { new ObscuredJsonConverter(), new VehicleConverter() } });

		static MyProfile.Profile player;
		static Legion legion;
		static JObject title, catalog;
		static ServerTask task;
		static ulong loginTime;
		static float loginRealtime;

		static ulong Now
		{
			get { return loginTime + (ulong)((Time.realtimeSinceStartup - loginRealtime) * 1000f); }
		}

		public static void Register()
		{
			using (JsonReader reader = new JsonTextReader(new StreamReader(typeof(CloudScripts).Assembly.GetManifestResourceStream("Player.json"))))
			{
				Data data = serializer.Deserialize<Data>(reader);
				player = data.player;
				legion = data.legion;
			}
			title = JObject.Parse(Resources.Load<TextAsset>("TitleData").text);
			catalog = JObject.Parse(Resources.Load<TextAsset>("Catalog").text);
			player.money = (uint)title["startMoney"];
			player.diamond = (uint)title["startDiamond"];
			task = null;
			loginTime = (ulong)DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
			loginRealtime = Time.realtimeSinceStartup;

			Add("getPlayerInfo", p => Record());
			Add("getVehicleData", p => Vehicle(p, "vehicleId"));
			Add("metaTutorialStep", MetaTutorialStep);
			Add("startUpgrade", StartUpgrade);
			Add("deliverUpgrade", DeliverUpgrade);
			Add("enterMatch", EnterMatch);
			Add("taskCompleted", TaskCompleted);
			Add("equipItem", EquipItem);
			Add("matchOver", MatchOver);
			Add("collectHonorReward", CollectHonorReward);
			Add("getMyLeagueLeaderBoard", p => new MyLeagueLeaderBoard { myLeagueLeaderBoard = Top(p, u => u.leagueXP) });
			Add("getGlobalLeaderboard", p => new GlobalLeaderboard { globalLeaderboard = Top(p, u => u.xp) });
			Add("getWeeklyLeaderboard", p => new WeeklyLeaderBoard { weeklyLeaderboard = Top(p, u => u.xp) });
			Add("getLegionLeaderboard", p => new LegionLeaderBoard { legionLeaderboard = InLegion() ? new[] { new LeaderboardUser { id = legion.id, name = legion.name, country = legion.country, xp = (ulong)Players().Sum(u => (long)u.xp) } } : new LeaderboardUser[0] });
			Add("getLegionChat", p => InLegion(p) ? legion : new { success = false });
			Add("getLegionMembers", p => new { success = InLegion(p), members = InLegion(p) ? Players() : new LeaderboardUser[0] });
			Add("saveLegionChat", p => Change(p, () =>
			{
				legion.chat.Add(new ChatFormat { username = player.name, id = player.id, flag = player.country, msg = p["msg"], rank = (int)Utils.GetRank(player.xp) - 1, time = Now });
				return true;
			}));
			Add("acceptJoinRequest", p => Change(p, () => AnswerJoinRequest(p["playerId"], true)));
			Add("declineJoinRequest", p => Change(p, () => AnswerJoinRequest(p["playerId"], false)));
			Add("sendHelp", p => Change(p, () => SendHelp(p)));
			Add("deleteHelpRequest", p => Change(p, () => legion.helpRequests.RemoveAll(h => h.chat.id == p["playerId"] && h.chat.vehicleId == int.Parse(p["vehicleId"])) > 0));
			Add("saveLegionMatch", p => Change(p, () =>
			{
				ChatFormat match = JsonUtility.FromJson<ChatFormat>(p["match"]);
				legion.chat.RemoveAll(c => c.type == (int)ChatType.legionMatch && c.id == match.id);
				legion.chat.Add(match);
				return true;
			}));
			Add("deleteLegionMatch", p => Change(p, () => legion.chat.RemoveAll(c => c.type == (int)ChatType.legionMatch && c.id == p["roomId"]) > 0));
			Add("legionMatchHeartbeat", p => Change(p, () =>
			{
				ChatFormat match = legion.chat.Find(c => c.type == (int)ChatType.legionMatch && c.id == p["roomId"]);
				if (match != null)
					match.time = Now;
				return match != null;
			}));
		}

		static void Add(string function, Func<Dictionary<string, string>, object> handler)
		{
			PlayFabClientAPI.RegisterCloudScript(function, p => handler(p as Dictionary<string, string> ?? new Dictionary<string, string>()));
		}

		// The record as the client reads it: the profile, and beside it the honors, the techs' uses and the server's time.
		static JObject Record()
		{
			JObject record = JObject.FromObject(player, serializer);
			record["honorResponse"] = JObject.FromObject(Honors(), serializer);
			record["inventory"] = JArray.FromObject(player.techs.Select(t => new OpenMystery { itemId = "t" + t.Key, amount = t.Value }), serializer);
			record["time"] = Now;
			return record;
		}

		static GetHonorResponse Honors()
		{
			string[] keys = TitleData.honor.Keys.ToArray();
			ulong[] progress = new ulong[keys.Length];
			int[] collected = new int[keys.Length];
			for (int i = 0; i < keys.Length; i++)
			{
				player.honorItems.TryGetValue(keys[i], out progress[i]);
				player.honorCollected.TryGetValue(keys[i], out collected[i]);
			}
			return new GetHonorResponse { keys = keys, progress = progress, collected = collected };
		}

		static object Wallet()
		{
			return new { mn = player.money, dm = player.diamond, vp = player.vp };
		}

		// Vehicle ids come as "v" and three digits.
		static ObscuredPlayerVehicle Vehicle(Dictionary<string, string> p, string key)
		{
			return player.GetVehicleData(int.Parse(p[key].Substring(1)));
		}

		static object Upgrade(bool success, ObscuredPlayerVehicle vehicle)
		{
			return new { success, upgradeObject = vehicle, virtualCurrency = Wallet() };
		}

		// The upgrade's end: now, on by the title data's time of the level it leads to.
		static void BeginUpgrade(ObscuredPlayerVehicle vehicle, UpgradeType type)
		{
			vehicle.currentUpgrade = type;
			vehicle.upgradeTime = Now + (ulong)title["upgradeTime"][vehicle.GetUpgradeLevel(type) + 1] * 1000;
		}

		// The tutorial's purchase: the next step starts the vehicle's first upgrade, with no money, and gives a diamond.
		static object MetaTutorialStep(Dictionary<string, string> p)
		{
			ObscuredPlayerVehicle vehicle = Vehicle(p, "id");
			bool next = vehicle != null && vehicle.currentUpgrade == UpgradeType.none && int.Parse(p["step"]) == (int)player.tutorialStep + 1;
			if (next)
			{
				player.tutorialStep++;
				BeginUpgrade(vehicle, UpgradeType.firePower);
				player.diamond++;
			}
			return Upgrade(next, vehicle);
		}

		// Takes the catalog's price of the next level, when no upgrade runs and the money pays it.
		static object StartUpgrade(Dictionary<string, string> p)
		{
			ObscuredPlayerVehicle vehicle = Vehicle(p, "vehicleId");
			UpgradeType type = (UpgradeType)Enum.Parse(typeof(UpgradeType), p["type"]);
			int level = vehicle.GetUpgradeLevel(type) + 1;
			bool start = vehicle.currentUpgrade == UpgradeType.none && level <= Catalog.Instance.GetVehicleMaxLevelUpgrade((int)(uint)vehicle.id);
			uint price = start ? (uint)(int)Catalog.Instance.GetUpgradePrice(type, level).price : 0;
			if (start && price <= player.money)
			{
				player.money -= price;
				BeginUpgrade(vehicle, type);
				return Upgrade(true, vehicle);
			}
			return Upgrade(false, vehicle);
		}

		// Raises the level when the time is up; before, "force" takes the diamonds that the time left costs.
		static object DeliverUpgrade(Dictionary<string, string> p)
		{
			ObscuredPlayerVehicle vehicle = Vehicle(p, "vehicleId");
			long left = (long)((ulong)vehicle.upgradeTime - Now);
			uint price = left > 0 ? (uint)(int)Catalog.Instance.GetUpgradeDeliverPrice((ulong)left, vehicle.GetUpgradeLevel(vehicle.currentUpgrade) + 1).price : 0;
			bool deliver = vehicle.currentUpgrade != UpgradeType.none && (left <= 0 || p["force"] == true.ToString()) && price <= player.diamond;
			if (deliver)
			{
				player.diamond -= price;
				// The vehicle's level fields are named as the upgrade types.
				System.Reflection.FieldInfo level = typeof(ObscuredPlayerVehicle).GetField(vehicle.currentUpgrade.ToString());
				level.SetValue(vehicle, (ObscuredUInt)((uint)(ObscuredUInt)level.GetValue(vehicle) + 1));
				vehicle.currentUpgrade = UpgradeType.none;
				vehicle.upgradeTime = 0;
				if (player.tutorialStep == TutorialStep.buyUpgrade)
					player.tutorialStep = TutorialStep.buyDeliver;
			}
			return Upgrade(deliver, vehicle);
		}

		// Two of the title data's tasks, each with a target up to its own, for a tech, decal or pattern of the catalog.
		static object EnterMatch(Dictionary<string, string> p)
		{
			JToken[] tasks = title["tasks"].OrderBy(t => UnityEngine.Random.value).Take(2).ToArray();
			string[] rewards = catalog["techs"].Select(t => "t" + t["id"])
				.Concat(catalog["decals"].Select((d, i) => "d" + i))
				.Concat(catalog["patterns"].Select((d, i) => "p" + i)).ToArray();
			task = new ServerTask
			{
				type = tasks.Select(t => (string)t["type"]).ToArray(),
				target = tasks.Select(t => UnityEngine.Random.Range(1, (int)t["target"] + 1)).ToArray(),
				id = player.battles,
				reward = rewards[UnityEngine.Random.Range(0, rewards.Length)]
			};
			return new { success = true, virtualCurrency = Wallet(), time = Now, task };
		}

		// The match's task reward, once, added to the record: one more use of a tech, or a decal or pattern.
		static object TaskCompleted(Dictionary<string, string> p)
		{
			OpenMystery item = new OpenMystery();
			if (task == null || p["id"] != task.id.ToString())
				return item;
			item.itemId = task.reward;
			int id = int.Parse(task.reward.Substring(1));
			if (task.reward[0] == 't')
			{
				player.techs.TryGetValue(id, out item.amount);
				player.UpdateTechCount(id, ++item.amount, null);
			}
			else if (task.reward[0] == 'd')
				player.AddNewDecal(task.reward, 0);
			else
				player.AddNewPattern(task.reward, 0);
			task = null;
			return item;
		}

		// A tech goes to the slot of its category; a decal or pattern is worn.
		static object EquipItem(Dictionary<string, string> p)
		{
			int id = int.Parse(p["id"].Substring(1));
			if (p["id"][0] == 'd')
				player.activeDecal = id;
			else if (p["id"][0] == 'p')
				player.activePattern = id;
			else if (Enums.GetTechCategory((Tech)id) == TechCategory.offensive)
				player.activeOffensive = id;
			else
				player.activeDefensive = id;
			return new { success = true };
		}

		// Adds what the match's data says was earned: money, diamonds, xp by the title data's multipliers,
		// league xp by the result, a battle, and the honors' progress (kills, and the rank reached).
		static object MatchOver(Dictionary<string, string> p)
		{
			InGameData data = JsonUtility.FromJson<InGameData>(p["data"]);
			JToken multi = title["xpMulti"];
			long xp = (int)data.kill * (int)multi["kills"] + (int)data.dobleKill * (int)multi["dobleKill"] + (int)data.tripleKill * (int)multi["tripleKill"]
				+ (int)data.megaKill * (int)multi["megaKill"] + (int)data.payback * (int)multi["paybacks"] + (int)data.suicide * (int)multi["suicide"];
			player.money += (uint)(int)data.money;
			player.diamond += (uint)(int)data.diamond;
			player.xp = (ulong)Math.Max(0L, (long)player.xp + xp);
			player.leagueXP = (ulong)Math.Max(0L, (long)player.leagueXP + (int)title["matchLeagueXP"][(int)data.result]);
			player.division = title["division"].Count(d => (ulong)d <= player.leagueXP) - 1;
			player.battles++;
			ulong kills;
			player.honorItems.TryGetValue("kills", out kills);
			player.honorItems["kills"] = kills + (ulong)(int)data.kill;
			player.honorItems["mas"] = (ulong)(int)Utils.GetRank(player.xp);
			return Record();
		}

		// The tier's reward from the title data, when the progress reaches it.
		static object CollectHonorReward(Dictionary<string, string> p)
		{
			int tier;
			bool collect = player.HasHonorReward(p["key"], out tier) && tier.ToString() == p["id"];
			if (collect)
			{
				HonorItem reward = TitleData.honor[p["key"]][tier];
				player.money += (uint)reward.mn;
				player.diamond += (uint)reward.dm;
				player.honorCollected[p["key"]] = tier + 1;
			}
			return new { success = collect, virtualCurrency = Wallet(), honorChanged = collect, honorResponse = Honors() };
		}

		// The players that the record holds: the player, and the legion's members when in it.
		static LeaderboardUser[] Players()
		{
			LeaderboardUser me = new LeaderboardUser { id = player.id, name = player.name, country = player.country, xp = player.xp, leagueXP = player.leagueXP, division = player.division, alive = true };
			return InLegion() ? legion.members.Prepend(me).ToArray() : new[] { me };
		}

		static LeaderboardUser[] Top(Dictionary<string, string> p, Func<LeaderboardUser, ulong> score)
		{
			return Players().OrderByDescending(score).Take(int.Parse(p["results"])).ToArray();
		}

		static bool InLegion()
		{
			return legion != null && player.legionId == legion.id;
		}

		// The legion functions name the player's legion.
		static bool InLegion(Dictionary<string, string> p)
		{
			return InLegion() && p.ContainsKey("legionId") && p["legionId"] == legion.id;
		}

		static object Change(Dictionary<string, string> p, Func<bool> change)
		{
			return new { success = InLegion(p) && change() };
		}

		// A role that may answer join requests takes the stored request out; an accepted player becomes a member.
		static bool AnswerJoinRequest(string id, bool accept)
		{
			ChatFormat request = legion.chat.Find(c => c.type == (int)ChatType.joinRequest && c.id == id);
			if (request == null || (int)title["legionRoles"]["roles"][player.legionRole]["a"] == 0)
				return false;
			legion.chat.Remove(request);
			if (accept)
			{
				legion.members.Add(new LeaderboardUser { id = id, name = request.username, country = request.flag });
				legion.chat.Add(new ChatFormat { type = (int)ChatType.memberMovement, username = request.username, flag = request.flag, msg = "t", time = Now });
			}
			return true;
		}

		// One help from each other member; it takes the title data's time off the request's upgrade.
		static bool SendHelp(Dictionary<string, string> p)
		{
			HelpRequest help = legion.helpRequests.Find(h => h.chat.id == p["playerId"] && h.chat.vehicleId == int.Parse(p["vehicleId"]) && h.chat.upgrade == p["upgrade"]);
			if (help == null || help.chat.id == player.id || help.helpers.Contains(player.id))
				return false;
			help.helpers.Add(player.id);
			help.chat.time -= (ulong)title["helpRequestTimeGiven"];
			return true;
		}
	}
}
