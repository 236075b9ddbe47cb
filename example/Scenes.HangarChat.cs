// The hangar's chat and armory, with what they call: the legion's server side, the chat pools,
// the popups, the store, the top bar's wallet, the alerts, the waiting overlay and the tutorial's
// reward popup.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
	public static partial class Scenes
	{
		/// <summary>
		/// Runs only after HangarScreens: it finds UIManager, SoundManager, TopBar, BottomBar and
		/// HonorPopup by name, and Find returns null if any of them is missing.
		/// </summary>
		static partial void HangarChatArmory(Transform canvas)
		{
			Transform managers = canvas.Find("UIManager");
			// Adds the member colours to the cols object that UIManagers created.
			managers.GetComponent<UIColorManager>().cols.memberJoin = Color.green;
			managers.GetComponent<UIColorManager>().cols.memberLeave = Color.red;
			SoundManager sound = GameObject.Find("SoundManager").GetComponent<SoundManager>();
			// Set replaces the whole sounds array, so the click entry is read back with GetInfo
			// and kept first, ahead of the two new sounds.
			sound.Set("sounds", new[] { sound.GetInfo(SoundName.button_click), Sound(SoundName.newMessage), Sound(SoundName.armory_upgrade) });
			Object("LegionManager", null, typeof(LegionManager));
			Object("NotificationMgr", null, typeof(NotificationMgr));

			// The waiting overlay is a plain image that starts hidden; it is handed to UIManager
			// together with the store screen.
			GameObject overlay = Img("WaitingOverlay", canvas).gameObject;
			overlay.SetActive(false);
			// The store is the only entry in UIManager's screens.
			managers.GetComponent<UIManager>().Set("screens", new[] { Store(canvas) }).Set("waitingOverlay", overlay);
			// Order of the popups: the dynamic text popup (empty text), the wait-for-upgrade
			// popup, and then the honor popup built in HangarScreens.
			GameObject[] popups = { Popup(canvas, "DynamicTextPopup", ""), Popup(canvas, "WaitForUpgradePopup", "Wait for the running upgrade."), canvas.Find("HonorPopup").gameObject };
			Object("PopupManager", canvas, typeof(UIPopupManager)).GetComponent<UIPopupManager>().Set("popups", popups);

			Transform topBar = canvas.Find("TopBar");
			// The wallet's money and diamond labels sit on the top bar.
			UITopBar wallet = Object("Wallet", topBar, typeof(RectTransform), typeof(UITopBar)).GetComponent<UITopBar>();
			wallet.Set("money", Label("Money", wallet.transform)).Set("diamond", Label("Diamonds", wallet.transform));
			GameObject lobby = Object("Lobby", canvas, typeof(RectTransform), typeof(UILobby));
			lobby.GetComponent<UILobby>().Set("lastGlobal", Label("LobbyGlobal", lobby.transform)).Set("lastLegion", Label("LobbyLegion", lobby.transform));

			Transform bottomBar = canvas.Find("BottomBar");
			// The armory button goes on the bottom bar and its listener captures the armory object
			// built on the next line. Armory(canvas) returns the screen already hidden.
			Button armoryBtn = Button("ArmoryBtn", bottomBar);
			GameObject armory = Armory(canvas);
			armoryBtn.onClick.AddListener(() => armory.SetActive(true));
			// The armory alert is a hidden image on the armory button itself.
			UIAlertBox armoryAlert = Alert("ArmoryAlert", armoryBtn.transform);
			// The category value is used as named in the AlertCatergory enum.
			armoryAlert.category = AlertCatergory.mainmenu_armory;
			// The alert manager receives only the armory alert; the chat's alerts are passed to
			// the chat instead.
			Object("AlertManager", canvas, typeof(UIAlertManager)).GetComponent<UIAlertManager>().Set("alerts", new[] { armoryAlert });
			// The ChatAlert sits on the bottom bar and becomes the second entry in the chat's
			// legionAlerts.
			Chat(canvas, Alert("ChatAlert", bottomBar));

			// The reward popup starts hidden and gets one icon per RewardType name, in declared
			// order.
			GameObject reward = Object("RewardPopup", canvas, typeof(RectTransform), typeof(UIRewardPopup));
			reward.SetActive(false);
			UIRewardPopup rewardPopup = reward.GetComponent<UIRewardPopup>();
			rewardPopup.Set("icon", Img("RewardIcon", reward.transform)).Set("text", Label("RewardText", reward.transform))
				.Set("icons", Array.ConvertAll(Enum.GetNames(typeof(RewardType)), Sprite.Create));
			// The Continue button calls ShowNext on the reward popup.
			Button("RewardContinue", reward.transform).onClick.AddListener(rewardPopup.ShowNext);
			// The tutorial manager is given the popup's GameObject, not its UIRewardPopup
			// component.
			Object("UITutorialManager", canvas, typeof(UITutorialManager)).GetComponent<UITutorialManager>().Set("rewardPopup", reward);
		}

		static SoundInfo Sound(SoundName name)
		{
			// The clip is named after the enum value; for example, SoundName.newMessage makes a
			// clip named "newMessage".
			return new SoundInfo { name = name, clip = AudioClip.Create(name.ToString()) };
		}

		static UIAlertBox Alert(string name, Transform parent)
		{
			// The alert is an image that starts hidden, with UIAlertBox added to that same object.
			GameObject go = Img(name, parent).gameObject;
			go.SetActive(false);
			return go.AddComponent<UIAlertBox>();
		}

		static GameObject Popup(Transform canvas, string name, string text)
		{
			// Each popup starts hidden and has a text label plus a close button named "Close"
			// followed by the popup's name.
			GameObject go = Object(name, canvas, typeof(RectTransform));
			go.SetActive(false);
			Label(name + "Text", go.transform, text);
			Closes(go.transform, "Close" + name, go);
			return go;
		}

		static GameObject Store(Transform canvas)
		{
			GameObject go = Object("Store", canvas, typeof(RectTransform), typeof(UIStore));
			go.SetActive(false);
			UIStore store = go.GetComponent<UIStore>();
			GameObject tabs = Object("StoreTabs", go.transform, typeof(RectTransform));
			string[] names = { "VIP", "Diamonds", "Money" };
			GameObject[] screens = new GameObject[names.Length];
			for (int i = 0; i < names.Length; i++)
			{
				// Each lambda captures its own copy n. Index 0 shows VIP, 1 shows Diamonds and 2
				// shows Money, the same order as the screens array.
				int n = i;
				Button("StoreTab" + names[i], tabs.transform).onClick.AddListener(() => store.ShowScreen(n));
				screens[i] = Object(names[i] + "Store", go.transform, typeof(RectTransform));
				Label(names[i] + "StoreTitle", screens[i].transform, names[i]);
			}
			store.Set("screens", screens).Set("tabs", tabs);
			Closes(go.transform, "CloseStore", go);
			return go;
		}

		// Tabs for the global and the legion channel; the legion tab and the bottom bar carry the alerts.
		static void Chat(Transform canvas, UIAlertBox bottomAlert)
		{
			GameObject go = Object("Chat", canvas, typeof(RectTransform), typeof(UIChat));
			Transform t = go.transform;
			UIChat chat = go.GetComponent<UIChat>();
			GameObject tabs = Object("ChatTabs", t, typeof(RectTransform));
			// The channel enum is cast to int to select the screen index; the screens array below
			// is ordered global first, then legion.
			Button("TabGlobal", tabs.transform).onClick.AddListener(() => chat.ShowScreen((int)ChatChannel.global));
			Button tabLegion = Button("TabLegion", tabs.transform);
			tabLegion.onClick.AddListener(() => chat.ShowScreen((int)ChatChannel.legion));
			GameObject global = Object("GlobalScreen", t, typeof(RectTransform));
			GameObject legion = Object("LegionScreen", t, typeof(RectTransform));
			// Only the legion screen starts hidden, which matches the defaultChannel of global set
			// below.
			legion.SetActive(false);
			UILegionBenefits benefits = Object("LegionBenefits", legion.transform, typeof(RectTransform), typeof(UILegionBenefits)).GetComponent<UILegionBenefits>();
			benefits.Set("text", Label("LegionBenefitsText", benefits.transform));
			chat.globalChatGrid = Object("GlobalGrid", global.transform, typeof(RectTransform), typeof(UIChatGrid)).transform;
			chat.legionChatGrid = Object("LegionGrid", legion.transform, typeof(RectTransform), typeof(UIChatGrid)).transform;
			// A single InputField serves both channels; it carries UIChatInputMobile as well.
			chat.inputField = Object("ChatInput", t, typeof(RectTransform), typeof(InputField), typeof(UIChatInputMobile)).GetComponent<InputField>();
			// The send button passes the chat's own input field to SendMessage.
			Button("ChatSend", t).onClick.AddListener(() => chat.SendMessage(chat.inputField));
			chat.loadingIcon = Img("ChatLoading", t).gameObject;
			chat.defaultChannel = ChatChannel.global;
			// The tabs object is given as both "buttons" and "tabs". legionAlerts holds the alert
			// on the legion tab and the alert on the bottom bar.
			chat.Set("buttons", tabs).Set("rewardInfo", benefits).Set("legionAlerts", new[] { Alert("LegionAlert", tabLegion.transform), bottomAlert })
				.Set("screens", new[] { global, legion }).Set("tabs", tabs);

			// The pool holds prefabs for every chat item. memberMovement is a bare ChatText with
			// no UIChatItems, and the three special items each carry their own buttons.
			Object("ChatPool", null, typeof(ChatPool)).GetComponent<ChatPool>()
				.Set("myChat", ChatLine("MyChat")).Set("normalChat", ChatLine("Chat")).Set("memberMovement", EngineHost.MakeAsset(ChatText("MemberMovement")))
				.Set("joinRequest", JoinRequest()).Set("legionMatch", LegionMatch()).Set("helpRequest", HelpRequest());
		}

		// A chat item (prefab) whose first Text is its message.
		static GameObject ChatText(string name)
		{
			// Returns without calling MakeAsset, so each caller can add its own components and
			// children before making the prefab.
			GameObject go = Object(name, null, typeof(RectTransform), typeof(UIAutoSizeChat));
			go.GetComponent<UIAutoSizeChat>().text = Label(name + "Text", go.transform);
			go.GetComponent<UIAutoSizeChat>().Set("background", Img(name + "Bg", go.transform));
			return go;
		}

		static GameObject ChatLine(string name)
		{
			GameObject go = ChatText(name);
			go.AddComponent<UIChatElementButton>();
			// Flag, rank and time are added as extra children next to the text and background that
			// ChatText made.
			go.AddComponent<UIChatItems>().Set("flag", Img(name + "Flag", go.transform)).Set("rank", Img(name + "Rank", go.transform)).Set("time", Label(name + "Time", go.transform));
			return EngineHost.MakeAsset(go);
		}

		static GameObject JoinRequest()
		{
			GameObject go = ChatText("JoinRequest");
			UIJoinRequestButton request = go.AddComponent<UIJoinRequestButton>();
			Button accept = Button("AcceptJoin", go.transform), cancel = Button("CancelJoin", go.transform);
			// These listeners are added with a target and a method name, unlike the lambda
			// listeners used elsewhere in the scene.
			accept.onClick.AddPersistentListener(request, "AcceptRequest");
			cancel.onClick.AddPersistentListener(request, "CancelRequest");
			request.Set("buttons", new[] { accept.gameObject, cancel.gameObject });
			return EngineHost.MakeAsset(go);
		}

		static GameObject LegionMatch()
		{
			GameObject go = ChatText("LegionMatch");
			UILegionMatchButton match = go.AddComponent<UILegionMatchButton>();
			Button join = Button("JoinLegionMatch", go.transform);
			join.onClick.AddPersistentListener(match, "Join");
			match.Set("button", join.gameObject);
			return EngineHost.MakeAsset(go);
		}

		static GameObject HelpRequest()
		{
			GameObject go = ChatText("HelpRequest");
			UIHelpRequest help = go.AddComponent<UIHelpRequest>();
			Button send = Button("SendHelp", go.transform), info = Button("HelpRequestInfo", go.transform);
			send.onClick.AddPersistentListener(help, "OnClick");
			info.onClick.AddPersistentListener(help, "OnClickInfo");
			// The help item's text is the label that ChatText already made, read back from
			// UIAutoSizeChat, so no second label is created.
			help.Set("button", send.gameObject).Set("infoButton", info.gameObject).Set("text", go.GetComponent<UIAutoSizeChat>().text)
				.Set("currentHelpReceived", Label("HelpCount", go.transform));
			return EngineHost.MakeAsset(go);
		}

		// The stats, the upgrade tabs, the strength and the action buttons.
		static GameObject Armory(Transform canvas)
		{
			// The armory stays active while its parts are built and wired, and is hidden only at
			// the end.
			GameObject go = Object("Armory", canvas, typeof(RectTransform), typeof(UIArmory));
			Transform t = go.transform;
			UIArmory armory = go.GetComponent<UIArmory>();
			// One stat row per StatType value, named after the value (for example "Stat" followed
			// by the value's name).
			foreach (StatType s in Enum.GetValues(typeof(StatType)))
			{
				UIStatInfo stat = Object("Stat" + s, t, typeof(RectTransform), typeof(UIStatInfo)).GetComponent<UIStatInfo>();
				stat.type = s;
				stat.Set("value", Label("Stat" + s + "Value", stat.transform)).Set("upgradedBar", Img("Stat" + s + "Upgraded", stat.transform)).Set("baseBar", Img("Stat" + s + "Base", stat.transform));
			}
			// Makes one tab per UpgradeType from firePower up to, but not including, none. This
			// means none must be declared after every real upgrade type.
			for (UpgradeType u = UpgradeType.firePower; u < UpgradeType.none; u++)
			{
				Button tab = Button("Upgrade" + u, t);
				UIUpgradeInfo info = tab.gameObject.AddComponent<UIUpgradeInfo>();
				info.type = u;
				info.Set("selected", Img("Upgrade" + u + "Selected", tab.transform).gameObject);
				tab.onClick.AddListener(info.OnClick);
			}
			Object("Strength", t, typeof(RectTransform), typeof(UIStrength)).GetComponent<UIStrength>().Set("text", Label("StrengthValue", t));

			UIArmoryButtons buttons = Object("ArmoryButtons", t, typeof(RectTransform), typeof(UIArmoryButtons)).GetComponent<UIArmoryButtons>();
			Transform b = buttons.transform;
			Button buy = Button("BuyUpgrade", b), accelerate = Button("AccelerateUpgrade", b), deliver = Button("DeliverUpgrade", b);
			buy.onClick.AddListener(armory.OnBuyUpgrade);
			// Buy and Accelerate both call OnBuyUpgrade; Deliver calls OnDeliverUpgrade.
			accelerate.onClick.AddListener(armory.OnBuyUpgrade);
			deliver.onClick.AddListener(armory.OnDeliverUpgrade);
			Label("DeliverLabel", deliver.transform, "DELIVER");
			// The MAX label is the fourth entry in the buttons list, alongside the three action
			// buttons.
			GameObject maxLevel = Label("MaxLevel", b, "MAX").gameObject;
			// The help buttons go with the Accelerate button: UIArmory sets them only while an upgrade runs.
			Button requestHelp = Button("RequestHelp", accelerate.transform), helpInfo = Button("RequestHelpInfo", accelerate.transform);
			requestHelp.onClick.AddListener(buttons.OnRequestHelp);
			helpInfo.onClick.AddListener(buttons.OnHelpInfo);
			// The buy and accelerate prices and the timer are children of their own buttons.
			buttons.Set("buttons", new[] { buy.gameObject, accelerate.gameObject, deliver.gameObject, maxLevel })
				.Set("upgradeName", Label("UpgradeName", b)).Set("level", Label("UpgradeLevel", b))
				.Set("buyPrice", Label("BuyPrice", buy.transform)).Set("acceleratePrice", Label("AcceleratePrice", accelerate.transform))
				.Set("timer", Label("UpgradeTimer", accelerate.transform)).Set("requestHelp", requestHelp.gameObject).Set("helpInfo", helpInfo.gameObject);

			GameObject vfx = Object("UpgradeCompleteVfx", t, typeof(RectTransform), typeof(UIUpgradeCompleteVfx));
			// One icon per UpgradeType name; Enum.GetNames includes none, so the list has one more
			// icon than there are tabs.
			vfx.GetComponent<UIUpgradeCompleteVfx>().Set("icon", Img("UpgradeCompleteIcon", vfx.transform))
				.Set("icons", Array.ConvertAll(Enum.GetNames(typeof(UpgradeType)), Sprite.Create));
			// The call-to-action image sits on the buy button.
			armory.Set("armoryButtons", buttons).Set("vehicleName", Label("ArmoryVehicleName", t)).Set("upgradeCompleteVfx", vfx)
				.Set("buyBtnCta", Img("BuyCta", buy.transform).gameObject);
			Closes(t, "CloseArmory", go);
			go.SetActive(false);
			return go;
		}
	}
}
