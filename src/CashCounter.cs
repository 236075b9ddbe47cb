using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// The money earned in the match.
/// </summary>
public class CashCounter : ScoreCounterBase {
    internal static CashCounter Instance = null;

    /// <summary>
    /// Reads 0 while no counter exists in the scene.
    /// </summary>
    internal static ObscuredInt cash {
        get { return (Instance) ? Instance.count : 0; }
    }

    protected override void Awake() {
        base.Awake();
        Instance = this;
    }

    /// <summary>
    /// isV3 is the flag's name at its caller (SquadUnitBase), which passes false; it changes nothing.
    /// </summary>
    internal override void Add(ObscuredInt c, bool isV3 = false) {
        base.Add(c);
    }
}
