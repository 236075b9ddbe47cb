/*
 * Fires the cannon. Local input calls Shoot, which picks the aim angle, adds error and sends a
 * CannonShoot RPC with a random seed to all clients. Each client then runs a coroutine that spawns
 * the burst of bullets, and the shared seed gives every client the same spread. canShoot is
 * cleared on every client, but only the owner schedules CanFireAgain to set it back.
 */
using UnityEngine;
using System.Collections;

public class CannonWeapon : WeaponBase
{

	protected override void Update ()
	{
		if (!active) {
			return;
		}
		base.Update ();
		// Manual fire input counts only when auto-target is off, and the auto-target button counts
		// only when it is on.
		if ((!MyProfile.autoTarget && (TouchJoystick.fire || Input.GetButtonDown ("Fire3"))) || 
			(MyProfile.autoTarget && AutoTargetButton.fire)) {
			Shoot (turret.eulerAngles.y, new Ray (), true);
		}
	}

	public override void Shoot (float angle, Ray ray, bool onRelease)
	{
		if (!active) {
			return;
		}
		if (canShoot && onRelease) {
			int owner = networkTank.MyId ();
			// NPCs use the angle passed in; players get AutoAimAngle with an infinite argument
			// instead.
			float realAngle = tankController.npc ? angle : AutoAimAngle (float.PositiveInfinity);
			AddAngleError (ref realAngle);
			// Random.Range with int bounds excludes the maximum, so the seed is 0–124 and fits in
			// a byte.
			photonView.RPC ("CannonShoot", PhotonTargets.All, realAngle, (byte)owner, (byte)UnityEngine.Random.Range (0, 125));
			if (!tankController.npc) {
				MyProfile.Instance.inGameData.shot++;
			}
		}
	}

	public override void StopShooting ()
	{
	}

	public override void Activate ()
	{
		base.Activate ();
	}

	public override void Deactivate ()
	{
		base.Deactivate ();
	}

	/// <summary>
	/// Cancels a pending cooldown and re-enables firing at once, so the weapon is ready after
	/// death.
	/// </summary>
	public override void Dead ()
	{
		base.Dead ();
		CancelInvoke ("CanFireAgain");
		CanFireAgain ();
	}

	[PunRPC]
	void CannonShoot (float yAngle, byte shooter, byte seed)
	{
		StartCoroutine (CannonShootCoroutine (yAngle, shooter, seed));
	}

	IEnumerator CannonShootCoroutine (float yAngle, byte shooter, byte seed)
	{
		if (!turret.gameObject.activeSelf) {
			yield break;
		}
		// The owner uses the angle as sent; other clients pass it through AutoAimAngle.
		turret.rotation = Quaternion.Euler (0, photonView.isMine ? yAngle : AutoAimAngle (yAngle), 0);
		int burstCount = weapon.burst;
		System.Random rand = new System.Random (seed);
		float shootTime = 0;
		// The cooldown is wait × bulletDelayMod; for example, wait 2 and mod 0.5 give 1 s.
		if (photonView.isMine) {
			if (!tankController.npc) {
				WeaponButtons.Instance.secondayCoolDownBar.StartCoolDown (weapon.wait * weaponsController.bulletDelayMod);
			}
			Invoke ("CanFireAgain", weapon.wait * weaponsController.bulletDelayMod);
		}
		canShoot = false;
		while (burstCount > 0) {
			burstCount--;
			GameObject tempBullet = type == WeaponType.cannon ? ObjectPooler.bullets.GetPooledObject () : ObjectPooler.lightBullets.GetPooledObject ();
			Vector3 startPos = bulletSpawnPoint.transform.position;
			if (tankController.underBridge) {
				startPos.y = -0.25f;
			}
			tempBullet.transform.position = startPos;
			// The offset is (r − 0.5) × 2 × E, with E = maxError × shootTime / errorTime +
			// minError. shootTime grows with each shot, so later shots scatter more. Example: min
			// 2, max 6, errorTime 1, shootTime 0.5 give E = 5, and r = 0.8 gives +3°.
			tempBullet.transform.rotation = Quaternion.Euler (0, turret.eulerAngles.y + ((float)rand.NextDouble () - 0.5f) * 2 * (weapon.maxError * shootTime / weapon.errorTime + weapon.minError), 0);
			networkTank.AddImpactForce (turret.transform.forward, WeaponType.cannon);
			// Activation comes before the field setup below, because BulletScript.OnEnable would
			// otherwise overwrite shooterId and isMine.
			tempBullet.SetActive (true);
			BulletScript bs = tempBullet.GetComponent<BulletScript> ();
			if (tankController.vehicleType == VehicleType.water) {
				if (tankController.underBridge) {
					tempBullet.layer = 22;
					bs.hitMask = GameParams.Instance.bulletUnderBridgeMask;
				} else {
					tempBullet.layer = 26;
					bs.hitMask = GameParams.Instance.bulletWaterMask;
				}
			} else {
				tempBullet.layer = 8;
				bs.hitMask = GameParams.Instance.bulletGroundMask;
			}
			bs.prevPos = startPos;
			bs.SetState (tankController.weaponLevel, weaponsController.PowerUpState ());
			bs.destroyTime = weapon.lifeTime;
			bs.underBridge = tankController.underBridge;
			bs.skyVehicle = tankController.vehicleType == VehicleType.sky;
			bs.velocity = tempBullet.transform.forward * weapon.speed;
			bs.isMine = photonView.isMine;
			// The auto-target penalty applies only to the local human player, and the result is
			// truncated; for example, 20 × 1.5 × 0.8 gives 24.
			bs.bulletDamage = (int)(weapon.damage * (float)weaponsController.damageMultiMod * (networkTank.IsMineAndNotNpc && MyProfile.autoTarget ? weapon.damagePenalty : 1));
			bs.shooterId = shooter;
			bs.shooterType = tankController.preferedType;
			// Remote copies are kinematic triggers, so only the owner's bullet takes the damaging
			// collision path.
			bs.rig.isKinematic = !photonView.isMine;
			bs.collide.isTrigger = !photonView.isMine;
			bs.type = weapon.type;
			bs.sound = weapon.sound;
			// Keeps the bullet from hitting the firing vehicle's own box colliders.
			var colls = GetComponents<BoxCollider> ();
			for (int i = 0; i < colls.Length; i++) {
				Physics.IgnoreCollision (bs.collide, colls [i]);
			}
			SoundManager.Instance.Play3D (weapon.sound, transform.position);
			if (muzzleFire) {
				MuzzleFireManager.Instance.Shoot (type, weaponsController.PowerUpState (), tankController.weaponLevel, muzzleFire);
			}
			shootTime += weapon.delay * weaponsController.bulletDelayMod;
			yield return new WaitForSeconds (weapon.delay * weaponsController.bulletDelayMod);
		}
	}

	void CanFireAgain ()
	{
		canShoot = true;
	}
}
