using UnityEngine;

/// <summary>
/// The kaiju, spawned by a kaiju pickup for its picker or as the boss of a boss match. Its owner's
/// client walks it to the nearest enemy and lets its gun fire while it is close. Damage reaches
/// every client through AddMonsterDamage; a negative amount is a percentage of the full hp.
/// </summary>
public class NPCMonster : Photon.MonoBehaviour {

	[Header("NPC Monster")]
	public VehicleType vehicleType;
	[SerializeField] private float speed = 1.5f;
	[SerializeField] private float turnSpeed = 2f;
	[SerializeField] private float attackDistance = 8f;
	[SerializeField] private float removeDelay = 3f;

	[HideInInspector] public int owner;

	SuperWeaponMachineGun gun;
	BossAnim anim;
	int hp, maxHp;
	bool dead;

	void Awake(){
		owner = (byte)photonView.instantiationData[0];
		// The strength comes as a float from a pickup and as an int for the boss.
		float strength = System.Convert.ToSingle(photonView.instantiationData[1]);
		UIStats stats = new UIStats { attack = strength, armor = strength };
		maxHp = hp = (int)VehicleUpgradeTransform.Instance.GetTransformedStats(stats).hp;
		GamePool.Instance.superWeapons.Add(gameObject);

		anim = GetComponentInChildren<BossAnim>(true);
		gun = GetComponent<SuperWeaponMachineGun>();
		gun.owner = owner;
		gun.weaponShootLayers = GameParams.Instance.groundShootMask;
		GetComponentInChildren<SuperWeaponMachineGunCollision>(true).SetCollisionLayer();
		gun.Setup(stats);
	}

	// The boss kaiju is a player of the match of its own, so that its kills count.
	void Start(){
		if(photonView.isMine && owner == Const.KaijuId && NetworkRoomManager.Instance)
			NetworkRoomManager.Instance.photonView.RPC("AddPlayer", PhotonTargets.AllBuffered, Const.KaijuId, string.Empty, (byte)Team.none, (byte)1);
	}

	void OnDestroy(){
		GamePool.Instance.superWeapons.Remove(gameObject);
	}

	void Update(){
		if(dead || NetworkManager.matchOver || !photonView.isMine) return;

		Transform target = ClosestEnemy();
		bool close = false;
		if(target){
			Vector3 dir = target.position - transform.position;
			dir.y = 0f;
			close = dir.sqrMagnitude < attackDistance * attackDistance;
			if(dir.sqrMagnitude > 0.01f)
				transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(dir), turnSpeed * Time.deltaTime);
			if(!close)
				transform.position += transform.forward * speed * Time.deltaTime;
		}
		anim.Attack(close);
	}

	Transform ClosestEnemy(){
		Transform closest = null;
		float best = float.PositiveInfinity;
		for(int i = 0; i < GamePool.Instance.networkTank.Count; i++){
			NetworkTank nt = GamePool.Instance.networkTank[i];
			if(nt.dead || (NetworkRoomManager.Instance && NetworkRoomManager.Instance.SameTeam(owner, nt.MyId())))
				continue;
			float d = (nt.transform.position - transform.position).sqrMagnitude;
			if(d < best){
				best = d;
				closest = nt.transform;
			}
		}
		return closest;
	}

	[PunRPC]
	void AddMonsterDamage(short damage, byte shooter, byte weapon){
		if(dead) return;
		if(damage < 0)
			damage = (short)((float)maxHp * damage / -100f);
		hp -= damage;
		if(hp > 0) return;

		dead = true;
		anim.Attack(false);
		if(NetworkRoomManager.Instance)
			NetworkRoomManager.Instance.SupportDestroy(shooter, weapon, WeaponType.godzilla);
		if(photonView.isMine)
			Invoke("Remove", removeDelay);
	}

	void Remove(){
		PhotonNetwork.Destroy(gameObject);
	}
}
