/// <summary>
/// A map that quick match may pick: from the player's level tier, if loaded, weighted by chance.
/// </summary>
[System.Serializable]
public class MapData {
    public string name;
    public int tier;
    public float chance;
    public bool loaded;
}
