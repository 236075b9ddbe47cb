using UnityEngine;

/// <summary>
/// The vehicle's trails, one per TerrainType in the enum's order; only the current terrain's
/// trail is on.
/// </summary>
public class TrailsList : MonoBehaviour {
	[Header("Trails List")]
	[SerializeField] private GameObject[] trails;

	public void SetTrail(TerrainType terrain){
		for(int i = 0; i < trails.Length; i++)
			trails[i].SetActive(i == (int)terrain);
	}
}
