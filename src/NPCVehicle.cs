using UnityEngine;

/// <summary>
/// A bot's driver, added to bot vehicles at spawn; only the owner of the bot (the master client)
/// drives it. It drives onto the nearest pickup within its vision range, else heads for the
/// nearest enemy, or for a distant spawn point when there is none, and fires at an enemy within
/// its weapon's reach that it can see. While the active weapon cools down it takes the other one.
/// The tutorial's bots are targets and stay where they are.
/// </summary>
public class NPCVehicle : MonoBehaviour {

	[Header("NPC Vehicle")]
	[SerializeField] private float thinkTime = 0.5f;
	[SerializeField] private float stopDistance = 5f;
	[SerializeField] private float turnSpeed = 4f;
	[SerializeField] private float visionRange = 10f;

	TankController tankController;
	NetworkTank networkTank;
	WeaponsController weaponsController;
	float speed, thinkTimer, stop;
	Vector3 destination;

	void Awake(){
		tankController = GetComponent<TankController>();
		networkTank = GetComponent<NetworkTank>();
		weaponsController = GetComponent<WeaponsController>();
		speed = tankController.tankSpeed;
		destination = transform.position;
		GamePool.Instance.AddNpc(this);
	}

	void OnDestroy(){
		GamePool.Instance.RemoveNpc(this);
		GamePool.Instance.RemoveNpcId((byte)networkTank.npcId);
	}

	void Update(){
		if(NetworkManager.matchOver || NetworkManager.tutorial || networkTank.dead || !networkTank.photonView.isMine) return;

		thinkTimer -= Time.deltaTime;
		if(thinkTimer <= 0f){
			thinkTimer = thinkTime;
			Think();
		}
		Drive();
	}

	void Think(){
		Vector3 enemy = GamePool.Instance.ClosestEnemy(transform);
		destination = PickupsManager.Instance.GetNearestPickup(tankController, visionRange);
		stop = destination == Vector3.zero ? stopDistance : 0.5f;
		if(destination == Vector3.zero) destination = enemy;
		WeaponBase weapon = weaponsController.activeWeapon;
		if(weapon == null || weapon.weapon == null) return;

		if(!weapon.canShoot){
			SetWeapon(!weapon.primary);
			return;
		}
		NetworkTank target = GamePool.Instance.ClosestPlayer(enemy, 0.1f);
		if(target == null || target == networkTank) return;
		Vector3 dir = target.transform.position - transform.position;
		dir.y = 0f;
		if(dir.sqrMagnitude < weapon.weapon.autoAimDistance * weapon.weapon.autoAimDistance && weapon.RayCastOtherPlayer(target.transform))
			weapon.Shoot(Quaternion.LookRotation(dir).eulerAngles.y, new Ray(target.transform.position + Vector3.up * 4f, Vector3.down), true);
	}

	void Drive(){
		Vector3 dir = destination - transform.position;
		dir.y = 0f;
		Vector3 velocity = Vector3.zero;
		if(dir.sqrMagnitude > stop * stop){
			transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(dir), turnSpeed * Time.deltaTime);
			velocity = transform.forward * speed;
			transform.position += velocity * Time.deltaTime;
		}
		tankController.playerVelocity = velocity;
		tankController.PlaySounds(velocity.sqrMagnitude);
	}

	/// <summary>
	/// The bot's speed, which boosts, debuffs and the terrain penalty change.
	/// </summary>
	public void ChangeSpeed(float newSpeed){
		speed = newSpeed;
	}

	/// <summary>
	/// Makes the primary (true) or the secondary weapon the active one.
	/// </summary>
	public void SetWeapon(bool primary){
		if(weaponsController.activeWeapon && weaponsController.activeWeapon.primary != primary)
			weaponsController.SwitchWeapon();
	}
}
