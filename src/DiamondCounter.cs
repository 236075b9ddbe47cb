/*
 * Score counter for diamonds that seeds its extra count from the saved profile and exposes the
 * live count through a static property. Positive additions that are not only visual are reported
 * to the goldCollector in-game task.
 */
using UnityEngine;

public class DiamondCounter : ScoreCounterBase {
    internal static CodeStage.AntiCheat.ObscuredTypes.ObscuredInt diamond {
        // Reads 0 and ignores writes while no instance exists.
        get { return (Instance) ? Instance.count : 0; }
        set { if (Instance) { Instance.count = value; } }
    }

    protected override void Awake() {
        extraCount = MyProfile.Instance.profile.diamond;
        useExtra = true;
        base.Awake();
        Instance = this;
    }

    internal static DiamondCounter Instance = null;

    internal override void Add(CodeStage.AntiCheat.ObscuredTypes.ObscuredInt c,bool onlyVisual = false) {
        extraCount = MyProfile.Instance.profile.diamond;

        if (!onlyVisual && c > 0) {
            InGameTask.Instance.AddProgress(IGTask.goldCollector, c);
        }            
        base.Add(c,  onlyVisual);
    }
}
