using UnityEngine;

/// <summary>
/// The model's painted body: its renderer and the material that takes pattern and decal.
/// </summary>
[System.Serializable]
public class VehicleDetailMesh {
	public Renderer renderer;
	public int materialId;
}
