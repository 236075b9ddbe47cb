using UnityEngine;

/// <summary>
/// A squad's drone or spider. Every client moves it the same way from the squad's shared data: it
/// runs at the target, weaving from side to side, and blows up on contact with a tank.
/// </summary>
public class SuicideUnit : SquadUnitBase
{
    [SerializeField]
    private float turnSpeed = 5f;
    [SerializeField]
    private float explosionTime = 2f;

    /// <summary>
    /// randOffset sets where in its weave the unit starts, randDir which side it weaves to first.
    /// </summary>
    internal override void StartAt (Vector3 position, float randOffset, float randDir)
    {
        CancelInvoke();
        pos = position;
        _transform.position = pos;
        offset = randOffset * Mathf.PI * 2f;
        rotDir = randDir < 0.5f ? -1 : 1;
        velocity = Vector3.zero;
        body.SetActive(true);
        explosion.SetActive(false);
        coll.enabled = true;
        alive = true;
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Without a target the unit waits where it is.
    /// </summary>
    internal override void UnitUpdate (float dt, float photonTime)
    {
        if (!alive)
            return;

        velocity = Vector3.zero;
        if (controller.target != null)
        {
            Vector3 dir = controller.target.position - pos;
            dir.y = 0;
            if (dir.sqrMagnitude > 0.01f)
            {
                dir.Normalize();
                Vector3 side = new Vector3(dir.z, 0, -dir.x) * rotDir;
                velocity = dir * controller.speed + side * (Mathf.Sin(photonTime * controller.frecuency + offset) * controller.amplitude);
            }
        }

        pos += velocity * dt;
        _transform.position = pos;
        if (velocity.sqrMagnitude > 0.01f)
        {
            _transform.rotation = Quaternion.Slerp(_transform.rotation, Quaternion.LookRotation(velocity), dt * turnSpeed);
        }
    }

    /// <summary>
    /// fast hides the unit at once, with no blast.
    /// </summary>
    internal override void ExplodeInternal (bool fast = false)
    {
        alive = false;
        velocity = Vector3.zero;
        if (fast)
        {
            Disable();
            return;
        }
        body.SetActive(false);
        explosion.SetActive(true);
        coll.enabled = false;
        SoundManager.Instance.Play3D(SoundName.generic_explotion, pos);
        Invoke("Disable", explosionTime);
    }
}
