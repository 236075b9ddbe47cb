using UnityEngine;

public class AnimationEmitter : MonoBehaviour
{
	[HideInInspector]
	public bool canEmit;
	[SerializeField]
	ParticleSystem ps;
	[SerializeField]
	int particleCount = 2;

	/// <summary>
	/// Emits nothing while canEmit is false, which is its default.
	/// </summary>
	public void Emit()
	{
        if (canEmit == true)
		    ps.Emit(particleCount);
	}
}
