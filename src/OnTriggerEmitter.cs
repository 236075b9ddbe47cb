/*
 * Emits emitCount particles from ps when a "floor"-tagged collider leaves this trigger, unless the
 * profile's Effects flag was off at Awake.
 */
using UnityEngine;

public class OnTriggerEmitter : MonoBehaviour
{
	[SerializeField]
	ParticleSystem ps;
	[SerializeField]
	int emitCount = 20;

    bool useEffects = true;

    void Awake()
    {
        useEffects = MyProfile.Instance.Effects;
    }

	void OnTriggerExit(Collider other)
	{
        if (!useEffects)
        {
            return;
        }

		if (other.CompareTag("floor"))
        {
            ps.Emit(emitCount);
        }

	}
}
