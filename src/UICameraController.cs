using UnityEngine;

/// <summary>
/// Moves the garage camera smoothly to look at the selected upgrade's part.
/// </summary>
public class UICameraController : MonoBehaviour
{
    public static UICameraController Instance;

    // By UpgradeType.
    [SerializeField] private Transform[] targets;
    [SerializeField] private float speed = 3f;

    private Transform target;

    void Awake()
    {
        Instance = this;
    }

    public void SetInterpolationTarget(int upgrade, int lvl)
    {
        target = targets[upgrade];
    }

    void LateUpdate()
    {
        if (target == null)
        {
            return;
        }

        float t = Time.deltaTime * speed;
        transform.position = Vector3.Lerp(transform.position, target.position, t);
        transform.rotation = Quaternion.Slerp(transform.rotation, target.rotation, t);
    }
}
