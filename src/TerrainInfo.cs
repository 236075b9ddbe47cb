using UnityEngine;

/// <summary>
/// A "terrain" trigger zone: the ground's kind and how much it shakes the vehicles driving on it.
/// </summary>
public class TerrainInfo : MonoBehaviour {
	[Header("Terrain Info")]
	public TerrainType terrainType;
	public float noiseFactor = 0.05f;
}
