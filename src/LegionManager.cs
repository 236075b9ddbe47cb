/*
 * Every server call goes through Call, which adds the player's legion id and passes the function
 * name, the parameters and an optional result callback to MyProfile.Instance.Call.
 * LoadChatMessages parses the stored chat from JSON, hands each entry to UIChat by its type, then
 * loads the help requests, and only then redraws the legion channel once. Join and help answers
 * are parsed for a success flag, and the chat is touched only when it is true. Saves, deletes and
 * the heartbeat pass no callback, so their replies are ignored.
 */
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

/// <summary>
/// The legion's side on the server: its stored chat (messages, join requests, matches, member
/// movements and help requests) feeds the legion channel of UIChat, and the answers to join and
/// help requests go through cloud scripts before the chat tells the legion.
/// </summary>
public class LegionManager : MonoBehaviour
{
    /// <summary>
    /// One stored help request as read from JSON; the number of helpers shown in the chat is the
    /// length of this array.
    /// </summary>
    [Serializable]
    private class StoredHelpRequest
    {
        public ChatFormat chat;
        // The ids of the players that have helped.
        public string[] helpers;
    }

    /// <summary>
    /// The whole getLegionChat reply; JsonUtility fills these fields by matching their names in the
    /// JSON.
    /// </summary>
    [Serializable]
    private class StoredChat
    {
        public ChatFormat[] chat;
        public StoredHelpRequest[] helpRequests;
    }

    /// <summary>
    /// Reply of the join and help calls; if the success field is missing, it keeps its default of
    /// false.
    /// </summary>
    [Serializable]
    private class Answer
    {
        public bool success;
    }

    public static LegionManager Instance;

    void Awake()
    {
        Instance = this;
    }

    public void LoadChatMessages()
    {
        Call("getLegionChat", new Dictionary<string, string>(), json =>
        {
            StoredChat stored = JsonUtility.FromJson<StoredChat>(json);

            // Each loop stops at once if its array is null.
            for (int i = 0; stored.chat != null && i < stored.chat.Length; i++)
            {
                ChatFormat c = stored.chat[i];
                // Entries of any other type are skipped here; help requests come from their own
                // array below.
                switch ((ChatType)c.type)
                {
                    case ChatType.normalChat:
                        UIChat.Instance.LoadLegionMessages(c);
                        break;
                    case ChatType.joinRequest:
                        UIChat.Instance.LoadLegionRequests(c.username, c.flag, c.id);
                        break;
                    case ChatType.legionMatch:
                        UIChat.Instance.LoadLegionMatchRequest(c.username, c.id, c.map, c.region, c.time, c.mode, c.match, c.eventId);
                        break;
                    case ChatType.memberMovement:
                        UIChat.Instance.LoadMemberMovement(c.username, c.flag, c.msg);
                        break;
                }
            }

            for (int i = 0; stored.helpRequests != null && i < stored.helpRequests.Length; i++)
            {
                StoredHelpRequest h = stored.helpRequests[i];
                // The help count is the length of helpers, so a request with three helper ids
                // shows 3.
                UIChat.Instance.LoadHelpRequest(h.chat.id, h.chat.username, h.chat.vehicleId, h.chat.upgrade, h.helpers.Length, h.chat.time, h.helpers);
            }

            // The redraw comes after every entry is loaded, so the channel is drawn once with all
            // of them.
            UIChat.Instance.ReDrawLegion();
        });
    }

    public void SaveChatMessage(string msg)
    {
        Call("saveLegionChat", new Dictionary<string, string>() { { "msg", msg } }, null);
    }

    public void SendHeartbeat(string roomId)
    {
        Call("legionMatchHeartbeat", new Dictionary<string, string>() { { "roomId", roomId } }, null);
    }

    public void SaveLegionMatch(ChatFormat chat)
    {
        // The whole match is sent as a single JSON string under one parameter.
        Call("saveLegionMatch", new Dictionary<string, string>() { { "match", JsonUtility.ToJson(chat) } }, null);
    }

    public void DeleteLegionMatch(string roomId, int mode, int matchType, int eventId)
    {
        Call("deleteLegionMatch", new Dictionary<string, string>() { { "roomId", roomId }, { "mode", mode.ToString() }, { "matchType", matchType.ToString() }, { "eventId", eventId.ToString() } }, null);
    }

    public void DeleteHelpRequest(string playerId, string vehicleId)
    {
        Call("deleteHelpRequest", new Dictionary<string, string>() { { "playerId", playerId }, { "vehicleId", vehicleId } }, null);
    }

    public void AcceptJoinRequest(string user, ObscuredString id)
    {
        // The legion id is read before the call, so the messages sent in the callback name the
        // legion the request was made from, even if the profile changes before the reply arrives.
        string legionId = MyProfile.Instance.profile.legionId;
        Call("acceptJoinRequest", new Dictionary<string, string>() { { "playerId", id } }, json =>
        {
            if (JsonUtility.FromJson<Answer>(json).success)
            {
                // On success the request is first removed from the chat, and then the new member's
                // arrival is announced.
                UIChat.Instance.SendDeleteJoinRequest(legionId, id);
                UIChat.Instance.SendMemberMovement(legionId, user, "t");
            }
        });
    }

    public void CancelJoinRequest(string user, ObscuredString id)
    {
        string legionId = MyProfile.Instance.profile.legionId;
        Call("declineJoinRequest", new Dictionary<string, string>() { { "playerId", id } }, json =>
        {
            if (JsonUtility.FromJson<Answer>(json).success)
            {
                UIChat.Instance.SendDeleteJoinRequest(legionId, id);
            }
        });
    }

    // One help takes TitleData.helpRequestTimeGiven off the other player's upgrade.
    public void SendHelp(ObscuredString userId, string vehicleId, string upgrade, UIHelpRequest item)
    {
        Call("sendHelp", new Dictionary<string, string>() { { "playerId", userId }, { "vehicleId", vehicleId }, { "upgrade", upgrade } }, json =>
        {
            if (JsonUtility.FromJson<Answer>(json).success)
            {
                item.SetHelpSent();
                // vehicleId must be the vehicle id written as integer text, because int.Parse
                // throws on anything else.
                UIChat.Instance.SendEditHelpRequest(int.Parse(vehicleId), upgrade, userId);
            }
        });
    }

    // Every call names the player's legion.
    private void Call(string function, Dictionary<string, string> parameters, Action<string> onResult)
    {
        // Changes the caller's dictionary in place; Dictionary.Add throws if it already holds a
        // legionId key, so callers pass fresh dictionaries without one.
        parameters.Add("legionId", MyProfile.Instance.profile.legionId);
        MyProfile.Instance.Call(function, parameters, onResult);
    }
}
