/// <summary>
/// The XP earned in the match.
/// </summary>
public class XPCounter : ScoreCounterBase {
    internal static XPCounter Instance = null;

    protected override void Awake() {
        base.Awake();
        Instance = this;
    }
}
