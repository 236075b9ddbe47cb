using System;
using System.Collections.Generic;
using System.Globalization;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.Chat;
using PlayFab;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	public class HangarChatTests : SceneTest
	{
		static readonly string[] cloudScripts = { "acceptJoinRequest", "sendHelp", "startUpgrade", "deliverUpgrade", "metaTutorialStep" };

		// Another player's chat in the same process.
		class OtherPlayer : IChatClientListener
		{
			public readonly ChatClient client;
			public readonly List<ChatFormat> received = new List<ChatFormat>();

			public OtherPlayer(string name, string channel)
			{
				client = new ChatClient(this, ConnectionProtocol.Tcp);
				client.Connect("app", "1.0.1", new AuthenticationValues(name));
				client.Service();
				client.Subscribe(new[] { channel });
				client.Service();
			}

			public void Publish(string channel, ChatFormat chat) { client.PublishMessage(channel, JsonUtility.ToJson(chat)); }

			public void OnGetMessages(string channelName, string[] senders, object[] messages)
			{
				foreach (object m in messages) received.Add(JsonUtility.FromJson<ChatFormat>(m.ToString()));
			}

			public void DebugReturn(DebugLevel level, string message) {}
			public void OnDisconnected() {}
			public void OnConnected() {}
			public void OnChatStateChange(ChatState state) {}
			public void OnPrivateMessage(string sender, object message, string channelName) {}
			public void OnSubscribed(string[] channels, bool[] results) {}
			public void OnUnsubscribed(string[] channels) {}
			public void OnStatusUpdate(string user, int status, bool gotMessage, object message) {}
		}

		MyProfile.Profile profile;

		public HangarChatTests()
		{
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			UIChat.chatHistory.Clear();
			Load("hangar");
			profile = MyProfile.Instance.profile;
			EngineHost.Step(3);
		}

		public override void Dispose()
		{
			foreach (string name in cloudScripts)
				PlayFabClientAPI.RegisterCloudScript(name, null);
			base.Dispose();
		}

		static void Click(string name) { Example.Program.Command(new[] { "click", name }); }

		static string Text(string name) { return Find<Text>(name).text; }

		void JoinLegion()
		{
			profile.legion = "Wolves";
			profile.legionId = "L1";
			profile.legionRole = 1;
			UIChat.Instance.ReConnect();
			Click("TabLegion");
			EngineHost.Step(3);
		}

		static ulong Now { get { return MyProfile.Instance.playfabTimestamp; } }

		[Fact]
		public void GlobalMessagesGoBetweenTwoChats()
		{
			OtherPlayer ann = new OtherPlayer("Ann", "global");
			Example.Program.Command(new[] { "type", "ChatInput", "hello world" });
			Click("ChatSend");
			ann.client.Service();
			Assert.Equal("hello world", WWW.UnEscapeURL(ann.received[0].msg));
			Assert.Equal(profile.name, ann.received[0].username);

			ann.Publish("global", new ChatFormat { username = "Ann", msg = "hi+there", flag = "US", time = Now });
			EngineHost.Step();
			Assert.Contains("Ann:</b></size> \n<color=#f5e14c><size=16>hi there", Text("ChatText"));
			Assert.Equal("Ann: hi there", Text("LobbyGlobal"));
		}

		[Fact]
		public void AnAcceptedJoinRequestLeavesTheChatAndTheMemberJoins()
		{
			JoinLegion();
			OtherPlayer ann = new OtherPlayer("Ann", "L1");
			PlayFabClientAPI.RegisterCloudScript("acceptJoinRequest", p => new { success = true });
			ann.Publish("L1", new ChatFormat { type = (int)ChatType.joinRequest, username = "Ann", id = "ann" });
			EngineHost.Step();
			Assert.Equal("Ann asks to join the legion.", Text("JoinRequestText"));

			Click("AcceptJoin");
			EngineHost.Step(3);
			Assert.Null(Find<Text>("JoinRequestText"));
			Assert.Equal("Ann joined the legion.", Text("MemberMovementText"));
			ann.client.Service();
			Assert.Contains(ann.received, c => c.type == (int)ChatType.delete && c.typeToDelete == (int)ChatType.joinRequest && c.id == "ann");
		}

		[Fact]
		public void HelpIsCountedAndSentOnce()
		{
			JoinLegion();
			OtherPlayer ann = new OtherPlayer("Ann", "L1");
			int sent = 0;
			PlayFabClientAPI.RegisterCloudScript("sendHelp", p => { sent++; return new { success = true }; });
			ann.Publish("L1", new ChatFormat { type = (int)ChatType.helpRequest, username = "Ann", id = "ann", vehicleId = 1, upgrade = "hull", time = Now + 3600000 });
			EngineHost.Step();
			Assert.Equal("0 / 4", Text("HelpCount"));

			Click("SendHelp");
			EngineHost.Step(3);
			Assert.Equal("1 / 4", Text("HelpCount"));
			Assert.Equal("You helped Ann.", Text("HelpRequestText"));
			UnityEngine.Object.FindObjectOfType<UIHelpRequest>().OnClick();
			Assert.Equal(1, sent);
		}

		[Fact]
		public void ANameThatComesBackUnchangedPassesTheProfanityCheck()
		{
			bool ok = false;
			UIChat.Instance.StartCoroutine(UIChat.Instance.CheckIfProfanity(() => ok = true, null, "Tanker"));
			EngineHost.Step(3);
			Assert.True(ok);
		}

		[Fact]
		public void AnUpgradeStartsAndIsSpedUp()
		{
			profile.tutorialStep = TutorialStep.buyDeliver;
			uint id = profile.activeVehicle;
			PlayFabClientAPI.RegisterCloudScript("startUpgrade", p => new
			{
				success = true,
				upgradeObject = new PlayerVehicle { id = id, currentUpgrade = UpgradeType.firePower, upgradeTime = Now + 600000 },
				virtualCurrency = new { mn = 500, dm = 50 }
			});
			Click("ArmoryBtn");
			Click("BuyUpgrade");
			Assert.Equal("500", Text("Money"));
			Assert.Equal("20", Text("AcceleratePrice"));

			Dictionary<string, string> asked = null;
			PlayFabClientAPI.RegisterCloudScript("deliverUpgrade", p =>
			{
				asked = (Dictionary<string, string>)p;
				return new { success = true, upgradeObject = new PlayerVehicle { id = id, firePower = 1 }, virtualCurrency = new { mn = 500, dm = 30 } };
			});
			Click("AccelerateUpgrade");
			Assert.Equal("True", asked["force"]);
			Assert.Equal("30", Text("Diamonds"));
			Assert.Equal("2", Text("UpgradeLevel"));
			Assert.NotNull(Find<UIUpgradeCompleteVfx>("UpgradeCompleteVfx"));
			Assert.Null(Find<Image>("WaitingOverlay"));
		}

		[Fact]
		public void TheTutorialUpgradeGivesItsDiamond()
		{
			uint id = profile.activeVehicle;
			PlayFabClientAPI.RegisterCloudScript("metaTutorialStep", p => new
			{
				success = true,
				upgradeObject = new PlayerVehicle { id = id, currentUpgrade = UpgradeType.firePower, upgradeTime = Now + 60000 },
				virtualCurrency = new { dm = 51 }
			});
			Click("ArmoryBtn");
			Click("BuyUpgrade");
			EngineHost.Step();
			Assert.Equal(TutorialStep.buyUpgrade, profile.tutorialStep);
			Assert.Equal("1 Diamond", Text("RewardText"));
			Assert.Equal("51", Text("Diamonds"));
		}
	}
}
