using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>
/// The room's clock: the master writes the server time at which the match started into the room
/// properties, and every client reads the time since then. The master marks the clock as checked
/// (isOk) once it trusts it; the others wait for that mark.
/// </summary>
public class InRoomTime : MonoBehaviour
{
    private const string StartTimeKey = "#rt";
    private const string IsOkKey = "#ok";

    public bool IsRoomTimeSet
    {
        get { return PhotonNetwork.inRoom && PhotonNetwork.room.CustomProperties.ContainsKey(StartTimeKey); }
    }

    public int RoomTimestamp
    {
        get { return IsRoomTimeSet ? unchecked(PhotonNetwork.ServerTimestamp - (int)PhotonNetwork.room.CustomProperties[StartTimeKey]) : 0; }
    }

    public float RoomTime
    {
        get { return RoomTimestamp / 1000f; }
    }

    public bool isOk
    {
        get { return PhotonNetwork.inRoom && PhotonNetwork.room.CustomProperties.ContainsKey(IsOkKey); }
    }

    public void SetIsOk()
    {
        PhotonNetwork.room.SetCustomProperties(new Hashtable { { IsOkKey, true } });
    }

    /// <summary>
    /// Sets the server time the match started at; 0 stands for now.
    /// </summary>
    public void ResetTimestamp(int startTimestamp)
    {
        if (startTimestamp == 0)
            startTimestamp = PhotonNetwork.ServerTimestamp;

        PhotonNetwork.room.SetCustomProperties(new Hashtable { { StartTimeKey, startTimestamp } });
    }

    void OnJoinedRoom()
    {
        if (PhotonNetwork.isMasterClient && !IsRoomTimeSet)
            ResetTimestamp(0);
    }
}
