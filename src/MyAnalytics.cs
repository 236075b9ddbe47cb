/*
 * Every public Track method passes its event name and values to the private Track, which joins
 * them into one line with the name first and the values separated by commas. Currency changes and
 * parameter dictionaries are first flattened into single space-separated strings, so each one
 * stays a single value in the line.
 */
using System.Collections.Generic;
using TiltingPoint;

/// <summary>
/// Analytics events. The service is not part of the game: each event is kept in tracked, one line
/// each, and written to the log.
/// </summary>
public static class MyAnalytics
{
    public static readonly List<string> tracked = new List<string>();

    public static List<CurrencyChange> economicChange = new List<CurrencyChange>();
    public static Dictionary<string, object> dic = new Dictionary<string, object>();

    public static void TrackBattle(InGameData data, string reason, int position, int result, string photonError)
    {
        // The obscured counters are cast to int, so the line shows their numbers.
        Track("battle", reason, position, result, photonError, (int)data.money, (int)data.diamond, (int)data.kill);
    }

    public static void TrackIAPStoreOpen(string from)
    {
        Track("iap_store_open", from);
    }

    public static void TrackFtueInGame(int step, string name)
    {
        // For example, TrackFtueInGame(2, "aim") records "ftue_in_game: 2, aim".
        Track("ftue_in_game", step, name);
    }

    public static void TrackFtueMetaGame(int step, string name)
    {
        Track("ftue_meta_game", step, name);
    }

    public static void TrackFtueCompleted()
    {
        Track("ftue_completed");
    }

    public static void TrackBuyUpgrade(List<CurrencyChange> change, string item, string from, Dictionary<string, object> parameters)
    {
        Track("buy_upgrade", item, from, Changes(change), Parameters(parameters));
    }

    public static void TrackDeliverUpgrade(List<CurrencyChange> change, string item, string from, Dictionary<string, object> parameters)
    {
        Track("deliver_upgrade", item, from, Changes(change), Parameters(parameters));
    }

    private static string Changes(List<CurrencyChange> change)
    {
        // Two changes, gold 100 and gems -5, become "gold 100 gems -5"; an empty list gives an
        // empty string.
        List<string> s = new List<string>();
        foreach (CurrencyChange c in change)
            s.Add(c.Name + " " + c.Amount);
        return string.Join(" ", s.ToArray());
    }

    private static string Parameters(Dictionary<string, object> parameters)
    {
        // Each pair becomes key=value, for example "slot=2 level=3", in the dictionary's
        // enumeration order.
        List<string> s = new List<string>();
        foreach (KeyValuePair<string, object> p in parameters)
            s.Add(p.Key + "=" + p.Value);
        return string.Join(" ", s.ToArray());
    }

    private static void Track(string name, params object[] values)
    {
        // string.Join calls ToString on each value; with no values, as in TrackFtueCompleted, the
        // line ends right after the colon and space.
        string line = name + ": " + string.Join(", ", values);
        tracked.Add(line);
        UnityEngine.Debug.Log("analytics " + line);
    }
}
