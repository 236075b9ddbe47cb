/*
 * A pooled missile starts pointing straight up, steers toward a ground target point, and detonates
 * once it drops below the target's height. SetState selects the body, trail and explosion objects
 * for a level and power-up. Update and Disable use those objects, so SetState has to run before
 * the flight. OnEnable resets shooterId and isMine, so a launcher must set them after enabling the
 * missile. Only the instance with isMine sends damage RPCs; every instance shows the explosion and
 * deactivates itself three seconds later.
 */
using UnityEngine;

public class MissileScript : MonoBehaviour
{

    [HideInInspector]
    public bool isMine;

    /// <summary>
    /// Cleared after detonation so the impact logic runs once per flight.
    /// </summary>
    private bool update;

    [HideInInspector]
    public bool onWater = false;

    [SerializeField]
    [Header("Level States")]
    private BulletState[] states;

    private GameObject body;
    private GameObject trail;
    private GameObject explosion;
    [SerializeField]
    private GameObject groundExplosion;
    [SerializeField]
    private GameObject waterExplosion;

    [HideInInspector]
    public VehicleType shooterType;
    [Header("Missile Script")]
    private Vector3 velocity = Vector3.up;
    [HideInInspector]
    public int bulletDamage = 10;
    [HideInInspector]
    public int shooterId = -1;
    [HideInInspector]
    public Vector3 target = Vector3.zero;
    [HideInInspector]
    public float speed = 0.1f;
    [HideInInspector]
    public float startSpeed = 5f;
    [SerializeField]
    private float explotionRadius = 2f;
    [HideInInspector]
    public WeaponType type = WeaponType.missile;
    [HideInInspector]
    public float acceleration = 30f;

    [SerializeField]
    private float steeringStart = 1f;
    [SerializeField]
    private float steeringEnd = 14f;
    [SerializeField]
    private float steeringAcceleration = 2f;

    /// <summary>
    /// Rate at which the heading turns toward the target; it grows from steeringStart to
    /// steeringEnd during flight.
    /// </summary>
    private float steering = 4f;

    private float randomOffset = 10f;

    private void OnEnable()
    {
        // Clears any pending coroutines from a previous flight before the pooled missile is
        // reused.
        StopAllCoroutines();
        transform.up = Vector3.up;
        shooterId = -1;
        isMine = false;
        velocity = Vector3.up;
        update = true;
        speed = startSpeed;
        randomOffset = 40f;
        steering = steeringStart;
    }
    private void Update()
    {
        if (!update)
        {
            return;
        }

        // The wobble limit falls from 40 degrees at 10 per second, reaching zero after 4 seconds.
        randomOffset -= Time.deltaTime * 10;
        randomOffset = randomOffset > 0 ? randomOffset : 0f;
        // Perlin noise sampled from the position in two chained steps gives a value in 0..1, which
        // the next line maps to an angle between -randomOffset and +randomOffset.
        float perlin = Mathf.PerlinNoise(transform.position.x, transform.position.y);
        perlin = Mathf.PerlinNoise(perlin, transform.position.z);
        
        perlin = Mathf.Lerp(-randomOffset, randomOffset, perlin);

        Vector3 dir = (target - transform.position).normalized;

        // The Lerp factor is clamped to 1. With steering 14 at 60 fps, the heading covers about
        // 23% of the gap to the target direction each frame.
        velocity = Vector3.Lerp(velocity, dir, Time.deltaTime * steering);

        transform.up = velocity.normalized;
        // The rotation is about the local up axis, which is the flight direction, so the wobble
        // rolls the missile without changing the path set on the next line.
        transform.rotation *= Quaternion.AngleAxis(perlin, Vector3.up);
        transform.position += transform.up * speed * Time.deltaTime;

        // Speed has no cap and keeps growing by acceleration per second.
        speed += acceleration * Time.deltaTime;

        // Steering ramps from 1 to 14 at 2 per second, reaching the cap after 6.5 seconds.
        if (steering >= steeringEnd)
        {
            steering = steeringEnd;
        }
        else
        {
            steering += steeringAcceleration * Time.deltaTime;
        }
        

        // Impact is measured around the target point, not the missile's own position, and uses
        // horizontal distance.
        if (transform.position.y < target.y)
        {
            if (isMine)
            {
                for (int i = 0; i < GamePool.Instance.vehicles.Count; i++)
                {
                    Vector3 vec = target - GamePool.Instance.vehicles[i].transform.position;
                    vec.y = 0f;
                    if (vec.sqrMagnitude < explotionRadius * explotionRadius)
                    {
                        NetworkTank nTank = GamePool.Instance.vehicles[i].GetComponent<NetworkTank>();
                        // Dead tanks are skipped, and the team filter is bypassed in the tutorial.
                        if ((NetworkManager.tutorial || !NetworkRoomManager.Instance.SameTeam(shooterId, nTank.MyId())) && !nTank.dead)
                        {
                            // The damage bonus depends on both vehicle types, and the result is
                            // truncated to short: damage 10 with a 1.5 multiplier sends 15.
                            float multi = TitleData.GetDamageBonus(shooterType, nTank.tankController.preferedType);
                            nTank.photonView.RPC("AddDamage", PhotonTargets.All, (short)(bulletDamage * multi), (byte)shooterId, (byte)type, 
                                Utils.ByteAngle(nTank.transform.position, transform.position));
                        }
                    }
                }

                for (int i = 0; i < GamePool.Instance.barrels.Count; i++)
                {
                    Vector3 vec = target - GamePool.Instance.barrels[i].transform.position;
                    vec.y = 0f;
                    if (vec.sqrMagnitude < explotionRadius * explotionRadius)
                    {
                        // Barrels and super-weapons take the base damage without the vehicle-type
                        // multiplier.
                        GamePool.Instance.barrels[i].GetComponent<BarrelScript>().photonView.RPC("Explode", PhotonTargets.All, (short)bulletDamage, (byte)shooterId, false);
                    }
                }

                for (int i = 0; i < GamePool.Instance.superWeapons.Count; i++)
                {
                    Vector3 vec = target - GamePool.Instance.superWeapons[i].transform.position;
                    vec.y = 0f;
                    if (vec.sqrMagnitude < explotionRadius * explotionRadius)
                    {
                        switch (GamePool.Instance.superWeapons[i].tag)
                        {
                            case "monster":
                                NPCMonster monster = GamePool.Instance.superWeapons[i].GetComponent<NPCMonster>();
                                if (monster && !NetworkRoomManager.Instance.SameTeam(monster.owner, shooterId))
                                {
                                    monster.photonView.RPC("AddMonsterDamage", PhotonTargets.All, (short)bulletDamage, (byte)shooterId, (byte)type);
                                }
                                break;
                            case "defenseturret":
                                DefenseTurret turret = GamePool.Instance.superWeapons[i].GetComponent<DefenseTurret>();
                                if (turret && !NetworkRoomManager.Instance.SameTeam(turret.owner, shooterId))
                                {
                                    turret.photonView.RPC("AddTurretDamage", PhotonTargets.All, (short)bulletDamage, (byte)shooterId, (byte)type);
                                }
                                break;
                            case "drone":
                                DroneScript drone = GamePool.Instance.superWeapons[i].GetComponent<DroneScript>();
                                if (drone && !NetworkRoomManager.Instance.SameTeam(drone.owner, shooterId))
                                {
                                    drone.photonView.RPC("AddDroneDamage", PhotonTargets.All, (short)bulletDamage, (byte)shooterId);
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
                        if (SquadController.Instance.unit[i].alive)
                        {
                            Vector3 vec = target - SquadController.Instance.unit[i].transform.position;
                            vec.y = 0f;
                            if (vec.sqrMagnitude < explotionRadius * explotionRadius)
                            {
                                SquadController.Instance.unit[i].AddDamage(shooterId);
                            }
                        }
                    }
                }
            }
            // The explosion is placed at the target point. onWater decides whether the ground or
            // the water effect is shown.
            if (explosion)
            {
                explosion.transform.position = target;
                explosion.transform.rotation = Quaternion.identity;
                if (groundExplosion)
                {
                    groundExplosion.transform.position = target;
                    groundExplosion.transform.rotation = Quaternion.identity;
                    groundExplosion.SetActive(!onWater);
                }
                if (waterExplosion)
                {
                    waterExplosion.transform.position = target;
                    waterExplosion.transform.rotation = Quaternion.identity;
                    waterExplosion.SetActive(onWater);
                }
                explosion.SetActive(true);
                SoundManager.Instance.Play3D(SoundName.weapon_missileExplode, target);
            }

            // update is cleared so the impact runs once. The trail stays visible until Disable.
            Invoke("Disable", 3f);
            update = false;
            if (body)
            {
                body.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Returns the missile to the pool by hiding every effect and deactivating the object.
    /// explosion, body and trail are used without null checks, so they depend on SetState having
    /// assigned them.
    /// </summary>
    private void Disable()
    {
        if (groundExplosion)
        {
            groundExplosion.SetActive(false);
        }
        if (waterExplosion)
        {
            waterExplosion.SetActive(false);
        }
        explosion.SetActive(false);
        body.SetActive(false);
        trail.SetActive(false);
        gameObject.SetActive(false);
    }

    public void SetState(int level, CurrentPowerUp powerUp)
    {
        // Levels above the table use the last entry.
        if (level >= states.Length)
        {
            level = states.Length - 1;
        }
        switch (powerUp)
        {
            case CurrentPowerUp.none:
                body = states[level].bodyDefault;
                explosion = states[level].explosionDefault;
                trail = states[level].trailDefault;
                break;
            case CurrentPowerUp.damage:
                body = states[level].bodyDamage;
                explosion = states[level].explosionDamage;
                trail = states[level].trailDamage;
                break;
            case CurrentPowerUp.haste:
                body = states[level].bodyHaste;
                explosion = states[level].explosionHaste;
                trail = states[level].trailHaste;
                break;
            // An unlisted power-up keeps the objects from the previous SetState call.
            default:
                break;
        }
        body.SetActive(true);
        trail.SetActive(true);
    }
}
