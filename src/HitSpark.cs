/*
 * A singleton that moves one shared particle system to a hit point, aims it along forward, plays
 * it and plays a ricochet sound there.
 */
using UnityEngine;

public class HitSpark : MonoBehaviour
{
    public static HitSpark Instance;
    [Header("Hit Spark")]
    [SerializeField] private ParticleSystem ps;

    void Awake()
    {
        Instance = this;
    }

    public void Emit(Vector3 position, Vector3 forward)
    {
        ps.transform.position = position;
        ps.transform.forward = forward;
        ps.Play();

        SoundManager.Instance.Play3D(SoundName.ricochet, position);
    }
}
