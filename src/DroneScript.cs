/*
 * Drives a networked drone that follows the vehicle whose id equals its Photon owner. FindOwner
 * polls the pool every 0.3 seconds until it finds that NetworkTank, and Update then branches on
 * type. A medic drone orbits the owner and, from the owning client, asks all clients by RPC to
 * heal it while it is hurt. A suicide drone orbits until a DroneAction RPC gives it a target, then
 * chases it and explodes on contact, sending damage RPCs to everything in range. State changes
 * travel through DroneAction and AddDroneDamage so all clients run the same Die sequence, and only
 * the owner destroys the network object.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections;
using UnityEngine;

public class DroneScript : Photon.MonoBehaviour
{
    [Header("Drone Script")]
    public Tech type;

    [SerializeField]
    private GameObject body;
    [SerializeField]
    private GameObject effect;
    [SerializeField]
    private GameObject death;
    [SerializeField]
    private GameObject stunEffect;

    [SerializeField]
    private float orbitSpeed = 10f;
    [SerializeField]
    private float lerpSpeed = 10f;
    [SerializeField]
    private float orbitDistance = 1.5f;
    [SerializeField]
    private float chaseSpeed = 4f;
    [SerializeField]
    private float explosionRadius = 2f;

    [HideInInspector]
    public ObscuredBool dead = false;
    /// <summary>
    /// Overwritten in Awake with the Photon owner id.
    /// </summary>
    [HideInInspector]
    public int owner = 250;

    private NetworkTank follow;
    private float orbitAngle;
    
    /// <summary>
    /// Starts at 1 against the 1.5 threshold, so the first heal request comes about 0.5 seconds
    /// after the owner is found.
    /// </summary>
    private ObscuredFloat medicTimer = 1;
    private ObscuredInt attack;

    /// <summary>
    /// Keeps Update from starting a second FindOwner coroutine while one is already polling.
    /// </summary>
    private bool searching;
    /// <summary>
    /// Network time shared from the instantiation data; every client derives the orbit angle from
    /// PhotonNetwork.time minus this value, so the drone orbits in step across clients.
    /// </summary>
    private double startTime;
    private NetworkTank target;
    private WeaponType wType;
    private bool wasDead;

    private Transform _transform;

    private void Awake()
    {
        _transform = transform;

        // The owner id is truncated to a byte, matching the byte ids used in the RPCs.
        owner = (byte)photonView.ownerId;
        GamePool.Instance.superWeapons.Add(gameObject);

        // instantiationData[1] is unboxed as a double, so any other boxed type there throws.
        startTime = (double)photonView.instantiationData[1];

        attack = Catalog.Instance.GetTech((int)type).attack;

        StartCoroutine(FindOwner());

        // Only the suicide drone sets wType; other types keep the default value.
        switch (type)
        {
            case Tech.droneSuicide:
                wType = WeaponType.droneSuicide;
                break;
        }

        // The collider stays off until a suicide drone receives a target, so contact cannot
        // trigger an explosion earlier.
        if (GetComponent<Collider>())
        {
            GetComponent<Collider>().enabled = false;
        }
    }

    void Update()
    {
        if (dead || NetworkManager.matchOver)
        {
            return;
        }

        // Without an owner, the drone drifts toward the point (70, 70, 70) and restarts the owner
        // search.
        if (follow == null)
        {
            _transform.position = Vector3.Lerp(_transform.position,
                Vector3.one * 70, Time.deltaTime * lerpSpeed);

            if (follow == null)
            {
                if (!searching)
                {
                    StartCoroutine(FindOwner());
                }
            }
            else if (follow)
            {
                if (follow.dead)
                {
                    wasDead = true;
                }
            }

            return;
        }

        if (wasDead)
        {
            wasDead = false;
            IgnorePlayerCollider();
        }

        // Keeps the drone on its owner's physics layer, so layer-based masks treat it like the
        // owner.
        if (follow.gameObject.layer != gameObject.layer)
        {
            gameObject.layer = follow.gameObject.layer;
        }


        switch (type)
        {
            case Tech.droneMedic:
                MedicUpdate();
                break;
            case Tech.droneSuicide:
                SuicideUpdate();
                break;
            default:
                break;
        }
    }

    void OnDestroy()
    {
        GamePool.Instance.superWeapons.Remove(gameObject);
    }
    
    /// <summary>
    /// Only the owning client reacts, and only to a live tank that is not the local player's own
    /// non-NPC tank; the explosion then runs on all clients through DroneAction.
    /// </summary>
    void OnCollisionEnter(Collision coll)
    {
        if (coll.gameObject.CompareTag("tank") && photonView.isMine && !dead)
        {
            NetworkTank enemyTank = coll.transform.GetComponent<NetworkTank>();

            if (enemyTank && !enemyTank.dead && !enemyTank.IsMineAndNotNpc)
            {
                photonView.RPC("DroneAction", PhotonTargets.All, (byte)1, (byte)0);
            }
        }
    }

    /// <summary>
    /// Polls every 0.3 seconds with no limit until a tank whose MyId matches owner appears. It then
    /// stores that tank, clears searching and ignores collisions between the two.
    /// </summary>
    private IEnumerator FindOwner()
    {
        searching = true;

        while (true)
        {
            for (int i = 0; i < GamePool.Instance.networkTank.Count; i++)
            {
                if (GamePool.Instance.networkTank[i].MyId() == owner)
                {
                    // found
                    follow = GamePool.Instance.networkTank[i];
                    searching = false;
                    IgnorePlayerCollider();
                    yield break;
                }
            }

            yield return new WaitForSeconds(0.3f);
        }
    }

    private void IgnorePlayerCollider()
    {
        Physics.IgnoreCollision(GetComponent<Collider>(), follow.GetComponent<Collider>());
    }

    /// <summary>
    /// The medic drone dies as soon as the owner dies. Otherwise the owning client requests a heal
    /// whenever at least 1.5 seconds have passed and the owner is below full hp.
    /// </summary>
    private void MedicUpdate()
    {
        Orbit(true);

        if (follow.dead)
        {
            Die();
            return;
        }

        if (photonView.isMine && medicTimer > 1.5f && !follow.dead && follow.HpPercent < 1)
        {
            // Resetting to 0 spaces heal requests at least 1.5 seconds apart.
            medicTimer = 0;
            photonView.RPC("DroneAction", PhotonTargets.All, (byte)0, (byte)0);
        }

        medicTimer += Time.deltaTime;
    }

    /// <summary>
    /// Without a target, the drone orbits; if the owner's tank is dead, the owning client sends a
    /// targeting RPC with KillMessage.lastKiller so the drone chases that player.
    /// </summary>
    private void SuicideUpdate()
    {
        if (!target)
        {
            if (follow && follow.dead && photonView.isMine && !target)
            {
                photonView.RPC("DroneAction", PhotonTargets.All, (byte)0, (byte)KillMessage.lastKiller);
            }

            Orbit(false);

            return;
        }

        if (!target.dead)
        {
            Vector3 direction = (target.transform.position - _transform.position);
            direction.Normalize();

            // Turns gradually toward the target while moving straight at it at chaseSpeed units
            // per second.
            _transform.forward = Vector3.Slerp(_transform.forward, direction, Time.deltaTime * lerpSpeed);

            _transform.position += direction * chaseSpeed * Time.deltaTime;
        }
        else
        {
            // A target that dies before contact makes the drone die without exploding.
            Die();
            target = null;
        }
    }

    /// <summary>
    /// The angle is in radians: with orbitSpeed 10 and 0.5 s elapsed it is 5, giving an offset of
    /// (cos 5 * 1.5, 0.5, sin 5 * 1.5) from the owner. Lerping toward that point smooths the
    /// motion.
    /// </summary>
    private void Orbit(bool steering = false)
    {
        orbitAngle = (float)(PhotonNetwork.time - startTime) * orbitSpeed;

        _transform.position = Vector3.Lerp(_transform.position, follow.transform.position
            + new Vector3(Mathf.Cos(orbitAngle) * orbitDistance, 0.5f, Mathf.Sin(orbitAngle) * orbitDistance),
            Time.deltaTime * lerpSpeed);

        if (steering)
        {
            // Faces back toward the owner's centre, the negation of the horizontal offset.
            _transform.forward = new Vector3(-Mathf.Cos(orbitAngle), 0, -Mathf.Sin(orbitAngle));
        }
    }

    /// <summary>
    /// Only the owning client sends damage RPCs, measured by horizontal distance within
    /// explosionRadius. Every client then runs Die.
    /// </summary>
    private void Explode()
    {
        if (photonView.isMine)
        {
            for (int i = 0; i < GamePool.Instance.vehicles.Count; i++)
            {
                if (GamePool.Instance.vehicles[i])
                {
                    Vector3 dir = _transform.position - GamePool.Instance.vehicles[i].transform.position;
                    dir.y = 0;
                    if (dir.sqrMagnitude < explosionRadius * explosionRadius)
                    {
                        NetworkTank netTank = GamePool.Instance.vehicles[i].GetComponent<NetworkTank>();
                        if (!netTank.dead && !netTank.IsMineAndNotNpc)
                        {
                            // Damage is sent negated; the turret's AddTurretDamage reads a
                            // negative value as a percentage of max hp.
                            netTank.photonView.RPC("AddDamage", PhotonTargets.All, (short)-attack, (byte)owner, (byte)wType,
                                Utils.ByteAngle(netTank.transform.position, transform.position));
                        }
                    }
                }
            }

            // hit any barrel
            for (int i = 0; i < GamePool.Instance.barrels.Count; i++)
            {
                if (GamePool.Instance.barrels[i])
                {
                    Vector3 dir = transform.position - GamePool.Instance.barrels[i].transform.position;
                    dir.y = 0;
                    if (dir.sqrMagnitude < explosionRadius * explosionRadius)
                    {
                        GamePool.Instance.barrels[i].GetComponent<BarrelScript>().photonView.RPC("Explode", PhotonTargets.All,
                            (short)-attack, (byte)owner, false);
                    }
                }
            }

            for (int i = 0; i < GamePool.Instance.superWeapons.Count; i++)
            {
                // Skips itself so the drone does not damage its own object.
                if (GamePool.Instance.superWeapons[i] && GamePool.Instance.superWeapons[i] != gameObject)
                {
                    Vector3 dir = _transform.position - GamePool.Instance.superWeapons[i].transform.position;
                    dir.y = 0;
                    if (dir.sqrMagnitude < explosionRadius * explosionRadius)
                    {
                        switch (GamePool.Instance.superWeapons[i].tag)
                        {
                            case "monster":
                                GamePool.Instance.superWeapons[i].GetPhotonView().RPC("AddMonsterDamage",
                                    PhotonTargets.All, (short)-attack, (byte)owner, (byte)wType);
                                break;

                            case "defenseturret":
                                GamePool.Instance.superWeapons[i].GetPhotonView().RPC("AddTurretDamage",
                                    PhotonTargets.All, (short)-attack, (byte)owner, (byte)wType);
                                break;

                            case "drone":
                                GamePool.Instance.superWeapons[i].GetPhotonView().RPC("AddDroneDamage",
                                    PhotonTargets.All, (short)-attack, (byte)owner);
                                break;
                        }
                    }
                }
            }
        }

        Die();
    }

    /// <summary>
    /// Plays the explosion, swaps the body for the death object and sets dead, which stops Update.
    /// On the owner it clears WeaponButtons.defensiveBlock, and three seconds later Disable hides
    /// the object.
    /// </summary>
    private void Die()
    {
        SoundManager.Instance.Play3D(SoundName.generic_explotion, _transform.position);

        if (death)
        {
            death.SetActive(true);
        }
        if (body)
        {
            body.SetActive(false);
        }
        if (effect)
        {
            effect.SetActive(false);
        }

        dead = true;

        if (photonView.isMine)
        {
            WeaponButtons.Instance.defensiveBlock = false;
        }

        Invoke("Disable", 3);
    }

    /// <summary>
    /// Every client hides the object; only the owner removes it from the network.
    /// </summary>
    private void Disable()
    {
        gameObject.SetActive(false);

        if (photonView.isMine)
        {
            PhotonNetwork.Destroy(gameObject);
        }
    }

    /// <summary>
    /// id 0 sets a target (extra is the player id) and id 1 explodes; a medic drone ignores both
    /// bytes and heals its owner.
    /// </summary>
    [PunRPC]
    void DroneAction(byte id, byte extra)
    {
        switch (type)
        {
            case Tech.droneMedic:
                if (effect)
                {
                    effect.SetActive(true);
                }

                if (follow)
                {
                    // Heals by the negated attack value from the catalog.
                    follow.MedKitHeal((short)-attack);
                }
                break;
            case Tech.droneSuicide:
                switch (id)
                {
                    case 0: // targeting
                        for (int i = 0; i < GamePool.Instance.networkTank.Count; i++)
                        {
                            if (GamePool.Instance.networkTank[i].MyId() == extra)
                            {
                                if (body)
                                {
                                    body.SetActive(false);
                                }
                                if (effect)
                                {
                                    effect.SetActive(true);
                                }

                                target = GamePool.Instance.networkTank[i];
                                break;
                            }
                        }

                        // Dies if no tank matched extra, or if the match is the local player's own
                        // non-NPC tank.
                        if (target == null || target.IsMineAndNotNpc)
                        {
                            Die();
                            return;
                        }

                        // Turns the collider on so OnCollisionEnter can detect reaching the
                        // target.
                        GetComponent<Collider>().enabled = true;
                        break;

                    case 1:
                        Explode();
                        break;
                }
                break;
        }
    }

    /// <summary>
    /// A drone has no hp of its own: any hit brings it down.
    /// </summary>
    [PunRPC]
    void AddDroneDamage(short bulletDamage, byte shooterId)
    {
        if (dead)
        {
            return;
        }

        Die();
    }

    /// <summary>
    /// The drone's state for a client that missed it: no hp left means it is down; otherwise a
    /// suicide drone chases playerId, unless that is its owner.
    /// </summary>
    [PunRPC]
    void UpdateHpPosition(short hp, byte playerId)
    {
        if (hp <= 0)
        {
            AddDroneDamage(hp, playerId);
        }
        else if (type == Tech.droneSuicide && playerId != owner)
        {
            DroneAction(0, playerId);
        }
    }
}
