/*
 * Flies a grenade along a simulated arc: horizontal speed moves toward maxSpeed along direction,
 * gravity pulls the vertical speed, and a downward raycast finds floor or water to bounce on. The
 * grenade explodes when its lifetime runs out, when a periodic downward linecast finds an enemy
 * tank below, or on a direct hit on the owner's client. Explode deals area damage by flat distance
 * to the vehicles, barrels and super weapons in GamePool and to squad units, but only on the
 * owner. It then shows the explosion and schedules Disable. OnEnable resets ownership, so the
 * launcher sets fields after activation.
 */
using UnityEngine;

[RequireComponent (typeof(Rigidbody))]
public class GrenadeScript : MonoBehaviour
{
	
	[HideInInspector]
	public float speed = 1;
	[HideInInspector]
	public int bulletDamage = 10;
	[HideInInspector]
	public int shooterId = -1;
	[HideInInspector]
	public bool isMine = false;
	[HideInInspector]
	public float acceleration = 10;
	[HideInInspector]
	public float maxSpeed = 50;
	[HideInInspector]
	public float destroyTime = 5;
	[HideInInspector]
	public Rigidbody rig;
	[SerializeField]
	private float explotionRadius = 3;
    private GameObject explosion;
    private GameObject body;
    private GameObject trail;
	[HideInInspector]
	public bool onPosition = false;
	[HideInInspector]
	public bool exploded = false;
	[SerializeField]
	private float gravity = -6;
	[SerializeField]
	private float startVerticalSpeed = 3;
	/// <summary>
	/// Scales direct-hit damage only; area damage uses plain bulletDamage.
	/// </summary>
	[SerializeField]
	private float directHitMulti = 1.2f;
	/// <summary>
	/// Share of vertical speed kept, with its sign flipped, on each bounce.
	/// </summary>
	[SerializeField]
	private float bounciness = 0.5f;
	[SerializeField]
	private SoundName explosionSound;
	[SerializeField, Header ("Level States")]
	private BulletState[] states;
	[HideInInspector]
	public Vector3 direction;
	[HideInInspector]
	public VehicleType shooterType;
	private float verticalSpeed = 3;
	private float raycastTimer;
	private RaycastHit hit;
	private Transform _transform;
	
	void Awake ()
	{
		rig = GetComponent<Rigidbody> ();
		_transform = transform;
	}
	
	/// <summary>
	/// Resets flight state for pool reuse; verticalSpeed restarts at startVerticalSpeed.
	/// </summary>
	void OnEnable ()
	{
		StopAllCoroutines ();
		verticalSpeed = startVerticalSpeed;
		shooterId = -1;
		isMine = false;
		onPosition = false;
		exploded = false;
		rig.velocity = Vector3.zero;
		rig.angularVelocity = Vector3.zero;
	}
	
	void Update ()
	{
		float deltaTime = Time.deltaTime;
		// Expiry explodes only once; afterwards the disabled component stops running Update.
		if (destroyTime < 0 && !exploded) {
			Explode ();
			return;
		} else {
			destroyTime -= deltaTime;
		}
		// While resting, the trail is hidden and rigidbody motion is zeroed every frame.
		if (onPosition && !exploded) {
			if (trail.activeSelf) {
				trail.SetActive (false);
			}
			rig.velocity = Vector3.zero;
			rig.angularVelocity = Vector3.zero;
			return;
		}
		// Speed is clamped to [0, maxSpeed]. A negative acceleration can bring it to 0; for
		// example, speed 5 with acceleration −10 stops after 0.5 s.
		speed += acceleration * deltaTime;
		speed = Mathf.Clamp (speed, 0, maxSpeed);
		// With a start of 3 and gravity −6, the arc peaks after 0.5 s.
		verticalSpeed += gravity * deltaTime;
		if (speed == 0) {
			onPosition = true;
			return;
		}
		_transform.forward = direction;
		Vector3 pos = _transform.position;
		pos += (direction * speed + Vector3.up * verticalSpeed) * deltaTime;
		// Ground is checked only at a height of 0.1 or below, by a ray from 2 units above straight
		// down. Floor snaps the grenade to 0.1, while water lets it sink to −0.55 before bouncing.
		// For example, −4 with bounciness 0.5 becomes +2.
		if (pos.y <= 0.1f) {
			if (Physics.Raycast (_transform.position + Vector3.up * 2, Vector3.down, out hit, Mathf.Infinity, 131072)) {
				if (hit.transform.CompareTag ("water")) {
					if (pos.y <= -0.55f) {
						pos.y = -0.55f;
						verticalSpeed *= -1 * bounciness;
					}
				} else if (hit.transform.CompareTag ("floor")) {
					pos.y = 0.1f;
					verticalSpeed *= -1 * bounciness;
				}
			}
		}
		_transform.position = pos;
		// Every 0.1 s, and on every client, a vertical linecast down to ground level looks for a
		// non-team tank below and explodes. Only the owner's Explode deals damage.
		if (raycastTimer >= 0.1f) {
			pos.y = 0;
			if (Physics.Linecast (pos + Vector3.up * 2, pos, out hit, GameParams.Instance.waterShootMask) && hit.transform.CompareTag ("tank") && !NetworkRoomManager.Instance.SameTeam (hit.transform.GetComponent<NetworkTank> ().MyId (), shooterId)) {
				Explode ();
				return;
			}
			raycastTimer = 0;
		} else {
			raycastTimer += deltaTime;
		}
	}
	
	/// <summary>
	/// Physics hits count only for the owner. A squad unit takes damage without the grenade
	/// exploding, so it keeps flying.
	/// </summary>
	void OnCollisionEnter (Collision coll)
	{
		if (exploded) {
			return;
		}
		var go = coll.gameObject;
		if (isMine) {
			if (go.CompareTag ("tank")) {
				//Damage
				var tank = go.GetComponent<NetworkTank> ();
				if (NetworkManager.tutorial || !NetworkRoomManager.Instance.SameTeam (shooterId, tank.MyId ())) {
                    if (!tank.dead)
                    {
                        float bonus = TitleData.GetDamageBonus(shooterType, tank.tankController.preferedType);
                        // Example: 20 × 1.2 × 1.0 gives 24 as a short. Dead tanks are skipped.
                        tank.photonView.RPC("AddDamage", PhotonTargets.All, (short)(bulletDamage * directHitMulti * bonus), (byte)shooterId, (byte)WeaponType.grenade, Utils.ByteAngle (tank.transform.position, coll.contacts [0].point));
                    }
				}
				Explode ();
			} else if (go.CompareTag ("barrel")) {
				go.GetComponent<BarrelScript> ().photonView.RPC ("Explode", PhotonTargets.All, (short)(bulletDamage * directHitMulti), (byte)shooterId, false);
				Explode ();
			} else if (go.CompareTag ("defenseturret")) {
				DefenseTurret dt = go.GetComponent<DefenseTurret> ();
				int owner = dt.owner;
				if (owner != shooterId && !NetworkRoomManager.Instance.SameTeam (owner, shooterId)) {
					dt.photonView.RPC ("AddTurretDamage", PhotonTargets.All, (short)(bulletDamage * directHitMulti), (byte)shooterId, (byte)WeaponType.grenade);
				}
				Explode ();
			} else if (go.CompareTag ("monster")) {
				var m = go.GetComponent<NPCMonster> ();
				int owner = m.owner;
				if (owner != shooterId && !NetworkRoomManager.Instance.SameTeam (owner, shooterId)) {
					m.photonView.RPC ("AddMonsterDamage", PhotonTargets.All, (short)(bulletDamage * directHitMulti), (byte)shooterId, (byte)WeaponType.grenade);
				}
				Explode ();
			} else if (go.CompareTag ("drone")) {
				DroneScript drone = go.GetComponent<DroneScript> ();
				int owner = drone.owner;
				if (owner != shooterId && !NetworkRoomManager.Instance.SameTeam (owner, shooterId)) {
					drone.photonView.RPC ("AddDroneDamage", PhotonTargets.All, (short)(bulletDamage * directHitMulti), (byte)shooterId);
				}
				Explode ();
			} else if (go.CompareTag ("destructibleProp")) {
				go.GetComponent<DestructibleProp> ().AddDamage ((short)(bulletDamage * directHitMulti), isMine);
				Explode ();
			} else if (go.CompareTag ("squadUnit")) {
				go.GetComponent<SquadUnitBase> ().AddDamage (shooterId);
			}
		}
	}
	
	/// <summary>
	/// Null checks let Disable run even if SetState never assigned the visuals. Re-enabling the
	/// collider and the component prepares the next activation.
	/// </summary>
	public void Disable ()
	{
		if (explosion) {
			explosion.SetActive (false);
		}
		if (body) {
			body.SetActive (false);
		}
		if (trail) {
			trail.SetActive (false);
		}
        if (GetComponent<Collider>()) {
            GetComponent<Collider>().enabled = true;
        }
        enabled = true;
        gameObject.SetActive (false);
	}
	
	/// <summary>
	/// Same level clamp and variant choice as the bullet: the body and trail show now, and the
	/// explosion shows at Explode.
	/// </summary>
	public void SetState (int level, CurrentPowerUp powerUp)
	{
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
		body.SetActive (true);
		trail.SetActive (true);
	}
	
	/// <summary>
	/// The exploded flag makes repeat calls from expiry, the tank-below check or a collision do
	/// nothing.
	/// </summary>
	public void Explode ()
	{
		if (exploded) {
			return;
		}
		exploded = true;
		SoundManager.Instance.Play3D (explosionSound, transform.position);
		if (isMine) {
			//Enemies
			for (int i = 0; i < GamePool.Instance.vehicles.Count; i++) {
				Vector3 tmp = transform.position - GamePool.Instance.vehicles [i].transform.position;
				tmp.y = 0;
				if (tmp.sqrMagnitude < explotionRadius * explotionRadius) {
					var tank = GamePool.Instance.vehicles [i].GetComponent<NetworkTank> ();
					int owner = tank.MyId ();
					if (NetworkManager.tutorial || !NetworkRoomManager.Instance.SameTeam (shooterId, owner)) {
                        if (!tank.dead)
                        {
                            float bonus = TitleData.GetDamageBonus(shooterType, tank.tankController.preferedType);
                            tank.photonView.RPC("AddDamage", PhotonTargets.All, (short)(bulletDamage * bonus), (byte)shooterId, (byte)WeaponType.grenade, Utils.ByteAngle (tank.transform.position, transform.position));
                        }
					}
				}
			}
			//Barrels
			for (int i = 0; i < GamePool.Instance.barrels.Count; i++) {
				Vector3 tmp = transform.position - GamePool.Instance.barrels [i].transform.position;
				tmp.y = 0;
				if (tmp.sqrMagnitude < explotionRadius * explotionRadius) {
					GamePool.Instance.barrels [i].GetComponent<BarrelScript> ().photonView.RPC ("Explode", PhotonTargets.All, (short)bulletDamage, (byte)shooterId, false);
				}
			}
			//Super Weapons
			for (int i = 0; i < GamePool.Instance.superWeapons.Count; i++) {
				Vector3 tmp = transform.position - GamePool.Instance.superWeapons [i].transform.position;
				tmp.y = 0;
				if (tmp.sqrMagnitude < explotionRadius * explotionRadius) {
					// Super weapons are handled by tag, and a missing component is skipped.
					switch (GamePool.Instance.superWeapons [i].tag) {
					case "monster":
						var m = GamePool.Instance.superWeapons [i].GetComponent<NPCMonster> ();
						if (m && !NetworkRoomManager.Instance.SameTeam (m.owner, shooterId)) {
							m.photonView.RPC ("AddMonsterDamage", PhotonTargets.All, (short)(bulletDamage), (byte)shooterId, (byte)WeaponType.grenade);
						}
						break;
					case "defenseturret":
						DefenseTurret dt = GamePool.Instance.superWeapons [i].GetComponent<DefenseTurret> ();
						if (dt && !NetworkRoomManager.Instance.SameTeam (dt.owner, shooterId)) {
							dt.photonView.RPC ("AddTurretDamage", PhotonTargets.All, (short)bulletDamage, (byte)shooterId, (byte)WeaponType.grenade);
						}
						break;
					case "drone":
						DroneScript drone = GamePool.Instance.superWeapons [i].GetComponent<DroneScript> ();
						if (drone && !NetworkRoomManager.Instance.SameTeam (drone.owner, shooterId)) {
							drone.photonView.RPC ("AddDroneDamage", PhotonTargets.All, (short)bulletDamage, (byte)shooterId);
						}
						break;
					}
				}
			}
			// Runs only when the squad controller exists and is active, and counts only living
			// units.
			if (SquadController.Instance && SquadController.Instance.gameObject.activeSelf) {
				for (int i = 0; i < SquadController.Instance.unit.Length; i++) {
					if (SquadController.Instance.unit [i].alive) {
						Vector3 tmp = transform.position - SquadController.Instance.unit [i].transform.position;
						tmp.y = 0;
						if (tmp.sqrMagnitude < explotionRadius * explotionRadius) {
							SquadController.Instance.unit [i].AddDamage (shooterId);
						}
					}
				}
			}
		}
		// Disabling stops Update, and turning off the collider stops further collision callbacks.
		enabled = false;
		body.SetActive (false);
		trail.SetActive (false);
        if (GetComponent<Collider>()) {
            GetComponent<Collider>().enabled = false;
        }
        explosion.SetActive (true);
		Invoke ("Disable", 3);
	}
}
