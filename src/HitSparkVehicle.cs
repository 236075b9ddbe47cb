/*
 * A singleton that replays one shared particle system at a hit position, restoring the rotation
 * saved in Awake so every burst faces the same way. It plays the configured sound only when
 * hasSound is set.
 */
using UnityEngine;

public class HitSparkVehicle : MonoBehaviour
{
    [Header("Hit Spark Vehicle")]
    [SerializeField] private ParticleSystem ps;
    private Quaternion startRotation;

    public static HitSparkVehicle Instance;
    [Header("Sound")]
    [SerializeField] private bool hasSound;
    [SerializeField] private SoundName sound;

    void Awake()
    {
        startRotation = ps.transform.rotation;
        Instance = this;
    }

    public void Emit(Vector3 position)
    {
        ps.transform.position = position;
        ps.transform.rotation = startRotation;
        ps.Play();

        if(hasSound)
        {
            SoundManager.Instance.Play3D(sound, position);
        }
    }
}
