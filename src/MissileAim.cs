/*
 * Drives a ground reticle for aiming missile-type weapons, exposed through a static Instance and
 * hidden right after Awake. Each Update moves pos, either by gliding to a point given to
 * SetTarget, by steering with the d-pad, or by raycasting the touch point onto layer 17. It then
 * clamps pos to a horizontal radius around the player's tank set by Setup. When
 * MyProfile.autoTarget is on, Update leaves pos alone and only applies the clamp. CanShoot
 * switches the release label and the reticle colour.
 */
using UnityEngine;
using UnityEngine.UI;

public class MissileAim : MonoBehaviour
{
    [Header("Missile Aim")]
    [SerializeField]
    private GameObject normal;

    [SerializeField]
    private GameObject lightGO;

    [SerializeField]
    private GameObject release;

    [SerializeField]
    private Material mat;

    [SerializeField]
    private float autoAimSpeed = 7f;
    [SerializeField]
    private float manualAimSpeed = 4f;

    [SerializeField]
    private Color green = new Color(0.627f, 0.824f, 0.031f);

    [SerializeField]
    private Color red = new Color(0.725f, 0.137f, 0.137f);


    private RaycastHit hit;

    /// <summary>
    /// Stays at 1 until Setup supplies the weapon's range.
    /// </summary>
    private float maxDistance = 1f;
    private float maxDistanceSqr = 1f;

    [SerializeField]
    private float acceleration = 1f;

    /// <summary>
    /// Reticle target position on the ground, kept at y = 0.1 and read from outside the class.
    /// </summary>
    internal Vector3 pos;

    private Transform _transform;

    private Vector3 targetPosition;

    [HideInInspector]
    public bool autoAim;

    private float currentDistance;
    private float currentSpeed;

    public static MissileAim Instance;
    /// <summary>
    /// Shared d-pad input; y drives movement along world z.
    /// </summary>
    public static Vector2 dPadPos = Vector2.zero;

    public float DistancePercent
    {
        get
        {
            // This is a ratio of squared distances, so a reticle at half range reports 0.25, not
            // 0.5.
            return currentDistance / maxDistanceSqr;
        }
    }

    private void Awake()
    {
        _transform = transform;
        Instance = this;
        gameObject.SetActive(false);
    }

    private void OnEnable()
    {
        release.GetComponent<TextMesh>().text = MyProfile.autoTarget ? "LOCKED" : "RELEASE";
        if (MyProfile.autoTarget)
        {
            return;
        }
        if (MissileAim.dPadPos.sqrMagnitude != 0 && CameraSmoothFollow.Instance && CameraSmoothFollow.Instance.tankController)
        {
            // With manual aim and the d-pad held, the reticle starts at the tank instead of where
            // it was last left.
            pos = CameraSmoothFollow.Instance.tankController.transform.position;
            pos.y = 0.1f;
            _transform.position = pos;
        }
        autoAim = false;
        // The d-pad speed ramp starts at 10% of its cap, 0.4 with the defaults.
        currentSpeed = manualAimSpeed * 0.1f;
    }

    private void OnDisable()
    {
        autoAim = false;
        currentDistance = 0f;
    }

    private void Update()
    {
        if (!CameraSmoothFollow.Instance || !CameraSmoothFollow.Instance.tankController)
        {
            return;
        }
        float t = Time.deltaTime;
        if (release.activeSelf)
        {
            // Pulses the release label's scale between 0.9 and 1.1.
            release.transform.localScale = Vector3.one + Mathf.Sin(Time.time * 10) / 10 * Vector3.one;
        }

        if (!MyProfile.autoTarget)
        {
            if (autoAim)
            {
                pos = Vector3.MoveTowards(pos, targetPosition, t * autoAimSpeed);
                // The glide ends within about 0.32 units of the target, since the squared-distance
                // threshold is 0.1. After that, d-pad or touch input takes over again.
                if ((pos - targetPosition).sqrMagnitude < 0.1f)
                {
                    autoAim = false;
                }
            }
            else
            {
                float touchSqr = dPadPos.sqrMagnitude;
                if (touchSqr != 0)
                {
                    // Speed ramps by acceleration per second up to manualAimSpeed: from 0.4 to 4
                    // at rate 1 takes 3.6 seconds. It is reset only in OnEnable, not when the
                    // d-pad is released.
                    currentSpeed += t * acceleration;
                    if(currentSpeed > manualAimSpeed)
                    {
                        currentSpeed = manualAimSpeed;
                    }
                    float step = t * currentSpeed;
                    pos.x += dPadPos.x * step;
                    pos.z += dPadPos.y * step;
                }
                else if (Physics.Raycast(RectTransformUtility.ScreenPointToRay(CameraSmoothFollow.Instance.cam, TouchJoystick.touchPos), out hit, Mathf.Infinity, 1 << 17))
                {
                    pos = hit.point;
                    pos.y = 0.1f;
                }
            }
        }
        Vector3 fromTank = pos - CameraSmoothFollow.Instance.tankController.transform.position;
        fromTank.y = 0f;
        currentDistance = fromTank.sqrMagnitude;
        // Out-of-range points are pulled back along the same direction. With maxDistance 10, a
        // point 20 units away ends up 10 units out, and currentDistance becomes 100.
        if (currentDistance > maxDistanceSqr)
        {
            fromTank = fromTank.normalized * maxDistance;
            currentDistance = maxDistanceSqr;
            pos = CameraSmoothFollow.Instance.tankController.transform.position + fromTank;
        }
        pos.y = 0.1f;
        _transform.position = pos;
    }

    public void Setup(WeaponType weapon, float maxDistance)
    {
        // Missiles show the normal reticle; every other weapon type shows lightGO.
        if (weapon == WeaponType.missile)
        {
            normal.SetActive(true);
            lightGO.SetActive(false);
        }
        else
        {
            normal.SetActive(false);
            lightGO.SetActive(true);
        }
        maxDistanceSqr = maxDistance * maxDistance;
        this.maxDistance = maxDistance;
    }
    public void CanShoot(bool can)
    {
        if (can != release.activeSelf)
        {
            release.SetActive(can);
        }
        // This changes the referenced material asset itself, so every renderer using that material
        // changes colour.
        mat.color = can ? green : red;
    }

    public void SetTarget(TankController t)
    {
        if (t != null)
        {
            // Leads a moving target by half a second: a velocity of (4,0,0) places the aim 2 units
            // ahead.
            targetPosition = t.transform.position + t.playerVelocity * 0.5f;
            targetPosition.y = 0.1f;
            autoAim = true;
        }
        else
        {
            autoAim = false;
        }
    }
}
