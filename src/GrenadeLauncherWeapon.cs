/*
 * Fires grenades with the same input handling as the cannon. Shoot sends a GrenadeShoot RPC
 * carrying the angle and shooter id, and each client then spawns weapon.burst grenades in one
 * frame, all at that angle. No seed is sent because the RPC adds no spread. As with the cannon,
 * only the owner schedules CoolDown to restore canShoot.
 */
using UnityEngine;

public class GrenadeLauncherWeapon : WeaponBase
{

	protected override void Update ()
	{
		if (!active) {
			return;
		}
		base.Update ();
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
			float realAngle = tankController.npc ? angle : AutoAimAngle (float.PositiveInfinity);
			AddAngleError (ref realAngle);
			// No seed is sent, since GrenadeShoot applies no per-grenade spread.
			photonView.RPC ("GrenadeShoot", PhotonTargets.All, realAngle, (byte)networkTank.MyId ());
			if (!tankController.npc) {
				MyProfile.Instance.inGameData.shot++;
			}
		}
	}

	public override void StopShooting ()
	{
	}

	/// <summary>
	/// Cancels a pending CoolDown and re-enables firing right away after death.
	/// </summary>
	public override void Dead ()
	{
		base.Dead ();
		CancelInvoke ("CoolDown");
		CoolDown ();
	}

	void CoolDown ()
	{
		canShoot = true;
	}

	[PunRPC]
	void GrenadeShoot (float yAngle, byte shooter)
	{
		// A hidden turret spawns nothing on this client.
		if (!turret.gameObject.activeSelf) {
			return;
		}
		GameObject tempBullet = null;
		for (int i = 0; i < weapon.burst; i++) {
			tempBullet = ObjectPooler.grenade.GetPooledObject ();
			tempBullet.transform.position = bulletSpawnPoint.transform.position;
			tempBullet.transform.rotation = Quaternion.Euler (0, yAngle, 0);
			if (tankController.vehicleType == VehicleType.water) {
				if (tankController.underBridge) {
					tempBullet.layer = 22;
				} else {
					tempBullet.layer = 26;
				}
			} else {
				tempBullet.layer = 8;
			}
			// Activation comes before setup, because GrenadeScript.OnEnable resets shooterId and
			// isMine.
			tempBullet.SetActive (true);
			GrenadeScript gs = tempBullet.GetComponent<GrenadeScript> ();
			gs.SetState (tankController.weaponLevel, weaponsController.PowerUpState ());
			gs.speed = weapon.speed;
			gs.maxSpeed = weapon.maxSpeed;
			gs.acceleration = weapon.acceleration;
			gs.isMine = photonView.isMine;
			gs.direction = tempBullet.transform.forward;
			gs.bulletDamage = (int)(weapon.damage * (float)weaponsController.damageMultiMod * (networkTank.IsMineAndNotNpc && MyProfile.autoTarget ? weapon.damagePenalty : 1));
			gs.shooterId = shooter;
			gs.shooterType = tankController.preferedType;
			gs.rig.isKinematic = !photonView.isMine;
			// The collider is optional here; without one, only the rigidbody setup applies.
			if (gs.GetComponent<Collider> ()) {
				gs.GetComponent<Collider> ().isTrigger = !photonView.isMine;
				var colls = GetComponents<BoxCollider> ();
				for (int j = 0; j < colls.Length; j++) {
					Physics.IgnoreCollision (gs.GetComponent<Collider> (), colls [j]);
				}
			}
			gs.destroyTime = weapon.lifeTime;
			// This cooldown uses weapon.delay × bulletDelayMod and runs once for each grenade
			// spawned in the loop.
			canShoot = false;
			if (photonView.isMine) {
				if (!tankController.npc) {
					WeaponButtons.Instance.secondayCoolDownBar.StartCoolDown (weapon.delay * weaponsController.bulletDelayMod);
				}
				Invoke ("CoolDown", weapon.delay * weaponsController.bulletDelayMod);
			}
			SoundManager.Instance.Play3D (weapon.sound, transform.position);
			if (muzzleFire) {
				MuzzleFireManager.Instance.Shoot (type, weaponsController.PowerUpState (), tankController.weaponLevel, muzzleFire);
			}
		}
	}
}
