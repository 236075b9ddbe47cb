// Stand-in for Photon PUN classic's PhotonNetwork (not the library): the Photon cloud in process with
// one local client. Server answers and callbacks reach every active MonoBehaviour one frame later.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using Object = UnityEngine.Object;

public class NetworkingPeer
{
	public CloudRegionCode CloudRegion { get; internal set; }
}

public static class PhotonNetwork
{
	public const int MAX_VIEW_IDS = 1000;
	const short NoRandomMatchFound = 32760, GameDoesNotExist = 32758, JoinFailedWithRejoinerNotFound = 32748, InvalidOperation = -2;

	static bool isOfflineMode, online;
	// Bumped whenever the connection starts or ends, so that a server answer still on its way is dropped.
	static int attempt;
	static string lastRoomName;
	static int lastSubId, lastSceneSubId;
	static bool ticking;
	static float serializeDue;
	static readonly List<GameObject> instantiated = new List<GameObject>();
	internal static readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();
	internal static NetworkingPeer networkingPeer = new NetworkingPeer();

	public static bool autoJoinLobby = true;
	public static PhotonPlayer player { get; private set; } = new PhotonPlayer(-1);
	public static bool connecting { get; private set; }
	public static Room room { get; private set; }

	public static bool connected { get { return isOfflineMode || online; } }
	public static bool inRoom { get { return room != null; } }
	public static bool isMasterClient { get { return isOfflineMode || room != null && room.masterClientId == player.ID; } }
	public static PhotonPlayer masterClient
	{
		get { return isOfflineMode ? player : room == null ? null : PhotonPlayer.Find(room.masterClientId); }
	}
	public static PhotonPlayer[] playerList
	{
		get { return room == null ? new[] { player } : room.players.OrderBy(p => p.ID).ToArray(); }
	}
	/// <summary>
	/// This stub takes the time from this machine's realtimeSinceStartup and gives 0 while not
	/// connected; PUN gives a clock synchronised with the server.
	/// </summary>
	public static int ServerTimestamp { get { return connected ? (int)(Time.realtimeSinceStartup * 1000f) : 0; } }
	public static double time { get { return (uint)ServerTimestamp / 1000.0; } }

	public static bool offlineMode
	{
		get { return isOfflineMode; }
		set
		{
			if (value == isOfflineMode) return;
			if (value && connected)
			{
				Debug.LogError("Can't start OFFLINE mode while connected!");
				return;
			}
			if (connecting) { connecting = false; attempt++; }
			isOfflineMode = value;
			if (value) Later("OnConnectedToMaster");
			else { room = null; player.ID = -1; }
		}
	}

	// --- The host's and tests' part (not PUN's): the server's rooms, remote players, failures. ---

	// Every room on the stand-in's server: those the game created and those the host listed.
	public static readonly List<Room> rooms = new List<Room>();
	// Regions whose ConnectToRegion fails.
	public static readonly HashSet<CloudRegionCode> failingRegions = new HashSet<CloudRegionCode>();
	public static int ping = 50;
	// Every RPC sent, whoever it went to (this client runs those that include it at once).
	public static readonly List<SentRpc> sentRpcs = new List<SentRpc>();

	public class SentRpc
	{
		public PhotonView view;
		public string methodName;
		public PhotonTargets? target;
		public PhotonPlayer player;
		public object[] args;
	}

	// Lists a room that other clients made, with those players in it (the first is its master).
	public static Room AddRoom(string name, RoomOptions options, TypedLobby typedLobby, params string[] playerNames)
	{
		var r = new Room(name, options, typedLobby);
		foreach (string n in playerNames) r.NewPlayer(n);
		r.masterClientId = r.players.Count > 0 ? r.players[0].ID : 0;
		rooms.Add(r);
		return r;
	}

	// A remote player joins the room this client is in.
	public static PhotonPlayer AddRemotePlayer(string nickName)
	{
		if (room == null) throw new InvalidOperationException("AddRemotePlayer: this client is in no room.");
		PhotonPlayer p = room.NewPlayer(nickName);
		Later("OnPhotonPlayerConnected", p);
		return p;
	}

	// A remote player leaves the room this client is in.
	public static void RemoveRemotePlayer(PhotonPlayer remote)
	{
		if (room == null || remote == player || !room.players.Contains(remote)) return;
		room.players.Remove(remote);
		PlayerLeft(room, remote.ID);
		Later("OnPhotonPlayerDisconnected", remote);
	}

	// Forgets everything (called by EngineHost.Reset).
	public static void Reset()
	{
		attempt++;
		isOfflineMode = online = connecting = ticking = false;
		autoJoinLobby = true;
		player = new PhotonPlayer(-1);
		room = null;
		lastRoomName = null;
		lastSubId = lastSceneSubId = 0;
		serializeDue = 0f;
		networkingPeer = new NetworkingPeer();
		rooms.Clear();
		failingRegions.Clear();
		ping = 50;
		sentRpcs.Clear();
		views.Clear();
		instantiated.Clear();
	}

	// --- Connection ---

	public static bool ConnectToRegion(CloudRegionCode region, string gameVersion)
	{
		// gameVersion is never read here, so clients of any version meet; PUN adds it to the app
		// version, which keeps versions apart.
		if (connecting || online)
		{
			Debug.LogWarning("ConnectToRegion() failed. Can only connect while in state 'Disconnected'.");
			return false;
		}
		if (isOfflineMode)
		{
			isOfflineMode = false;
			room = null;
			player.ID = -1;
			Debug.LogWarning("ConnectToRegion() disabled the offline mode. No longer offline.");
		}
		if (region == CloudRegionCode.none || failingRegions.Contains(region)) return false;
		networkingPeer.CloudRegion = region;
		connecting = true;
		Answer(() =>
		{
			connecting = false;
			online = true;
			EngineHost.Broadcast(autoJoinLobby ? "OnJoinedLobby" : "OnConnectedToMaster");
		}, ++attempt);
		return true;
	}

	/// <summary>
	/// Neither branch sends a callback; PUN's Disconnect ends with OnDisconnectedFromPhoton, in
	/// offline mode too.
	/// </summary>
	public static void Disconnect()
	{
		if (isOfflineMode)
		{
			isOfflineMode = false;
			room = null;
			player.ID = -1;
			return;
		}
		attempt++;
		connecting = online = false;
		LeaveRoom();
	}

	public static bool ReconnectAndRejoin()
	{
		if (connecting || online)
		{
			Debug.LogWarning("ReconnectAndRejoin() failed. Can only connect while in state 'Disconnected'.");
			return false;
		}
		if (lastRoomName == null)
		{
			Debug.LogWarning("ReconnectAndRejoin() failed. It seems the client doesn't have any previous room to re-join.");
			return false;
		}
		if (isOfflineMode) { isOfflineMode = false; room = null; player.ID = -1; }
		if (failingRegions.Contains(networkingPeer.CloudRegion)) return false;
		connecting = true;
		string name = lastRoomName;
		Answer(() =>
		{
			connecting = false;
			online = true;
			Rejoin(name);
		}, ++attempt);
		return true;
	}

	/// <summary>
	/// This stub returns the fixed ping field; PUN measures the round trip.
	/// </summary>
	public static int GetPing()
	{
		return ping;
	}

	// Nothing is queued: RPCs are recorded as they are sent.
	public static void SendOutgoingCommands() {}

	// --- Lobby and rooms ---

	public static bool JoinLobby(TypedLobby typedLobby)
	{
		// typedLobby is not read here; PUN joins that lobby and sends its room list.
		if (!online || room != null) return false;
		Answer(() => EngineHost.Broadcast("OnJoinedLobby"), attempt);
		return true;
	}

	public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers, MatchmakingMode matchingType, TypedLobby typedLobby, string sqlLobbyFilter, string[] expectedUsers = null)
	{
		if (isOfflineMode)
		{
			if (room != null)
			{
				Debug.LogError("JoinRandomRoom failed. In offline mode you still have to leave a room to enter another.");
				return false;
			}
			EnterOfflineRoom("offline room", null, false);
			return true;
		}
		if (!online || room != null)
		{
			Debug.LogError("JoinRandomRoom failed. Client is not on Master Server or not yet ready to call operations. Wait for callback: OnJoinedLobby or OnConnectedToMaster.");
			return false;
		}
		// matchingType and expectedUsers are not read here; PUN follows the matchmaking mode and
		// holds slots for the expected users.
		Answer(() =>
		{
			Func<Room, bool> sql;
			try { sql = typedLobby != null && typedLobby.Type == LobbyType.SqlLobby ? SqlLobbyFilter.Parse(sqlLobbyFilter) : r => true; }
			catch (FormatException e)
			{
				EngineHost.Broadcast("OnPhotonRandomJoinFailed", new object[] { InvalidOperation, e.Message });
				return;
			}
			Purge();
			// FillRoom: the oldest room that fits; an empty room is kept for a rejoin only.
			Room found = rooms.FirstOrDefault(r => r.IsOpen && r.IsVisible && (r.MaxPlayers == 0 || r.PlayerCount < r.MaxPlayers)
				&& r.PlayerCount > 0
				&& TypedLobby.Same(r.lobby, typedLobby) && (expectedMaxPlayers == 0 || r.MaxPlayers == expectedMaxPlayers)
				&& (expectedCustomRoomProperties == null || expectedCustomRoomProperties.All(p => Equals(r.CustomProperties[p.Key], p.Value)))
				&& sql(r));
			if (found == null) EngineHost.Broadcast("OnPhotonRandomJoinFailed", new object[] { NoRandomMatchFound, "No match found" });
			else Enter(found, false, found.lastActorNr + 1);
		}, attempt);
		return true;
	}

	public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
	{
		if (isOfflineMode)
		{
			if (room != null)
			{
				Debug.LogError("CreateRoom failed. In offline mode you still have to leave a room to enter another.");
				return false;
			}
			EnterOfflineRoom(roomName, roomOptions, true);
			return true;
		}
		if (!online || room != null)
		{
			Debug.LogError("CreateRoom failed. Client is not on Master Server or not yet ready to call operations. Wait for callback: OnJoinedLobby or OnConnectedToMaster.");
			return false;
		}
		Answer(() =>
		{
			var r = new Room(roomName ?? Guid.NewGuid().ToString(), roomOptions, typedLobby);
			rooms.Add(r);
			Enter(r, true, 1);
		}, attempt);
		return true;
	}

	public static bool ReJoinRoom(string roomName)
	{
		if (isOfflineMode)
		{
			Debug.LogError("ReJoinRoom failed due to offline mode.");
			return false;
		}
		if (!online || room != null)
		{
			Debug.LogError("ReJoinRoom failed. Client is not on Master Server or not yet ready to call operations. Wait for callback: OnJoinedLobby or OnConnectedToMaster.");
			return false;
		}
		if (string.IsNullOrEmpty(roomName))
		{
			Debug.LogError("ReJoinRoom failed. A roomname is required. If you don't know one, how will you join?");
			return false;
		}
		Answer(() => Rejoin(roomName), attempt);
		return true;
	}

	public static bool SetMasterClient(PhotonPlayer masterClientPlayer)
	{
		// The master changes at once, and no OnMasterClientSwitched is sent, here or in
		// PlayerLeft; in PUN the switch goes through the server, and every client gets that
		// callback.
		if (!connected || !isMasterClient || isOfflineMode || masterClientPlayer == null) return false;
		room.masterClientId = masterClientPlayer.ID;
		return true;
	}

	// The kicked client leaves at once, as its PUN would on the master's request.
	public static bool CloseConnection(PhotonPlayer kickPlayer)
	{
		if (!connected) return false;
		if (!isMasterClient)
		{
			Debug.LogError("CloseConnection: Only the masterclient can kick another player.");
			return false;
		}
		if (kickPlayer == null)
		{
			Debug.LogError("CloseConnection: No such player connected!");
			return false;
		}
		RemoveRemotePlayer(kickPlayer);
		return true;
	}

	static void EnterOfflineRoom(string roomName, RoomOptions roomOptions, bool created)
	{
		room = new Room(roomName, roomOptions, null) { offline = true, masterClientId = 1, lastActorNr = 1 };
		player.ID = 1;
		room.players.Add(player);
		lastSubId = lastSceneSubId = 0;
		if (created) Later("OnCreatedRoom");
		Later("OnJoinedRoom");
	}

	static void Enter(Room r, bool created, int id)
	{
		r.lastActorNr = Math.Max(r.lastActorNr, id);
		if (!r.players.Exists(p => p.ID == r.masterClientId)) r.masterClientId = id;
		player.ID = id;
		r.players.Add(player);
		r.rejoinId = 0;
		r.emptySince = -1f;
		room = r;
		lastRoomName = r.Name;
		lastSubId = lastSceneSubId = 0;
		if (created) EngineHost.Broadcast("OnCreatedRoom");
		EngineHost.Broadcast("OnJoinedRoom");
		if (!ticking)
		{
			ticking = true;
			EngineHost.Post(SerializeViews);
		}
	}

	static void Rejoin(string roomName)
	{
		Purge();
		Room r = rooms.Find(x => x.Name == roomName);
		if (r == null)
			EngineHost.Broadcast("OnPhotonJoinRoomFailed", new object[] { GameDoesNotExist, "Game does not exist" });
		else if (r.rejoinId == 0 || r.playerTtl > 0 && Time.realtimeSinceStartup > r.leftAt + r.playerTtl / 1000f)
			EngineHost.Broadcast("OnPhotonJoinRoomFailed", new object[] { JoinFailedWithRejoinerNotFound, "Found no inactive actor" });
		else
			Enter(r, false, r.rejoinId);
	}

	static void LeaveRoom()
	{
		Room r = room;
		if (r == null) return;
		room = null;
		int id = player.ID;
		player.ID = -1;
		r.players.Remove(player);
		if (r.offline) return;
		r.rejoinId = r.playerTtl != 0 ? id : 0;
		r.leftAt = Time.realtimeSinceStartup;
		PlayerLeft(r, id);
	}

	static void PlayerLeft(Room r, int id)
	{
		if (r.masterClientId == id)
		{
			PhotonPlayer next = r.players.OrderBy(p => p.ID).FirstOrDefault();
			r.masterClientId = next == null ? 0 : next.ID;
		}
		if (r.PlayerCount == 0) r.emptySince = Time.realtimeSinceStartup;
	}

	// Rooms close once their last player has been gone for EmptyRoomTtl.
	static void Purge()
	{
		float now = Time.realtimeSinceStartup;
		rooms.RemoveAll(r => r.emptySince >= 0f && r.PlayerCount == 0 && now >= r.emptySince + r.emptyRoomTtl / 1000f);
	}

	// A server answer: runs next frame unless the connection it belongs to has ended.
	static void Answer(Action action, int forAttempt)
	{
		EngineHost.Post(() => { if (forAttempt == attempt) action(); });
	}

	static void Later(string message, object argument = null)
	{
		EngineHost.Post(() => EngineHost.Broadcast(message, argument));
	}

	// --- Instantiation ---

	public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data)
	{
		// group is not used here, and no other client learns of the object; PUN sends an
		// instantiation event to the room.
		if (!connected || room == null)
		{
			Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Client should be in a room.");
			return null;
		}
		return Spawn(prefabName, position, rotation, data, player.ID);
	}

	public static GameObject InstantiateSceneObject(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data)
	{
		if (!connected || room == null)
		{
			Debug.LogError("Failed to InstantiateSceneObject prefab: " + prefabName + ". Client should be in a room.");
			return null;
		}
		if (!isMasterClient)
		{
			Debug.LogError("Failed to InstantiateSceneObject prefab: " + prefabName + ". Client is not the MasterClient in this room.");
			return null;
		}
		return Spawn(prefabName, position, rotation, data, 0);
	}

	static GameObject Spawn(string prefabName, Vector3 position, Quaternion rotation, object[] data, int ownerId)
	{
		var prefab = (GameObject)Resources.Load(prefabName, typeof(GameObject));
		if (prefab == null)
		{
			Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Verify the Prefab is in a Resources folder (and not in a subfolder)");
			return null;
		}
		if (prefab.GetComponentsInChildren<PhotonView>(true).Length == 0)
		{
			Debug.LogError("Failed to Instantiate prefab:" + prefabName + ". Prefab must have a PhotonView component.");
			return null;
		}
		// The clone is built as if in the editor so that its views hold their ids and data before Awake.
		bool wasEditing = EngineHost.editing;
		if (!wasEditing) EngineHost.BeginEdit();
		GameObject go = Object.Instantiate(prefab, position, rotation);
		int first = 0;
		foreach (PhotonView view in go.GetComponentsInChildren<PhotonView>(true))
		{
			view.viewID = AllocateViewID(ownerId);
			if (first == 0) first = view.viewID;
			view.instantiationId = first;
			view.instantiationData = data;
		}
		instantiated.Add(go);
		if (!wasEditing) EngineHost.EndEdit();
		return go;
	}

	static int AllocateViewID(int ownerId)
	{
		while (true)
		{
			int sub = ownerId == 0 ? ++lastSceneSubId : ++lastSubId;
			if (sub >= MAX_VIEW_IDS) throw new Exception("AllocateViewID() failed. User " + ownerId + " is out of subIds, as all viewIDs are used.");
			if (!views.ContainsKey(ownerId * MAX_VIEW_IDS + sub)) return ownerId * MAX_VIEW_IDS + sub;
		}
	}

	/// <summary>
	/// Only the local object is removed here; PUN also tells the other clients to destroy it and
	/// clears its cached instantiation.
	/// </summary>
	public static void Destroy(GameObject targetGo)
	{
		PhotonView view = targetGo.GetComponent<PhotonView>();
		if (view == null)
		{
			Debug.LogError("Failed to 'network-remove' GameObject because has no PhotonView components: " + targetGo);
			return;
		}
		if (room != null && !view.isMine)
		{
			Debug.LogError("Failed to 'network-remove' GameObject. Client is neither owner nor masterClient taking over for owner who left: " + view);
			return;
		}
		if (view.instantiationId < 1)
		{
			Debug.LogError("Failed to 'network-remove' GameObject because it is missing a valid InstantiationId on view: " + view + ". Not Destroying GameObject or PhotonViews!");
			return;
		}
		instantiated.Remove(targetGo);
		Object.Destroy(targetGo);
	}

	public static void DestroyAll()
	{
		if (!isMasterClient)
		{
			Debug.LogError("Couldn't call DestroyAll() as only the master client is allowed to call this.");
			return;
		}
		foreach (GameObject go in instantiated) Object.Destroy(go);
		instantiated.Clear();
	}

	// --- RPCs and serialization ---

	internal static void RPC(PhotonView view, string methodName, PhotonTargets? target, PhotonPlayer targetPlayer, object[] parameters)
	{
		if (!connected)
		{
			Debug.LogError("Cannot send messages when not connected. Either connect to Photon OR use offline mode!");
			return;
		}
		if (room == null)
		{
			Debug.LogWarning("RPCs can only be sent in rooms. Call of \"" + methodName + "\" gets executed locally only, if at all.");
			return;
		}
		if (target == null && targetPlayer == null)
		{
			Debug.LogError("RPC can't be sent to target PhotonPlayer being null! Did not send \"" + methodName + "\" call.");
			return;
		}
		if (view.viewID < 1) Debug.LogError("Illegal view ID:" + view.viewID + " method: " + methodName + " GO:" + view.gameObject.name);
		sentRpcs.Add(new SentRpc { view = view, methodName = methodName, target = target, player = targetPlayer, args = parameters });
		// Every target except Others runs here at once, MasterClient and AllViaServer included;
		// PUN runs a MasterClient call only on the master, and an AllViaServer call only when the
		// server sends it back.
		if (targetPlayer != null ? targetPlayer == player : target != PhotonTargets.Others) ExecuteRpc(view, methodName, parameters);
	}

	static void ExecuteRpc(PhotonView view, string methodName, object[] args)
	{
		int found = 0, called = 0;
		foreach (UnityEngine.MonoBehaviour mb in view.GetComponents<UnityEngine.MonoBehaviour>())
			foreach (MethodInfo m in mb.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				if (m.Name != methodName || !m.IsDefined(typeof(PunRPC), false)) continue;
				found++;
				object[] call = Arguments(m.GetParameters(), args);
				if (call == null) continue;
				called++;
				try { m.Invoke(mb, call); }
				catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
			}
		if (called > 0) return;
		string types = string.Join(", ", args.Select(a => a == null ? "null" : a.GetType().Name));
		if (found == 0)
			Debug.LogError("PhotonView with ID " + view.viewID + " has no method \"" + methodName + "\" marked with the [PunRPC](C#) or @PunRPC(JS) property! Args: " + types);
		else
			Debug.LogError("PhotonView with ID " + view.viewID + " has no method \"" + methodName + "\" that takes " + args.Length + " argument(s): " + types);
	}

	// The call's arguments for a method, as PUN matches them (an enum parameter takes its underlying
	// type; a trailing PhotonMessageInfo is supplied), or null when the method does not take them.
	static object[] Arguments(ParameterInfo[] ps, object[] args)
	{
		int n = args.Length;
		bool withInfo = ps.Length == n + 1 && ps[n].ParameterType == typeof(PhotonMessageInfo);
		if (ps.Length != n && !withInfo) return null;
		var call = new object[ps.Length];
		for (int i = 0; i < n; i++)
		{
			Type t = ps[i].ParameterType;
			object a = args[i];
			if (a != null && !t.IsInstanceOfType(a))
			{
				if (t.IsEnum && Enum.GetUnderlyingType(t) == a.GetType()) a = Enum.ToObject(t, a);
				else return null;
			}
			call[i] = a;
		}
		if (withInfo) call[n] = new PhotonMessageInfo(ServerTimestamp);
		return call;
	}

	// Ten times a second while others are in the room, the views owned here write their observed
	// components' state (which nobody reads back).
	static void SerializeViews()
	{
		if (room == null) { ticking = false; return; }
		// The interval is fixed at 0.1 s, ten times a second; PUN follows sendRateOnSerialize,
		// which defaults to 10.
		EngineHost.Post(SerializeViews);
		if (isOfflineMode || !room.players.Exists(p => p != player) || Time.realtimeSinceStartup < serializeDue) return;
		serializeDue = Time.realtimeSinceStartup + 0.1f;
		foreach (PhotonView view in views.Values.ToArray())
		{
			if (!view || !view.isMine || view.ObservedComponents == null || !view.gameObject.activeInHierarchy) continue;
			foreach (Component c in view.ObservedComponents)
			{
				MethodInfo m = c == null ? null : c.GetType().GetMethod("OnPhotonSerializeView", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
					null, new[] { typeof(PhotonStream), typeof(PhotonMessageInfo) }, null);
				if (m == null) continue;
				try { m.Invoke(c, new object[] { new PhotonStream(true), new PhotonMessageInfo(ServerTimestamp) }); }
				catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
			}
		}
	}
}
