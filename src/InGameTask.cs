/*
 * Tracks progress on the in-match tasks received from the server and, once every task reaches its
 * target, calls the PlayFab cloud script taskCompleted to grant the reward. Set must run first,
 * because the progress methods loop over activeTask using taskCount. The completed flag blocks
 * repeat requests; a failed or empty reply clears it, so the next matching AddProgress retries the
 * grant. A tech reward is put into an empty defensive or offensive slot when one exists, otherwise
 * it is offered as extra tech on the weapon buttons.
 */
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;

public class InGameTask : MonoBehaviour
{
    /// <summary>
    /// A task is complete once count reaches target, so a target of 0 or less starts out complete.
    /// </summary>
    internal class Task
    {
        internal IGTask type;
        internal ObscuredInt target;
        internal ObscuredInt count;

        internal Task(IGTask type, int target)
        {
            this.type = type;
            this.target = target;
            this.count = 0;
        }

        internal bool Completed
        {
            get
            {
                return count >= target;
            }
        }
    }

    static InGameTask _instance;
    /// <summary>
    /// On first use, finds an existing InGameTask in the scene or creates a GameObject holding one,
    /// then caches it.
    /// </summary>
    internal static InGameTask Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<InGameTask>();
                if (_instance == null)
                {
                    _instance = new GameObject("InGameTask", typeof(InGameTask)).GetComponent<InGameTask>();
                }
            }
            return _instance;
        }
    }

    internal Task[] activeTask;
    internal RewardType rewardType;
    internal int rewardId;
    ObscuredInt id;
    ObscuredBool completed = false;
    /// <summary>
    /// The vehicle id that last counted toward twoVehicles; starting at 500 lets the first kill
    /// count unless activeVehicle is 500.
    /// </summary>
    uint killVehicle = 500;
    int taskCount;
    /// <summary>
    /// killTime marks when the current killTime window began, and killTimeTarget is its length in
    /// seconds.
    /// </summary>
    ObscuredFloat killTime = 0;
    ObscuredFloat killTimeTarget = 20;

    /// <summary>
    /// Builds one Task per entry of task.type, paired with task.target at the same index; a name
    /// that is not an IGTask makes Enum.Parse throw. The reward is one letter followed by a number,
    /// so "d12" gives Decal with rewardId 12. An unrecognised letter leaves rewardType unchanged.
    /// </summary>
    internal void Set(ServerTask task)
    {
        activeTask = new Task[task.type.Length];
        taskCount = activeTask.Length;
        for (int i = 0; i < taskCount; i++)
        {
            activeTask[i] = new Task((IGTask)Enum.Parse(typeof(IGTask), task.type[i]), task.target[i]);
        }
        id = task.id;
        rewardId = int.Parse(task.reward.Remove(0, 1));
        switch (task.reward.Remove(1, task.reward.Length - 1))
        {
            case "t":
                rewardType = RewardType.Tech;
                break;
            case "d":
                rewardType = RewardType.Decal;
                break;
            case "p":
                rewardType = RewardType.Pattern;
                break;
        }
        GUIInGameTask.Instance.Setup();
    }

    internal void AddProgress(IGTask type, int count = 1)
    {
        if (completed)
        {
            return;
        }
        for (int i = 0; i < taskCount; i++)
        {
            if (activeTask[i].type == type)
            {
                if (!activeTask[i].Completed)
                {
                    switch (type)
                    {
                        // The window is fixed rather than sliding. For example, kills at 100 s,
                        // 110 s and 125 s give counts 1, 2, then 1, because 125 is more than 20 s
                        // after the window began at 100.
                        case IGTask.killTime:
                            if(Time.time - killTime > killTimeTarget)
                            {
                                killTime = Time.time;
                                activeTask[i].count = 1;
                            }
                            else
                            {
                                activeTask[i].count += count;
                            }
                            break;
                        // Only a kill made in a vehicle other than the last counted one adds
                        // progress, so repeat kills in the same vehicle count once.
                        case IGTask.twoVehicles:
                            if (killVehicle != MyProfile.Instance.profile.activeVehicle)
                            {
                                activeTask[i].count += count;
                                killVehicle = MyProfile.Instance.profile.activeVehicle;
                            }
                            break;
                        default:
                            activeTask[i].count += count;
                            break;
                    }

                    // The popup shows only on the call that makes the task complete, because tasks
                    // that are already complete skip this block.
                    if (activeTask[i].Completed)
                    {
                        GUIInGameTask.Instance.ShowPopup(activeTask[i]);
                    }
                }

                // Runs for every matching task, including completed ones, which is what lets a
                // failed grant be retried.
                CheckComplete();
            }
        }
    }

    internal void ResetProgress(IGTask type)
    {
        if (completed)
        {
            return;
        }
        for (int i = 0; i < taskCount; i++)
        {
            if (activeTask[i].type == type)
            {
                if (activeTask[i].Completed)
                {
                    // A completed task is never reset.
                    continue;
                }
                activeTask[i].count = 0;
            }
        }
    }

    internal int GetCompletedCount()
    {
        int complete = 0;
        for (int i = 0; i < taskCount; i++)
        {
            if (activeTask[i].Completed)
            {
                complete++;
            }
        }
        return complete;
    }

    /// <summary>
    /// Returns early while any task is unfinished; an empty task list passes straight through as
    /// complete. completed is set before the request, so calls made while it is in flight send
    /// nothing.
    /// </summary>
    void CheckComplete()
    {
        if (completed)
        {
            return;
        }

        for (int i = 0; i < activeTask.Length; i++)
        {
            if (!activeTask[i].Completed)
            {
                return;
            }
        }
        completed = true;

        ExecuteCloudScriptRequest rq = new ExecuteCloudScriptRequest();
        rq.FunctionName = "taskCompleted";
        rq.FunctionParameter = new Dictionary<string, string>()
            { {"id", id.ToString() } };

        MyProfile.SetCloudScriptRevision(ref rq);
		PlayFabClientAPI.ExecuteCloudScript(rq, result =>
            {
                if (result.FunctionResult == null || !MyProfile.Instance)
                {
                    completed = false;
                    return;
                }
                OpenMystery om = JsonUtility.FromJson<OpenMystery>(result.FunctionResult.ToString());

                if (string.IsNullOrEmpty(om.itemId))
                {
                    completed = false;
                    return;
                }
                // Like the reward string in Set, itemId is one letter for the kind followed by a
                // numeric id.
                string type = om.itemId.Remove(1, om.itemId.Length - 1);

                if (type == "t")
                {
                    int itemId = int.Parse(om.itemId.Remove(0, 1));
                    int amount = om.amount;
                    MyProfile.Instance.profile.UpdateTechCount(itemId, amount, om.instanceId);
                    bool slotCheck = true;
                    // slotCheck ends false when the item filled an empty slot or already sits in
                    // one; then the weapon buttons show a call to action for that category.
                    // Otherwise the item becomes extraTech.
                    TechCategory cat = Enums.GetTechCategory((Tech)itemId);

                    switch (cat)
                    {
                        case TechCategory.defensive:
                            if (MyProfile.Instance.profile.activeDefensive == -1)
                            {
                                slotCheck = false;
                                MyProfile.Instance.profile.activeDefensive = itemId;
                                Equip(om.itemId);
                            }
                            break;
                        case TechCategory.offensive:
                            if (MyProfile.Instance.profile.activeOffensive == -1)
                            {
                                slotCheck = false;
                                MyProfile.Instance.profile.activeOffensive = itemId;
                                Equip(om.itemId);
                            }
                            break;
                    }
                    if (slotCheck)
                    {
                        if (MyProfile.Instance.profile.activeDefensive == itemId || MyProfile.Instance.profile.activeOffensive == itemId)
                        {
                            slotCheck = false;
                        }
                    }

                    if (WeaponButtons.Instance)
                    {
                        if (slotCheck)
                        {
                            WeaponButtons.Instance.extraTech = itemId;
                        }
                        WeaponButtons.Instance.RefreshSuperWeaponBtn(false);
                        if (!slotCheck)
                        {
                            WeaponButtons.Instance.ActiveCTA(cat);
                        }
                    }
                }
                if (type == "d")
                {
                    MyProfile.Instance.profile.AddNewDecal(om.itemId, om.expiration);
                }
                if (type == "p")
                {
                    MyProfile.Instance.profile.AddNewPattern(om.itemId, om.expiration);
                }
            },
            error =>
            {
                completed = false;
            });
    }

    /// <summary>
    /// Asks the cloud script equipItem to equip the full item id; both its result and its error are
    /// ignored.
    /// </summary>
    void Equip(string itemId)
    {
        ExecuteCloudScriptRequest rq = new ExecuteCloudScriptRequest();
        MyProfile.SetCloudScriptRevision(ref rq);
        rq.FunctionName = "equipItem";
        rq.FunctionParameter = new Dictionary<string, string>()
            { {"id", itemId } };
        PlayFabClientAPI.ExecuteCloudScript(rq, result =>
            {
            },
            error =>
            {
            });
    }
}
