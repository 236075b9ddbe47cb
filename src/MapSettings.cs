using UnityEngine;

/// <summary>
/// A map's spawn points by vehicle type, barrel spots, domination points and ground.
/// </summary>
public class MapSettings : MonoBehaviour
{
    public static MapSettings Instance;

    [Header("Spawn")]
    public Vector3[] tankSpawn;
    public Vector3[] boatSpawn;
    public Vector3[] heliSpawn;

    [Header("Barrels")]
    public Vector3[] barrelSpawn;
    public int barrelAmount;

    [Header("Domination")]
    public DominationPoint[] dominationPoints;

    [Header("Terrain")]
    public float defaultNoise = 0.05f;
    public TerrainType terrainType = TerrainType.normal;
    public TerrainType terrainTypeSky = TerrainType.normal;

    void Awake()
    {
        Instance = this;
    }
}
