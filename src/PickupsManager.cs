/*
 * Keeps pickups in step across a Photon room. The master client polls spawn points and broadcasts
 * each new pickup by RPC, and every client creates or reuses a PickUpScript keyed by a short id
 * when that RPC arrives. Local state is changed only inside the RPC handlers, so all clients keep
 * the same list and the same per-type counts. A newly connected player gets the whole list in one
 * RPC. Static helpers play the spread bomb and mega explosion effects.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using Photon;

public class PickupsManager : Photon.MonoBehaviour {

	PickupSpawnPoint[] spawnPoint;
	[SerializeField]
	GameObject pickupPrefab;
	public static PickupsManager Instance;
	List<PickUpScript> pickups = new List<PickUpScript> (16);
	public static ObscuredInt diamondCount = 0, fuelCount = 0, vipCount = 0;

	short lastId = -1;

	/// <summary>
	/// The roll is tested against cumulative bands. With money 0.5, fuel 0.3 and diamond 0.1, a
	/// roll of 0.6 gives fuel. If fuelCount had reached maxFuel, the same roll is then tested
	/// against the diamond band (0.9) and gives diamond instead. A roll past every band, or past
	/// capped bands, gives vip while vipCount is below maxVip, and money otherwise.
	/// </summary>
	public static PickUpList CurrencyDrop {
		get {
			PickUpList pickup = PickUpList.money;
			float val = Random.value;
			if (val < TitleData.dropChance.money) {
				pickup = PickUpList.money;
			} else if (val < (TitleData.dropChance.fuel + TitleData.dropChance.money) && fuelCount < TitleData.dropChance.maxFuel) {
				pickup = PickUpList.fuel;
			} else if (val < (TitleData.dropChance.fuel + TitleData.dropChance.money + TitleData.dropChance.diamond) && diamondCount < TitleData.dropChance.maxDiamond) {
				pickup = PickUpList.diamond;
			} else if (vipCount < TitleData.dropChance.maxVip) {
				pickup = PickUpList.vip;
			}
			return pickup;
		}
	}

	public Dictionary<PickUpList, int> currentPickupsCount = new Dictionary<PickUpList, int>(12);

	void Awake() {
		Instance = this;
		spawnPoint = GameObject.FindObjectsOfType<PickupSpawnPoint> ();
		diamondCount = 0;
		fuelCount = 0;
		vipCount = 0;

		// The table gets an entry for every type except shieldMulti and the currency types, so
		// those types are never counted and IsPickUpAvailable returns false for them.
		int[] vals = (int[])System.Enum.GetValues (typeof(PickUpList));
		for (int i = 0; i < vals.Length; i++) {
			switch ((PickUpList)vals [i]) {
			case PickUpList.shieldMulti:
			case PickUpList.money:
			case PickUpList.diamond:
			case PickUpList.fuel:
			case PickUpList.vip:
				continue;
			default:
				currentPickupsCount.Add ((PickUpList)vals [i], 0);
				break;
			}
		}
	}

	void Start() {
		StartCoroutine (WaitForAvailability ());
	}

	void OnDestroy() {
		if (pickups == null)
			return;
		for (int i = 0; i < pickups.Count; i++) {
			if (pickups[i] != null)
				Destroy (pickups[i].gameObject);
		}
	}

	void OnApplicationPause(bool pause) {
		if (!pause) {
			// Stopping first ensures only one spawn loop runs after the app resumes.
			StopAllCoroutines ();
			StartCoroutine (WaitForAvailability ());
		}
	}

	void SendInfo(PhotonPlayer player) {
		if (pickups.Count == 0)
			return;
		short[] ids = new short[pickups.Count];
		bool[] active = new bool[pickups.Count];
		byte[] types = new byte[pickups.Count];
		float[] xPosition = new float[pickups.Count];
		float[] yPosition = new float[pickups.Count];
		float[] enableTime = new float[pickups.Count];
		for (int i = 0; i < pickups.Count; i++) {
			ids [i] = pickups [i].id;
			active [i] = pickups [i].gameObject.activeSelf;
			// When the script component is disabled, nextPickup is sent instead of the current
			// type.
			types [i] = (byte)(pickups [i].enabled ? pickups [i].type : pickups [i].nextPickup);
			xPosition [i] = pickups [i].transform.position.x;
			// This array carries the world z coordinate. Receivers rebuild each position at a
			// fixed height of 0.5.
			yPosition [i] = pickups [i].transform.position.z;
			enableTime [i] = pickups [i].enableTime;
		}
		// The static currency counts are cast to byte for the RPC.
		photonView.RPC ("GetPickupsData", player, ids, active, types, xPosition, yPosition, enableTime, (byte)diamondCount, (byte)vipCount, (byte)fuelCount);
	}

	/// <summary>
	/// Only the master spawns, but other clients keep polling every second and start spawning if
	/// they become master. The loop waits one second after each spawn point, so a sweep over N
	/// points takes about N+1 seconds.
	/// </summary>
	IEnumerator WaitForAvailability() {
		while (true) {
			if (PhotonNetwork.isMasterClient == true) {
				for (int i = 0; i < spawnPoint.Length; i++) {
					if (spawnPoint [i].available) {
						PickUpList? pick = spawnPoint [i].GetPickup ();
						if (pick != null)
							AddPickup ((PickUpList)pick, spawnPoint [i].transform.position, spawnPoint[i].SpawnDelay () + NetworkManager.Instance.roomTime.RoomTime);
					}
					yield return new WaitForSeconds (1f);
				}
			}
			yield return new WaitForSeconds (1f);
		}
	}

	public static void SpreadBombExplode(int shooter, TankController tankController) {
		PickUpData data = PickUps.pickups [PickUpList.spreadBomb];
		WeaponSettings setting = WeaponsData.Instance.GetSetting (WeaponType.spreadGun);
		// The bullet count comes from the pickup's time value and the damage from its mod value. A
		// time of 8 gives polar 45, so bullets point at 315, 270 and so on down to 0 degrees.
		int total = (int)data.time;
		float polar = 360f / total;
		while (total > 0) {
			total--;
			GameObject bullet = ObjectPooler.spreadGunBullet.GetPooledObject ();
			Vector3 pos = tankController.transform.position;
			// Under a bridge, bullets are lowered to -0.25, and water vehicles also switch to the
			// under-bridge layer and mask.
			if (tankController.underBridge == true) {
				pos.y = -0.25f;
			}
			bullet.transform.position = pos;
			bullet.transform.rotation = Quaternion.Euler (0, polar * total, 0);
			bullet.SetActive (true);
			BulletScript bScr = bullet.GetComponent<BulletScript> ();
			if (tankController.vehicleType == VehicleType.water) {
				if (tankController.underBridge) {
					bullet.layer = 22;
					bScr.hitMask = GameParams.Instance.bulletUnderBridgeMask;
				} else {
					bullet.layer = 26;
					bScr.hitMask = GameParams.Instance.bulletWaterMask;
				}
			} else {
				bullet.layer = 8;
				bScr.hitMask = GameParams.Instance.bulletGroundMask;
			}
			bScr.prevPos = pos;
			bScr.SetState (tankController.weaponLevel, CurrentPowerUp.none);
			bScr.destroyTime = setting.lifeTime;
			bScr.underBridge = tankController.underBridge;
			bScr.skyVehicle = (tankController.vehicleType == VehicleType.sky);
			bScr.velocity = bullet.transform.forward * setting.speed;
			bScr.isMine = tankController.photonView.isMine;
			bScr.bulletDamage = (int)data.mod;
			bScr.shooterId = shooter;
			bScr.shooterType = tankController.preferedType;
			// Only the shooter's copy collides physically. On other clients the bullets are
			// kinematic triggers.
			bScr.rig.isKinematic = !tankController.photonView.isMine;
			bScr.collide.isTrigger = !tankController.photonView.isMine;
			bScr.type = WeaponType.spreadBomb;
			bScr.sound = setting.sound;
			BoxCollider[] tCols = tankController.GetComponents<BoxCollider> ();
			for (int k = 0; k < tCols.Length; k++) {
				// Bullets spawn at the tank's centre, so the tank's own box colliders are ignored
				// to keep them from hitting it at once.
				Physics.IgnoreCollision (bScr.collide, tCols [k]);
			}
		}
		SoundManager.Instance.Play3D (setting.sound, tankController.transform.position);
	}

	public static void MegaExplosion(bool isMine, byte killerId, Vector3 pos) {
		short dmg = (short)PickUps.pickups [PickUpList.megaExplosion].mod;
		float r = PickUps.pickups [PickUpList.megaExplosion].time;
		// Only the caller whose isMine flag is set sends damage RPCs. Every caller still shows the
		// pooled explosion below.
		if (isMine) {
			for (int j = 0; j < GamePool.Instance.vehicles.Count; j++) {
				// Squared distances are compared. With r=5, a target is hit when its squared
				// distance is under 25.
				if ((pos - GamePool.Instance.vehicles [j].transform.position).sqrMagnitude < r * r) {
					NetworkTank net = GamePool.Instance.vehicles [j].GetComponent<NetworkTank> ();
					int ownerUId = net.tankController.npc ? net.npcId : net.photonView.ownerId;
					// In the tutorial, same-team vehicles are damaged as well. An NPC vehicle's
					// owner id is its npcId.
					if (NetworkManager.tutorial || !NetworkRoomManager.Instance.SameTeam (ownerUId, killerId)) {
						if (!net.dead)
							net.photonView.RPC ("AddDamage", PhotonTargets.All, dmg, killerId, (byte)112, Utils.ByteAngle (net.transform.position, pos));
					}
				}
			}
			for (int j = 0; j < GamePool.Instance.superWeapons.Count; j++) {
				if ((pos - GamePool.Instance.superWeapons [j].transform.position).sqrMagnitude < r * r) {
					switch (GamePool.Instance.superWeapons [j].tag) {
					case "monster":
						NPCMonster mon = GamePool.Instance.superWeapons [j].GetComponent<NPCMonster> ();
						if (mon && !NetworkRoomManager.Instance.SameTeam (mon.owner, killerId))
							mon.photonView.RPC ("AddMonsterDamage", PhotonTargets.All, dmg, killerId, (byte)112);
						break;
					case "defenseturret":
						DefenseTurret turr = GamePool.Instance.superWeapons [j].GetComponent<DefenseTurret> ();
						if (turr && !NetworkRoomManager.Instance.SameTeam (turr.owner, killerId))
							turr.photonView.RPC ("AddTurretDamage", PhotonTargets.All, dmg, killerId, (byte)112);
						break;
					case "drone":
						DroneScript drone = GamePool.Instance.superWeapons [j].GetComponent<DroneScript> ();
						if (drone && !NetworkRoomManager.Instance.SameTeam (drone.owner, killerId))
							drone.photonView.RPC ("AddDroneDamage", PhotonTargets.All, dmg, killerId);
						break;
					}
				}
			}
			if (SquadController.Instance && SquadController.Instance.gameObject.activeSelf) {
				for (int i = 0; i < SquadController.Instance.unit.Length; i++) {
					if (SquadController.Instance.unit [i].alive) {
						Vector3 rad = pos - SquadController.Instance.unit [i].transform.position;
						// Squad units are measured on the horizontal plane only, while vehicles
						// and super weapons use full 3D distance.
						rad.y = 0;
						if (rad.sqrMagnitude < r * r) {
							SquadController.Instance.unit [i].AddDamage (killerId);
						}
					}
				}
			}
		}
		GameObject explosion = ObjectPooler.megaExplosion.GetPooledObject ();
		pos.y = 0.1f;
		explosion.transform.position = pos;
		explosion.SetActive (true);
	}

	public void AddPickup(PickUpList type, Vector3 pos, float enableTime = 0f) {
		// The id of the first inactive pickup is reused. Only when every pickup is active does
		// lastId grow, so the list stays as small as possible.
		short id = -1;
		for (int i = 0; i < pickups.Count; i++) {
			if (!pickups [i].gameObject.activeSelf) {
				id = pickups [i].id;
				break;
			}
		}
		if (id == -1) {
			id = (short)(lastId + 1);
			lastId = id;
		}
		// The RPC goes to All, including this client, so the pickup is created here through
		// AddPickupInternal as well. Only x and z are sent.
		photonView.RPC ("AddPickupInternal", PhotonTargets.All, id, (byte)type, new Vector2(pos.x, pos.z), enableTime);
	}

	/// <summary>
	/// Returns whether the pickup was active before removal. The removal is broadcast only when
	/// synced is set on the master; otherwise it happens only on this client.
	/// </summary>
	public bool RemovePickup(short id, bool synced = false) {
		bool active = false;
		for (int i = 0; i < pickups.Count; i++) {
			if (pickups [i].id == id) {
				active = pickups [i].gameObject.activeSelf;
				break;
			}
		}
		if (synced == true && PhotonNetwork.isMasterClient == true) {
			photonView.RPC ("RemovePickupInternal", PhotonTargets.All, id);
		} else {
			RemovePickupInternal (id);
		}
		return active;
	}

	public Vector3 GetNearestPickup(TankController tankController, float visionRange, bool onlyCollectables = false) {
		// Returns Vector3.zero when no active pickup lies within visionRange.
		PickUpScript[] ups = pickups.ToArray ();
		float minDist = 20000000f;
		Vector3 nearestPickup = Vector3.zero;
		for (int k = 0; k < ups.Length; k++) {
			GameObject go = ups[k].gameObject;
			if (!go.activeSelf)
				continue;
			float tempDist = (go.transform.position - tankController.transform.position).sqrMagnitude;
			if (tempDist < visionRange * visionRange && tempDist < minDist) {
                PickUpScript script = ups [k];
                bool water = script.onWater;
				// onlyCollectables keeps only diamond, money and fuel pickups.
				if (onlyCollectables == true && (script.type == PickUpList.diamond || script.type == PickUpList.money || script.type == PickUpList.fuel) == false)
					continue;
				// Water pickups suit water vehicles and land pickups suit ground vehicles. Sky and
				// amphibian vehicles accept any pickup.
				if (water == true && tankController.vehicleType == VehicleType.water) {
					minDist = tempDist;
					nearestPickup = go.transform.position;
				}
				if (water == false && tankController.vehicleType == VehicleType.ground) {
					minDist = tempDist;
					nearestPickup = go.transform.position;
				}
				if (tankController.vehicleType == VehicleType.sky || tankController.amphibian == true) {
					minDist = tempDist;
					nearestPickup = go.transform.position;
				}
			}
		}
		return nearestPickup;
	}

	public bool IsPickUpAvailable(PickUpList type) {
		if (currentPickupsCount.ContainsKey (type))
			return currentPickupsCount [type] < PickUps.pickups [type].maxCount;
		return false;
	}

	public PickupSpawnPoint GetClosestSpawnPoint(Vector3 pos) {
		for (int i = 0; i < spawnPoint.Length; i++) {
			Vector3 dist = pos - spawnPoint [i].transform.position;
			dist.y = 0;
			// A spawn point matches when it lies within a squared horizontal distance of 0.1 of
			// pos, about 0.32 units.
			if (dist.sqrMagnitude < 0.1f) {
				return spawnPoint [i];
			}
		}
		return null;
	}

	#region PunRPC
	[PunRPC]
	void AddPickupInternal(short id, byte type, Vector2 pos, float enableTime) {
		if (currentPickupsCount.ContainsKey ((PickUpList)type))
			currentPickupsCount [(PickUpList)type] = currentPickupsCount [(PickUpList)type] + 1;
		for (int c = 0; c < pickups.Count; c++) {
			if (id == pickups [c].id) {
				pickups [c].StartPickup (new Vector3 (pos.x, 0.5f, pos.y), (PickUpList)type, enableTime);
				return;
			}
		}
		// Raising lastId to the largest id seen keeps ids that this client assigns later, after
		// becoming master, from colliding with existing ones.
		if (id > lastId)
			lastId = id;
		PickUpScript ups = Instantiate (pickupPrefab).GetComponent<PickUpScript> ();
		ups.id = id;
		ups.StartPickup (new Vector3 (pos.x, 0.5f, pos.y), (PickUpList)type, enableTime);
		pickups.Add (ups);
	}

	[PunRPC]
	void RemovePickupInternal(short id) {
		PickUpList type = PickUpList.money;
		for (int c = 0; c < pickups.Count; c++) {
			if (pickups [c].id == id) {
				type = pickups [c].type;
				pickups [c].Disable ();
				break;
			}
		}
		if (currentPickupsCount.ContainsKey (type) && currentPickupsCount [type] > 0)
			currentPickupsCount [type] = currentPickupsCount [type] - 1;
	}

	[PunRPC]
	void GetPickupsData(short[] ids, bool[] active, byte[] types, float[] xPos, float[] zPos, float[] enableTime, byte dCount, byte vCount, byte fCount) {
		// The call is ignored when any array is null or the lengths differ, since the arrays are
		// read in parallel by index.
		if (ids == null || active == null || types == null || xPos == null || zPos == null || enableTime == null)
			return;
		int count = ids.Length;
		if (active.Length != count || types.Length != count || xPos.Length != count || zPos.Length != count || enableTime.Length != count)
			return;
		for (int i = 0; i < count; i++) {
			if (ids [i] > lastId)
				lastId = ids [i];
			PickUpScript pick = Instantiate (pickupPrefab).GetComponent<PickUpScript> ();
			pick.id = ids [i];
			if (active [i]) {
				if (currentPickupsCount.ContainsKey ((PickUpList)types [i]))
					currentPickupsCount [(PickUpList)types [i]] = currentPickupsCount [(PickUpList)types [i]] + 1;
				pick.StartPickup(new Vector3(xPos[i], 0.5f, zPos[i]), (PickUpList)types[i], enableTime[i]);
			} else {
				// Inactive entries are still created and disabled, so their ids are available for
				// later reuse.
				pick.Disable ();
			}
			pickups.Add (pick);
		}
		// The master's currency counts replace the local ones, so CurrencyDrop caps stay shared.
		diamondCount = dCount;
		fuelCount = fCount;
		vipCount = vCount;
	}
	#endregion

	#region Photon_Network

	void OnPhotonPlayerConnected(PhotonPlayer newPlayer) {
		if (PhotonNetwork.isMasterClient == true) {
			// Only the master answers, and players with an empty nickname get no data.
			if (string.IsNullOrEmpty (newPlayer.NickName))
				return;
			SendInfo (newPlayer);
		}
	}

	#endregion
}
