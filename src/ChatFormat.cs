using System;

/// <summary>
/// One chat message as it travels as JSON on a Photon Chat channel; type is a ChatType, and the
/// legion's system messages carry their data in the other fields.
/// </summary>
[Serializable]
public class ChatFormat
{
    public int type;
    public int typeToDelete;
    public int rank;
    public int vehicleId;
    public int eventId;

    public string username;
    public string msg;
    public string channelName;
    public string id;
    public string map;
    public string upgrade;
    public string flag;

    // Server time in ms.
    public ulong time;

    public MapType mode;
    public MatchType match;
    public CloudRegionCode region;

    public bool updateLegion;
    public bool updateVehicle;
}
