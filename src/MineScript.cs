/*
 * A networked mine is launched along its forward and up axes under gravity, settles on land or
 * just below the water surface, and detonates when a vehicle or super-weapon comes within trigger
 * range. Awake shows the airborne visual, and it also decides at random whether this mine carves
 * the navmesh. Update moves the mine until onPosition is set and then swaps to a land or sea
 * deploy visual, while the owning client polls distances. MineExplode runs on every client through
 * an RPC, but only the owner, or any client in tutorial, sends damage RPCs. Each client plays the
 * effects and calls Disable three seconds later.
 */
using UnityEngine;
using UnityEngine.AI;
using CodeStage.AntiCheat.ObscuredTypes;
using Photon;

[RequireComponent(typeof(NavMeshObstacle))]
public class MineScript : Photon.MonoBehaviour
{

    /// <summary>
    /// Set by Update once the mine has come to rest; after that the mine stops moving and the owner
    /// starts checking for targets.
    /// </summary>
    [HideInInspector]
    public bool onPosition;

    [SerializeField]
    [Header("States")]
    private GameObject airborne;

    [SerializeField]
    private GameObject deployLand;

    [SerializeField]
    private GameObject deploySea;

    [SerializeField]
    private GameObject explodeLand;

    [SerializeField]
    private GameObject explodeSea;

    /// <summary>
    /// Configured in Awake; enabled on only some spawns, depending on avoidChance.
    /// </summary>
    private NavMeshObstacle nObs;
    private float avoidChance;

    [Header("Mine Script")]
    public float acceleration = 2f;
    public float speed = 1f;
    [SerializeField]
    private float explotionRadius = 3f;
    [SerializeField]
    private float triggerRadius = 3f;
    [SerializeField]
    private float gravity = -6f;
    [SerializeField]
    private float startVerticalSpeed = 3f;
    /// <summary>
    /// Current vertical velocity, reset to startVerticalSpeed in Awake and reduced by gravity every
    /// frame while the mine is moving.
    /// </summary>
    private float verticalSpeed = 3f;

    [HideInInspector]
    public ObscuredByte shooterId = 250;

    private void Awake()
    {
        // The value is cast to float before dividing, so this is not integer division. For
        // example, 500 league XP with a last division threshold of 1000 evaluates the NPC skill
        // curve at 0.5.
        avoidChance = TitleData.npcParams.npcSkill.Evaluate((float)MyProfile.Instance.profile.leagueXP / TitleData.division[TitleData.division.Length - 1]);
        nObs = GetComponent<NavMeshObstacle>();
        nObs.shape = NavMeshObstacleShape.Box;
        nObs.carveOnlyStationary = true;
        nObs.carving = true;
        nObs.carvingTimeToStationary = 1f;

        verticalSpeed = startVerticalSpeed;
        // The obstacle is enabled, so navmesh agents route around the mine, with probability
        // avoidChance.
        nObs.enabled = Random.value < avoidChance;

        // This is an unboxing cast, so the first instantiation parameter must be a boxed byte or
        // the cast throws.
        shooterId = (byte)photonView.instantiationData[0];

        explodeSea.SetActive(false);
        explodeLand.SetActive(false);
        deployLand.SetActive(false);
        deploySea.SetActive(false);
        airborne.SetActive(true);
    }

    private void Update()
    {
        // Outside the tutorial, only the owning client checks for triggers, and only once the mine
        // has settled. In the tutorial the check runs every frame, even while the mine is
        // airborne.
        if ((photonView.isMine && onPosition) || NetworkManager.tutorial)
        {
            for (int i = 0; i < GamePool.Instance.vehicles.Count; i++)
            {
                Vector3 vec = transform.position - GamePool.Instance.vehicles[i].transform.position;
                // Y is zeroed, so the trigger test uses horizontal distance: with triggerRadius 3,
                // any target within 3 units on the ground plane fires the mine.
                vec.y = 0f;
                if (vec.sqrMagnitude < triggerRadius * triggerRadius)
                {
                    // The tutorial has no network round-trip, so the explosion is run locally.
                    if (NetworkManager.tutorial)
                    {
                        MineExplode();
                        return;
                    }
                    else if (!GamePool.Instance.vehicles[i].GetComponent<NetworkTank>().IsMineAndNotNpc)
                    {
                        // Returning after the first trigger sends at most one RPC per frame.
                        // MineExplode then disables this component, which ends the polling.
                        photonView.RPC("MineExplode", PhotonTargets.All);
                        return;
                    }
                }
            }

            for (int i = 0; i < GamePool.Instance.superWeapons.Count; i++)
            {
                Vector3 vec = transform.position - GamePool.Instance.superWeapons[i].transform.position;
                vec.y = 0f;
                if (vec.sqrMagnitude < triggerRadius * triggerRadius)
                {
                    photonView.RPC("MineExplode", PhotonTargets.All);
                    return;
                }
            }
        }

        // The deploy visual is chosen once, on the first settled frame; the airborne.activeSelf
        // guard keeps it from being re-picked. The return skips all movement from then on.
        if (onPosition)
        {
            if (airborne.activeSelf)
            {
                if (Utils.OnWater(transform.position, 2f))
                {
                    deploySea.SetActive(true);
                }
                else
                {
                    deployLand.SetActive(true);
                }
                airborne.SetActive(false);
            }
            return;
        }

        speed += acceleration * Time.deltaTime;
        // speed reaches exactly 0, which is the only way to set onPosition below, only when
        // acceleration is negative.
        speed = Mathf.Clamp(speed, 0, 50);

        verticalSpeed += gravity * Time.deltaTime;
        // The step is taken along local forward and local up, so the mine's orientation decides
        // the arc.
        Vector3 finalStep = transform.position + (transform.forward * speed + transform.up * verticalSpeed) * Time.deltaTime;
        if (finalStep.y <= 0f)
        {
            // Water is tested at the current position, not at finalStep. On water the mine keeps
            // sinking until it reaches -0.65; on land it is held at y = 0.
            if (Utils.OnWater(transform.position, 2f))
            {
                if (finalStep.y <= -0.65f)
                {
                    finalStep.y = -0.65f;
                    if (speed == 0)
                    {
                        onPosition = true;
                    }
                }
            }
            else
            {
                finalStep.y = 0f;
                if (speed == 0)
                {
                    onPosition = true;
                }
            }
        }
        transform.position = finalStep;
    }

    /// <summary>
    /// Runs three seconds after the explosion. The owner removes the object across the network, and
    /// every client also deactivates it locally.
    /// </summary>
    private void Disable()
    {
        if (photonView.isMine)
        {
            PhotonNetwork.Destroy(gameObject);
        }
        gameObject.SetActive(false);
    }

    [PunRPC]
    private void MineExplode()
    {
        if (photonView.isMine || NetworkManager.tutorial)
        {
            // Damage is sent as a negative value: a tech attack of 40 becomes -40.
            short damage = (short)(-Catalog.Instance.GetTech(TechCategory.miner_damage).attack);
            for (int i = 0; i < GamePool.Instance.vehicles.Count; i++)
            {
                // This test uses full 3D distance, unlike the horizontal trigger test and the
                // squad test below.
                if ((transform.position - GamePool.Instance.vehicles[i].transform.position).sqrMagnitude < explotionRadius * explotionRadius)
                {
                    NetworkTank tank = GamePool.Instance.vehicles[i].GetComponent<NetworkTank>();
                    // The team filter is skipped in the tutorial, so any vehicle in range is
                    // damaged.
                    if (NetworkManager.tutorial || !NetworkRoomManager.Instance.SameTeam(shooterId, tank.MyId()))
                    {
                        tank.photonView.RPC("AddDamage", PhotonTargets.All, damage, (byte)shooterId, (byte)WeaponType.mine, Utils.ByteAngle(tank.transform.position, transform.position));
                    }
                }
            }

            for (int i = 0; i < GamePool.Instance.barrels.Count; i++)
            {
                if ((transform.position - GamePool.Instance.barrels[i].transform.position).sqrMagnitude < explotionRadius * explotionRadius)
                {
                    // Barrels in range explode without any team check.
                    GamePool.Instance.barrels[i].GetComponent<BarrelScript>().photonView.RPC("Explode", PhotonTargets.All, damage, (byte)shooterId, false);
                }
            }

            for (int i = 0; i < GamePool.Instance.superWeapons.Count; i++)
            {
                if ((transform.position - GamePool.Instance.superWeapons[i].transform.position).sqrMagnitude < explotionRadius * explotionRadius)
                {
                    switch (GamePool.Instance.superWeapons[i].tag)
                    {
                        case "monster":
                            NPCMonster monster = GamePool.Instance.superWeapons[i].GetComponent<NPCMonster>();
                            if (monster && !NetworkRoomManager.Instance.SameTeam(monster.owner, shooterId))
                            {
                                monster.photonView.RPC("AddMonsterDamage", PhotonTargets.All, damage, (byte)shooterId, (byte)WeaponType.mine);
                            }
                            break;
                        case "defenseturret":
                            DefenseTurret turret = GamePool.Instance.superWeapons[i].GetComponent<DefenseTurret>();
                            if (turret && !NetworkRoomManager.Instance.SameTeam(turret.owner, shooterId))
                            {
                                turret.photonView.RPC("AddTurretDamage", PhotonTargets.All, damage, (byte)shooterId, (byte)WeaponType.mine);
                            }
                            break;
                        case "drone":
                            DroneScript drone = GamePool.Instance.superWeapons[i].GetComponent<DroneScript>();
                            if (drone && !NetworkRoomManager.Instance.SameTeam(drone.owner, shooterId))
                            {
                                drone.photonView.RPC("AddDroneDamage", PhotonTargets.All, damage, (byte)shooterId);
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            if (SquadController.Instance && SquadController.Instance.gameObject.activeSelf)
            {
                for (int i = 0; i < SquadController.Instance.unit.Length; i++)
                {
                    // Dead units are skipped. Squad units take damage through a direct local call
                    // rather than an RPC, and use horizontal distance.
                    if (SquadController.Instance.unit[i].alive)
                    {
                        Vector3 vec = transform.position - SquadController.Instance.unit[i].transform.position;
                        vec.y = 0f;
                        if (vec.sqrMagnitude < explotionRadius * explotionRadius)
                        {
                            SquadController.Instance.unit[i].AddDamage(shooterId);
                        }
                    }
                }
            }
        }

        // Effects run on every client, whether or not it owns the mine.
        SoundManager.Instance.Play3D(SoundName.generic_explotion, transform.position);
        // Disabling the component stops Update. The Invoke below still fires, because Invoke is
        // not cancelled when a component is disabled.
        enabled = false;
        deploySea.SetActive(false);
        deployLand.SetActive(false);
        airborne.SetActive(false);
        if (Utils.OnWater(transform.position, 2f))
        {
            explodeSea.SetActive(true);
        }
        else
        {
            explodeLand.SetActive(true);
        }

        Invoke("Disable", 3f);
    }
}
