/*
 * Fires homing missiles through a networked RPC. The firing side sends the turret yaw, its shooter
 * id and an auto-aim target id. Every client then runs HomingMissileShoot, which takes a pooled
 * missile, configures it for the shooter's vehicle and weapon stats, and plays its effects.
 * canShoot is cleared when firing, and CanFireAgain sets it back after the weapon delay, or
 * immediately when the tank dies or its turret is inactive.
 */
using UnityEngine;

public class HomingMissileWeapon : WeaponBase {

    public override void Shoot (float angle, Ray ray, bool onRelease) {
        if (!active) {
            return;
        }
        if (canShoot && onRelease) {
            // NPC tanks use their npc id and players their Photon owner id, both narrowed to a
            // byte for the RPC.
            var myId = tankController.npc ? networkTank.npcId : photonView.ownerId;
            // AllViaServer also delivers the call back to the sender, so the shooter spawns its
            // missile through the same code as everyone else.
            photonView.RPC("HomingMissileShoot", PhotonTargets.AllViaServer, angle, (byte)myId, AutoAimId());
            canShoot = false;
            if (!tankController.npc) {
                MyProfile.Instance.inGameData.shot++;
            }
        }
    }

    public override void StopShooting () {}

    protected override void Update () {
        if (!active) {
            return;
        }
        base.Update();
        // Reads as: without auto target, the joystick or Fire3 fires; with auto target, only
        // AutoTargetButton fires.
        if (!MyProfile.autoTarget && (TouchJoystick.fire || Input.GetButtonDown("Fire3")) || MyProfile.autoTarget && AutoTargetButton.fire) {
            Shoot(turret.rotation.eulerAngles.y, default(Ray), true);
        }
    }

    public override void Activate() {
        base.Activate();
    }

    public override void Deactivate() {
        base.Deactivate();
    }

    /// <summary>
    /// A pending cooldown is dropped and the weapon re-armed, so it is ready immediately.
    /// </summary>
    public override void Dead () {
        base.Dead ();
        CancelInvoke("CanFireAgain");
        CanFireAgain ();
    }
    [PunRPC]
    void HomingMissileShoot (float yAngle, byte shooter, byte target) {
        // With the turret hidden no missile spawns, and the owner re-arms at once so the shot does
        // not cost a cooldown.
        if (!turret.gameObject.activeSelf) {
            if (photonView.isMine) {
                CanFireAgain ();
            }
            return;
        }
        Transform theTarget = null;
        // 250 means no target. If no vehicle has the id, theTarget stays null and the missile
        // flies straight.
        if (target != 250) {
            for (int i = 0; i < GamePool.Instance.vehicles.Count; i++) {
                var t = GamePool.Instance.vehicles[i].GetComponent<NetworkTank>();
                if (t.MyId() == target) {
                    theTarget = t.transform;
                    break;
                }
            }
        }
        GameObject missile = ObjectPooler.homingMissile.GetPooledObject(null);
        Vector3 bulletDefPos = bulletSpawnPoint.transform.position;
        if (tankController.underBridge) {
            bulletDefPos.y = -.25f;
        }
        missile.transform.position = bulletDefPos;
        missile.transform.rotation = Quaternion.Euler(0, yAngle, 0);
        HomingMissile bullet = missile.GetComponent<HomingMissile> ();
        if (tankController.vehicleType == VehicleType.water) {
            if (tankController.underBridge) { //under bridge
                missile.layer = 22;
                bullet.hitMask = GameParams.Instance.bulletUnderBridgeMask;
            } else { //on water
                missile.layer = 26;
                bullet.hitMask = GameParams.Instance.bulletWaterMask;
            }
        } else { //on ground
            missile.layer = 8;
            bullet.hitMask = GameParams.Instance.bulletGroundMask;
        }
        // OnEnable starts the steering from steeringStart, so this shot's rates go in first.
        bullet.steeringStart = weapon.minError;
        bullet.steeringEnd = weapon.maxError;
        bullet.steeringAcceleration = weapon.errorTime;
        // Activation runs OnEnable, which resets shooterId and isMine, so those fields are
        // assigned after this call.
        missile.SetActive (true);
        bullet.SetState (tankController.weaponLevel, weaponsController.PowerUpState());
        bullet.underBridge = tankController.underBridge;
        bullet.skyVehicle = tankController.vehicleType == VehicleType.sky;
        bullet.speed = weapon.speed;
        bullet.maxSpeed = weapon.maxSpeed;
        bullet.acceleration = weapon.acceleration;
        bullet.isMine = photonView.isMine;
        // For example damage 20, multiplier 1.5 and penalty 0.8 for a local auto-targeting player
        // gives (int)24.
        bullet.bulletDamage = (int) (weapon.damage * weaponsController.damageMultiMod * (networkTank.IsMineAndNotNpc && MyProfile.autoTarget ? weapon.damagePenalty : 1f));
        bullet.shooterId = shooter;
        bullet.shooterType = tankController.preferedType;
        // Only the owner's copy is a solid physics body. Remote copies are kinematic triggers and
        // cannot deal damage.
        bullet.rig.isKinematic = !photonView.isMine;
        bullet.GetComponent<Collider> ().isTrigger = !photonView.isMine;
        bullet.target = theTarget;
        // Starts the first linecast at the spawn point rather than at a previous flight's
        // position.
        bullet.prevPos = bulletDefPos;
        // Keeps the missile from colliding with the firing vehicle's own box colliders.
        var boxCols = GetComponents<BoxCollider>();
        for (int i = 0; i < boxCols.Length; i++) {
            Physics.IgnoreCollision(bullet.GetComponent<Collider>(), boxCols[i]);
        }
        canShoot = false;
        if (photonView.isMine) {
            if (!tankController.npc) {
                WeaponButtons.Instance.secondayCoolDownBar.StartCoolDown(weapon.delay * weaponsController.bulletDelayMod);
            }
            // Only the owner schedules re-arming. Other clients leave canShoot cleared.
            Invoke("CanFireAgain", weapon.delay * weaponsController.bulletDelayMod);
        }
        if (muzzleFire) {
            MuzzleFireManager.Instance.Shoot(weapon.type, weaponsController.PowerUpState(), tankController.weaponLevel, muzzleFire);
        }
        SoundManager.Instance.Play3D(weapon.sound, transform.position);
    }

    void CanFireAgain () {
        canShoot = true;
    }

    /// <summary>
    /// Returns the id of the nearest visible enemy tank within autoAimDistance and inside the angle
    /// cone, or 250 when there is none.
    /// </summary>
    byte AutoAimId() {
        float maxSqrDist = weapon.autoAimDistance * weapon.autoAimDistance;
        byte retId = 250;
        for (int i = 0; i < GamePool.Instance.networkTank.Count; i++) {
            Transform t = GamePool.Instance.networkTank[i].transform;
            if (t != transform) {
                Vector3 dir = new Vector3(t.position.x - turret.position.x, 0, t.position.z - turret.position.z);
                float sqrDist = dir.sqrMagnitude;
                if (sqrDist < maxSqrDist) {
                    dir.Normalize();
                    float angle = Vector3.Angle(dir, turret.forward);
                    AddAngleError(ref angle);
                    if (Mathf.Abs(angle) < weapon.autoAimRange) {
                        if (RayCastOtherPlayer(t)) {
                            var enemy = GamePool.Instance.networkTank[i];
                            if (!NetworkRoomManager.Instance.SameTeam(networkTank.MyId(), enemy.MyId())) {
                                // Shrinking the limit means later candidates must be closer: with
                                // autoAimDistance 30 the limit starts at 900, and an enemy 20
                                // units away lowers it to 400.
                                maxSqrDist = sqrDist;
                                retId = (byte)enemy.MyId();
                            }
                        }
                    }
                }
            }
        }
        return retId;
    }
}
