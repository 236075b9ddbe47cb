/*
 * Drives one networked vehicle. Awake reads the Photon instantiation data to look up catalog
 * stats, hit points, weapon level and engine sounds, then registers the vehicle in the game pool.
 * Start leaves this component enabled only on the local player's own non-NPC vehicle, so Update
 * moves that vehicle from input and periodically checks that a ground or water vehicle is on the
 * right surface. Trigger callbacks track bridges, camouflage, ramps and terrain patches, changing
 * layer, visibility, trail and snap noise. Pickups, techs and amphibious type switches arrive as
 * RPCs sent to all clients, and their timed effects are undone by Invoke-scheduled reset methods
 * that fall back to the NetworkTank baseline values.
 */
using UnityEngine;
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// SetTrail picks a trail from a TerrainType, which comes from TerrainInfo patches or from
/// MapSettings defaults.
/// </summary>
public enum TerrainType { normal, sand, snow, water };
/// <summary>
/// ChangeType receives these values as a byte over RPC, so reordering the members changes what
/// every client decodes.
/// </summary>
public enum VehicleType { ground, water, sky };
/// <summary>
/// ActiveTech casts its byte argument to this enum, and Catalog lookups use the int value, so
/// member order must stay fixed.
/// </summary>
public enum Tech { none, nuke, godzilla, shield, medkit, defenseTurret, emp, abaddon, ignis, mine, droneMedic, droneSuicide };

public class TankController : Photon.MonoBehaviour {

	[Header("Tank Controller")]
	public VehicleType vehicleType;

	/// <summary>
	/// These inspector values are copied into the obscured fields once in Awake, so changing them
	/// afterwards has no effect.
	/// </summary>
	[SerializeField] private float sAcceleration;
	[SerializeField] private float sDrag;
	[SerializeField] private float sInertia;

	/// <summary>
	/// This is the base top speed from the transformed stats, before playerSpeedMod and the
	/// amphibious penalty are applied.
	/// </summary>
	[HideInInspector] public ObscuredFloat tankSpeed;
	[HideInInspector] public ObscuredFloat acceleration;
	private ObscuredFloat drag;
	private ObscuredFloat inertia;
	[SerializeField] private float lookAtSpeed = 4f;

	[HideInInspector] public UIStats stats;
	/// <summary>
	/// ShieldPicked sets this to armor times 0.006, and ShieldReset restores it to
	/// networkTank.playerShieldMulti.
	/// </summary>
	[HideInInspector] public ObscuredFloat shieldMulti = 1f;
	[HideInInspector] public int weaponLevel;

	/// <summary>
	/// While this is true, Movement zeroes all velocity and counts the frame as idle time.
	/// </summary>
	[HideInInspector] public bool freezed;
	[HideInInspector] public ObscuredBool underBridge = false;

	/// <summary>
	/// Movement integrates this velocity itself and zeroes the rigidbody's velocity each frame, so
	/// only this value moves the transform.
	/// </summary>
	[HideInInspector] public Vector3 playerVelocity;

	/// <summary>
	/// Starts high so a newly spawned vehicle reads as long idle until the first input arrives.
	/// </summary>
	private float idleTimer = 99f;
	public float IdleTimer {
		get {
			return idleTimer;
		}
	}

	[HideInInspector] public bool shaking;
	[HideInInspector] public ObscuredInt vehicleId;

	[HideInInspector] public ObscuredBool npc = false;
	[HideInInspector] public VehicleType preferedType;
	[HideInInspector] public WeaponsController weaponsController;
	[HideInInspector] public ObscuredBool amphibian = false;
	[HideInInspector] public NPCVehicle npcVehicle;
	[HideInInspector] public ObscuredBool hidden = false;
	[HideInInspector] public VehicleSnap vehicleSnap;
	/// <summary>
	/// Set from data.typePenalty. It multiplies speed only for amphibious vehicles whose current
	/// vehicleType differs from preferedType.
	/// </summary>
	ObscuredFloat speedPenalty;

	Transform body;
	Rigidbody rig;
	NetworkTank networkTank;
	/// <summary>
	/// Starts at the threshold, so the first Update's added deltaTime already exceeds 1.5 and the
	/// surface check runs at once.
	/// </summary>
	float raycastTimer = 1.50f;
	/// <summary>
	/// Speed pickups and the turtle debuff replace this value; SpeedReset sets it back to
	/// networkTank.playerSpeedMulti.
	/// </summary>
	ObscuredFloat playerSpeedMod = 1f;

	TerrainType currentTerrain = TerrainType.normal;
	TrailsList trailList;
	/// <summary>
	/// Holds the terrain patch entered most recently. Leaving a patch resets the terrain only when
	/// it is this one, so exiting an older, overlapping patch changes nothing.
	/// </summary>
	TerrainInfo lastTerrain;

	AudioSource motorSound;
	SoundInfo motorSoundInfo;
	AudioSource movementSound;
	SoundInfo movementSoundInfo;

	float baseVolume = 1f;
	/// <summary>
	/// Awake overwrites this from the motor sound info, and PlaySounds uses it to scale both pitch
	/// and volume.
	/// </summary>
	float pitchRange = 0.1f;
	Transform _transform;
	float dt;
	/// <summary>
	/// Reads instantiationData entries 1 and 4 to 12 by unboxing: 1 as bool, the rest as byte. The
	/// spawner must send exactly these types, or the casts throw.
	/// </summary>
	void Awake(){
		acceleration = sAcceleration;
		drag = sDrag;
		inertia = sInertia;
		_transform = transform;

		weaponsController = GetComponent<WeaponsController>();

		npc = (bool)photonView.instantiationData[1];

		rig = GetComponent<Rigidbody>();
		networkTank = GetComponent<NetworkTank>(); //for networkSync

		vehicleId = (byte)photonView.instantiationData[5];
		VehicleData data = Catalog.Instance.GetVehicle(vehicleId);

		stats = Catalog.Instance.GetVehicleStats(
			(byte)photonView.instantiationData[7],
			(byte)photonView.instantiationData[8],
			(byte)photonView.instantiationData[9], 
			(byte)photonView.instantiationData[10], 
			(byte)photonView.instantiationData[11], 
			vehicleId,
			(byte)photonView.instantiationData[4] - 1,
			(byte)photonView.instantiationData[6] - 1);

		// Worked example: entries 7 and 8 equal to 5 and 5 with a max upgrade level of 10 give
		// floor(2 × 10 / 10) = 2. The result is clamped to the range 0 to 3.
		weaponLevel = Mathf.Clamp( (Mathf.FloorToInt( 2f * ((byte)photonView.instantiationData[7] + (byte)photonView.instantiationData[8]) / Catalog.Instance.GetVehicleMaxLevelUpgrade(vehicleId))), 0, 3);

		// Entry 12 is a percentage. A value of 20 gives 0.2, so stat.hp 1000 becomes 1200 for both
		// playerHp and hp.
		float hpBoost = 0.01f * (byte)photonView.instantiationData[12];

		VehicleStat stat = VehicleUpgradeTransform.Instance.GetTransformedStats(stats);

		tankSpeed = stat.speed;
		vehicleType = data.vehicleType;

		preferedType = data.vehicleType;

		networkTank.playerHp = (int)(stat.hp * (1 + hpBoost));
		networkTank.hp = (int)(stat.hp * (1 + hpBoost));
		networkTank.vehicleName = data.name;

		amphibian = data.amphibian;

		vehicleSnap = GetComponent<VehicleSnap>();
		speedPenalty = data.typePenalty;

		// Every vehicle gets a motor source. Water and ground vehicles share the motor clip; sky
		// vehicles use the rotor clip.
		motorSound = gameObject.AddComponent<AudioSource>();
		switch(preferedType){
			case VehicleType.water:
				motorSoundInfo = SoundManager.Instance.GetInfo(SoundName.motor);
				break;
			case VehicleType.sky:
				motorSoundInfo = SoundManager.Instance.GetInfo(SoundName.heliRotor);
				break;
			case VehicleType.ground:
				motorSoundInfo = SoundManager.Instance.GetInfo(SoundName.motor);
				break;
		}
		pitchRange = motorSoundInfo.pitchRange;
		baseVolume = motorSoundInfo.volume;
		SetupSound(motorSound, motorSoundInfo);
		// Only tracked vehicles get a second looping source, which is why PlaySounds and Dead
		// null-check movementSound.
		if(data.tracks){
			movementSound = gameObject.AddComponent<AudioSource>();
			movementSoundInfo = SoundManager.Instance.GetInfo(SoundName.movementTank);
			SetupSound(movementSound, movementSoundInfo);
		}

		// An NPC's view allows takeover of its ownership, and its driving is handed to an added
		// NPCVehicle component.
		if(npc){
			photonView.ownershipTransfer = OwnershipOption.Takeover;
			npcVehicle = gameObject.AddComponent<NPCVehicle>();
		}

		if(photonView.isMine && !npc) MyProfile.Instance.inGameData.AddVehicle(vehicleId);

		// The vehicle is registered here and removed in OnDestroy. EMPBurst and the turtle pickup
		// iterate over this pool.
		GamePool.Instance.AddVehicle(this);

		AssetsDownloader.Instance.LoadGameVehicle(data.name, transform);
	}
	void OnDestroy(){
		GamePool.Instance.RemoveVehicle(this);
	}
	/// <summary>
	/// Handles three cases: the local human player wires up the minimap, loader, camera and boss
	/// intro; a locally owned NPC only disables input driving; a remote copy is disabled and made
	/// kinematic.
	/// </summary>
	void Start(){

		if(photonView.isMine && !npc)
		{
			MiniMap.Instance.player = transform;
			LoaderScreen.Instance.playerLoaded = true;
			CameraSmoothFollow.Instance.tankController = this;
            CameraSmoothFollow.Instance.killer = null;
            // In a boss match, unless the player is reconnecting, the camera first shows the
            // monster for 5 seconds.
            if(NetworkManager.reconnect == false && NetworkManager.matchType == MatchType.boss){
                
                NPCMonster monster = FindObjectOfType<NPCMonster>();
                if(monster)
                    CameraSmoothFollow.Instance.SetTargetByTime(monster.transform, 5f);

            }
		}
		else if(photonView.isMine)
		{
			// A local NPC is driven by NPCVehicle, so the input-driven Update must not run for it.
			enabled = false;
		}
		else
		{
			enabled = false;
			// Network sync positions remote copies, and kinematic mode keeps physics from pushing
			// them.
			rig.isKinematic = true;
		}
	}
	void Update(){

		// Once the match is over, neither movement nor the surface check runs.
		if(NetworkManager.matchOver) return;

		Movement();

		OutOfTerrainCheck();
	}

	void OnTriggerEnter(Collider coll){

		if(coll.CompareTag("pickup")){
			PickUpScript p = coll.GetComponent<PickUpScript>();
			// Only the owner sends the RPC. The pickup id lets every client remove the same pickup
			// and apply the same effect.
			if(photonView.isMine && p != null){
				photonView.RPC("PowerUpPicked", PhotonTargets.All, (byte)p.type, p.id);
			}
		}

		if(coll.CompareTag("underBridge"))
			UnderBridge();

		// An amphibious owner checks for land or water. Any other owner makes the ramp collider
		// solid so it blocks the vehicle. The flag lives on the shared collider, so it applies to
		// every vehicle that touches it.
		if(coll.CompareTag("rampl") && photonView.isMine)
		{
			if(amphibian)   
				CheckType();	
			else
			    coll.isTrigger = false;
		}		

		// Opacity falls back to 0.5 when the camo volume has no CamoAmount.
		if(coll.CompareTag("camo")){
			CamoAmount c = coll.GetComponent<CamoAmount>();
			Hidden(true, c ? c.opacity : 0.5f);
		}

		if(coll.CompareTag("terrain")){
			TerrainInfo t = coll.GetComponent<TerrainInfo>();
			if(t){
                if(vehicleSnap)
				    vehicleSnap.ChangeNoise(t.noiseFactor);
				currentTerrain = t.terrainType;
				lastTerrain = t;
				SetTrail(currentTerrain);
			}
		}
	}
	/// <summary>
	/// An amphibious owner hitting a ramp that was made solid turns it back into a trigger, so it
	/// can pass through.
	/// </summary>
	void OnCollisionEnter(Collision coll){
        if(coll.gameObject.CompareTag("rampl") && photonView.isMine && amphibian)
            coll.collider.isTrigger = true;
    }

	/// <summary>
	/// Repeats the bridge and ramp checks on every physics step while inside the volume.
	/// UnderBridge returns early and CheckType sends no RPC when nothing has changed, so the
	/// repetition is cheap.
	/// </summary>
	void OnTriggerStay(Collider coll){

		if(coll.CompareTag("underBridge"))
			UnderBridge();

		if(coll.CompareTag("rampl") && photonView.isMine)
		{
			if(amphibian)
				CheckType();
			else
			    coll.isTrigger = false;
		}
	}
	void OnTriggerExit(Collider coll){	

		if(coll.CompareTag("underBridge"))
			NotUnderBridge();

		if(coll.CompareTag("camo"))
			Hidden(false, 0.5f);

		if(coll.CompareTag("terrain")){
			TerrainInfo t = coll.GetComponent<TerrainInfo>();
			if(t){
				// Snap noise goes back to the map default only if it still equals this patch's
				// noise, so a newer patch's noise is not overwritten.
				if(vehicleSnap && t.noiseFactor == vehicleSnap.targetNoise)
					vehicleSnap.ChangeNoise(MapSettings.Instance.defaultNoise);

				if(lastTerrain && t == lastTerrain){
					// Sky vehicles fall back to the map's sky terrain type instead of the ground
					// one.
					currentTerrain = vehicleType != VehicleType.sky ?  MapSettings.Instance.terrainType : MapSettings.Instance.terrainTypeSky;
					SetTrail(currentTerrain);
				}
			}
		}
	}
	/// <summary>
	/// Makes a fully 3D looping source and routes it to the mixer group at index inf.mixer.
	/// </summary>
	void SetupSound(AudioSource sc, SoundInfo inf){

        sc.spatialBlend = 1f;
		sc.clip = inf.clip;
		sc.volume = inf.volume;
		sc.minDistance = inf.minDistance;
		sc.loop = true;
		sc.playOnAwake = true;
        sc.outputAudioMixerGroup = SoundManager.Instance.mixers[inf.mixer];
	}
	 

	/// <summary>
	/// Moves the transform directly in four steps: input accelerates playerVelocity up to the
	/// current speed cap, inertia bends its direction toward the facing, the body turns toward the
	/// motion, and drag slows it. Rigidbody velocity is cleared so physics adds no motion of its
	/// own.
	/// </summary>
	void Movement(){
		dt = Time.deltaTime;
		if(freezed){
			rig.velocity = Vector3.zero;
			rig.angularVelocity = Vector3.zero;
			idleTimer += dt;
			playerVelocity = Vector3.zero;
			return;
		}

		// Touch joystick and keyboard axes are summed, so both can steer at once. Only the
		// direction of the sum is used, because it is normalized below.
		float xx = TouchJoystick.leftAxis.x + Input.GetAxis("Horizontal");
		float zz = TouchJoystick.leftAxis.y + Input.GetAxis("Vertical");

        if(NetworkManager.tutorial)
            if(MyProfile.Instance.inGameData.drivenDistance > 0.12f)
                TutorialCanvas.Instance.StopStateHud(TutorialHudState.movement);

		Vector3 defaultVelocity = new Vector3(xx, 0, zz);

		float penalty = 1f;

		if(amphibian){
			if(vehicleType != preferedType)
				penalty = speedPenalty;
		}

		// Worked example: tankSpeed 10, playerSpeedMod 1.5 and an amphibious penalty of 0.8 give a
		// cap of 12.
		float actualSpeed = tankSpeed * (float)playerSpeedMod * penalty;

		if(xx != 0 || zz != 0){
			idleTimer = 0f;
			playerVelocity += defaultVelocity.normalized * (acceleration * dt);
			// The check compares squared values to avoid a square root. Above the cap, the
			// velocity keeps its direction and is scaled back to the cap.
			if(playerVelocity.sqrMagnitude > actualSpeed * actualSpeed  ){
				playerVelocity = playerVelocity.normalized * actualSpeed;
			}
            // Any input resets progress on the noMoveKill in-game task.
            InGameTask.Instance.ResetProgress(IGTask.noMoveKill);
		}else{
			idleTimer += dt;
		}

        // This grows with squared speed rather than true distance: a speed of 5 held for 1 second
        // adds 25 × 0.01 = 0.25. The tutorial check above compares against 0.12.
        MyProfile.Instance.inGameData.drivenDistance += playerVelocity.sqrMagnitude * dt * 0.01f;

		float prevMagnitude = playerVelocity.magnitude;
		// Adds the facing direction, weighted by inertia times speed, then rescales to the
		// previous magnitude. Direction bends toward the facing while speed is unchanged.
		Vector3 actualVelocity = _transform.forward * (inertia * prevMagnitude) + playerVelocity;
		playerVelocity = actualVelocity.normalized * prevMagnitude;
	
		// Turning happens only above 0.1 squared, about 0.32 speed, which avoids LookRotation on a
		// near-zero vector.
		if(playerVelocity.sqrMagnitude > 0.1f){
			_transform.rotation = Quaternion.Slerp(_transform.rotation, Quaternion.LookRotation(playerVelocity.normalized), lookAtSpeed * dt);
		}
			
		// Drag acts per frame as a factor of (1 - drag × dt): drag 2 at dt 0.02 keeps 96% of the
		// velocity.
		playerVelocity -= playerVelocity * drag * dt;
		_transform.position += playerVelocity * dt;

		rig.velocity = Vector3.zero;
		rig.angularVelocity = Vector3.zero;

		// Passes the pre-drag speed squared, which PlaySounds compares against tankSpeed squared.
		PlaySounds(prevMagnitude * prevMagnitude);
	}
	/// <summary>
	/// Every 1.5 seconds, a ground vehicle on water or a water vehicle on land probes nearby
	/// points. If none of them is on the right surface, the vehicle is stranded and an AddDamage
	/// RPC is sent. Sky vehicles are never checked.
	/// </summary>
	void OutOfTerrainCheck(){
		if(vehicleType != VehicleType.sky){
			raycastTimer += Time.deltaTime;
			if(raycastTimer > 1.50f){
				int i = 0;
				bool stranded = false;
				bool onWater = Utils.OnWater(_transform.position);
				// The loop runs while the surface is wrong. It probes offsets for i from 0 to 3,
				// exits as soon as one probe is on the right surface, and marks the vehicle
				// stranded when i reaches 4.
				while( (onWater && vehicleType == VehicleType.ground) || (!onWater && vehicleType == VehicleType.water)){
					if(i > 3){
						stranded = true;
						break;
					}
					Vector3 pos = Vector3.zero; pos.y = 0;
                    // Probes lie on a circle of radius 0.2. For i = 0 the offset is (0, 0.2); for
                    // i = 1 it is about (0.173, -0.1).
                    pos.x = 0.20f * Mathf.Sin(i * 2.094f);
                    pos.z = 0.20f * Mathf.Cos(i * 2.094f);
					onWater = Utils.OnWater(_transform.position + pos);
					i ++;
				}
				if(stranded){
                    networkTank.photonView.RPC("AddDamage", PhotonTargets.All, (short)-100, (byte)networkTank.MyId(), (byte)120, (byte)0);
				}
				// The timer is reset whether or not the vehicle is stranded, so the check repeats
				// every 1.5 seconds.
				raycastTimer = 0f;
			}
		}
	}
	
	/// <summary>
	/// Applies the EMP tech to every living enemy within the tech's fireSpeed radius, measured on
	/// the horizontal plane. The tech's attack value is passed on as a fraction, so attack 30
	/// becomes 0.3.
	/// </summary>
	void EMPBurst(){
		TechData d = Catalog.Instance.GetTech((int)Tech.emp);
		int dmg = d.attack;
		int time = (int)d.lifeTime;

		PlayerVFXPool.Instance.StartVFX(networkTank, PlayerState.empBurst);
		if(networkTank.IsMineAndNotNpc) SoundManager.Instance.Play(SoundName.powerup_emp);

		float range = d.fireSpeed;
		range *= range;
		float damageBuff = dmg;
		for(int i = 0; i < GamePool.Instance.networkTank.Count; i++){
			// Skips this vehicle itself, dead vehicles and teammates.
			if(networkTank != GamePool.Instance.networkTank[i] && !GamePool.Instance.networkTank[i].dead && !NetworkRoomManager.Instance.SameTeam(networkTank.MyId(), GamePool.Instance.networkTank[i].MyId())){
				Vector3 dist = transform.position - GamePool.Instance.networkTank[i].transform.position;
				dist.y = 0;
				if(dist.sqrMagnitude < range)
					GamePool.Instance.networkTank[i].tankController.EMPAffect(damageBuff / 100f, time);
			}
		}

	}
	/// <summary>
	/// A new hit cancels the pending reset and schedules a fresh one, so the effect lasts duration
	/// seconds from the latest hit.
	/// </summary>
	public void EMPAffect(float amount, float duration){
		PlayerVFXPool.Instance.StartVFX(networkTank, PlayerState.empAffect);
		weaponsController.EMPAffect(amount, duration);
		if(networkTank.IsMineAndNotNpc)
			PowerUpUI.Instance.AddPowerUp(PlayerState.empAffect, duration);

		if(IsInvoking("EMPAffectReset"))CancelInvoke("EMPAffectReset");
		Invoke("EMPAffectReset", duration);
	}
	/// <summary>
	/// Cancels any pending call first, so a direct call from WaitAndDisable leaves no later
	/// duplicate. This method stops only the VFX.
	/// </summary>
	void EMPAffectReset(){
        if(IsInvoking("EMPAffectReset"))CancelInvoke("EMPAffectReset");
        PlayerVFXPool.Instance.StopVFX(networkTank, PlayerState.empAffect);
	}

	/// <summary>
	/// Stops both sounds, disables snapping and the BoxColliders so nothing else collides with the
	/// wreck, then hides the vehicle after one frame. Non-NPC vehicles also get the shaking flag
	/// while the match is running.
	/// </summary>
	public void Dead(){
		if(motorSound) motorSound.Stop();
		if(movementSound) movementSound.Stop();
		
		SnapEnable(false);
		weaponsController.Dead();

		BoxCollider[] c = GetComponents<BoxCollider>();
		for(int i = 0; i < c.Length; i++)
			c[i].enabled = false;

		StartCoroutine(WaitAndDisable());

		if(!NetworkManager.matchOver)
            if(!npc)
		        shaking = true;
        
	}
	/// <summary>
	/// After waiting one frame, hides every child, explodes the NetworkTank, and cancels the
	/// shield, speed and EMP timers so their values return to baseline.
	/// </summary>
	IEnumerator WaitAndDisable(){
		yield return null;

		for(int i = 0; i < transform.childCount; ++i)
			transform.GetChild(i).gameObject.SetActive(false);
		
         
        networkTank.Explode(); 
        ShieldReset();  
        SpeedReset();
        EMPAffectReset(); 
	}
	/// <summary>
	/// Forwards the hidden state and opacity to the life bar, if there is one, and records the
	/// state in the hidden field.
	/// </summary>
	void Hidden(bool hide, float opa = 0.5f){
		if(networkTank.myLifeBar){
			networkTank.myLifeBar.UnderBridge(hide, opa);
		}
		hidden = hide;
	}	
	void UnderBridge(){
		// Returns early when already under the bridge, so the repeated OnTriggerStay calls do not
		// redo the layer and weapon changes.
		if(underBridge) return;
		Hidden(true);
		weaponsController.UnderBridge();
		gameObject.layer = 21; //BridgeComponent
		underBridge = true;
	}
	public void NotUnderBridge(){
		if(!underBridge) return;
		Hidden(false);
		weaponsController.NotUnderBridge();
		gameObject.layer = 15; //Player
		underBridge = false;
	}
	public void SnapEnable(bool enabl){
		if(vehicleSnap)
			vehicleSnap.enabled = enabl;
	}
	void SetTrail(TerrainType t){

		// The trail list is looked up lazily, including inactive children, and cached for later
		// calls.
		if(trailList == null) trailList = GetComponentInChildren<TrailsList>(true);

		// Water vehicles show only the water trail and ignore every other terrain.
		if(vehicleType == VehicleType.water && t != TerrainType.water) return;

		if(trailList) trailList.SetTrail(t);
    }
    /// <summary>
    /// Resets the current terrain to the default for the vehicle type, then reapplies the trail and
    /// the default snap noise.
    /// </summary>
    public void Setup(){
        switch(vehicleType){
            case VehicleType.ground:
                currentTerrain = MapSettings.Instance.terrainType;
                break;
            case VehicleType.water:
                currentTerrain =  TerrainType.water;
                break;
            case VehicleType.sky:
                currentTerrain =  MapSettings.Instance.terrainTypeSky;
                break;
        }
        SetTrail(currentTerrain);
        if(vehicleSnap)
            vehicleSnap.ChangeNoise(MapSettings.Instance.defaultNoise);
    }
	/// <summary>
	/// Decides land or water within a radius of 2. An RPC goes out only when the type would
	/// actually change, so repeated trigger calls do not flood the network.
	/// </summary>
	void CheckType(){

		if(!amphibian) return;

		if(Utils.OnWater(transform.position, 2f)){
			if(vehicleType != VehicleType.water)
				photonView.RPC("ChangeType", PhotonTargets.All, (byte)VehicleType.water);
		}else{
			if(vehicleType != VehicleType.ground)
				photonView.RPC("ChangeType", PhotonTargets.All, (byte)VehicleType.ground);
		}
	}
	[PunRPC]
	internal void ChangeType(byte type){

		if(!amphibian) return;
		VehicleType t = (VehicleType)type;

		Vector3 pos = transform.position;

		if(t == VehicleType.ground){
			vehicleType = t;
			networkTank.yPos = 0f;
			pos.y = 0;
			transform.position = pos;

			gameObject.layer = 9;
			SetTrail(currentTerrain);

			// Clears lastTerrain so that leaving a patch entered before the switch does not reset
			// the terrain afterwards.
			if(lastTerrain) lastTerrain = null;

		}else if(t == VehicleType.water){
			vehicleType = t;
			networkTank.yPos = -0.50f;
			pos.y = -0.50f;
			transform.position = pos;

			gameObject.layer = 15;
			SetTrail(TerrainType.water);

			if(lastTerrain) lastTerrain = null;
		}

		// NPC speed must be recomputed because the penalty may now apply. Player vehicles get it
		// every frame in Movement instead.
		if(npc && npcVehicle != null){
			float penalty = 1f;
			if(amphibian){
				if(vehicleType != preferedType)
					penalty = speedPenalty;
			}
			npcVehicle.ChangeSpeed((float)playerSpeedMod * tankSpeed * penalty);
		}

		weaponsController.SetShootLayers(false);
	}

	/// <summary>
	/// Takes speed squared. Worked example with tankSpeed 3 (normal 9) and pitchRange 0.1: at rest
	/// the pitch is 1 - 0.9 + 0.1 = 0.2; at full speed it is 1.1. Volume follows the same offset
	/// from baseVolume.
	/// </summary>
	public void PlaySounds(float speed){

		float normal = (float)tankSpeed * (float)tankSpeed;

		if(motorSound){
			if(!motorSound.isPlaying)
				motorSound.Play();

			motorSound.pitch = 1f + (speed - normal) * pitchRange + pitchRange;
			motorSound.volume = baseVolume + (speed - normal) * pitchRange + pitchRange;
		}
		if(movementSound){
			// The track sound plays above half of normal squared, which is about 71% of tankSpeed.
			if(speed > 0.5f * normal){
				if(!movementSound.isPlaying)
					movementSound.Play();
			}else{
				if(movementSound.isPlaying)
					movementSound.Stop();
			}
		}
	}

	[PunRPC]
	void PowerUpPicked(byte powerId, short id){

		if( NetworkManager.matchOver ) return;

		// If RemovePickup reports false, nothing below runs, so a pickup already removed grants no
		// effect.
		if(!PickupsManager.Instance.RemovePickup(id, false)) return;

		switch((PickUpList)powerId){
			case PickUpList.megaExplosion:
				PickupsManager.MegaExplosion(photonView.isMine, (byte)networkTank.MyId(), transform.position);
                if(photonView.isMine && !npc){
                    MyProfile.epValues.mega_explosion ++;
                    InGameTask.Instance.AddProgress(IGTask.collectPower, 1);
                }
				break;
			case PickUpList.spreadBomb:
				PickupsManager.SpreadBombExplode(networkTank.MyId(), this);
                if(photonView.isMine && !npc){
                    MyProfile.epValues.spread_bomb ++;
                    InGameTask.Instance.AddProgress(IGTask.collectPower, 1);
                }
				break;
			case PickUpList.spreadGun:
				weaponsController.AddExtraWeapon(110);
                if(photonView.isMine && !npc){
                    MyProfile.epValues.spread_gun ++;
                    SoundManager.Instance.Play(SoundName.spreadGunPick);
                    InGameTask.Instance.AddProgress(IGTask.collectPower, 1);
                }
				break;
			case PickUpList.bulletDelayMulti:
				weaponsController.BulletDelayBoostPicked(PickUps.pickups[PickUpList.bulletDelayMulti].mod, PickUps.pickups[PickUpList.bulletDelayMulti].time); 
                if(photonView.isMine && !npc){
                    SoundManager.Instance.Play(SoundName.powerup_fireRate);
                    MyProfile.epValues.fire_rate_up ++;
                    InGameTask.Instance.AddProgress(IGTask.collectPower, 1);
                }
				break;
			case PickUpList.damageMulti:
				weaponsController.DamageBoostPicked();
                if(photonView.isMine && !npc){
                    SoundManager.Instance.Play(SoundName.powerup_extraDamage);
                    MyProfile.epValues.damage_up ++;
                    InGameTask.Instance.AddProgress(IGTask.collectPower, 1);
                }
				break;
			case PickUpList.turtle:
				if(networkTank.IsMineAndNotNpc){
					SoundManager.Instance.Play(SoundName.turtlePick);
					PowerUpUI.Instance.AddPowerUp(PlayerState.turtle, PickUps.pickups[PickUpList.turtle].time);
					MyProfile.epValues.turtle ++;
				}
				// Applies the debuff to every living vehicle that SameTeam reports as not on the
				// picker's team.
				for(int i = 0; i < GamePool.Instance.networkTank.Count; i ++){
					if(!GamePool.Instance.networkTank[i].dead && !NetworkRoomManager.Instance.SameTeam(GamePool.Instance.networkTank[i].MyId(), networkTank.MyId())){
						
						GamePool.Instance.networkTank[i].tankController.TurtleDebuff();
					}
				}
				break;
            case PickUpList.playerSpeedMulti:
                SpeedBoostPicked(PickUps.pickups[PickUpList.playerSpeedMulti].mod, PickUps.pickups[PickUpList.playerSpeedMulti].time); 
                if(photonView.isMine && !npc){
                    MyProfile.epValues.speed_up ++;
                    SoundManager.Instance.Play(SoundName.powerup_speed);
                    InGameTask.Instance.AddProgress(IGTask.collectPower, 1);
                }
                break;
            case PickUpList.medkit:
                // The pickup's mod is negated before being passed to MedKitHeal.
                MedkitPicked((short)(-PickUps.pickups[PickUpList.medkit].mod), PlayerState.small_medkit);
                if(photonView.isMine && !npc)
                    InGameTask.Instance.AddProgress(IGTask.collectHealth, 1);
                break;
            case PickUpList.money:
                if(photonView.isMine && !npc){
                    CashCounter.Instance.Add(TitleData.GetMoneyDrop());
                    SoundManager.Instance.Play(SoundName.pickup_money);
                    if(NetworkManager.tutorial && TutorialCanvas.Instance.current == TutorialState.movement)
                        TutorialCanvas.Instance.TextDone();
                }
                break;
            case PickUpList.diamond:
                if(photonView.isMine && !npc){
                    DiamondCounter.Instance.Add(TitleData.GetDiamondDrop());
                    SoundManager.Instance.Play(SoundName.pickup_diamond);
                }
                break;
            case PickUpList.fuel:
                if(photonView.isMine && !npc){
                    FuelCounter.Instance.Add(1);
                    MyProfile.Instance.inGameData.fuel ++;
                    SoundManager.Instance.Play(SoundName.pickup_fuel);
                }
                break;
            case PickUpList.vip:
                if(photonView.isMine && !npc){
                    VipCounter.Instance.Add(5);
                    MyProfile.Instance.inGameData.vip += 5;
                    SoundManager.Instance.Play(SoundName.pickup_money);
                }
                break;
            case PickUpList.kaiju:
                // Any owner, NPC or not, spawns the strike over the network. The data carries the
                // owner id and the strongest armor from the local profile.
                if(photonView.isMine) {
                    if(!npc){
                        SoundManager.Instance.Play(SoundName.kaijuPick);   
                        MyProfile.epValues.kaiju ++; 
                    }
                    object[] data = new object[2] {(byte)networkTank.MyId(), MyProfile.Instance.profile.GetStrongestArmor()};
                    PhotonNetwork.Instantiate("Tech/Strike_Godzilla", transform.position, Quaternion.identity, 0, data);
                }
                break;
		}
	}
	[PunRPC]
	void ActiveTech(byte t){
		switch((Tech)t){
			case Tech.medkit:
                MedkitPicked((short)(-(int)Catalog.Instance.GetTech((int)Tech.medkit).armor), PlayerState.medkit);
				break;
			case Tech.shield:
				ShieldPicked();
				break;
			case Tech.emp:
				EMPBurst();
				break;
		}
	}
	/// <summary>
	/// Replaces the speed modifier instead of stacking it, and restarts the reset timer. Values
	/// above 1 show the boost effect; values of 1 or less show the radiation debuff effect.
	/// </summary>
	public void SpeedBoostPicked(float percent, float time, bool fx = true){
		playerSpeedMod = percent;
        if(IsInvoking("SpeedReset"))CancelInvoke("SpeedReset");
        Invoke("SpeedReset", time);

		if(fx){
			if(percent > 1f)
				PlayerVFXPool.Instance.StartVFX(networkTank, PlayerState.playerSpeedMulti);
			else
                PlayerVFXPool.Instance.StartVFX(networkTank, PlayerState.debuffRadiation, time);
			
			if(networkTank.IsMineAndNotNpc) PowerUpUI.Instance.AddPowerUp((percent > 1f ? PlayerState.playerSpeedMulti : PlayerState.debuffRadiation) , time);
		}

		if(npc && npcVehicle != null){
			float penalty = 1f;
			if(amphibian){
				if(vehicleType != preferedType)
					penalty = speedPenalty;
			}
			npcVehicle.ChangeSpeed((float)playerSpeedMod * tankSpeed * penalty);
		}
	}
	public void ShieldPicked(bool respawn = false){
        int armor = (int)Catalog.Instance.GetTech((int)Tech.shield).armor;
		// Lifetime is truncated to whole seconds, so 7.8 becomes 7. A respawn shield always lasts
		// 5 seconds.
		float time = (int)Catalog.Instance.GetTech((int)Tech.shield).lifeTime;
		if(respawn)
			time = 5f;
		PlayerVFXPool.Instance.StartVFX(networkTank, PlayerState.shieldMulti);
		// Worked example: armor 100 gives shieldMulti 0.6.
		shieldMulti = armor * 0.0060f;
        if(IsInvoking("ShieldReset"))CancelInvoke("ShieldReset");
        Invoke("ShieldReset", time);
		if(networkTank.IsMineAndNotNpc){
			if(!respawn)
				SoundManager.Instance.Play(SoundName.powerup_shield);
			PowerUpUI.Instance.AddPowerUp(PlayerState.shieldMulti, time);
		}
	}
	/// <summary>
	/// Restores the baseline speed modifier and, for NPCs, pushes the penalized speed to
	/// NPCVehicle.
	/// </summary>
	void SpeedReset(){
        if(IsInvoking("SpeedReset"))CancelInvoke("SpeedReset");
		playerSpeedMod = networkTank.playerSpeedMulti;

		if(npc && npcVehicle != null){
			float penalty = 1f;
			if(amphibian){
				if(vehicleType != preferedType)
					penalty = speedPenalty;
			}
			npcVehicle.ChangeSpeed((float)playerSpeedMod * tankSpeed * penalty);
		}
	}
	void ShieldReset(){
		PlayerVFXPool.Instance.StopVFX(networkTank, PlayerState.shieldMulti);
        if(IsInvoking("ShieldReset"))CancelInvoke("ShieldReset");
		shieldMulti = networkTank.playerShieldMulti;
	}
	/// <summary>
	/// The VFX and heal run on every client. The sound, message and stat count run only for the
	/// local non-NPC owner.
	/// </summary>
	void MedkitPicked(short amount, PlayerState sta){
		
		if(networkTank.IsMineAndNotNpc){
			SoundManager.Instance.Play(SoundName.powerup_health);
			PowerUpUI.Instance.ShowMsg(sta);
			MyProfile.epValues.health_recovery ++;
		}
		PlayerVFXPool.Instance.StartVFX(networkTank, sta);
		networkTank.MedKitHeal(amount);
	}
    /// <summary>
    /// Shows its own turtle VFX, then calls SpeedBoostPicked with fx set to false so no second
    /// effect or UI entry is added.
    /// </summary>
    public void TurtleDebuff(){
		float mod = PickUps.pickups[PickUpList.turtle].mod;
		float time = PickUps.pickups[PickUpList.turtle].time;

		if(networkTank.IsMineAndNotNpc){
			PowerUpUI.Instance.AddPowerUp(PlayerState.turtle, time );
			SoundManager.Instance.Play(SoundName.turtlePick);
		}
		PlayerVFXPool.Instance.StartVFX(networkTank, PlayerState.turtle, time);
		SpeedBoostPicked(mod, time, false);
	}
}
