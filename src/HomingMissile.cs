/*
 * Flies a pooled homing missile by moving its transform each frame, turning it in the horizontal
 * plane toward a target and following the height of whatever lies ahead. A linecast from the
 * previous position to the current one finds hits between frames. On a hit, only the owning client
 * (isMine) sends damage RPCs, and every copy then calls Impact, which shows the explosion and
 * deactivates the object three seconds later through Disable. OnEnable resets the per-flight state
 * when the object is reused, so the spawner sets its fields after activation and then calls
 * SetState to pick the visuals.
 */
using UnityEngine;
[RequireComponent(typeof(Rigidbody))]
public class HomingMissile : MonoBehaviour {
    [HideInInspector]
    public Transform target;
    [HideInInspector]
    public bool isMine;
    [HideInInspector]
    public Rigidbody rig;
    private GameObject explosion;
    private GameObject body;
    private GameObject trail;
    [HideInInspector]
    public float speed = 1;
    [HideInInspector]
    public int bulletDamage = 10;
    [HideInInspector]
    public int shooterId = -1;
    [HideInInspector]
    public float acceleration = 10;
    [HideInInspector]
    public float maxSpeed = 50;
    private float destroyTime = 5;
    [HideInInspector]
    public bool underBridge;
    [HideInInspector]
    public bool skyVehicle;
    [SerializeField]
    [Header("Level States")]
    BulletState[] states;

    [HideInInspector]
    public float steeringStart = 4;
    [HideInInspector]
    public float steeringEnd = 10;
    [HideInInspector]
    public float steeringAcceleration = 1;
    private float steering = 4;
    private Transform objectAhead;
    private float rayCastTimer;
    private RaycastHit hit;
    [HideInInspector]
    public LayerMask hitMask;
    public Vector3 prevPos = Vector3.zero;
    [HideInInspector]
    public VehicleType shooterType;
    [HideInInspector]
    public Collider collide;
    void Awake() {
        rig = GetComponent<Rigidbody>();
        collide = GetComponent<Collider>();
    }

    void OnEnable() {
        // Cancels a pending Disable from the previous flight, so a reused missile is not switched
        // off while flying.
        CancelInvoke();
        impacted = false;
        destroyTime = 5f;
        shooterId = -1;
        isMine = false;
        rig.velocity = Vector3.zero;
        rig.angularVelocity = Vector3.zero;
        steering = steeringStart;
        objectAhead = null;
    }

    void Update() {
        destroyTime -= Time.deltaTime;

        if (target != null) {
            // Turn rate ramps from steeringStart toward steeringEnd: with the defaults 4, 10 and 1
            // per second it reaches 9 when the 5 second lifetime ends.
            if (steering >= steeringEnd) {
                steering = steeringEnd;
            } else {
                steering += steeringAcceleration * Time.deltaTime;
            }
            // The height difference is dropped, so the missile only yaws toward the target.
            Vector3 newDir = new Vector3(target.position.x - transform.position.x, 0, target.position.z - transform.position.z);
            // Slerp moves a fraction deltaTime*steering of the remaining angle each frame, for
            // example about 0.067 at 60 fps with steering 4.
            transform.rotation = Quaternion.Slerp (transform.rotation, Quaternion.LookRotation (newDir.normalized), Time.deltaTime * steering);
        }
        rayCastTimer += Time.deltaTime;
        // Scans ahead about every 0.05 s instead of every frame. When the ray hits nothing,
        // objectAhead keeps its last value.
        if (rayCastTimer > 0.05f) {
            rayCastTimer = 0;
            Vector3 raypos = transform.position;
            // The ray starts at a fixed world height, not at the missile's own height.
            raypos.y = .25f;
            if (Physics.Raycast(raypos, transform.forward, out hit, float.PositiveInfinity, hitMask)) {
                // Another tank is tracked through its InGameVehicleData child. The shooter's own
                // tank falls to the else branch and clears objectAhead.
                if (hit.collider.CompareTag("tank") && hit.collider.GetComponent<NetworkTank> ().MyId () != shooterId) {
                    objectAhead = hit.collider.GetComponentInChildren<InGameVehicleData>().transform;
                } else if (hit.collider.CompareTag("monster") || hit.collider.CompareTag("defenseturret") || hit.collider.CompareTag("destructibleProp") || hit.collider.CompareTag("barrel")){
                    objectAhead = hit.collider.transform;
                } else {
                    objectAhead = null;
                }
            }
        }

        // With speed 1, acceleration 10 and maxSpeed 50, the cap is reached after 4.9 s.
        speed += acceleration * Time.deltaTime;
        if (speed > maxSpeed) {
            speed = maxSpeed;
        }

        Vector3 pos = transform.position;
        // Eases toward 0.1 above the object ahead, or toward 0.25 when there is none.
        pos.y = Mathf.Lerp(pos.y, (objectAhead != null ? objectAhead.position.y : .15f) + .1f, Time.deltaTime * 10);
        transform.position = pos;

        transform.position += transform.forward * Time.deltaTime * speed;
        // Sweeping from prevPos covers the whole step, so a fast missile cannot pass through thin
        // colliders between frames.
        if (Physics.Linecast(prevPos, transform.position, out hit, hitMask)) {
            bool iShotIt = false;
            // Linecast reports only the first hit, so when that is the shooter's own tank this
            // frame registers no hit at all.
            if (hit.collider.CompareTag("tank") && hit.collider.GetComponent<NetworkTank>().MyId() == shooterId) {
                iShotIt = true;
            }
            if (!iShotIt) {
                // Remote copies have a trigger collider and take the OnTrigger path, which deals
                // no damage.
                if (collide.isTrigger || hit.collider.isTrigger) {
                    OnTrigger(hit.collider.gameObject);
                } else {
                    OnCollision(hit.collider.gameObject, hit.point);
                }
            }
        }
        prevPos = transform.position;

        // destroyTime starts at 5, so an unhit missile explodes after five seconds of flight.
        if (destroyTime < 0) {
            Impact();
        }
    }

    void OnCollisionEnter(Collision coll) {
        OnCollision(coll.gameObject, coll.contacts[0].point);
    }

    void OnTriggerEnter(Collider coll) {
        OnTrigger(coll.gameObject);
    }

    /// <summary>
    /// Re-enables the collider and the component that Impact turned off, so the next activation
    /// starts live.
    /// </summary>
    public void Disable() {
        explosion.SetActive(false);
        body.SetActive(false);
        trail.SetActive(false);
        collide.enabled = true;
        enabled = true;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Levels past the end of states use the last entry. The chosen explosion stays hidden until
    /// Impact.
    /// </summary>
    public void SetState(int level, CurrentPowerUp powerUp) {
        if (level >= states.Length) {
            level = states.Length - 1;
        }
        switch (powerUp) {
            case CurrentPowerUp.none:
                body = states [level].bodyDefault;
                explosion = states [level].explosionDefault;
                trail = states [level].trailDefault;
                break;
            case CurrentPowerUp.damage:
                body = states [level].bodyDamage;
                explosion = states [level].explosionDamage;
                trail = states [level].trailDamage;
                break;
            case CurrentPowerUp.haste:
                body = states [level].bodyHaste;
                explosion = states [level].explosionHaste;
                trail = states [level].trailHaste;
                break;
        }
        body.SetActive(true);
        trail.SetActive(true);
    }

    /// <summary>
    /// Guards against a second impact when both the linecast and OnCollisionEnter report the same
    /// hit.
    /// </summary>
    bool impacted = false;
    public void Impact() {
        impacted = true;
        explosion.transform.up = Vector3.up;
        explosion.SetActive (true);
        body.SetActive (false);
        collide.enabled = false;
        // Disabling the component stops Update, so the missile no longer moves while the explosion
        // plays.
        enabled = false;
        Invoke("Disable", 3);
    }

    /// <summary>
    /// Damage is sent only by the owning client, so each hit is applied once across the network,
    /// and Impact runs whether or not damage was sent.
    /// </summary>
    void OnCollision(GameObject go, Vector3 point) {
        if (impacted) {
            return;
        }
        if (isMine) {
            if (go.gameObject.CompareTag("tank")) {
                NetworkTank tank = go.gameObject.GetComponent<NetworkTank>();
                if (!NetworkRoomManager.Instance.SameTeam(shooterId, tank.MyId())) {
                    // Tank damage is scaled by a bonus that depends on the shooter's and victim's
                    // preferred types, then truncated to short.
                    float multi = TitleData.GetDamageBonus(shooterType, tank.tankController.preferedType);
                    tank.photonView.RPC("AddDamage", PhotonTargets.All, (short)(bulletDamage * multi), (byte)shooterId, (byte)WeaponType.HOMINGMISSILE, Utils.ByteAngle(tank.transform.position, point));
                }
            } else if (go.gameObject.CompareTag("barrel")) {
                go.gameObject.gameObject.GetComponent<BarrelScript>().photonView.RPC("Explode", PhotonTargets.All, (short)bulletDamage, (byte)shooterId, false);
            } else if (go.gameObject.CompareTag("defenseturret")) {
                DefenseTurret turret = go.gameObject.GetComponent<DefenseTurret>();
                int turretOwner = turret.owner;
                // Turrets and monsters take no damage from their own owner or a teammate, while
                // drones are checked only for team.
                if (turretOwner != shooterId && !NetworkRoomManager.Instance.SameTeam(turretOwner, shooterId)) {
                    turret.photonView.RPC("AddTurretDamage", PhotonTargets.All, (short)bulletDamage, (byte)shooterId, (byte)WeaponType.HOMINGMISSILE);
                }
            } else if (go.gameObject.CompareTag("monster")) {
                NPCMonster monster = go.gameObject.GetComponent<NPCMonster>();
                int monsterOwner = monster.owner;
                if (monsterOwner != shooterId && !NetworkRoomManager.Instance.SameTeam(monsterOwner, shooterId)) {
                    monster.photonView.RPC("AddMonsterDamage", PhotonTargets.All, (short)bulletDamage, (byte)shooterId, (byte)WeaponType.HOMINGMISSILE);
                }
            } else if (go.gameObject.CompareTag("drone")) {
                DroneScript drone = go.gameObject.GetComponent<DroneScript>();
                int owner = drone.owner;
                if (!NetworkRoomManager.Instance.SameTeam(owner, shooterId)) {
                    drone.photonView.RPC("AddDroneDamage", PhotonTargets.All, (short)bulletDamage, (byte)shooterId);
                }
            } else if (go.gameObject.CompareTag("destructibleProp")) {
                go.gameObject.GetComponent<DestructibleProp>().AddDamage(bulletDamage, isMine);
            } else if (go.CompareTag("squadUnit")) {
                go.GetComponent<SquadUnitBase>().AddDamage(shooterId);
            }
        }
        Impact();
    }

    void OnTrigger(GameObject go) {
        if (impacted) {
            return;
        }
        // Barrels, destructible props and camo are passed through without exploding.
        if (!go.CompareTag("barrel") && !go.CompareTag("destructibleProp") && !go.CompareTag("camo")) {
            Impact();
        }
    }
}
