using System;
using System.Collections.Generic;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The player's legion screen: its name and members, loaded again when the legion changes.
/// </summary>
public class UIMyLegion : MonoBehaviour
{
    [Serializable]
    private class LegionMembers
    {
        public LeaderboardUser[] members;
    }

    public static UIMyLegion Instance;

    [SerializeField] private Text legionName;
    [SerializeField] private Text members;

    void Awake()
    {
        Instance = this;
    }

    void OnEnable()
    {
        Reload();
    }

    public void Reload()
    {
        legionName.text = MyProfile.Instance.profile.legion;

        ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest();
        MyProfile.SetCloudScriptRevision(ref request);
        request.FunctionName = "getLegionMembers";
        request.FunctionParameter = new Dictionary<string, string>() { { "legionId", MyProfile.Instance.profile.legionId } };
        PlayFabClientAPI.ExecuteCloudScript(request, result =>
        {
            LeaderboardUser[] list = JsonUtility.FromJson<LegionMembers>(result.FunctionResult.ToString()).members;
            members.text = string.Join("\n", Array.ConvertAll(list, m => m.name));
        }, error => Debug.Log(error.ErrorMessage));
    }
}
