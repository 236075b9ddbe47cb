/*
 * Fires a missile burst at a ground point chosen by a tap, by the shared MissileAim marker, or by
 * an auto-locked target. Each frame Update reads input, moves or hides the marker and calls Shoot.
 * Shoot raycasts to a ground point and broadcasts the MissileShoot RPC, and every client then
 * spawns pooled missiles from the same seed. canShoot goes false on firing and comes back only
 * through MissileCanFireAgain, scheduled on the owner after the cooldown, or through Dead.
 */
using System.Collections;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public class MissileWeapon : WeaponBase {

	RaycastHit hit;
	protected override void Start()
	{
		base.Start();
		if (networkTank.IsMineAndNotNpc)
			MissileAim.Instance.Setup(weapon.type, weapon.autoAimDistance);

		// Stored squared; an aim distance of 20 gives 400.
		autoTargetRange = weapon.autoAimDistance * weapon.autoAimDistance;
	}

	public override void Shoot(float angle, Ray ray, bool onRelease)
	{
		if (!active)
			return;

		// Firing happens only on release; under a bridge a human gets nothing, while an NPC falls
		// to the branch below.
		if (canShoot && !tankController.underBridge && onRelease)
		{
			RaycastHit rayHit;
			// The ray is tested against the fixed layer mask given; if it hits nothing, no shot is
			// sent and canShoot stays true.
			if (Physics.Raycast(ray, out rayHit, Mathf.Infinity, 131072))
			{
				Vector2 target = new Vector2(rayHit.point.x, rayHit.point.z);
				// With auto-target on, a human's point is pushed exactly autoAimMissileError away
				// in a random direction, since the unit-circle sample is normalized.
				if (MyProfile.autoTarget && !tankController.npc)
					target += (Random.insideUnitCircle.normalized) * WeaponsData.autoAimMissileError;
				int ownerId = (tankController.npc) ? networkTank.npcId : photonView.ownerId;
				// The seed is 0 to 124 so it fits a byte; every client, the shooter included, runs
				// MissileShoot with the same target and seed.
				photonView.RPC("MissileShoot", PhotonTargets.AllViaServer, target, (byte)ownerId, (byte)Random.Range(0, 125));
				canShoot = false;
				if (!tankController.npc)
				{
					MissileAim.Instance.CanShoot(false);
					MyProfile.Instance.inGameData.shot++;
				}
				CanvasScript.Instance.tapOnScreen.SetActive(false);
			}
		}
		else if (tankController.underBridge && tankController.npc && onRelease)
			tankController.npcVehicle.SetWeapon(true);
	}

	protected override void Update()
	{
		if (!active)
			return;

		if (NetworkManager.matchOver)
		{
			Deactivate();
			return;
		}
		MyProfile.epValues.secondary_weapon_used += Time.deltaTime;
		if (MyProfile.autoTarget)
			AutoMissileAim();
		else
			MissileAimMovement();

		if ((!MyProfile.autoTarget && (TouchJoystick.touchFire || TouchJoystick.fire || Input.GetButtonDown("Fire3"))) || (MyProfile.autoTarget && AutoTargetButton.fire))
		{
			// A tap aims through the camera at the touched screen point; otherwise the ray drops
			// straight down from 4 units above the marker, so the marker's ground position becomes
			// the target.
			if (TouchJoystick.touchFire)
				Shoot(turret.rotation.eulerAngles.y, RectTransformUtility.ScreenPointToRay(CameraSmoothFollow.Instance.cam, TouchJoystick.touchPos), true);
			else
				Shoot(turret.rotation.eulerAngles.y, new Ray(MissileAim.Instance.transform.position + Vector3.up * 4f, Vector3.down), true);
		}
	}

	public override void NotUnderBridge()
	{
		base.NotUnderBridge();
		if (canShoot && networkTank.IsMineAndNotNpc)
			MissileAim.Instance.CanShoot(true);
	}

	public override void UnderBridge()
	{
		base.UnderBridge();
		if (canShoot && networkTank.IsMineAndNotNpc)
			MissileAim.Instance.CanShoot(false);
	}

	public override void Activate()
	{
		base.Activate();
		if (networkTank.IsMineAndNotNpc && !MyProfile.autoTarget)
			CanvasScript.Instance.tapOnScreen.SetActive(true);
	}

	public override void Deactivate()
	{
		base.Deactivate();
		// Also stops any burst still being spawned.
		StopAllCoroutines();
		if (networkTank.IsMineAndNotNpc)
		{
			CanvasScript.Instance.tapOnScreen.SetActive(false);
			MissileAim.Instance.gameObject.SetActive(false);
		}
	}

	public override void Dead()
	{
		base.Dead();
		StopAllCoroutines();
		// Cancelling the pending cooldown and forcing canShoot true means a respawn starts ready
		// to fire.
		CancelInvoke("MissileCanFireAgain");
		canShoot = true;
		if (networkTank.IsMineAndNotNpc)
			MissileAim.Instance.gameObject.SetActive(false);
	}

	public override void StopShooting() { }

	void MissileAimMovement()
	{
		// Touch stick and gamepad axes are summed; a squared length above 0.01 (length 0.1) counts
		// as pressed, so slight drift does not show the marker.
		MissileAim.dPadPos.x = TouchJoystick.rightAxis.x + Input.GetAxis("Horizontal2");
		MissileAim.dPadPos.y = TouchJoystick.rightAxis.y + Input.GetAxis("Vertical2");
		bool arrowPressed = MissileAim.dPadPos.sqrMagnitude > 0.01f;
		if ((TouchJoystick.touchPos.sqrMagnitude != 0) || arrowPressed)
		{
			if (!MissileAim.Instance.gameObject.activeSelf)
			{
				MissileAim.Instance.gameObject.SetActive(true);
				if (arrowPressed)
				{
					// Only when the stick first brings the marker up, AutoAim hands the best
					// target in the stick direction to MissileAim 0.1 s later.
					Invoke("AutoAim", 0.1f);
				}
			}
			if (canShoot && !tankController.underBridge)
				MissileAim.Instance.CanShoot(true);
			else if (!canShoot || tankController.underBridge)
				MissileAim.Instance.CanShoot(false);
		}
		else
		{
			if (MissileAim.Instance.gameObject.activeSelf)
				MissileAim.Instance.gameObject.SetActive(false);
		}
	}

	void AutoMissileAim()
	{
		AutoWeaponUpdate(true);
		if (lockedTarget)
		{
			if (!MissileAim.Instance.gameObject.activeSelf)
			{
				MissileAim.Instance.pos = transform.position;
				MissileAim.Instance.gameObject.SetActive(true);
			}
			if (canShoot && !tankController.underBridge)
				MissileAim.Instance.CanShoot(true);
			else if (!canShoot || tankController.underBridge)
				MissileAim.Instance.CanShoot(false);

			// Moves Time.deltaTime*6 of the remaining gap each frame, about 10% at 60 fps, so the
			// marker eases onto a moving target.
			MissileAim.Instance.pos = Vector3.Lerp(MissileAim.Instance.pos, lockedTarget.transform.position, Time.deltaTime * 6);
		}
		else
		{
			if (MissileAim.Instance.gameObject.activeSelf)
				MissileAim.Instance.gameObject.SetActive(false);
		}
	}

	void AutoAim() {
		if (active && MissileAim.Instance.gameObject.activeSelf)
			MissileAim.Instance.SetTarget(AutoAimTransform(new Vector3(MissileAim.dPadPos.x, 0, MissileAim.dPadPos.y).normalized));
	}

	void MissileCanFireAgain() {
		canShoot = true;
		if (!tankController.underBridge && !tankController.npc) {
			MissileAim.Instance.CanShoot(true);
		}
	}

	/// <summary>
	/// Returns the nearest living non-teammate (any other vehicle in a tutorial) within
	/// autoAimDistance whose flat direction is under autoAimRange degrees from forward;
	/// squareMinDist shrinks to each new best, so later candidates must be closer. Null if none
	/// qualify.
	/// </summary>
	TankController AutoAimTransform(Vector3 forward) {
		float squareMinDist = weapon.autoAimDistance * weapon.autoAimDistance, maxAngle = weapon.autoAimRange;
		TankController target = null;

		for (int i = 0; i < GamePool.Instance.vehicles.Count; i++) {
			Transform t = GamePool.Instance.vehicles[i].transform;
			if (t != transform) {
				NetworkTank nt = t.GetComponent<NetworkTank>();
				if (!nt.dead && (NetworkManager.tutorial || !NetworkRoomManager.Instance.SameTeam(networkTank.MyId(), nt.MyId()))) {
					Vector3 shootDir = new Vector3(t.position.x - transform.position.x, 0.0f, t.position.z - transform.position.z);
					float sqrdist = shootDir.sqrMagnitude;
					if (sqrdist < squareMinDist) {
						float angle = Vector3.Angle(shootDir.normalized, forward);
						if (angle < maxAngle) {
							squareMinDist = sqrdist;
							target = nt.tankController;
						}
					}
				}
			}
		}
		return target;
	}

	[PunRPC]
	void MissileShoot(Vector2 target, byte owner, byte seed)
	{
		StartCoroutine(MissileShootCoroutine(target, owner, seed));
	}

	IEnumerator MissileShootCoroutine(Vector2 target, byte owner, byte seed)
	{
		// A hidden turret cancels the whole burst, cooldown included, so the owner can fire again.
		if (!turret.gameObject.activeSelf)
		{
			if (photonView.isMine)
				MissileCanFireAgain();
			yield break;
		}
		int burstCount = weapon.burst;
		// Seeding from the shared byte makes every client draw the same spread offsets for this
		// burst.
		System.Random rand = new System.Random(seed);
		if (photonView.isMine)
		{
			// Cooldown covers the gaps between missiles plus the wait; burst 3, delay 0.2, wait 2
			// and modifier 1 give (0.2*2+2)*1 = 2.4 s.
			float time = ((weapon.delay * (burstCount - 1)) + weapon.wait) * (float)weaponsController.bulletDelayMod;
			if (!tankController.npc)
				WeaponButtons.Instance.secondayCoolDownBar.StartCoolDown(time);
			else if (tankController.npcVehicle != null)
				tankController.npcVehicle.SetWeapon(true);
			Invoke("MissileCanFireAgain", time);
		}
		while (burstCount > 0)
		{
			burstCount--;

			GameObject tempMissile;
			if (weapon.type == WeaponType.missile)
				tempMissile = ObjectPooler.missiles.GetPooledObject();
			else
				tempMissile = ObjectPooler.lightMissiles.GetPooledObject();

			Vector3 startPoint = bulletSpawnPoint.position;
			startPoint.y = 0.25f;
			tempMissile.transform.position = startPoint;

			MissileScript ms = tempMissile.GetComponent<MissileScript>();
			ms.type = weapon.type;
			ms.shooterType = tankController.preferedType;
			ms.SetState(tankController.weaponLevel, weaponsController.PowerUpState());
			// Each axis starts in -0.5 to 0.5; normalizing keeps only the direction, then a random
			// fraction of maxError sets the length, so a missile lands anywhere within maxError of
			// the target.
			Vector2 error = new Vector2((float)rand.NextDouble() - 0.5f, (float)rand.NextDouble() - 0.5f);
			error = error.normalized * ((float)rand.NextDouble() * weapon.maxError);
			Vector3 tar = new Vector3(target.x + error.x, 0, target.y + error.y);
			// Drops a ray from 2 units above the flat point onto the floor layers to set the
			// impact height and note water; if nothing is hit the target stays at height 0.
			if (Physics.Raycast(tar + Vector3.up * 2, Vector3.down, out hit, Mathf.Infinity, GameParams.Instance.floor))
			{
				ms.onWater = hit.collider.CompareTag("water");
				tar.y = hit.point.y + 0.05f;
			}
			ms.target = tar;
			ms.startSpeed = weapon.minSpeed;
			ms.speed = weapon.speed;
			ms.acceleration = weapon.acceleration;
			tempMissile.SetActive(true);
			ms.isMine = photonView.isMine;
			// Auto-targeting humans get damagePenalty; damage 100, modifier 1.5 and penalty 0.8
			// give (int)120.
			ms.bulletDamage = (int)(weapon.damage * (float)weaponsController.damageMultiMod * ((networkTank.IsMineAndNotNpc && MyProfile.autoTarget) ? weapon.damagePenalty : 1));
			ms.shooterId = owner;
			SoundManager.Instance.Play3D(weapon.sound, transform.position);
			if (muzzleFire)
				MuzzleFireManager.Instance.Shoot(weapon.type, weaponsController.PowerUpState(), tankController.weaponLevel, muzzleFire);
			// The wait also follows the last missile, so the coroutine ends one delay after the
			// final launch.
			yield return new WaitForSeconds(weapon.delay * (float)weaponsController.bulletDelayMod);
		}
	}
}
