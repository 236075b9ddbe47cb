/*
 * Moves a projectile each frame by its own velocity field instead of by physics forces, easing its
 * height toward a tracked target or a fixed ground height. It also linecasts from the previous
 * position to the new one, so hits skipped by a large step are still caught. A spawner must
 * activate the object first and only then set its fields and call SetState, because OnEnable
 * resets the shooter and ownership data. Every hit, whether from the linecast or a physics
 * callback, goes through OnCollision or OnTrigger and ends in Impact. Impact shows the explosion
 * and schedules Disable, which hides the object so the pool can hand it out again.
 */
using UnityEngine;

public class BulletScript : MonoBehaviour
{
	[HideInInspector]
	public float destroyTime = 5;
	[HideInInspector]
	public int bulletDamage = 10;
	[HideInInspector]
	public int shooterId = -1;
	[HideInInspector]
	public bool isMine = false;
	[HideInInspector]
	public Vector3 velocity = Vector3.zero;
	[HideInInspector]
	public Rigidbody rig;
	[HideInInspector]
	public bool underBridge;
	[HideInInspector]
	public bool skyVehicle;
	[SerializeField, Header("Level States")]
	private BulletState[] states;
    /// <summary>
    /// body, trail and explosion stay null until SetState runs, and Impact and Disable use them
    /// without checks.
    /// </summary>
    private GameObject body;
    private GameObject trail;
	private GameObject explosion;
	[HideInInspector]
	public SoundName sound = SoundName.cannonHit;
	[HideInInspector]
	public WeaponType type = WeaponType.cannon;
	private RaycastHit hit;
	[HideInInspector]
	public LayerMask hitMask;
	/// <summary>
	/// Both the per-frame linecast and the physics callbacks can report the same hit, so this flag
	/// lets only the first one count.
	/// </summary>
	private bool impacted = false;
	[HideInInspector]
	public Collider collide;
	private Transform target;
	private float rayCastTimer;
	private float underBridgeTimer = 0;
	[HideInInspector]
	public VehicleType shooterType;
	/// <summary>
	/// Start of the linecast segment. The spawner sets it to the spawn point, so the first sweep
	/// begins at the muzzle.
	/// </summary>
	public Vector3 prevPos = Vector3.zero;
	
	void Awake ()
	{
		rig = GetComponent<Rigidbody> ();
		collide = GetComponent<Collider> ();
	}
	
	/// <summary>
	/// Resets state for reuse from the pool. CancelInvoke drops a Disable still pending from the
	/// previous flight. destroyTime and velocity are not reset here; the spawner sets them.
	/// </summary>
	void OnEnable ()
	{
		CancelInvoke ();
		shooterId = -1;
		isMine = false;
		rig.velocity = Vector3.zero;
		rig.angularVelocity = Vector3.zero;
		impacted = false;
		target = null;
		underBridgeTimer = 0;
	}
	
	void Update ()
	{
		// For the first 0.2 s under a bridge, height easing is held off, so the bullet keeps its
		// low spawn height.
		if (underBridge) {
			underBridgeTimer += Time.deltaTime;
		}
		destroyTime -= Time.deltaTime;
		Vector3 pos = transform.position;
		if (!underBridge || underBridgeTimer > 0.2f) {
			// The lerp factor is deltaTime*10, so at 60 fps about a sixth of the gap closes each
			// frame. With no target, the height aim is 0.25 (0.15 + 0.1).
			pos.y = Mathf.Lerp (pos.y, (target != null ? target.position.y : 0.15f) + 0.1f, Time.deltaTime * 10);
		}
		pos += velocity * Time.deltaTime;
		transform.position = pos;
		rayCastTimer += Time.deltaTime;
		// The target is refreshed every 0.05 s by a ray at a fixed height of 0.25 along the
		// bullet's facing. When the ray hits nothing, the old target is kept.
		if (rayCastTimer > 0.05f) {
			rayCastTimer = 0;
			Vector3 raypos = transform.position;
			raypos.y = 0.25f;
			if (Physics.Raycast (raypos, transform.forward, out hit, float.PositiveInfinity, hitMask)) {
				if (hit.collider.CompareTag ("tank") && hit.collider.GetComponent<NetworkTank> ().MyId () != shooterId) {
					target = hit.collider.GetComponentInChildren<InGameVehicleData> ().transform;
				} else if (hit.collider.CompareTag ("monster") || hit.collider.CompareTag ("defenseturret") || hit.collider.CompareTag ("destructibleProp") || hit.collider.CompareTag ("barrel")) {
					target = hit.collider.transform;
				} else {
					target = null;
				}
			}
		}
		// Hits on the shooter's own tank are skipped. If either collider is a trigger, the hit
		// takes the trigger path, which deals no damage.
		if (Physics.Linecast (prevPos, pos, out hit, hitMask)) {
			bool ignore = false;
			if (hit.collider.CompareTag ("tank") && hit.collider.GetComponent<NetworkTank> ().MyId () == shooterId) {
				ignore = true;
			}
			if (!ignore) {
				if (collide.isTrigger || hit.collider.isTrigger) {
					OnTrigger (hit.collider.gameObject);
				} else {
					OnCollision (hit.collider.gameObject, hit.point);
				}
			}
		}
		prevPos = pos;
		// On lifetime expiry the bullet impacts without a sound.
		if (destroyTime < 0) {
			Impact (false);
		}
	}
	
	void OnCollisionEnter (Collision coll)
	{
		OnCollision (coll.gameObject, coll.contacts [0].point);
	}
	
	public void Disable ()
	{
		collide.enabled = true;
		enabled = true;
		body.SetActive (false);
		explosion.SetActive (false);
		trail.SetActive (false);
		gameObject.SetActive (false);
	}
	
	void OnTriggerEnter (Collider coll)
	{
		OnTrigger (coll.gameObject);
	}
	
	/// <summary>
	/// The level is clamped from above; for example, with 3 states, level 5 becomes index 2. The
	/// explosion object stays hidden until Impact.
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
	/// Turning off the collider and this component stops Update and any further hits. The explosion
	/// stays visible for 3 s before Disable hides everything.
	/// </summary>
	public void Impact (bool playSound = true)
	{
		impacted = true;
		explosion.SetActive (true);
		body.SetActive (false);
		collide.enabled = false;
		enabled = false;
		if (playSound) {
			SoundManager.Instance.Play3D (sound, transform.position);
		}
		Invoke ("Disable", 3);
	}
	
	/// <summary>
	/// Only the owning client sends damage RPCs, and every client still shows the impact. Impact
	/// happens on any object, including teammates and untagged geometry.
	/// </summary>
	void OnCollision (GameObject go, Vector3 hitPoint)
	{
		if (impacted) {
			return;
		}
		if (isMine) {
			if (go.CompareTag ("tank")) {
				NetworkTank tank = go.GetComponent<NetworkTank> ();
				if (NetworkManager.tutorial || !NetworkRoomManager.Instance.SameTeam (shooterId, tank.MyId ())) {
					// Damage is scaled by the matchup bonus and cast to short; for example, 10 ×
					// 1.5 gives 15.
					float bonus = TitleData.GetDamageBonus (shooterType, tank.tankController.preferedType);
					tank.photonView.RPC ("AddDamage", PhotonTargets.All, (short)(bulletDamage * bonus), (byte)shooterId, (byte)type, Utils.ByteAngle (tank.transform.position, hitPoint));
				}
			} else if (go.CompareTag ("barrel")) {
				go.GetComponent<BarrelScript> ().photonView.RPC ("Explode", PhotonTargets.All, (short)bulletDamage, (byte)shooterId, false);
			} else if (go.CompareTag ("defenseturret")) {
				DefenseTurret dt = go.GetComponent<DefenseTurret> ();
				int owner = dt.owner;
				if (owner != shooterId && !NetworkRoomManager.Instance.SameTeam (owner, shooterId)) {
					dt.photonView.RPC ("AddTurretDamage", PhotonTargets.All, (short)bulletDamage, (byte)shooterId, (byte)type);
				}
			} else if (go.CompareTag ("monster")) {
				NPCMonster m = go.GetComponent<NPCMonster> ();
				int owner = m.owner;
				if (owner != shooterId && !NetworkRoomManager.Instance.SameTeam (owner, shooterId)) {
					m.photonView.RPC ("AddMonsterDamage", PhotonTargets.All, (short)bulletDamage, (byte)shooterId, (byte)type);
				}
			} else if (go.CompareTag ("drone")) {
				DroneScript drone = go.GetComponent<DroneScript> ();
				int owner = drone.owner;
				if (!NetworkRoomManager.Instance.SameTeam (owner, shooterId)) {
					drone.photonView.RPC ("AddDroneDamage", PhotonTargets.All, (short)bulletDamage, (byte)shooterId);
				}
			} else if (go.CompareTag ("destructibleProp")) {
				go.GetComponent<DestructibleProp> ().AddDamage (bulletDamage, isMine);
			} else if (go.CompareTag ("squadUnit")) {
				go.GetComponent<SquadUnitBase> ().AddDamage (shooterId);
			}
		}
		Impact ();
	}
	
	/// <summary>
	/// Barrel, destructible prop and camo triggers let the bullet pass. Any other trigger ends the
	/// flight without damage.
	/// </summary>
	void OnTrigger (GameObject go)
	{
		if (impacted) {
			return;
		}
		if (!go.CompareTag ("barrel") && !go.CompareTag ("destructibleProp") && !go.CompareTag ("camo")) {
			Impact ();
		}
	}
}
