// Stand-in for Photon PUN classic's rooms, lobbies and players (not the library): Room, RoomOptions,
// TypedLobby, LobbyType, MatchmakingMode and PhotonPlayer, held in process by PhotonNetwork.
using System;
using System.Collections.Generic;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public enum LobbyType : byte
{
	Default = 0,
	SqlLobby = 2
}

public enum MatchmakingMode : byte
{
	FillRoom = 0
}

public class TypedLobby
{
	public string Name;
	public LobbyType Type;

	public TypedLobby() { Name = string.Empty; Type = LobbyType.Default; }
	public TypedLobby(string name, LobbyType type) { Name = name; Type = type; }

	internal static bool Same(TypedLobby a, TypedLobby b)
	{
		return (a == null ? string.Empty : a.Name ?? string.Empty) == (b == null ? string.Empty : b.Name ?? string.Empty)
			&& (a == null ? LobbyType.Default : a.Type) == (b == null ? LobbyType.Default : b.Type);
	}
}

public class RoomOptions
{
	public bool IsVisible { get; set; } = true;
	public bool IsOpen { get; set; } = true;
	public byte MaxPlayers { get; set; }
	public int PlayerTtl { get; set; }
	public int EmptyRoomTtl { get; set; }
	public Hashtable CustomRoomProperties { get; set; }
	public string[] CustomRoomPropertiesForLobby { get; set; } = new string[0];
}

public class Room
{
	public string Name { get; private set; }
	public Hashtable CustomProperties { get; private set; }
	public bool IsOpen { get; set; }
	public bool IsVisible { get; set; }
	public byte MaxPlayers { get; private set; }
	public int PlayerCount { get { return players.Count; } }

	internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();
	internal readonly string[] propsListedInLobby;
	internal readonly TypedLobby lobby;
	internal readonly int playerTtl, emptyRoomTtl;
	internal bool offline;
	internal int masterClientId, lastActorNr;
	// The local client's actor number while it may rejoin (0: it may not), and when it left.
	internal int rejoinId;
	internal float leftAt, emptySince = -1f;

	internal Room(string name, RoomOptions options, TypedLobby lobby)
	{
		options = options ?? new RoomOptions();
		Name = name;
		CustomProperties = new Hashtable();
		if (options.CustomRoomProperties != null)
			foreach (KeyValuePair<object, object> p in options.CustomRoomProperties) CustomProperties[p.Key] = p.Value;
		propsListedInLobby = options.CustomRoomPropertiesForLobby ?? new string[0];
		IsOpen = options.IsOpen;
		IsVisible = options.IsVisible;
		MaxPlayers = options.MaxPlayers;
		playerTtl = options.PlayerTtl;
		emptyRoomTtl = options.EmptyRoomTtl;
		this.lobby = lobby;
	}

	public void SetCustomProperties(Hashtable propertiesToSet)
	{
		PhotonPlayer.Merge(CustomProperties, propertiesToSet);
	}

	// What the lobby sees of a property: only those listed for the lobby.
	internal object LobbyProperty(string key)
	{
		return Array.IndexOf(propsListedInLobby, key) >= 0 ? CustomProperties[key] : null;
	}

	internal PhotonPlayer NewPlayer(string nickName)
	{
		var p = new PhotonPlayer(++lastActorNr) { NickName = nickName };
		players.Add(p);
		return p;
	}
}

public class PhotonPlayer
{
	public int ID { get; internal set; }
	public string NickName { get; set; }
	public Hashtable CustomProperties { get; private set; }
	// A player who leaves is taken out of the room (the local one may rejoin by name): none stays inactive.
	public bool IsInactive { get { return false; } }

	internal PhotonPlayer(int id)
	{
		ID = id;
		CustomProperties = new Hashtable();
	}

	public void SetCustomProperties(Hashtable propertiesToSet)
	{
		Merge(CustomProperties, propertiesToSet);
	}

	// String keys only; a null value removes the key, as Photon does.
	internal static void Merge(Hashtable target, Hashtable propertiesToSet)
	{
		if (propertiesToSet == null) return;
		foreach (KeyValuePair<object, object> p in propertiesToSet)
		{
			if (!(p.Key is string)) continue;
			if (p.Value == null) target.Remove(p.Key); else target[p.Key] = p.Value;
		}
	}

	public static PhotonPlayer Find(int ID)
	{
		if (PhotonNetwork.player.ID == ID) return PhotonNetwork.player;
		return PhotonNetwork.room == null ? null : PhotonNetwork.room.players.Find(p => p.ID == ID);
	}
}
