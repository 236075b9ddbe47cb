/*
 * Holds scene-wide layer masks and bullet tuning on a component that sets itself as the static
 * Instance in Awake. It also offers static helpers that steer a bullet's height toward a fixed
 * level: 0.25 normally, or -0.25 under a bridge. The per-frame helper reads
 * Instance.correctionSpeed, so a GameParams must have run Awake before it is called.
 */
using UnityEngine;

public class GameParams : MonoBehaviour 
{
    [Header("Weapons Layers")]
    public LayerMask groundShootMask;
    public LayerMask waterShootMask;
    public LayerMask skyShootMask;
	public LayerMask waterUnderBridge;

    [Header("Bullets Layers")]
    public LayerMask bulletGroundMask;
	public LayerMask bulletUnderBridgeMask;
    public LayerMask bulletWaterMask;
    [Header("FloorMask")]
    public LayerMask floor;

    public static GameParams Instance;
    [Header("Bullet Height")]
    public float correctionSpeed = 8;
    [Header("bullet speed cap")]
    public float speedCap = 50f;

    /// <summary>
    /// Static, so its value is held by the class itself and does not belong to any one GameParams
    /// instance.
    /// </summary>
    public static RadarMode radarMode = RadarMode.miniMap;

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Moves y toward the target by correctionSpeed per second and snaps to the target once it is
    /// reached. For example, with speed 8 and deltaTime 0.02, y 1.0 drops by 0.16 per frame. Air
    /// bullets below 0.25 and ground bullets above 0.25 jump straight to 0.25.
    /// </summary>
    public static Vector3 CorrectBulletHeight(Vector3 pos, bool underBridge, bool airVehicle = false)
    {
        if(airVehicle)
        {
            if (pos.y > 0.25f)
            {
                pos.y -= Time.deltaTime * Instance.correctionSpeed;
            }
            else
            {
                pos.y = 0.25f;
            }
            return pos;
        }
        if (underBridge)
        {
            if (pos.y > -0.25f)
            {
                pos.y -= Time.deltaTime * Instance.correctionSpeed;
            }
            else
            {
                pos.y = -0.25f;
            }
        }
        else
        {
            if (pos.y < 0.25f)
            {
                pos.y += Time.deltaTime * Instance.correctionSpeed;
            }
            else
            {
                pos.y = 0.25f;
            }
        }
        return pos;
    }
    /// <summary>
    /// Mathf.Lerp clamps factor to 0..1, so factor 1 lands exactly on the target. For example,
    /// startY 1 with factor 0.5 gives 0.625.
    /// </summary>
    public static Vector3 CorrectBulletHeight(Vector3 pos, float startY, float factor, bool underBridge, bool airVehicle = false)
    {
        if (airVehicle)
        {
            pos.y = Mathf.Lerp(startY, 0.25f, factor);
            return pos;
        }
        if (underBridge)
        {
            pos.y = Mathf.Lerp(startY, -0.25f, factor);
        }
        else
        {
            pos.y = Mathf.Lerp(startY, 0.25f, factor);
        }
        return pos;
    }
}
