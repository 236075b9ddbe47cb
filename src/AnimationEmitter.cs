using UnityEngine;

public class AnimationEmitter : MonoBehaviour
{
	[HideInInspector]
	public bool canEmit;
	[SerializeField]
	ParticleSystem ps;
	[SerializeField]
	int particleCount = 2;

	void Awake()
	{
		canEmit = !MyProfile.Instance || MyProfile.Instance.Effects;
	}

	/// <summary>
	/// Emits nothing while canEmit is false: with the player's effects off.
	/// </summary>
	public void Emit()
	{
        if (canEmit == true)
		    ps.Emit(particleCount);
	}
}
