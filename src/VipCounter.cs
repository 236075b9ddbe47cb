/*
 * Publishes the latest awakened instance as Instance after base setup.
 */
using UnityEngine;

public class VipCounter : ScoreCounterBase {
    public static VipCounter Instance = null;

    protected override void Awake() {
        base.Awake();
        Instance = this;
    }
}
