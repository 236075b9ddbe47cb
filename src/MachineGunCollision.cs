using UnityEngine;

/// <summary>
/// The particles of a model's machine gun. Its sub-emitters (sparks, shells) are moved under the
/// turret so that they turn with it.
/// </summary>
public class MachineGunCollision : MonoBehaviour {
	[Header("Machine Gun Collision")]
	[SerializeField] private Transform[] subParticles;

	public void SetSubparticlesParent(Transform parent){
		for(int i = 0; i < subParticles.Length; i++)
			subParticles[i].SetParent(parent, true);
	}
}
