/*
 * Keeps a separate physics body in step with an owner transform and drives the owner's visual mesh
 * from it. Each frame the body takes the owner's horizontal position and yaw, but keeps its own
 * height and tilt within limits. The result is then copied onto the mesh. Set must be called with
 * an owner before Update runs, because Update reads the owner without checking it.
 */
using UnityEngine;

public class PhysicTank : MonoBehaviour {

    Transform owner;
    Transform ownerMesh;
    Vector3 rot = Vector3.zero;
    Vector3 v;
    Transform _transform;

    void Awake()
    {
        _transform = transform;
    }

    void OnEnable()
    {
        Setup();
    }

    void Update()
    {
        // The mesh lookup repeats here because Setup may run before the InGameVehicleData child
        // exists. Until it is found, Update does nothing.
        if (ownerMesh == null)
        {
            InGameVehicleData data = owner.GetComponentInChildren<InGameVehicleData>(true);
            if (data)
            {
                ownerMesh = data.transform;
            }
            else
                return;
        }
        v = owner.position;
        // Height follows the physics body but stays within half a unit of the owner. For example,
        // an owner at y=2 keeps the body between 1.5 and 2.5.
        v.y = Mathf.Clamp(_transform.position.y, owner.position.y - 0.5f, owner.position.y + 0.5f);
        _transform.position = v;
        rot = _transform.eulerAngles;
        rot.y = owner.eulerAngles.y;
        rot.x = AngleClamp(rot.x);
        rot.z = AngleClamp(rot.z);
        _transform.eulerAngles = rot;
        ownerMesh.position = _transform.position;
        ownerMesh.rotation = _transform.rotation;
    }

    public void Set(Transform owner)
    {
        this.owner = owner;
        BoxCollider bc = GetComponentInChildren<BoxCollider>();
        Vector3 size = bc.size;
        size.x = owner.GetComponent<BoxCollider>().size.x;
        size.z = owner.GetComponent<BoxCollider>().size.z;
        bc.size = size;
        Setup();
    }

    void Setup()
    {
        if (owner == null)
            return;
        if (ownerMesh == null)
        {
            InGameVehicleData data = owner.GetComponentInChildren<InGameVehicleData>(true);
            if (data)
            {
                ownerMesh = data.transform;
            }
        }
        Collider[] cols = GetComponentsInChildren<Collider>();
        for (int i = 0; i < cols.Length; i++)
        {
            // Ignoring collisions between the owner's collider and each child collider stops the
            // body from pushing against the owner it tracks.
            Physics.IgnoreCollision(owner.GetComponent<Collider>(), cols[i]);
        }
        _transform.position = owner.position;
        _transform.rotation = owner.rotation;
    }

    float AngleClamp(float ang)
    {
        // Wrapping first turns an angle such as 350 into -10, so the clamp keeps it at -10 instead
        // of snapping it to 35.
        while (ang > 180)
            ang -= 360;
        while (ang < -180)
            ang += 360;
        ang = Mathf.Clamp(ang, -35, 35);
        return ang;
    }
}
