/*
 * Hangar scene tests for the chat, legion actions and armory upgrades, driven through button names
 * with SceneTest's Click, Command and Text. OtherPlayer is a second chat client in the same
 * process: it connects, subscribes to one channel and collects what it receives, so a message can
 * be checked in both directions, but only after its client is serviced. Several tests depend on
 * the scene's starting data: the player's legion with join requests from Max and Lena, a help
 * request from Ann, stored legion chat and the profile's server timestamp. Because every test
 * builds a fresh instance, each begins from a newly loaded hangar.
 */
using System.Collections.Generic;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.Chat;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	public class HangarChatTests : SceneTest
	{
		// Another player's chat in the same process.
		class OtherPlayer : IChatClientListener
		{
			public readonly ChatClient client;
			/// <summary>
			/// Filled only while client.Service runs, in arrival order, each entry decoded from the
			/// JSON that Publish writes.
			/// </summary>
			public readonly List<ChatFormat> received = new List<ChatFormat>();

			public OtherPlayer(string name, string channel)
			{
				client = new ChatClient(this, ConnectionProtocol.Tcp);
				client.Connect("app", "1.0.1", new AuthenticationValues(name));
				// Service runs after Connect and again after Subscribe, so each request is
				// processed before the constructor returns and the client can publish or receive.
				client.Service();
				client.Subscribe(new[] { channel });
				client.Service();
			}

			/// <summary>
			/// The message body is the ChatFormat serialized by JsonUtility, the same form that
			/// OnGetMessages parses back.
			/// </summary>
			public void Publish(string channel, ChatFormat chat) { client.PublishMessage(channel, JsonUtility.ToJson(chat)); }

			public void OnGetMessages(string channelName, string[] senders, object[] messages)
			{
				foreach (object m in messages) received.Add(JsonUtility.FromJson<ChatFormat>(m.ToString()));
			}

			/// <summary>
			/// The remaining listener callbacks are not needed by these tests and do nothing.
			/// </summary>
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
			Load("hangar");
			// The profile is kept so tests can read and change it directly. Three steps let the
			// scene start up before any test acts.
			profile = MyProfile.Instance.profile;
			EngineHost.Step(3);
		}

		// The player leads a legion: its tab shows the legion's channel.
		OtherPlayer LegionTab()
		{
			Click("TabLegion");
			EngineHost.Step(3);
			// Ann subscribes only after the tab is shown and stepped, on the channel named by the
			// player's legion id.
			return new OtherPlayer("Ann", profile.legionId);
		}

		/// <summary>
		/// This is the profile's server timestamp, used as the time of the messages the tests post.
		/// </summary>
		static ulong Now { get { return MyProfile.Instance.playfabTimestamp; } }

		[Fact]
		public void GlobalMessagesGoBetweenTwoChats()
		{
			OtherPlayer ann = new OtherPlayer("Ann", "global");
			// Typing into ChatInput and clicking ChatSend publishes on the global channel. Ann's
			// Service call then delivers the message into her received list.
			Command("type", "ChatInput", "hello world");
			Click("ChatSend");
			ann.client.Service();
			// The message arrives URL-escaped, so the test unescapes it before comparing it with
			// the typed text.
			Assert.Equal("hello world", WWW.UnEscapeURL(ann.received[0].msg));
			Assert.Equal(profile.name, ann.received[0].username);

			// Ann sends hi+there. The hangar must show hi there, with the plus read as a space as
			// in URL decoding.
			ann.Publish("global", new ChatFormat { username = "Ann", msg = "hi+there", flag = "US", time = Now });
			EngineHost.Step();
			// The chat panel wraps the sender and the text in rich-text size and colour tags,
			// while the lobby line shows them plain.
			Assert.Contains("Ann:</b></size> \n<color=#f5e14c><size=16>hi there", Text("ChatText"));
			Assert.Equal("Ann: hi there", Text("LobbyGlobal"));
		}

		// The chat drops while its service is down, so the first reconnect fails: it tries again.
		[Fact]
		public void ChatReconnectsOnceItsServiceIsBack()
		{
			// While the static down flag is set the reconnect keeps failing. Within 3 s of
			// clearing it the chat can send again and its loading image is gone.
			ChatClient.down = true;
			UIChat.Instance.chatClient.Disconnect();
			EngineHost.Run(3f);
			Assert.False(UIChat.Instance.chatClient.CanChat);
			ChatClient.down = false;
			EngineHost.Run(3f);
			Assert.True(UIChat.Instance.chatClient.CanChat);
			Assert.Null(Find<Image>("ChatLoading"));
		}

		// The record's two join requests, answered through the game's server: the next load of the chat
		// shows the accepted member's arrival and neither request.
		[Fact]
		public void AnsweredJoinRequestsLeaveTheChatAndTheAcceptedMemberJoins()
		{
			OtherPlayer ann = LegionTab();
			Assert.Equal("Max asks to join the legion.", Text("JoinRequestText"));
			Click("AcceptJoin");
			// Accepting Max brings up Lena's request next. Cancelling it leaves no request shown,
			// only Max's arrival message.
			EngineHost.Step(3);
			Assert.Equal("Lena asks to join the legion.", Text("JoinRequestText"));
			Click("CancelJoin");
			EngineHost.Step(3);
			Assert.Null(Find<Text>("JoinRequestText"));
			Assert.Equal("Max joined the legion.", Text("MemberMovementText"));
			ann.client.Service();
			// Ann must receive a delete message aimed at the join request with that id.
			Assert.Contains(ann.received, c => c.type == (int)ChatType.delete && c.typeToDelete == (int)ChatType.joinRequest && c.id == "9D3C6F21");

			// Reloading the hangar shows the answers were kept outside the scene: neither request
			// comes back and Max's arrival stays.
			UnityEngine.SceneManagement.SceneManager.LoadScene("hangar");
			EngineHost.Step(3);
			LegionTab();
			Assert.Null(Find<Text>("JoinRequestText"));
			Assert.Equal("Max joined the legion.", Text("MemberMovementText"));
		}

		// Ann's stored request for an upgrade of hers takes one help from the player.
		[Fact]
		public void HelpIsCountedAndSentOnce()
		{
			OtherPlayer ann = LegionTab();
			// The help count starts at 0 of 4 and must read 1 of 4 after one SendHelp.
			Assert.Equal("0 / 4", Text("HelpCount"));

			Click("SendHelp");
			EngineHost.Step(3);
			Assert.Equal("1 / 4", Text("HelpCount"));
			Assert.Equal("You helped Ann.", Text("HelpRequestText"));
			// A second click on the same help request must not send again. Assert.Single requires
			// exactly one matching edit to reach Ann.
			UnityEngine.Object.FindObjectOfType<UIHelpRequest>().OnClick();
			EngineHost.Step(3);
			ann.client.Service();
			Assert.Single(ann.received, c => c.type == (int)ChatType.editHelpRequest && c.id == "8C1D55E0" && c.upgrade == "hull");
		}

		[Fact]
		public void ANameThatComesBackUnchangedPassesTheProfanityCheck()
		{
			bool ok = false;
			// The first callback sets ok when the name passes, and the second is left null. Three
			// steps let the coroutine finish.
			UIChat.Instance.StartCoroutine(UIChat.Instance.CheckIfProfanity(() => ok = true, null, "Tanker"));
			EngineHost.Step(3);
			Assert.True(ok);
		}

		[Fact]
		public void AnUpgradeStartsAndIsSpedUpAndOneTheMoneyCantPayOpensTheStore()
		{
			// Moving the tutorial on to buyDeliver keeps this purchase out of the tutorial reward
			// that the next test checks.
			profile.tutorialStep = TutorialStep.buyDeliver;
			Click("ArmoryBtn");
			Click("BuyUpgrade");
			Assert.Equal("500", Text("Money"));
			Assert.Equal("20", Text("AcceleratePrice"));

			Click("AccelerateUpgrade");
			// Speeding up costs 20 diamonds, taking the balance from 50 to 30, and it completes
			// the upgrade to level 2 at once.
			Assert.Equal("30", Text("Diamonds"));
			Assert.Equal("2", Text("UpgradeLevel"));
			Assert.NotNull(Find<UIUpgradeCompleteVfx>("UpgradeCompleteVfx"));
			Assert.Null(Find<Image>("WaitingOverlay"));
			Click("BuyUpgrade");
			// The next level costs 1,500 against the 500 left, so clicking BuyUpgrade opens the
			// store.
			Assert.Equal("1,500", Text("BuyPrice"));
			Assert.NotNull(Find<UIStore>("Store"));
		}

		[Fact]
		public void TheTutorialUpgradeGivesItsDiamond()
		{
			Click("ArmoryBtn");
			Click("BuyUpgrade");
			EngineHost.Step();
			Assert.Equal(TutorialStep.buyUpgrade, profile.tutorialStep);
			Assert.Equal("1 Diamond", Text("RewardText"));
			// At the tutorial step the same purchase gives 1 diamond, taking 50 to 51, and
			// advances the step to buyUpgrade.
			Assert.Equal("51", Text("Diamonds"));
		}

		// The timer follows the server's clock; once the time is up, Deliver shows and delivers.
		[Fact]
		public void TheUpgradeTimerCountsDownToDeliver()
		{
			Click("ArmoryBtn");
			Click("BuyUpgrade");
			// The timer starts at 9m 59s and two seconds of run time take it to 9m 57s. Sleeping
			// 600 s runs past the remaining time, and one step then lets DeliverUpgrade raise the
			// level to 2.
			Assert.Equal("9m 59s", Text("UpgradeTimer"));
			EngineHost.Run(2f);
			Assert.Equal("9m 57s", Text("UpgradeTimer"));
			EngineHost.Sleep(600f);
			EngineHost.Step();
			Click("DeliverUpgrade");
			Assert.Equal("2", Text("UpgradeLevel"));
		}

		// The help buttons show only while an upgrade runs; the upgrade is named in the chosen language.
		[Fact]
		public void TheArmorysHelpButtonsShowOnlyWhileAnUpgradeRuns()
		{
			LegionTab();
			profile.tutorialStep = TutorialStep.buyDeliver;
			Click("ArmoryBtn");
			// Click throws ArgumentException for a button that is not available, which is how
			// these asserts check that a button is hidden.
			Assert.Throws<System.ArgumentException>(() => Click("RequestHelp"));
			Click("BuyUpgrade");
			Click("RequestHelp");
			EngineHost.Step(3);
			Click("RequestHelpInfo");
			Assert.Equal("Each help from a legion member takes 60 seconds off the upgrade time.", Text("DynamicTextPopupText"));
			Click("AccelerateUpgrade");
			// Once the upgrade has been sped up to completion, the help info button must be gone.
			Assert.Throws<System.ArgumentException>(() => Click("RequestHelpInfo"));
			Click("CloseArmory");
			Click("LanguageBtn");
			Click("LanguageSpanish");
			Click("ArmoryBtn");
			// After Spanish is chosen, reopening the armory must show the upgrade's name in
			// Spanish.
			Assert.Equal("Potencia de fuego", Text("UpgradeName"));
		}

		// Back in a legion, the chat joins its channel and loads its stored chat.
		[Fact]
		public void AChangedLegionMovesTheChatToItsChannel()
		{
			string legionId = profile.legionId;
			// Both fields are set to the string null to mark no legion. After ReConnect and
			// opening the tab, the original legion id must come back along with its stored welcome
			// text.
			profile.legion = profile.legionId = "null";
			UIChat.Instance.ReConnect();
			EngineHost.Step(3);
			Click("TabLegion");
			EngineHost.Step(3);
			Assert.Equal(legionId, profile.legionId);
			Assert.Contains("Welcome to the Wolves!", Text("ChatText"));
			new OtherPlayer("Ann", legionId).Publish(legionId, new ChatFormat { username = "Ann", msg = "again", id = "ann" });
			EngineHost.Step();
			// A message Ann posts on the legion channel afterwards must land in the static legion
			// history.
			Assert.Contains(UIChat.legionHistory, c => c.msg == "again");
		}

		[Fact]
		public void ALegionMatchInviteJoinsTheCreatorsMatch()
		{
			// The invite is loaded directly with its creator, room, map, region, time and types.
			// Joining must set NetworkManager to follow AnnES in the eu region with a team
			// deathmatch.
			UIChat.Instance.LoadLegionMatchRequest("AnnES", "room7", "desert", CloudRegionCode.eu, Now, MapType.Normal, MatchType.teamDeathMatch);
			LegionTab();
			Click("JoinLegionMatch");
			Assert.Equal("AnnES", NetworkManager.leader);
			Assert.True(NetworkManager.isFollowing);
			Assert.Equal(CloudRegionCode.eu, NetworkManager.region);
			Assert.Equal(MatchType.teamDeathMatch, NetworkManager.matchType);
			Assert.NotNull(NetworkManager.Instance);
		}
	}
}
