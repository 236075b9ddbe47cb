/*
 * Shows the profile's legion name and asks the server for that legion's members, writing their
 * names one per line. OnEnable runs Reload every time the screen is enabled.
 */
using System;
using System.Collections.Generic;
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
        // The name is set at once, but the member list changes only when the answer arrives, so
        // the two can disagree until then.
        legionName.text = MyProfile.Instance.profile.legion;

        MyProfile.Instance.Call("getLegionMembers", new Dictionary<string, string>() { { "legionId", MyProfile.Instance.profile.legionId } }, json =>
        {
            LeaderboardUser[] list = JsonUtility.FromJson<LegionMembers>(json).members;
            // An empty member array gives an empty text.
            members.text = string.Join("\n", Array.ConvertAll(list, m => m.name));
        });
    }
}
