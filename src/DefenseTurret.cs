/*
 * Runs a networked defense turret. Awake reads the owner id from the instantiation data, claims a
 * free life bar, and sets hp and weapon settings from the catalog entry for techType. A coroutine
 * ticking once per second waits for the deploy listener. On the owning client it then picks an
 * enemy vehicle in line of sight, starts and stops the SuperWeaponMachineGun, and destroys the
 * turret after lifeTime. Update turns the turret toward the target on the owner; other clients
 * replay the yaw received in OnPhotonSerializeView from a timestamped buffer. Damage arrives by
 * RPC and swaps the visible state objects, and late joiners get hp and state by RPC.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections;
using UnityEngine;

public class DefenseTurret : Photon.MonoBehaviour
{
    /// <summary>
    /// One received snapshot: the network time it was sent and the turret's world yaw in degrees.
    /// </summary>
    internal struct State
    {
        internal double timestamp;
        internal float rot;
    }

    /// <summary>
    /// Catalog key for this turret; Awake replaces the inspector values of lifeTime and hp with
    /// values derived from this entry.
    /// </summary>
    [SerializeField]
    private Tech techType;

    [Header("Defense Turret")]
    [SerializeField]
    private int hp = 100;

    /// <summary>
    /// Visual variants indexed by activeState: 0 before deploy, 1 to 3 for high, middle and low hp,
    /// and 4 for destroyed, which is used only when the array has exactly five entries.
    /// </summary>
    [SerializeField]
    private GameObject[] states;

    [SerializeField]
    private float lifeTime = 30;

    /// <summary>
    /// A target is acquired and fired on only inside this range, but is dropped only beyond
    /// visionRange + 3, so with 10 a target between 10 and 13 units is kept without firing.
    /// </summary>
    [SerializeField]
    private float visionRange = 10;

    [SerializeField]
    private float lerpSpeed = 3;

    [SerializeField]
    private TurretDeployListener deployListener;

    // Stats
    public UIStats stats;

    // Variables
    private Transform target;

    [HideInInspector]
    public int owner;

    /// <summary>
    /// Number of filled slots in m_BufferedState, capped at the buffer length so empty slots are
    /// never read.
    /// </summary>
    private int m_TimestampCount;
    /// <summary>
    /// Remote playback runs this many seconds behind PhotonNetwork.time.
    /// </summary>
    private double m_InterpolationBackTime = .01;
    /// <summary>
    /// Remote clients stop extrapolating once the newest snapshot is this many seconds older than
    /// the playback time.
    /// </summary>
    private double m_ExtrapolationLimit = .5;

    /// <summary>
    /// Newest snapshot at index 0; each received packet shifts older ones toward the end.
    /// </summary>
    private State[] m_BufferedState = new State[20]; // Buffer for state updates

    /// <summary>
    /// Set in Awake to the transformed hp; percent damage and the hp bands are measured against it.
    /// </summary>
    private int maxHp = 100;
    private float lastTimeSeeTarget;
    private int activeState;
    private LifeBar myLifeBar;
    private SuperWeaponMachineGun machineGun;

    [HideInInspector]
    public bool dead;


    private void Awake()
    {
        machineGun = GetComponent<SuperWeaponMachineGun>();

        // instantiationData[0] is unboxed as a byte, so any other boxed type there throws.
        owner = (byte)photonView.instantiationData[0];

        // Starts in state 0, where Update does nothing and AddTurretDamage ignores hits until the
        // deploy listener reports.
        ActiveState(0);
        GamePool.Instance.superWeapons.Add(gameObject);

        // A life bar is claimed only when the owner has a matchInfo entry; otherwise myLifeBar
        // stays null and every later hp update skips it.
        if (NetworkRoomManager.matchInfo.ContainsKey((ObscuredInt)owner))
        {
            // Takes the first pooled life bar with no player; if all are taken, the turret has
            // none.
            for (int i = 0; i < GamePool.Instance.lifeBars.Length; i++)
            {
                LifeBar lifeBar = GamePool.Instance.lifeBars[i];
                if (lifeBar.player == null)
                {
                    myLifeBar = lifeBar;
                    break;
                }
            }

            if (myLifeBar)
            {
                myLifeBar.player = transform;
                myLifeBar.SetPosition(transform.position, NetworkRoomManager.matchInfo[(ObscuredInt)owner].countryCode,
                    NetworkRoomManager.matchInfo[(ObscuredInt)owner].name, NetworkRoomManager.matchInfo[(ObscuredInt)owner].legionName, maxHp,
                    NetworkRoomManager.matchInfo[(ObscuredInt)owner].team, false);
                myLifeBar.gameObject.SetActive(true);
            }
        }

        // Weapon Stuffs
        machineGun.weaponShootLayers = GameParams.Instance.groundShootMask;
        GetComponentInChildren<SuperWeaponMachineGunCollision>(true).SetCollisionLayer();

        TechData catalogData = Catalog.Instance.GetTech((int)techType);

        stats.attack = catalogData.attack;
        stats.armor = catalogData.armor;
        stats.fireSpeed = catalogData.fireSpeed;
        stats.movement = catalogData.movement;

        // The cast truncates, so a catalog lifetime of 29.7 becomes 29 seconds.
        lifeTime = (int)catalogData.lifeTime;

        // hp comes from the transformed stats rather than straight from the catalog.
        VehicleStat transformedStat = VehicleUpgradeTransform.Instance.GetTransformedStats(stats);

        hp = (int)transformedStat.hp;
        maxHp = hp;

        machineGun.weaponBase = (WeaponType)(int)catalogData.baseWeapon;
        // Stored as the negated attack; AddTurretDamage here reads a negative damage as a
        // percentage of max hp.
        machineGun.damagePercent = (ObscuredShort)(-stats.attack);
        // Setup must come after weaponBase is assigned, because it looks up the weapon settings
        // for weaponBase.
        machineGun.Setup(stats);
        machineGun.owner = owner;
    }

    /// <summary>
    /// Pairs with the Add in Awake so the shared pool never holds a destroyed turret.
    /// </summary>
    void OnDestroy()
    {
        GamePool.Instance.superWeapons.Remove(gameObject);
    }

    /// <summary>
    /// Targeting, firing decisions and the lifetime check run here once per second for the object's
    /// whole life; rotation runs every frame in Update.
    /// </summary>
    private IEnumerator Start()
    {
        // Lifetime is counted from Start, so time spent waiting to deploy counts toward lifeTime.
        float startTime = Time.time;

        while (true)
        {
            yield return new WaitForSeconds(1);

            // mine
            if (photonView.isMine && activeState != 0)
            {
                // destroy on time
                if (Time.time - startTime > lifeTime)
                {
                    PhotonNetwork.Destroy(gameObject);
                }

                if (target != null)
                {
                    bool sawTheTarget = RayCastOtherPlayer(target);
                    // Squared distance, compared against squared ranges, avoids a square root.
                    float targetqrDist = (target.position - transform.position).sqrMagnitude;
                                        
                    if (sawTheTarget)
                    {
                        lastTimeSeeTarget = Time.time;
                    }

                    if (sawTheTarget && targetqrDist < visionRange * visionRange)
                    {
                        machineGun.Shoot();
                    }
                    else if (target.GetComponent<NetworkTank>().dead || targetqrDist >(visionRange + 3) * (visionRange + 3)
                        || Time.time - lastTimeSeeTarget > 4)
                    {
                        target = null;
                        machineGun.StopShooting();
                    }
                    else
                    {
                        // Target is kept but not fired on while it is hidden or in the band just
                        // past visionRange.
                        machineGun.StopShooting();
                    }
                }
                else
                {
                    // The search only runs when there is no target, so at most one raycast sweep
                    // happens per tick.
                    target = RayCastOtherPlayers();

                    if (target != null)
                    {
                        lastTimeSeeTarget = Time.time;
                    }
                }
            }

            // Deploy
            if (activeState == 0 && deployListener.deployed)
            {
                // Each client switches to state 1 from its own deploy listener; no RPC is sent for
                // this.
                ActiveState(1);
            }
        }
    }

    private void Update()
    {
        if (activeState == 0)
        {
            return;
        }

        // Rotation
        if (photonView.isMine)
        {
            if (target != null)
            {
                Vector3 targetPos = target.position - machineGun.turret.position;

                // Skips rotation when the target is within 0.1 units (squared 0.01), where
                // LookRotation has no usable direction.
                if (targetPos.sqrMagnitude > 0.01f)
                {
                    targetPos.Normalize();
                    // Only the yaw of the look rotation is used; at 60 fps with lerpSpeed 3 each
                    // frame closes about 5% of the remaining angle.
                    machineGun.turret.rotation = Quaternion.Lerp(machineGun.turret.rotation,
                      Quaternion.Euler(0, Quaternion.LookRotation(targetPos).eulerAngles.y, 0), Time.deltaTime * lerpSpeed);
                }
            }
        }
        else
        {
            double timestamp = PhotonNetwork.time - m_InterpolationBackTime;

            // We have a window of interpolationBackTime where we basically play
            // By having interpolationBackTime the average ping, you will usually use interpolation.
            // And only if no more data arrives we will use extrapolation

            // Use interpolation
            // Check if latest state exceeds interpolation time, if this is the case then
            // it is too old and extrapolation should be used
            if (m_BufferedState[0].timestamp > timestamp)
            {
                // Walks from newest to oldest and stops at the first snapshot at or before the
                // playback time, or at the oldest filled slot.
                for (int i = 0; i < m_TimestampCount; i++)
                {
                    // Find the state which matches the interpolation time (time+0.1) or use last state
                    if (m_BufferedState[i].timestamp <= timestamp || i == m_TimestampCount - 1)
                    {
                        // The state one slot newer (<100ms) than the best playback state
                        State rhs = m_BufferedState[Mathf.Max(i - 1, 0)];
                        // The state one slot older (>100ms) than the best playback state
                        State lhs = m_BufferedState[i];

                        // Use the time between the two slots to determine if interpolation is necessary
                        double length = rhs.timestamp - lhs.timestamp;
                        // With both snapshots sharing a timestamp, t stays 0 and lhs is shown as
                        // is.
                        float t = 0.0F;
                        // As the time difference gets closer to 100 ms t gets closer to 1 in 
                        // which case rhs is only used
                        if (length > 0.0001)
                        {
                            // Example: lhs at 10.00, rhs at 10.10, playback at 10.04 gives t =
                            // 0.4, so the yaw is 40% of the way from lhs to rhs.
                            t = (float)((timestamp - lhs.timestamp) / length);
                        }
                        // if t=0 => lhs is used directly
                        machineGun.turret.rotation = Quaternion.Slerp(Quaternion.Euler(0, lhs.rot, 0), Quaternion.Euler(0, rhs.rot, 0), t);
                        // Returns after the first matching pair so older snapshots are not
                        // applied.
                        return;
                    }
                }
            }
            else
            {
                // Use extrapolation
                State latest = m_BufferedState[0];

                // Example: newest snapshot at 12.0 and playback at 12.3 gives 0.3, under the 0.5
                // limit, so the turret still eases toward that yaw.
                float extrapolationLength = (float)(timestamp - latest.timestamp);

                if (extrapolationLength < m_ExtrapolationLimit)
                {
                    // Eases toward the last received yaw at a fixed rate instead of projecting
                    // motion forward.
                    machineGun.turret.rotation = Quaternion.Slerp(machineGun.turret.rotation, Quaternion.Euler(0, latest.rot, 0), Time.deltaTime * 9);
                }
            }
        }
    }

    /// <summary>
    /// After a one-frame yield, hides the deploy listener if state 4 is shown and leaves the wreck
    /// up for 7 seconds. Only the owner then calls PhotonNetwork.Destroy, which removes the turret
    /// on every client.
    /// </summary>
    private IEnumerator WaitAndDestroy()
    {
        yield return null;

        if (activeState == 4)
        {
            deployListener.gameObject.SetActive(false);
        }

        yield return new WaitForSeconds(7);

        if (photonView.isMine)
        {
            PhotonNetwork.Destroy(gameObject);
        }
    }

    /// <summary>
    /// Turns on only states[state] and turns off the rest, touching only objects whose flag must
    /// change; an index with no entry leaves every state object off.
    /// </summary>
    private void ActiveState(int state)
    {
        activeState = state;

        for (int i = 0; i < states.Length; i++)
        {
            if (states[i].activeSelf && i != state)
            {
                states[i].SetActive(false);
            }
            else if (!states[i].activeSelf && i == state)
            {
                states[i].SetActive(true);
            }
        }
    }

    /// <summary>
    /// Returns the first vehicle in pool order that is in range, not on the owner's team and in
    /// line of sight, not the nearest one; returns null if none qualifies.
    /// </summary>
    private Transform RayCastOtherPlayers()
    {
        for (int i = 0; i < GamePool.Instance.vehicles.Count; i++)
        {
            Transform targetT = GamePool.Instance.vehicles[i].transform;
            float targetqrDist = (targetT.position - transform.position).sqrMagnitude;
            if (targetqrDist < (visionRange * visionRange))
            {
                NetworkTank netTank = targetT.GetComponent<NetworkTank>();
                // NPC vehicles are identified by npcId and players by their Photon owner id,
                // matching the ids SameTeam compares.
                int targetOwner = netTank.tankController.npc ? netTank.npcId : netTank.photonView.ownerId;

                if (NetworkRoomManager.Instance.SameTeam(targetOwner, owner))
                {
                    continue;
                }

                if (targetOwner != owner && RayCastOtherPlayer(targetT))
                {
                    return targetT;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Casts a horizontal line at height 0.25 from the gun to the target's x and z against the
    /// ground shoot mask. Returns true only when the first collider hit sits on t itself, so an
    /// obstacle or a hit on a child collider returns false.
    /// </summary>
    private bool RayCastOtherPlayer(Transform t)
    {
        if (t == null || t == transform)
        {
            return false;
        }

        RaycastHit rh;

        Vector3 myPos = machineGun.transform.position;
        myPos.y = 0.25f;
        Vector3 targetPos = new Vector3(t.position.x, myPos.y, t.position.z);

        if (Physics.Linecast(myPos, targetPos, out rh, GameParams.Instance.groundShootMask.value))
        {
            if (rh.collider.transform == t)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Runs on every client, and each client subtracts the damage from its own hp copy.
    /// </summary>
    [PunRPC]
    void AddTurretDamage(short bulletDamage, byte shooterId, byte weapon)
    {
        // Hits on an already dead turret are ignored, so the death sequence runs only once.
        if (hp <= 0)
        {
            return;
        }

        if (bulletDamage < 0)
        {
            // Negative damage is a percentage of max hp: -25 on a 200 hp turret gives 200 * -25 /
            // -100 = 50.
            bulletDamage = (short)((float)maxHp * bulletDamage / -100f);
        }

        // An undeployed turret takes no damage.
        if (activeState == 0)
        {
            return;
        }

        hp -= bulletDamage;

        if (myLifeBar)
        {
            myLifeBar.Hp = hp;
        }

        if (hp <= 0)
        {
            // Only the shooter's own client adds the cash reward; every client reports the kill to
            // NetworkRoomManager.
            if (shooterId == PhotonNetwork.player.ID)
            {
                CashCounter.Instance.Add(100);
            }
            NetworkRoomManager.Instance.SupportDestroy(shooterId, weapon, machineGun.weaponName);

            if (states.Length == 5)
            {
                ActiveState(4);
            }

            // Disabling the gun component runs its OnDisable, which stops any firing.
            machineGun.enabled = false;

            StartCoroutine(WaitAndDestroy());

            if (myLifeBar)
            {
                myLifeBar.player = null;
            }

            dead = true;
        }
        else
        {
            // Example: 60 of 100 hp gives 0.6, which is under 0.66 and at least 0.33, so state 2
            // is shown.
            float percent = (float)hp / maxHp;

            if (percent >= .66f)
            {
                ActiveState(1);
            }
            else if (percent < .66f && percent >= .33f)
            {
                ActiveState(2);
            }
            else
            {
                ActiveState(3);
            }
        }
    }

    /// <summary>
    /// Sent to a newly joined player; it sets hp and the visible state directly without running the
    /// damage or death logic.
    /// </summary>
    [PunRPC]
    void UpdateHp(int health, byte state)
    {
        hp = health;

        if (myLifeBar)
        {
            myLifeBar.Hp = hp;
        }

        ActiveState(state);
    }

    /// <summary>
    /// Nothing is sent or read while the turret object is inactive. The writer sends one float yaw,
    /// and the reader stores it with the packet's send timestamp.
    /// </summary>
    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (!machineGun.turret.gameObject.activeSelf)
        {
            return;
        }

        if (stream.isWriting)
        {
            float turretY = machineGun.turret.rotation.eulerAngles.y;
            stream.Serialize(ref turretY);
        }
        else
        {
            float rot = 0;
            stream.Serialize(ref rot);

            // shift the buffer sideways, deleting state 20
            for (int i = m_BufferedState.Length - 1; i >= 1; i--)
            {
                m_BufferedState[i] = m_BufferedState[i - 1];
            }

            // record current state in slot 0
            State state;
            state.timestamp = info.timestamp;
            state.rot = rot;
            m_BufferedState[0] = state;

            // update used slot count, however never exceed the buffer size
            // slots aren't actually freed so this just makes sure the buffer is
            // filled up and that uninitalized slots aren't used.
            m_TimestampCount = Mathf.Min(m_TimestampCount + 1, m_BufferedState.Length);

            // check if states are in order, if it is inconsistent you could reshuffel or 
            // drop the out-of-order state. Nothing is done here
            for (int i = 0; i < m_TimestampCount - 1; i++)
            {
                if (m_BufferedState[i].timestamp < m_BufferedState[i + 1].timestamp)
                {
                }
            }
        }
    }

    /// <summary>
    /// Only the owner answers, and only to the new player, sending current hp and state so a late
    /// joiner shows the right variant.
    /// </summary>
    void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
    {
        if (photonView.isMine)
        {
            if (string.IsNullOrEmpty(newPlayer.NickName))
            {
                return;
            }
            photonView.RPC("UpdateHp", newPlayer, hp, (byte)activeState);
        }
    }
}
