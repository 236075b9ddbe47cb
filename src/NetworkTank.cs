using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// The vehicle's identity on the network, its hp and its life bar. Damage comes to every client
/// through the AddDamage RPC; a negative amount is a percentage of the full hp.
/// </summary>
public class NetworkTank : Photon.MonoBehaviour {

	[HideInInspector] public ObscuredInt playerHp;
	[HideInInspector] public ObscuredInt hp;
	[HideInInspector] public string vehicleName;
	[HideInInspector] public ObscuredBool dead = false;
	[HideInInspector] public bool userPaused;
	[HideInInspector] public bool assetLoaded;
	[HideInInspector] public int npcId;
	[HideInInspector] public float yPos;
	[HideInInspector] public ObscuredFloat playerSpeedMulti = 1f;
	[HideInInspector] public ObscuredFloat playerShieldMulti = 1f;
	[HideInInspector] public TankController tankController;
	[HideInInspector] public LifeBar myLifeBar;
	[HideInInspector] public Transform effectPivots;

	[SerializeField] private float removeDelay = 3f;

	string countryCode;
	Team team;
	int pattern, decal;
	InGameVehicleData model;

	public bool IsMineAndNotNpc {
		get {
			return photonView.isMine && !tankController.npc;
		}
	}

	public float HpPercent {
		get {
			return (float)hp / playerHp;
		}
	}

	void Awake(){
		tankController = GetComponent<TankController>();
		object[] data = photonView.instantiationData;
		countryCode = (string)data[0];
		team = (Team)(byte)data[2];
		npcId = (byte)data[3];
		// Pattern and decal travel shifted by one, so that 0 means none.
		pattern = (byte)data[4] - 1;
		decal = (byte)data[6] - 1;
	}

	void Start(){
		if(photonView.isMine && NetworkRoomManager.Instance)
			NetworkRoomManager.Instance.photonView.RPC("AddPlayer", PhotonTargets.AllBuffered, (byte)MyId(), countryCode, (byte)team, (byte)(tankController.npc ? 1 : (int)Utils.GetRank(MyProfile.Instance.profile.xp)));

		for(int i = 0; i < GamePool.Instance.lifeBars.Length; i++){
			if(GamePool.Instance.lifeBars[i].player == null){
				myLifeBar = GamePool.Instance.lifeBars[i];
				break;
			}
		}
		// Bot ids are held while a bot of the id lives, one that came back included.
		if(tankController.npc)
			GamePool.Instance.AddNpcId((byte)npcId);

		if(myLifeBar){
			Player p = NetworkRoomManager.GetPlayer(MyId());
			myLifeBar.player = transform;
			myLifeBar.SetPosition(transform.position, countryCode, tankController.npc ? p.name : photonView.owner.NickName, p.legionName, playerHp, team, IsMineAndNotNpc);
			myLifeBar.gameObject.SetActive(true);
		}

		// A player back after a death starts under a short shield, on every client alike.
		if(!tankController.npc && NetworkRoomManager.matchInfo.ContainsKey(MyId()) && NetworkRoomManager.matchInfo[MyId()].deads > 0)
			tankController.ShieldPicked(true);
	}

	void OnDestroy(){
		ReleaseLifeBar();
	}

	/// <summary>
	/// Photon player id for people, the bot id for bots.
	/// </summary>
	public int MyId(){
		return tankController.npc ? npcId : photonView.ownerId;
	}

	/// <summary>
	/// Takes the loaded model's parts: effect pivots, collider, pattern and decal; then the vehicle
	/// and its weapons are set up for it.
	/// </summary>
	public void SetData(InGameVehicleData data){
		model = data;
		effectPivots = data.effectPivots;
		BoxCollider box = GetComponent<BoxCollider>();
		box.center = data.colliderCenter;
		box.size = data.colliderSize;
		data.SetPattern(pattern);
		data.SetDecal(decal, tankController.vehicleType);
		if(data.shadowContainer)
			data.SetShadowHeight();

		PhysicTank physic = GetComponentInChildren<PhysicTank>(true);
		if(physic){
			physic.Set(transform);
			physic.gameObject.SetActive(true);
		}

		tankController.Setup();
		tankController.weaponsController.Setup();
	}

	[PunRPC]
	void AddDamage(short damage, byte shooter, byte weapon, byte angle){
		if(dead) return;

		if(damage < 0)
			damage = (short)((float)playerHp * damage / -100f);

		hp -= (int)(damage * (float)tankController.shieldMulti);
		AddImpactForce(Utils.ByteAngleVector(angle), (WeaponType)weapon);

		if(IsMineAndNotNpc)
			InGameTask.Instance.ResetProgress(IGTask.noDamage);

		if(hp <= 0){
			hp = 0;
			if(NetworkRoomManager.Instance)
				NetworkRoomManager.Instance.AddKillDead(shooter, (byte)MyId(), weapon);
			if(IsMineAndNotNpc){
				KillMessage.lastKiller = shooter;
				for(int i = 0; i < GamePool.Instance.networkTank.Count; i++)
					if(GamePool.Instance.networkTank[i].MyId() == shooter && GamePool.Instance.networkTank[i] != this)
						CameraSmoothFollow.Instance.killer = GamePool.Instance.networkTank[i].transform;
				if(GameOverScript.Instance)
					GameOverScript.Instance.Show(weapon);
			}
			Dead();
		}
		else if(myLifeBar){
			myLifeBar.Hp = hp;
		}
	}

	/// <summary>
	/// A negative amount heals; hp never goes above the full hp.
	/// </summary>
	public void MedKitHeal(short amount){
		if(dead) return;
		hp = Mathf.Min(hp - amount, playerHp);
		if(myLifeBar)
			myLifeBar.Hp = hp;
	}

	public void AddImpactForce(Vector3 dir, WeaponType type){
		if(tankController.vehicleSnap)
			tankController.vehicleSnap.AddImpactNoise(dir, type);
	}

	public void Dead(){
		if(dead) return;
		dead = true;
		ReleaseLifeBar();
		tankController.Dead();
		if(PhotonNetwork.isMasterClient && !NetworkManager.matchOver)
			PickupsManager.Instance.AddPickup(PickupsManager.CurrencyDrop, transform.position);
	}

	/// <summary>
	/// Shows the model's explosion (the water one on water) and, on the owner, removes the wreck
	/// from the network a few seconds later; the local player then comes back near the wreck.
	/// </summary>
	public void Explode(){
		SoundManager.Instance.Play3D(SoundName.generic_explotion, transform.position);
		if(model){
			Transform explosion = tankController.vehicleType == VehicleType.water && model.explosionContainerWater ? model.explosionContainerWater : model.explotionContainer;
			if(explosion){
				explosion.SetParent(transform, true);
				explosion.gameObject.SetActive(true);
			}
		}
		if(photonView.isMine)
			Invoke("Remove", removeDelay);
	}

	void Remove(){
		PhotonNetwork.Destroy(gameObject);
		if(NetworkManager.matchOver || NetworkManager.tutorial && tankController.npc) return;
		// A bot comes back elsewhere as it was, with its id, so its entry and name go on.
		if(tankController.npc){
			PhotonNetwork.InstantiateSceneObject(tankController.preferedType.ToString(), GamePool.Instance.RandomRevivePoint(tankController.preferedType),
				Quaternion.Euler(0, Random.value * 360f, 0), 0, photonView.instantiationData);
			return;
		}
		if(NetworkManager.tutorial)
			NetworkManager.Instance.InstaTank();
		else
			NetworkManager.Instance.InstaTank(transform.position);
		if(GameOverScript.Instance)
			GameOverScript.Instance.Hide();
	}

	void ReleaseLifeBar(){
		if(myLifeBar){
			myLifeBar.player = null;
			myLifeBar.gameObject.SetActive(false);
			myLifeBar = null;
		}
	}

	/// <summary>
	/// The emoji that the player picks shows over the player's vehicle on every client.
	/// </summary>
	void Update(){
		if(IsMineAndNotNpc && EmojiButtons.Instance && EmojiButtons.Instance.chatPress){
			EmojiButtons.Instance.chatPress = false;
			photonView.RPC("PlayEmoji", PhotonTargets.All, (byte)EmojiButtons.Instance.emojiId);
		}
	}

	[PunRPC]
	void PlayEmoji(byte id){
		EmojiManager.Instance.PlayEmoji(id, transform);
	}

	/// <summary>
	/// Sent on pause and again on resume, so each call flips the flag.
	/// </summary>
	[PunRPC]
	void UserPaused(){
		userPaused = !userPaused;
	}
}
