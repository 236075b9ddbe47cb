/*
 * Runs a shield dash: on fire, the owner broadcasts ShieldDash, which on each client shows the
 * shield, sets a yaw direction and schedules StopDashing. Each frame UpdateAll, on the owner only,
 * moves the dashing tank and syncs shield visibility by RPC. Contacts from ShieldScript damage
 * each enemy once per cycle; StopDashing starts a reload, and Reload clears the hit list and
 * rearms.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections.Generic;
using UnityEngine;

public class ShieldWeapon : WeaponBase {

	ShieldScript shield;
	float speed, angle;
	ObscuredBool reloading = false, dashing = false;
	Vector3 dashDirection = Vector3.zero;
	/// <summary>
	/// Ids of tanks damaged since the last Reload or Activate.
	/// </summary>
	List<int> alreadyHit = new List<int>();

	protected override void Awake() {
		base.Awake();
		shield = ((GameObject)Instantiate(Resources.Load("Weapons/Shield", typeof(GameObject)))).GetComponent<ShieldScript>();
		shield.transform.position = transform.position;
		shield.GetComponent<ShieldScript>().weapon = this;
		shield.gameObject.SetActive(false);
	}

	protected override void Update() {
		if (!active) return;
		base.Update();

		if ((TouchJoystick.fire || Input.GetButtonDown("Fire3")) && !reloading && !dashing)
			Shoot(turret.transform.eulerAngles.y, new Ray(), true);

		UpdateAll();
	}

	public override void UpdateAll() {
		// Remote copies skip movement and shield toggling; they get shield state through the
		// ShowShield RPC.
		if (!photonView.isMine)
			return;
		UpdateDash();
		UpdateShield();
	}

	public override void Shoot(float angle, Ray ray, bool onRelease) {
		if (!reloading && photonView.isMine && onRelease) {
			// The yaw goes as a short, so fractional degrees are dropped.
			photonView.RPC("ShieldDash", PhotonTargets.All, (short)angle);
		}
	}

	public override void StopShooting() { }

	public override void Activate() {
		base.Activate();
		alreadyHit.Clear();
	}

	public override void Deactivate() {
		base.Deactivate();
		ShowShield(false);
	}

	void OnDestroy() {
		if (shield)
			Destroy(shield.gameObject);
	}

	public override void Dead() {
		base.Dead();
		ShowShield(false);
	}

	bool AlreadyHit(int id) {
		for (int i = 0; i < alreadyHit.Count; i++)
			if (alreadyHit[i] == id)
				return true;
		return false;
	}

	void UpdateDash()
	{
		if (dashing && !reloading)
		{
			// Speed ramps from 0 by acceleration per second, capped at weapon.speed.
			speed += Time.deltaTime * weapon.acceleration;
			if (speed > weapon.speed)
				speed = weapon.speed;
			tankController.transform.rotation = Quaternion.Slerp(tankController.transform.rotation, Quaternion.Euler(0, angle, 0), Time.deltaTime * 10);
			tankController.transform.position += dashDirection * speed * Time.deltaTime;
		}
	}

	void StopDashing()
	{
		if (networkTank.IsMineAndNotNpc)
		{
			tankController.enabled = true;
			WeaponButtons.Instance.primaryCoolDownBar.StartCoolDown(weapon.wait * (float)weaponsController.bulletDelayMod);
		}
		CancelInvoke("StopDashing");
		if (shield.gameObject.activeSelf)
			photonView.RPC("ShowShield", PhotonTargets.All, false);
		dashing = false;
		// Blocks new dashes until Reload runs after wait*bulletDelayMod seconds.
		reloading = true;
		canShoot = false;
		CancelInvoke("Reload");
		Invoke("Reload", weapon.wait * (float)weaponsController.bulletDelayMod);
	}

	void Reload()
	{
		CancelInvoke("Reload");
		reloading = false;
		alreadyHit.Clear();
		canShoot = true;
	}

	public void OnCollision(Transform coll) {
		// Only the owner deals damage, once per tank id per cycle and never to teammates; the hit
		// effect plays on every client.
		if (dashing && coll.CompareTag("tank")) {
			if (photonView.isMine) {
				NetworkTank nt = coll.gameObject.GetComponent<NetworkTank>();
				if (!nt.dead && !AlreadyHit(nt.MyId()) && !NetworkRoomManager.Instance.SameTeam(nt.MyId(), networkTank.MyId())) {
					alreadyHit.Add(nt.MyId());
					float damageBonus = TitleData.GetDamageBonus(networkTank.tankController.preferedType, nt.tankController.preferedType);
					// Damage 50, modifier 1, type bonus 1.2 and no penalty send 60.
					nt.photonView.RPC("AddDamage", PhotonTargets.All, (short)(weapon.damage * (float)weaponsController.damageMultiMod *
						(damageBonus) *
						((networkTank.IsMineAndNotNpc && MyProfile.autoTarget) ? weapon.damagePenalty : 1)), (byte)networkTank.MyId(), (byte)DamageDoneBy.shield, Utils.ByteAngle(nt.transform.position, transform.position));
				}
			}
			GameObject hitEffect = ObjectPooler.shieldHit.GetPooledObject();
			hitEffect.transform.position = shield.transform.position;
			hitEffect.transform.rotation = shield.transform.rotation;
			hitEffect.SetActive(true);
		}
	}

	public void UpdateShield() {
		if (!active) return;
		// Visible while dashing, or while aiming when not reloading; RPCs go out only on a change,
		// not every frame.
		if (dashing || (aiming && !reloading)) {
			if (!shield.gameObject.activeSelf)
				photonView.RPC("ShowShield", PhotonTargets.All, true);
		} else {
			if (shield.gameObject.activeSelf)
				photonView.RPC("ShowShield", PhotonTargets.All, false);
			return;
		}
	}

	[PunRPC]
	void ShieldDash(short direction) {
		if (networkTank.IsMineAndNotNpc)
			tankController.enabled = false;

		ShowShield(true);
		shield.DashEffect(true);

		angle = direction;
		speed = 0;
		// Yaw 0 moves along +Z; 90 gives (1, 0, 0).
		dashDirection.x = Mathf.Sin(direction * Mathf.Deg2Rad);
		dashDirection.z = Mathf.Cos(direction * Mathf.Deg2Rad);
		dashDirection.y = 0;
		dashing = true;
		reloading = false;
		canShoot = true;
		CancelInvoke("StopDashing");
		// Dash length is delay divided by the modifier, so a modifier of 2 halves it.
		Invoke("StopDashing", weapon.delay / (float)weaponsController.bulletDelayMod);
	}

	[PunRPC]
	void ShowShield(bool ena) {
		// Returning when unchanged makes repeated RPCs harmless and runs Setup only when the
		// shield is newly shown.
		if (ena == shield.gameObject.activeSelf) return;
		shield.gameObject.SetActive(ena);
		if (ena) shield.Setup();
	}
}
