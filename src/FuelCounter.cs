/*
 * Score counter for fuel, reachable through a static instance set after base setup.
 */
using UnityEngine;

public class FuelCounter : ScoreCounterBase {
    public static FuelCounter Instance = null;

    protected override void Awake() {
        base.Awake();
        Instance = this;
    }
}
