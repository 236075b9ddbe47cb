/*
 * Exposes a single opacity value, 0.5 by default, set in the inspector.
 */
using UnityEngine;

public class CamoAmount : MonoBehaviour {

[Header("Camo Amount")]
	public float opacity = 0.5f;
	
}
