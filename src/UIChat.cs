/*
 * Runs the Photon Chat client behind the lobby chat screen and turns its traffic into pooled UI
 * rows. Update pumps the client every frame; when it cannot chat, Reconnection is polled every
 * half second and rebuilds the connection after a wait. Incoming JSON ChatFormat messages are
 * routed by channel: global ones become chat rows, and legion ones are dispatched by type into
 * chat lines, join requests, match invites, help requests and status updates. Outgoing legion
 * events are queued in pending and only published from OnSubscribed once their channel
 * subscription succeeds. Global history lives in static lists, so it can be replayed after a
 * reconnect.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon.Chat;
using I2.Loc;
using ExitGames.Client.Photon;

/// <summary>
/// Acts as the chat client's listener, so Photon delivers connection, subscription and message
/// callbacks to the methods here. These callbacks only arrive during chatClient.Service, which
/// Update calls.
/// </summary>
public class UIChat : UIBaseMultiScreen, IChatClientListener
{
    /// <summary>
    /// Static, so it outlives this screen instance and is replayed into the grid by LoadGlobalChats
    /// on every connect. Only live messages are added to it (addToList true), and LimitChatHistory
    /// trims it to maxHistoryCount.
    /// </summary>
    public static List<ChatFormat> chatHistory = new List<ChatFormat>();
    /// <summary>
    /// Grows with every legion chat line, and the oldest entry is dropped once it passes
    /// maxHistoryCount. ResetLegionChatCache empties it.
    /// </summary>
    public static List<ChatFormat> legionHistory = new List<ChatFormat>();

    /// <summary>
    /// Set in Awake, so the most recently awakened UIChat is the one other screens reach.
    /// </summary>
    public static UIChat Instance = null;

    [Header("Chat - GameObjects")]
    [SerializeField] private GameObject buttons;
    [SerializeField] private GameObject globalChatItem;
    [SerializeField] private GameObject globalMyChatItem;
    [SerializeField] private GameObject chatItem;
    [SerializeField] private GameObject myChatItem;
    [SerializeField] private GameObject requestItem;
    [SerializeField] private GameObject memberMovement;
    [SerializeField] private GameObject helpRequest;
    [SerializeField] private GameObject legionMatch;
    [SerializeField] private UILegionBenefits rewardInfo;

    /// <summary>
    /// DisplayAlerts toggles every entry together. ShowDefaultScreen reads element 1 as the sign
    /// that alerts are showing, so the array needs at least two entries.
    /// </summary>
    [SerializeField] private UIAlertBox[] legionAlerts;

    [Header("Chat - Transforms")]
    public Transform globalChatGrid;
    public Transform legionChatGrid;
    public Transform logGrid;
    [Header("Chat - Inputfield")]
    public InputField inputField;
    [Header("Chat - Loading")]
    public GameObject loadingIcon;

    [Header("Chat - Config")]
    [SerializeField] private string appId = "changeMe";
    /// <summary>
    /// One cap shared by the global row list, chatHistory and legionHistory. With 40, the 41st
    /// global message removes the oldest row and history entry.
    /// </summary>
    [SerializeField] private int maxHistoryCount = 40;

    [Header("Chat - Channel")]
    public ChatChannel defaultChannel;
    /// <summary>
    /// Set from the screen id in ShowScreen, and read by SendMessage to decide which channel the
    /// typed text goes to.
    /// </summary>
    private ChatChannel activeChannel;
    private string globalChatChannelName = "global";
    /// <summary>
    /// The literal string "null" marks "no legion", like profile.legionId. Checks compare against
    /// both a real null and this string.
    /// </summary>
    private string legionChatChannelName = "null";
    /// <summary>
    /// Used only for the profanity round trip in CheckIfProfanity. OnSubscribed keeps this channel
    /// subscribed until UnSuscribeProfanity runs.
    /// </summary>
    private string profanityChannel = "testChannel";
    /// <summary>
    /// Passed as the history count when subscribing to the global channel in OnConnected.
    /// </summary>
    private int historyLength;
    
    [Header("Chat - Client")]
    public ChatClient chatClient;
    
    /// <summary>
    /// Empty means no profanity reply has arrived yet. CheckIfProfanity waits on this field,
    /// OnGetMessages fills it, and CheckIfProfanity resets it to empty afterwards.
    /// </summary>
    private string returnProfanityWord = string.Empty;
    /// <summary>
    /// A bracketed legion tag, for example "[Wolves]", or empty when there is no legion. It is sent
    /// as channelName in outgoing chat lines and drawn before the sender's name in global rows.
    /// </summary>
    private string legionName = string.Empty;

    /// <summary>
    /// Global rows in arrival order. Index 0 is the oldest row, which LimitChatHistory returns to
    /// its pool first.
    /// </summary>
    private List<GameObject> chats;
    /// <summary>
    /// Every row currently placed in the legion grid, whatever its kind. Rows that are deleted are
    /// also removed here.
    /// </summary>
    private List<GameObject> legionChats;
    /// <summary>
    /// Each list pairs a pooled row with the ChatFormat fields (id, vehicleId, upgrade, time) that
    /// later delete, edit and heartbeat messages use to find that row.
    /// </summary>
    private List<DeleteChatFormat> joinRequests;
    private List<DeleteChatFormat> legionMatches;
    private List<DeleteChatFormat> helpRequests;

    private string legion;

    [Serializable]
    private class PendingFormat
    {
        public bool sent;
        public ChatFormat chat;
    }

    private List<PendingFormat> pending;

    /// <summary>
    /// reconect is true while Reconnection is scheduled, so Update does not schedule it again each
    /// frame.
    /// </summary>
    private bool reconect;
    /// <summary>
    /// Stops Reconnection from starting a second ReConnect while one is in flight. OnDisconnected
    /// and Update clear or set it.
    /// </summary>
    private bool tryingReconnection;
    /// <summary>
    /// The Time.time at which the current reconnect wait began. Reconnection only acts more than 2
    /// seconds after it.
    /// </summary>
    private float reconectTimeout;

    /// <summary>
    /// The UIChatGrid components of the two grids. Methods set their isDirty flag after adding or
    /// removing rows.
    /// </summary>
    private UIChatGrid legionSize;
    private UIChatGrid globalSize;

    /// <summary>
    /// Builds all lists and caches the grid components before Start connects, because connection
    /// callbacks write into them.
    /// </summary>
    protected override void Awake()
    {
        Instance = this;
        chats = new List<GameObject>();
        legionChats = new List<GameObject>();
        joinRequests = new List<DeleteChatFormat>();
        legionMatches = new List<DeleteChatFormat>();
        helpRequests = new List<DeleteChatFormat>();
        pending = new List<PendingFormat>();

        GetButtonComponents(buttons);
        legionSize = legionChatGrid.GetComponent<UIChatGrid>();
        globalSize = globalChatGrid.GetComponent<UIChatGrid>();
    }

    /// <summary>
    /// Hides the legion alerts, then opens the chat connection. OnConnected finishes the setup.
    /// </summary>
    void Start()
    {
        DisplayAlerts(false);
        ConnectChat();
    }

    /// <summary>
    /// Disconnects the client so it does not outlive the screen. OnApplicationQuit does the same on
    /// quit.
    /// </summary>
    void OnDestroy()
    {
        if (chatClient != null)
        {
            chatClient.Disconnect();
        }
    }

    /// <summary>
    /// Service must run every frame, because it sends queued operations and fires every listener
    /// callback. Trace of a drop at t=10.0: reconect is set, the timeout is 10.0 and Reconnection
    /// ticks at 10.0, 10.5 and so on. At 12.0 the elapsed time is 2.0, which is not over 2, so the
    /// reconnect happens at the 12.5 tick. Once CanChat is true again, polling is cancelled.
    /// </summary>
    void Update()
    {
        if (chatClient != null)
        {
            chatClient.Service();

            if (!chatClient.CanChat)
            {
                if (!reconect)
                {
                    reconect = true;
                    tryingReconnection = false;
                    reconectTimeout = Time.time;

                    loadingIcon.SetActive(true);
                    InvokeRepeating("Reconnection", 0.0f, 0.5f);
                }
            }
            else
            {
                reconect = false;
                // tryingReconnection is set to true while connected, so a later drop only
                // reconnects after OnDisconnected clears it.
                tryingReconnection = true;

                CancelInvoke("Reconnection");
            }
        }

        // The Return key sends whatever is in the input field to the active channel, the same as
        // the send button.
        if (Input.GetKeyDown(KeyCode.Return))
        {
            SendMessage(inputField);
        }

        // Shows the legion-benefits panel every frame while the player has no legion, meaning
        // legionId is null or the string "null", and hides it otherwise.
        if (MyProfile.Instance.profile.legionId != null && MyProfile.Instance.profile.legionId.ToString() != "null")
        {
            rewardInfo.gameObject.SetActive(false);
        }
        else
        {
            rewardInfo.ShowBenefits();
            rewardInfo.gameObject.SetActive(true);
        }
    }

    public void OnApplicationQuit()
    {
        if (chatClient != null)
        {
            chatClient.Disconnect();
        }
    }

    #region changeChannel
    /// <summary>
    /// Casts the screen id to ChatChannel, so tab ids must match that enum's values. Opening the
    /// legion tab clears the alerts, and when legionId is "null" it asks the profile whether the
    /// player was kicked.
    /// </summary>
    public override void ShowScreen(int screenId, bool withoutTab = false)
    {
        activeChannel = (ChatChannel)screenId;

        if (activeChannel == ChatChannel.legion)
        {
            DisplayAlerts(false);
            if(MyProfile.Instance.profile.legionId == "null")
            {
                MyProfile.Instance.CheckIfKickedFromLegion();
            }
        }

        base.ShowScreen(screenId);
    }
    #endregion

    /// <summary>
    /// Counts queued messages that no OnSubscribed has published yet. It returns 0 if called before
    /// Awake.
    /// </summary>
    public int GetPendingCount()
    {
        return pending != null ? pending.Count : 0;
    }

    /// <summary>
    /// Coroutine that never ends on its own. Every 10 seconds, only the Photon master client sends
    /// a heartbeat for the room, so each match room sends one. The caller must stop it.
    /// </summary>
    public IEnumerator SendHeartbeat(string roomId)
    {
        while (true)
        {
            if (PhotonNetwork.isMasterClient)
            {
                SendLegionMatchHeartbeat(roomId);
            }

            yield return new WaitForSeconds(10);
        }
    }

    /// <summary>
    /// If the legion alert is showing, it clears it and opens the legion tab, so the player sees
    /// what raised it. Otherwise it opens defaultChannel.
    /// </summary>
    public void ShowDefaultScreen()
    {
        if (legionAlerts[1].gameObject.activeSelf)
        {
            DisplayAlerts(false);
            ShowScreen((int)ChatChannel.legion);
        }
        else
        {
            ShowScreen((int)defaultChannel);
        }
    }

    public void UpdateInfo()
    {
        legionName = "[" + MyProfile.Instance.profile.legion + "]";
    }

    #region connection
    /// <summary>
    /// Returns every pooled row, forgets the row lists, disconnects and connects again. OnConnected
    /// then replays the static global history into fresh rows.
    /// </summary>
    public void ReConnect()
    {
        DisplayAlerts(false);

        legionChats.Clear();
        chats.Clear();
        ClearAllPools();

        loadingIcon.SetActive(true);

        if (chatClient != null)
        {
            chatClient.Disconnect();
        }

        ConnectChat();
    }

    /// <summary>
    /// Drops the last two characters of legion to build the tag, so "Wolves12" becomes "[Wolves]".
    /// A legion string shorter than two characters throws. It subscribes with no history and loads
    /// stored legion messages through LegionManager.
    /// </summary>
    public void ConnectToLegionChannel(string legion, string legionId)
    {
        if (chatClient != null)
        {
            legionName = "[" + legion.Substring(0, legion.Length - 2) + "]";
            legionChatChannelName = legionId;

            chatClient.Subscribe(new string[] { legionChatChannelName }, 0);

            LegionManager.Instance.LoadChatMessages();
        }
        else
        {
            Debug.Log("There's a problem connecting to legion channel");
        }
    }

    /// <summary>
    /// ClearAllPools returns rows from every pool, global chat rows included. The legion lists are
    /// emptied and the channel name goes back to the "null" marker.
    /// </summary>
    public void DisconnectLegionChannel(string legion)
    {
        if (chatClient != null)
        {
            DisplayAlerts(false);

            ClearAllPools();
            legionChats.Clear();
            joinRequests.Clear();
            helpRequests.Clear();
            legionMatches.Clear();

            chatClient.Unsubscribe(new string[] { legionChatChannelName });
            legionChatChannelName = "null";
            legionName = string.Empty;
        }
    }

    /// <summary>
    /// runInBackground keeps Update, and so Service, running while the app is unfocused. Nothing
    /// happens until the profile is loaded. Each call builds a new ChatClient, authenticated with
    /// the profile name as its user id, and reads the legion channel from legionId.
    /// </summary>
    public void ConnectChat()
    {
        Application.runInBackground = true;

        if (MyProfile.Instance != null && MyProfile.Instance.profile != null)
        {
            loadingIcon.SetActive(true);

            legionChatChannelName = MyProfile.Instance.profile.legionId;

            if (legionChatChannelName != null && legionChatChannelName != "null")
            {
                legionName = "[" + MyProfile.Instance.profile.legion + "]";

                LegionManager.Instance.LoadChatMessages();
            }
            else
            {
                legionName = string.Empty;
            }

            chatClient = new ChatClient(this, ConnectionProtocol.Tcp);
            chatClient.Connect(appId, "1.0.1", new AuthenticationValues(MyProfile.Instance.profile.name));
        }
    }

    /// <summary>
    /// Runs after Connect succeeds. It subscribes to the legion and global channels, replays
    /// chatHistory, and re-subscribes to the channels of queued messages so that OnSubscribed can
    /// publish them.
    /// </summary>
    public void OnConnected()
    {
        loadingIcon.SetActive(false);

        if (legionChatChannelName != null && legionChatChannelName != "null")
        {
            chatClient.Subscribe(new string[] { legionChatChannelName }, 0);
        }
            
        chatClient.Subscribe(new string[] { globalChatChannelName }, historyLength);
        chatClient.SetOnlineStatus(ChatUserStatus.Online);
        LoadGlobalChats();
        SendPendingMessages();
        reconect = false;
    }
    #endregion

    /// <summary>
    /// Each message is decoded from JSON into ChatFormat. One call can match more than one branch
    /// if channel names coincide. Profanity replies are only taken when their username equals this
    /// player's id, which the request set in CheckIfProfanity.
    /// </summary>
    public void OnGetMessages(string channelName, string[] senders, object[] messages)
    {
        if (channelName.Equals(globalChatChannelName))
        {
            for (int i = 0; i < messages.Length; i++)
            {
                ChatFormat chatContent = JsonUtility.FromJson<ChatFormat>(messages[i].ToString());
                // addToList is true here, so live messages enter chatHistory, while the replay in
                // LoadGlobalChats does not add them twice.
                SetNewGlobalChat(chatContent, true);

                if (UILobby.Instance != null)
                {
                    UILobby.Instance.NewGlobalMessage(chatContent);
                }
            }
        }

        if (channelName.Equals(legionChatChannelName))
        {
            for (int i = 0; i < messages.Length; i++)
            {
                ChatFormat chatContent = JsonUtility.FromJson<ChatFormat>(messages[i].ToString());
                DisplayLegionMessage(chatContent, senders[i]);
            }
        }

        if (channelName.Equals(profanityChannel))
        {
            for (int i = 0; i < messages.Length; i++)
            {
                ChatFormat chatContent = JsonUtility.FromJson<ChatFormat>(messages[i].ToString());
                if (chatContent.username == MyProfile.Instance.profile.id.ToString())
                {
                    returnProfanityWord = chatContent.msg;
                }
            }
        }
    }

    /// <summary>
    /// Sends to the global channel no matter which tab is active. The text is URL-escaped so it
    /// survives the JSON and the rich-text row, and row builders unescape it. Empty input escapes
    /// to an empty string and is not sent.
    /// </summary>
    public void SendGlobalMessage(InputField message)
    {
        if (chatClient.CanChat)
        {
            ChatFormat chat = new ChatFormat();
            chat.type = (int)ChatType.normalChat;
            chat.username = MyProfile.Instance.profile.name;
            chat.flag = MyProfile.Instance.profile.country;
            chat.msg = WWW.EscapeURL(message.text);
            chat.channelName = legionName;
            chat.id = MyProfile.Instance.profile.id.ToString();
            // GetRank's result is lowered by one, so the rank index used for sprites starts one
            // below what GetRank returns.
            chat.rank = (int)Utils.GetRank(MyProfile.Instance.profile.xp) - 1;
            // Milliseconds since the Unix epoch in UTC. A message sent 1.5 s after midnight on the
            // first day would carry 1500.
            chat.time = (ulong)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds;

            if (chat.msg.Length != 0)
            {
                chatClient.PublishMessage(globalChatChannelName, JsonUtility.ToJson(chat));
                SoundManager.Instance.Play(SoundName.button_click);
                inputField.text = string.Empty;
            }
        }
    }

    /// <summary>
    /// The mobile input text is cleared even when the player has no legion and only the "must be in
    /// legion" popup is shown.
    /// </summary>
    public void SendLegionMessage(InputField message)
    {
        if (chatClient.CanChat)
        {
            ChatFormat chat = new ChatFormat();
            chat.type = (int)ChatType.normalChat;
            chat.username = MyProfile.Instance.profile.name;
            chat.flag = MyProfile.Instance.profile.country;
            chat.msg = WWW.EscapeURL(message.text);
            chat.channelName = legionName;
            chat.id = MyProfile.Instance.profile.id.ToString();
            chat.rank = (int)Utils.GetRank(MyProfile.Instance.profile.xp) - 1;
            chat.time = (ulong)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds;

            if (chat.msg.Length != 0)
            {
                if (legionChatChannelName != null && legionChatChannelName != "null")
                {
                    chatClient.PublishMessage(legionChatChannelName, JsonUtility.ToJson(chat));
                    SoundManager.Instance.Play(SoundName.button_click);
                    
                }
                else
                {
                    UIPopupManager.Instance.ShowPopup(PopupType.DynamicText).SetTextDesc(LocalizationManager.GetTermTranslation("Chat/MustBeInLegion"));
                }

                inputField.GetComponent<UIChatInputMobile>().text = string.Empty;
            }
        }
    }

    /// <summary>
    /// Builds the same message as the two senders above and routes it by activeChannel. Empty text
    /// falls through both branches and is not sent. When the client cannot chat, the text stays in
    /// the input.
    /// </summary>
    public void SendMessage(InputField message)
    {
        if (chatClient.CanChat)
        {
            ChatFormat chat = new ChatFormat();
            chat.type = (int)ChatType.normalChat;
            chat.username = MyProfile.Instance.profile.name;
            chat.flag = MyProfile.Instance.profile.country;
            chat.msg = WWW.EscapeURL(message.text);
            chat.channelName = legionName;
            chat.id = MyProfile.Instance.profile.id.ToString();
            chat.rank = (int)Utils.GetRank(MyProfile.Instance.profile.xp) - 1;
            chat.time = (ulong)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds;

            if (activeChannel == ChatChannel.global && chat.msg.Length != 0)
            {
                chatClient.PublishMessage(globalChatChannelName, JsonUtility.ToJson(chat));
                SoundManager.Instance.Play(SoundName.button_click);
                inputField.text = string.Empty;
            }
            else if(activeChannel == ChatChannel.legion && chat.msg.Length != 0)
            {
                if(legionChatChannelName != null && legionChatChannelName != "null")
                {
                    chatClient.PublishMessage(legionChatChannelName, JsonUtility.ToJson(chat));
                    SoundManager.Instance.Play(SoundName.button_click);
                }
                else
                {
                    UIPopupManager.Instance.ShowPopup(PopupType.DynamicText).SetTextDesc(LocalizationManager.GetTermTranslation("Chat/MustBeInLegion"));
                }

                inputField.GetComponent<UIChatInputMobile>().text = string.Empty;
            }
        }
        else
        {
            Debug.Log("CannotChat");
        }
    }

    /// <summary>
    /// Rebuilds a match invite row from stored data rather than from a live message. The creator
    /// name loses its last two characters for display, while button.creator keeps the full string.
    /// It registers the row in legionMatches so heartbeats, updates and deletes can find it by room
    /// id, and it raises the alerts.
    /// </summary>
    public void LoadLegionMatchRequest(string user, string legionMatchID, string map, CloudRegionCode region, ulong timestamp = 0, MapType mode = MapType.Normal, MatchType matchType = MatchType.teamDeathMatch, int eventId = -1)
    {
        ChatFormat chat = new ChatFormat() { username = user.Substring(0, user.Length - 2), map = map, match = matchType, mode = mode, id = legionMatchID, eventId = eventId };
        GameObject ob = ChatPool.legionMatches.GetPooledObject(legionChatGrid);

        if (chat.username == MyProfile.Instance.profile.name)
        {
            ob.GetComponent<UIAutoSizeChat>().text.text = LocalizationManager.GetTermTranslation("Chat/LegionMatchSent");
        }
        else
        {
            ob.GetComponent<UIAutoSizeChat>().text.text = string.Format(LocalizationManager.GetTermTranslation("Chat/LegionMatchRequest"), chat.username);
        }
        
        ob.GetComponent<UIAutoSizeChat>().UpdateHeight();
        legionChats.Add(ob);

        UILegionMatchButton button = ob.GetComponentInChildren<UILegionMatchButton>(true);

        button.SetActiveButton(true);

        button.roomId = legionMatchID;
        button.creator = user;
        button.map = map;
        button.region = region;
        button.mode = mode;
        button.matchType = matchType;
        button.eventId = eventId;
        button.creationTimeStamp = timestamp;

        DeleteChatFormat match = new DeleteChatFormat() { ob = ob, chat = chat };
        legionMatches.Add(match);
        
        legionSize.isDirty = true;

        DisplayAlerts(true);
    }

    /// <summary>
    /// Builds a help-request row from stored data and registers it in helpRequests by player id,
    /// vehicle, upgrade and time. Delete and edit messages match on these fields.
    /// </summary>
    public void LoadHelpRequest(string playerId, string user, int vehicle, string upgrade, int amount, ulong time, string[] hs)
    {
        GameObject ob = ChatPool.helpRequests.GetPooledObject(legionChatGrid);
        ob.GetComponent<UIHelpRequest>().SetInfo(playerId.ToString(), user, amount, vehicle, upgrade, time, hs);
        legionChats.Add(ob);

        DeleteChatFormat req = new DeleteChatFormat() { ob = ob, chat = new ChatFormat() { id = playerId, vehicleId = vehicle, time = time, upgrade = upgrade } };
        helpRequests.Add(req);

        ob.GetComponent<UIAutoSizeChat>().UpdateHeight();

        legionSize.isDirty = true;
    }

    /// <summary>
    /// A movement of "t" means a member joined. Any other value shows the member-left text and
    /// colour.
    /// </summary>
    public void LoadMemberMovement(string user, string countryCode, string movement) 
    {
        GameObject ob = ChatPool.memberMovements.GetPooledObject(legionChatGrid);

        string phrase = movement == "t" ? "NewLegionMember" : "LegionMemberLeft";
        Color color = movement == "t" ? UIColorManager.Instance.cols.memberJoin : UIColorManager.Instance.cols.memberLeave;

        ob.GetComponentInChildren<Text>(true).text = string.Format(LocalizationManager.GetTermTranslation(string.Format("Chat/{0}", phrase)), user);

        ob.GetComponent<UIAutoSizeChat>().UpdateHeight();

        ob.GetComponent<UIAutoSizeChat>().SetImgColor(color);

        legionChats.Add(ob);

        legionSize.isDirty = true;
    }

    /// <summary>
    /// The accept and reject buttons are hidden when field a of the player's legion role is 0. The
    /// row keeps user and id so the button can act on the request.
    /// </summary>
    public void LoadLegionRequests(string user, string countryCode, string id)
    {
        GameObject ob = ChatPool.joinRequests.GetPooledObject(legionChatGrid);
        ob.GetComponentInChildren<Text>(true).text = string.Format(LocalizationManager.GetTermTranslation("Chat/RequestJoin"), user);
        
        UIJoinRequestButton button = ob.GetComponent<UIJoinRequestButton>();

        if(TitleData.legionRoles.roles[MyProfile.Instance.profile.legionRole].a == 0)button.HideButtons();
        else button.ShowButtons();

        ob.GetComponent<UIAutoSizeChat>().UpdateHeight();

        button.user = user;
        button.id = id;
        
        legionChats.Add(ob);

        DeleteChatFormat req = new DeleteChatFormat() { ob = ob, chat = new ChatFormat() {username = user, id = id } };
        joinRequests.Add(req);

        legionSize.isDirty = true;
    }

    /// <summary>
    /// Draws a stored legion chat line. Unlike live lines in DisplayLegionMessage, it plays no
    /// sound and sets no rank sprite. Own lines are found by comparing the message id with the
    /// profile id.
    /// </summary>
    public void LoadLegionMessages(ChatFormat chatContent)
    {
        GameObject ob;

        if (chatContent.id == MyProfile.Instance.profile.id) ob = ChatPool.myChats.GetPooledObject(legionChatGrid);
        else ob = ChatPool.normalChats.GetPooledObject(legionChatGrid);

        ob.GetComponentInChildren<Text>(true).text = "<size=20><b>" + chatContent.username + ":</b></size> \n<color=#f5e14c><size=16>" + WWW.UnEscapeURL(chatContent.msg) + "</size></color>";
        ob.GetComponent<UIChatElementButton>().info = chatContent;

        UIChatItems chatItems = ob.GetComponent<UIChatItems>();
        chatItems.SetItemInfo(FlagsManager.Instance.GetFlag(chatContent.flag), chatContent.time);

        ob.GetComponent<UIAutoSizeChat>().UpdateHeight();

        legionChats.Add(ob);
        legionHistory.Add(chatContent);
        
        if (legionHistory.Count > maxHistoryCount)
        {
            legionHistory.RemoveAt(0);
        }

        legionSize.isDirty = true;
    }

    /// <summary>
    /// Asks the legion grid to redraw immediately, instead of waiting on the isDirty flag.
    /// </summary>
    public void ReDrawLegion()
    {
        legionChatGrid.GetComponent<UIChatGrid>().ReDraw();
    }
    
    #region UNIMPLEMNTED
    public void OnDisconnected()
    {
        // A dropped connection or a failed connect: Reconnection tries again after its wait.
        tryingReconnection = false;
        // Restarting the clock means a failed attempt waits more than 2 seconds before the next
        // ReConnect, instead of retrying on the next half-second tick.
        reconectTimeout = Time.time;
    }

    /// <summary>
    /// These listener callbacks are required by IChatClientListener and do nothing here.
    /// </summary>
    public void DebugReturn(DebugLevel level, string message)
    {
    }

    public void OnChatStateChange(ChatState state)
    {
    }

    public void OnUnsubscribed(string[] channels)
    {
    }

    public void OnPrivateMessage(string sender, object message, string channelName)
    {
    }

    public void OnStatusUpdate(string user, int status, bool gotMessage, object message)
    {
    }
    #endregion

    /// <summary>
    /// Removes every match row with this room id, not just the first. The i-- keeps the index on
    /// the element that slid down after RemoveAt: with ids [A, A, B], removing index 0 and stepping
    /// back still checks the second A.
    /// </summary>
    public void ExpiredLegionMatch(ChatFormat chat)
    {
        for(int i = 0; i < legionMatches.Count; i++)
        {
            if(chat.id == legionMatches[i].chat.id)
            {
                legionChats.Remove(legionMatches[i].ob);
                ChatPool.legionMatches.UnUse(legionMatches[i].ob);
                legionMatches.RemoveAt(i);
                i--;
            }
        }

        legionChatGrid.GetComponent<UIChatGrid>().isDirty = true;
    }

    #region p_onChange
    /// <summary>
    /// Runs on the InvokeRepeating timer started by Update. It needs the wait from reconectTimeout
    /// to exceed 2 seconds, no attempt in flight, and a client that still cannot chat.
    /// </summary>
    private void Reconnection()
    {
        if (Time.time - reconectTimeout > 2 && !tryingReconnection && !chatClient.CanChat)
        {
            tryingReconnection = true;
            ReConnect();
        }
    }

    /// <summary>
    /// Own messages are found by username, since global messages carry the profile name. Only
    /// messages from others play the new-message sound. Every call goes through LimitChatHistory,
    /// so the row count stays capped during replays too.
    /// </summary>
    private void SetNewGlobalChat(ChatFormat chatContent, bool addToList = false)
    {
        GameObject ob;

        if (chatContent.username == MyProfile.Instance.profile.name)
        {
            ob = ChatPool.myChats.GetPooledObject(globalChatGrid);
        }
        else
        {
            ob = ChatPool.normalChats.GetPooledObject(globalChatGrid);
            SoundManager.Instance.Play(SoundName.newMessage);
        }

        // The row is rich text with the sender's legion tag in cyan before the name. UnEscapeURL
        // reverses the escaping done when sending.
        ob.GetComponentInChildren<Text>().text = "<size=20><b><color=#83ffff>" + chatContent.channelName + " </color>" + chatContent.username + ":</b></size> \n<color=#f5e14c><size=16>" + WWW.UnEscapeURL(chatContent.msg) + "</size></color>";

        ob.GetComponent<UIAutoSizeChat>().UpdateHeight();
        
        UIChatItems chatItems = ob.GetComponent<UIChatItems>();
        chatItems.SetItemInfo(FlagsManager.Instance.GetFlag(chatContent.flag), UISpriteManager.Instance.sprites.GetRank(chatContent.rank), chatContent.time);

        ob.GetComponent<UIChatElementButton>().info = chatContent;

        chats.Add(ob);

        if (addToList)
        {
            chatHistory.Add(chatContent);
        }

        LimitChatHistory();
    }

    /// <summary>
    /// Replays history into new rows without adding to chatHistory again. An empty history returns
    /// at once.
    /// </summary>
    private void LoadGlobalChats()
    {
        if (chatHistory.Count == 0)
        {
            return;
        }

        for (int i = 0; i < chatHistory.Count; i++)
        {
            SetNewGlobalChat(chatHistory[i]);
        }
    }

    /// <summary>
    /// Dispatches a legion message by its type field. Every branch ends by marking the legion grid
    /// dirty.
    /// </summary>
    private void DisplayLegionMessage(ChatFormat chatContent, string sender)
    {
        switch ((ChatType)chatContent.type)
        {
            case ChatType.normalChat:
                GameObject obMessage;

                // sender is the Photon user id, which ConnectChat sets to the profile name, so
                // this finds the player's own lines. Only own lines are saved through
                // LegionManager.
                if (sender == MyProfile.Instance.profile.name)
                {
                    obMessage = ChatPool.myChats.GetPooledObject(legionChatGrid);
                    LegionManager.Instance.SaveChatMessage(chatContent.msg);
                }
                else
                {
                    obMessage = ChatPool.normalChats.GetPooledObject(legionChatGrid);
                    SoundManager.Instance.Play(SoundName.newMessage);
                }

                obMessage.GetComponentInChildren<Text>(true).text = "<size=20><b>" + chatContent.username + ":</b></size> \n<color=#f5e14c><size=16>" + WWW.UnEscapeURL(chatContent.msg) + "</size></color>";
                obMessage.GetComponent<UIChatElementButton>().info = chatContent;

                UIChatItems chatItems = obMessage.GetComponent<UIChatItems>();
                chatItems.SetItemInfo(FlagsManager.Instance.GetFlag(chatContent.flag), UISpriteManager.Instance.sprites.GetRank(chatContent.rank), chatContent.time);

                legionChats.Add(obMessage);

                obMessage.GetComponent<UIAutoSizeChat>().UpdateHeight();

                legionHistory.Add(chatContent);

                if (legionHistory.Count > maxHistoryCount)
                {
                    legionHistory.RemoveAt(0);
                }

                if (UILobby.Instance != null)
                {
                    UILobby.Instance.NewLegionMessage(chatContent);
                }

                break;
            case ChatType.joinRequest:
                // The role check matches LoadLegionRequests, so only roles whose field a is
                // nonzero can act on the request. The request is also kept in joinRequests for
                // DeleteChat.
                GameObject obRequest = ChatPool.joinRequests.GetPooledObject(legionChatGrid);

                obRequest.GetComponentInChildren<Text>(true).text = string.Format(LocalizationManager.GetTermTranslation("Chat/RequestJoin"), chatContent.username);
                
                UIJoinRequestButton requestButton = obRequest.GetComponent<UIJoinRequestButton>();

                if (TitleData.legionRoles.roles[MyProfile.Instance.profile.legionRole].a == 0) requestButton.HideButtons();
                else requestButton.ShowButtons();

                obRequest.GetComponent<UIAutoSizeChat>().UpdateHeight();

                requestButton.user = chatContent.username;
                requestButton.id = chatContent.id;

                legionChats.Add(obRequest);

                DeleteChatFormat req = new DeleteChatFormat() { ob = obRequest, chat = chatContent };
                joinRequests.Add(req);

                SoundManager.Instance.Play(SoundName.newMessage);
                DisplayAlerts(true);
                break;
            // Updates the creation time of the first match row with the same room id. Heartbeats
            // for rooms with no row are ignored.
            case ChatType.heartbeat:
                for(int i = 0; i < legionMatches.Count; i++)
                {
                    if (legionMatches[i].chat.id == chatContent.id)
                    {
                        UILegionMatchButton btn = legionMatches[i].ob.GetComponentInChildren<UILegionMatchButton>(true);
                        btn.creationTimeStamp = chatContent.time;
                        break;
                    }
                }
                break;
            // Match invites are unique per room id. A repeat moves the existing row to the top and
            // updates its fields instead of adding a second row. The join button is switched off
            // when the creator is this player.
            case ChatType.legionMatch:
                bool existID = false;

                // The last two characters of the username are dropped before it is compared with
                // the profile name or shown. A username shorter than two characters throws here.
                string user = chatContent.username.Substring(0, chatContent.username.Length - 2);

                for(int i = 0; i < legionMatches.Count; i++)
                {
                    if (legionMatches[i].chat.id == chatContent.id)
                    {
                        legionMatches[i].ob.transform.SetAsFirstSibling();

                        Text t = legionMatches[i].ob.GetComponentInChildren<Text>(true);

                        UILegionMatchButton button = legionMatches[i].ob.GetComponentInChildren<UILegionMatchButton>(true);
                        button.map = chatContent.map;
                        button.region = chatContent.region;
                        button.mode = chatContent.mode;
                        button.matchType = chatContent.match;
                        button.eventId = chatContent.eventId;
                        button.creationTimeStamp = chatContent.time;

                        legionMatches[i].chat.mode = chatContent.mode;
                        legionMatches[i].chat.eventId = chatContent.eventId;
                        legionMatches[i].chat.match = chatContent.match;
                        legionMatches[i].chat.username = chatContent.username;

                        legionMatches[i].ob.GetComponentInChildren<Text>(true).text = string.Format(LocalizationManager.GetTermTranslation("Chat/LegionMatchRequest"), chatContent.username.Substring(0, chatContent.username.Length - 2));

                        button.SetActiveButton(true);
                        existID = true;

                        if (user == MyProfile.Instance.profile.name)
                        {
                            button.SetActiveButton(false);
                            t.text = LocalizationManager.GetTermTranslation("Chat/LegionMatchSent");
                        }

                        break;
                    }
                }

                if (!existID)
                {
                    GameObject ob = ChatPool.legionMatches.GetPooledObject(legionChatGrid);

                    Text t = ob.GetComponentInChildren<Text>(true);
                    t.text = string.Format(LocalizationManager.GetTermTranslation("Chat/LegionMatchRequest"), user); 

                    ob.GetComponent<UIAutoSizeChat>().UpdateHeight();

                    UILegionMatchButton button = ob.GetComponentInChildren<UILegionMatchButton>(true);

                    button.roomId = chatContent.id;
                    button.creator = chatContent.username;
                    button.map = chatContent.map;
                    button.region = chatContent.region;
                    button.mode = chatContent.mode;
                    button.matchType = chatContent.match;
                    button.eventId = chatContent.eventId;
                    button.creationTimeStamp = chatContent.time;

                    legionChats.Add(ob);

                    DeleteChatFormat match = new DeleteChatFormat() { ob = ob, chat = chatContent };
                    legionMatches.Add(match);

                    button.SetActiveButton(true);

                    if (user == MyProfile.Instance.profile.name)
                    {
                        button.SetActiveButton(false);
                        t.text = LocalizationManager.GetTermTranslation("Chat/LegionMatchSent");
                    }
                }

                DisplayAlerts(true);
                SoundManager.Instance.Play(SoundName.newMessage);

                break;
            case ChatType.delete:
                DeleteChat(chatContent);
                break;
            case ChatType.memberMovement:
                GameObject obMovement = ChatPool.memberMovements.GetPooledObject(legionChatGrid);

                // A msg of "t" means joined, as in LoadMemberMovement.
                string phrase = chatContent.msg == "t" ? "NewLegionMember" : "LegionMemberLeft";
                Color color = chatContent.msg == "t" ? UIColorManager.Instance.cols.memberJoin : UIColorManager.Instance.cols.memberLeave;

                obMovement.GetComponentInChildren<Text>(true).text = string.Format(LocalizationManager.GetTermTranslation(string.Format("Chat/{0}", phrase)), chatContent.username);

                obMovement.GetComponent<UIAutoSizeChat>().UpdateHeight();

                obMovement.GetComponent<UIAutoSizeChat>().SetImgColor(color);

                legionChats.Add(obMovement);
                break;
            // Live help requests carry no amount and no extra array, so they are passed as 0 and
            // null. The registered copy keeps what DeleteChat and editHelpRequest match on.
            case ChatType.helpRequest:
                GameObject obHelp = ChatPool.helpRequests.GetPooledObject(legionChatGrid);
                obHelp.GetComponent<UIHelpRequest>().SetInfo(chatContent.id, chatContent.username, 0, chatContent.vehicleId , chatContent.upgrade, chatContent.time, null);

                obHelp.GetComponent<UIAutoSizeChat>().UpdateHeight();

                legionChats.Add(obHelp);

                DeleteChatFormat help = new DeleteChatFormat() { ob = obHelp, chat = new ChatFormat() { vehicleId = chatContent.vehicleId, upgrade = chatContent.upgrade, time = chatContent.time, id = chatContent.id.ToString() } };
                helpRequests.Add(help);

                SoundManager.Instance.Play(SoundName.newMessage);
                DisplayAlerts(true);
                break;
            // Finds the first help row with the same player id, vehicle and upgrade, and records
            // the help. If the request is this player's and updateVehicle is set, it refreshes
            // vehicle data, raises the alert and moves the row to the top. The sound plays even
            // when no row matched.
            case ChatType.editHelpRequest:
                for (int i = 0; i < helpRequests.Count; i++)
                {
                    if (helpRequests[i].chat.id == chatContent.id && helpRequests[i].chat.vehicleId == chatContent.vehicleId && helpRequests[i].chat.upgrade == chatContent.upgrade)
                    {
                        helpRequests[i].ob.GetComponent<UIHelpRequest>().ReceiveHelp(chatContent.msg);
                        if (MyProfile.Instance.profile.id == chatContent.id && chatContent.updateVehicle)
                        {
                            MyProfile.Instance.GetUpdatedVehicleData(chatContent.vehicleId);
                            SoundManager.Instance.Play(SoundName.newMessage);
                            DisplayAlerts(true);
                            helpRequests[i].ob.transform.SetAsFirstSibling();
                        }
                        
                        break;
                    }
                }

                SoundManager.Instance.Play(SoundName.newMessage);
                break;
            // id holds the receiver. The receiver refreshes its own profile or vehicle data. Other
            // players only reload the legion screen if it is open and the legion flag is set.
            case ChatType.updateStatus:
                if(MyProfile.Instance.profile.id == chatContent.id)
                {
                    if (chatContent.updateLegion)
                    {
                        MyProfile.Instance.PullInfo();
                    }

                    if (chatContent.updateVehicle)
                    {
                        MyProfile.Instance.GetUpdatedVehicleData(chatContent.vehicleId);
                    }
                }
                else
                {
                    if(chatContent.updateLegion && UIMyLegion.Instance)
                    {
                        UIMyLegion.Instance.Reload();
                    }
                }
                break;
        }

        legionSize.isDirty = true;
    }

    /// <summary>
    /// Returns every pooled object to its pool, in both the global and the legion grid. The row
    /// lists are cleared separately by the callers.
    /// </summary>
    private void ClearAllPools()
    {
        ChatPool.myChats.UnUseAll();
        ChatPool.normalChats.UnUseAll();
        ChatPool.helpRequests.UnUseAll();
        ChatPool.joinRequests.UnUseAll();
        ChatPool.legionMatches.UnUseAll();
        ChatPool.memberMovements.UnUseAll();
    }

    /// <summary>
    /// Chooses what to remove by typeToDelete. Join requests and help requests remove only the
    /// first match, and help requests match on player id and vehicle but not on upgrade. Legion
    /// matches remove every row with the room id and also hide the alerts. Donation deletes do
    /// nothing.
    /// </summary>
    private void DeleteChat(ChatFormat chat)
    {
        switch ((ChatType)chat.typeToDelete)
        {
            case ChatType.joinRequest:
                for (int i = 0; i < joinRequests.Count; i++)
                {
                    if (chat.id == joinRequests[i].chat.id)
                    {
                        legionChats.Remove(joinRequests[i].ob);
                        ChatPool.joinRequests.UnUse(joinRequests[i].ob);
                        joinRequests.RemoveAt(i);

                        break;
                    }
                }

                break;
            case ChatType.legionMatch:
                for (int i = 0; i < legionMatches.Count; i++)
                {
                    if (chat.id == legionMatches[i].chat.id)
                    {
                        legionChats.Remove(legionMatches[i].ob);
                        ChatPool.legionMatches.UnUse(legionMatches[i].ob);
                        legionMatches.RemoveAt(i);
                        i--;
                    }
                }

                DisplayAlerts(false);
                break;
            case ChatType.donation:
                break;
            case ChatType.helpRequest:
                for (int i = 0; i < helpRequests.Count; i++)
                {
                    if (helpRequests[i].chat.id == chat.id && helpRequests[i].chat.vehicleId == chat.vehicleId)
                    {
                        legionChats.Remove(helpRequests[i].ob);
                        ChatPool.helpRequests.UnUse(helpRequests[i].ob);
                        helpRequests.RemoveAt(i);

                        break;
                    }
                }

                break;
        }

        legionChatGrid.GetComponent<UIChatGrid>().isDirty = true;
    }
    #endregion

    #region AlertSystem
    /// <summary>
    /// Shows or hides all legion alert objects together.
    /// </summary>
    private void DisplayAlerts(bool show)
    {
        for (int i = 0; i < legionAlerts.Length; i++)
        {
            legionAlerts[i].gameObject.SetActive(show);
        }
    }
    #endregion

    #region PoolSystem
    /// <summary>
    /// Removes at most one row and one history entry per call, which is enough because it runs
    /// after each single add: 41 rows become 40. The oldest row is handed to both the myChats and
    /// normalChats pools, since it could have come from either.
    /// </summary>
    private void LimitChatHistory()
    {
        if (chats.Count > maxHistoryCount)
        {
            ChatPool.myChats.UnUse(chats[0]);
            ChatPool.normalChats.UnUse(chats[0]);

            chats.RemoveAt(0);
        }

        if (chatHistory.Count > maxHistoryCount)
        {
            chatHistory.RemoveAt(0);
        }

        globalSize.isDirty = true;
    }

    /// <summary>
    /// Empties only the static legion history. Rows already in the grid are left as they are.
    /// </summary>
    public void ResetLegionChatCache()
    {
        legionHistory.Clear();
    }

    /// <summary>
    /// Pairs a pooled row with the ChatFormat fields that identify it for later delete, edit or
    /// heartbeat messages.
    /// </summary>
    private class DeleteChatFormat
    {
        public GameObject ob;
        public ChatFormat chat;
    }
    #endregion

    /// <summary>
    /// Publishes straight away instead of through pending, so it only goes out while subscribed.
    /// The LegionManager heartbeat is sent even when the player has no legion.
    /// </summary>
    public void SendLegionMatchHeartbeat(string roomId)
    {
        ChatFormat chat = new ChatFormat();
        chat.type = (int)ChatType.heartbeat;
        chat.id = roomId;
        chat.time = MyProfile.Instance.playfabTimestamp;

        LegionManager.Instance.SendHeartbeat(chat.id);

        if (legionChatChannelName != "null")
        {
            chatClient.PublishMessage(legionChatChannelName, JsonUtility.ToJson(chat));
        }
    }

    /// <summary>
    /// For each channel subscribed successfully, it publishes every unsent queued message addressed
    /// to it, then drops the sent entries. It then unsubscribes from every channel other than
    /// global, legion and profanity. For example, a join request to another legion's channel
    /// subscribes, publishes, then leaves.
    /// </summary>
    public void OnSubscribed(string[] channels, bool[] results)
    {
        for (int i = 0; i < channels.Length; i++)
        {
            if (results[i])
            {
                for (int j = 0; j < pending.Count; j++)
                {
                    if (pending[j].chat.channelName == channels[i] && !pending[j].sent)
                    {
                        chatClient.PublishMessage(channels[i], JsonUtility.ToJson(pending[j].chat));
                        pending[j].sent = true;
                    }
                }
            }
        }

        pending.RemoveAll(x => x.sent);

        // Channels that failed to subscribe are also in this filtered list, so their queued
        // messages stay pending until a later subscription.
        channels = Array.FindAll(channels, x => x != globalChatChannelName && x != legionChatChannelName && x != profanityChannel);
        chatClient.Unsubscribe(channels);
    }

    /// <summary>
    /// Only subscribes; the actual publishing happens in OnSubscribed. Each queued entry triggers
    /// its own Subscribe call, even when several share a channel.
    /// </summary>
    private void SendPendingMessages()
    {
        for (int i = 0; i < pending.Count; i++)
        {
            chatClient.Subscribe(new string[] { pending[i].chat.channelName });
        }
    }

    /// <summary>
    /// The legionName parameter is used as the channel name, so callers pass the channel id. It
    /// also queues a legion-wide status update with no receiver.
    /// </summary>
    public void SendMemberMovement(string legionName, string playerName, string movement)
    {
        ChatFormat chat = new ChatFormat();
        chat.type = (int)ChatType.memberMovement;
        chat.username = playerName;
        chat.channelName = legionName;
        chat.msg = movement;

        PendingFormat send = new PendingFormat() { sent = false, chat = chat };

        pending.Add(send);

        SendUpdateStatus(string.Empty, true);

        SendPendingMessages();
    }

    /// <summary>
    /// id is the player who asked for help, and msg carries this helper's id for ReceiveHelp.
    /// updateVehicle lets the asker refresh its vehicle when the edit arrives.
    /// </summary>
    public void SendEditHelpRequest(int vehicleId, string upgrade, string playerId)
    {
        ChatFormat chat = new ChatFormat();
        chat.type = (int)ChatType.editHelpRequest;
        chat.id = playerId;
        chat.vehicleId = vehicleId;
        chat.upgrade = upgrade;
        chat.msg = MyProfile.Instance.profile.id.ToString();
        chat.channelName = legionChatChannelName;
        chat.updateVehicle = true;

        PendingFormat send = new PendingFormat() { sent = false, chat = chat };

        pending.Add(send);

        SendPendingMessages();
    }

    /// <summary>
    /// time is stored with the request. HasActiveHelpRequestForVehicle treats the request as active
    /// while this time is later than the PlayFab timestamp.
    /// </summary>
    public void SendHelpRequest(int vehicleId, string upgrade, ulong time)
    {
        ChatFormat chat = new ChatFormat();
        chat.type = (int)ChatType.helpRequest;
        chat.username = MyProfile.Instance.profile.name;
        chat.id = MyProfile.Instance.profile.id.ToString();
        chat.vehicleId = vehicleId;
        chat.upgrade = upgrade;
        chat.channelName = legionChatChannelName;
        chat.time = time;

        PendingFormat send = new PendingFormat() { sent = false, chat = chat };

        pending.Add(send);

        SendPendingMessages();
    }

    /// <summary>
    /// pos indexes helpRequests, so it must come from the current list. The delete carries the id
    /// and vehicle that DeleteChat matches on.
    /// </summary>
    public void SendDeleteHelpRequest(int pos)
    {
        ChatFormat chat = new ChatFormat();
        chat.channelName = legionChatChannelName;
        chat.type = (int)ChatType.delete;
        chat.typeToDelete = (int)ChatType.helpRequest;

        chat.id = helpRequests[pos].chat.id;
        chat.vehicleId = helpRequests[pos].chat.vehicleId;
        chat.time = helpRequests[pos].chat.time;

        PendingFormat send = new PendingFormat() { sent = false, chat = chat };

        pending.Add(send);

        SendPendingMessages();
    }

    /// <summary>
    /// Sent to the given legion's channel. The temporary subscription is dropped again by
    /// OnSubscribed.
    /// </summary>
    public void SendDeleteJoinRequest(string legionName, string playerId)
    {
        ChatFormat chat = new ChatFormat();
        chat.type = (int)ChatType.delete;
        chat.typeToDelete = (int)ChatType.joinRequest;
        chat.username = MyProfile.Instance.profile.name;
        chat.id = playerId;
        chat.channelName = legionName;

        PendingFormat send = new PendingFormat() { sent = false, chat = chat };

        pending.Add(send);

        SendPendingMessages();
    }

    /// <summary>
    /// Addressed to the target legion's channel rather than the player's own, so the subscription
    /// exists only long enough to publish.
    /// </summary>
    public void SendJoinRequestToChat(string legionName, string playerId)
    {
        ChatFormat chat = new ChatFormat();
        chat.type = (int)ChatType.joinRequest;
        chat.username = MyProfile.Instance.profile.name;
        chat.id = playerId;
        chat.channelName = legionName;

        PendingFormat send = new PendingFormat() { sent = false, chat = chat };

        pending.Add(send);

        SendPendingMessages();
    }

    /// <summary>
    /// The region comes from the live Photon connection when connected, otherwise from
    /// NetworkManager. The invite is also saved through LegionManager so it can be reloaded later.
    /// </summary>
    public void ResendLegionMatch(string roomID, string map, string username, MapType mode = MapType.Normal, MatchType matchType = MatchType.teamDeathMatch, int eventId = -1)
    {
        ChatFormat chat = new ChatFormat();
        chat.type = (int)ChatType.legionMatch;
        chat.id = roomID;
        chat.eventId = eventId;
        chat.username = username;
        chat.mode = mode;
        chat.match = matchType;
        chat.channelName = legionChatChannelName;
        chat.map = map;
        chat.mode = mode;
        chat.region = PhotonNetwork.connected ? PhotonNetwork.networkingPeer.CloudRegion : NetworkManager.region;
        chat.time = MyProfile.Instance.playfabTimestamp;

        PendingFormat send = new PendingFormat() { sent = false, chat = chat };

        pending.Add(send);

        LegionManager.Instance.SaveLegionMatch(chat);

        SendPendingMessages();
    }

    /// <summary>
    /// Queues a match invite for the legion channel and saves it through LegionManager. Receivers
    /// either add a row or refresh the row with the same room id.
    /// </summary>
    public void SendLegionMatch(string roomId, string creator, string map, MapType mode = MapType.Normal, MatchType matchType = MatchType.teamDeathMatch, int eventId = -1)
    {
        ChatFormat chat = new ChatFormat();
        chat.type = (int)ChatType.legionMatch;
        chat.id = roomId;
        chat.mode = mode;
        chat.match = matchType;
        chat.username = creator;
        chat.channelName = legionChatChannelName;
        chat.map = map;
        chat.eventId = eventId;
        chat.region = NetworkManager.region;
        chat.time = MyProfile.Instance.playfabTimestamp;

        PendingFormat send = new PendingFormat() { sent = false, chat = chat };

        pending.Add(send);

        LegionManager.Instance.SaveLegionMatch(chat);

        SendPendingMessages();
    }

    /// <summary>
    /// Queues a delete for every client and also removes the stored match through LegionManager.
    /// The local row goes away when this client receives its own delete message.
    /// </summary>
    public void SendDeleteLegionMatch(string legionMatchID, string creator, string legionName, MapType mode = MapType.Normal, MatchType matchType = MatchType.teamDeathMatch, int eventId = -1)
    {
        ChatFormat chat = new ChatFormat();
        chat.type = (int)ChatType.delete;
        chat.typeToDelete = (int)ChatType.legionMatch;
        chat.username = creator;
        chat.mode = mode;
        chat.match = matchType;
        chat.eventId = eventId;

        chat.id = legionMatchID;
        chat.channelName = legionName;

        PendingFormat send = new PendingFormat() { sent = false, chat = chat };

        pending.Add(send);

        SendPendingMessages();

        LegionManager.Instance.DeleteLegionMatch(legionMatchID, (int)mode, (int)matchType, eventId);
    }

    /// <summary>
    /// receiver is matched against each client's profile id in DisplayLegionMessage. Clients that
    /// are not the receiver only reload the legion screen, and only when the legion flag is set.
    /// </summary>
    public void SendUpdateStatus(string receiver, bool legion = false, bool vehicle = false)
    {
        ChatFormat chat = new ChatFormat();
        chat.type = (int)ChatType.updateStatus;
        chat.id = receiver;
        chat.updateLegion = legion;
        chat.updateVehicle = vehicle;
        chat.channelName = legionChatChannelName;

        PendingFormat send = new PendingFormat() { sent = false, chat = chat };

        pending.Add(send);

        SendPendingMessages();
    }

    /// <summary>
    /// Coroutine that sends msg over the profanity channel with this player's id as the username.
    /// It then yields every frame until OnGetMessages stores the reply for that id. A reply that
    /// differs from msg counts as profanity. On a pass with a success callback, the waiting overlay
    /// is left for that callback to hide.
    /// </summary>
    public IEnumerator CheckIfProfanity(Action success, Action fail, string msg)
    {
        if(UIManager.Instance != null)
        {
            UIManager.Instance.ShowWaitingOverlay();
        }

        bool isProfanity = false;

        chatClient.Subscribe(new string[] { profanityChannel });

        ChatFormat chat = new ChatFormat();
        chat.username = MyProfile.Instance.profile.id.ToString();
        chat.msg = msg;
        chat.channelName = profanityChannel;

        PendingFormat send = new PendingFormat() { sent = false, chat = chat };

        pending.Add(send);

        SendPendingMessages();

        while (returnProfanityWord == string.Empty)
        {
            yield return null;
        }

        if (returnProfanityWord != msg)
        {
            isProfanity = true;
        }

        returnProfanityWord = string.Empty;
        UnSuscribeProfanity();

        if (!isProfanity)
        {
            if (success != null)
            {
                success();
            }
            else if (UIManager.Instance != null)
            {
                UIManager.Instance.HideWaitingOverlay();
            }
        }
        else
        {
            if (UIManager.Instance != null)
            {
                UIManager.Instance.HideWaitingOverlay();
            }

            if (fail != null)
            {
                fail();
            }
        }
    }

    /// <summary>
    /// Leaves the profanity channel, which OnSubscribed deliberately keeps subscribed.
    /// </summary>
    public void UnSuscribeProfanity()
    {
        chatClient.Unsubscribe(new string[] { profanityChannel });
    }

    /// <summary>
    /// A request counts as active when it is this player's, is for this vehicle, and its time is
    /// still later than the PlayFab timestamp.
    /// </summary>
    public bool HasActiveHelpRequestForVehicle(int vehicleId)
    {
        for (int i = 0; i < helpRequests.Count; i++)
        {
            if (helpRequests[i].chat.id == MyProfile.Instance.profile.id && helpRequests[i].chat.vehicleId == vehicleId && helpRequests[i].chat.time > MyProfile.Instance.playfabTimestamp)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Finds the first active request for the vehicle, deletes its stored copy with the vehicle id
    /// padded to three digits (7 becomes "007"), broadcasts the delete to the legion, and stops.
    /// </summary>
    public void BoughtDeliverNow(int vehicleId)
    {
        for (int i = 0; i < helpRequests.Count; i++)
        {
            if (helpRequests[i].chat.id == MyProfile.Instance.profile.id && helpRequests[i].chat.vehicleId == vehicleId && helpRequests[i].chat.time > MyProfile.Instance.playfabTimestamp)
            {
                LegionManager.Instance.DeleteHelpRequest(helpRequests[i].chat.id, helpRequests[i].chat.vehicleId.ToString("000"));
                SendDeleteHelpRequest(i);
                return;
            }
        }
    }
}
