/*
 * A WeaponBase that fires a fan of pooled bullets. Update fires on the local fire input: the
 * joystick or Fire3, or the auto-target button when auto targeting is on. Shoot chooses the angle,
 * adds error and sends SpreadGunShoot to all clients. Each client then spawns the whole burst
 * locally, and only the owner runs the cooldown that re-enables canShoot.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

public class SpreadGun : WeaponBase
{
    protected override void Update()
    {
        if (!active)
        {
            return;
        }

        base.Update();

        // Spread Gun
        if (!MyProfile.autoTarget && (TouchJoystick.fire || Input.GetButtonDown("Fire3"))
            || MyProfile.autoTarget && AutoTargetButton.fire)
        {
            // onRelease is passed as true, so every detected press fires if the cooldown allows
            // it.
            Shoot(turret.rotation.eulerAngles.y, new Ray(), true);
        }
    }

    public override void Shoot(float angle, Ray ray, bool onRelease)
    {
        if (!active)
        {
            return;
        }

        if (canShoot && onRelease)
        {
            int shooter = networkTank.MyId();
            // NPCs use the given angle; players get the auto-aim angle with no range limit.
            float turretY = (tankController.npc) ? angle : AutoAimAngle(Mathf.Infinity);
            AddAngleError(ref turretY);

            photonView.RPC("SpreadGunShoot", PhotonTargets.All, turretY,
                (byte)shooter);

            if (!tankController.npc)
            {
                MyProfile.Instance.inGameData.shot++;
            }
        }
    }

    public override void StopShooting() { }
    
   
    private void CanFireAgain()
    {
        canShoot = true;
    }


    [PunRPC]
    void SpreadGunShoot(float yAngle, byte shooter)
    {
        if (!turret.gameObject.activeSelf)
        {
            return;
        }

        turret.rotation = Quaternion.Euler(0, photonView.isMine ? yAngle : AutoAimAngle(yAngle), 0);
        int loop = weapon.burst;

        if (photonView.isMine)
        {
            // The cooldown is weapon.wait scaled by bulletDelayMod; for example 1.2 * 0.5
            // re-enables firing after 0.6 seconds.
            Invoke("CanFireAgain", weapon.wait * weaponsController.bulletDelayMod);
            canShoot = false;
        }

        while (loop > 0)
        {
            loop--;

            GameObject newbullet = ObjectPooler.spreadGunBullet.GetPooledObject();
            Vector3 shootBulletPos = bulletSpawnPoint.transform.position;

            if (tankController.underBridge)
            {
                shootBulletPos.y = -0.25f;
            }

            newbullet.transform.position = shootBulletPos;
            // Spreads the burst evenly across plus or minus maxError. With burst 5 and maxError
            // 20, loop takes 4 to 0, giving +20, +10, 0, -10 and -20 degrees.
            newbullet.transform.rotation = Quaternion.Euler(0, (turret.eulerAngles.y
                + Mathf.Lerp(-weapon.maxError, weapon.maxError, loop / ((float)weapon.burst - 1))), 0);

            networkTank.AddImpactForce(turret.transform.forward, WeaponType.cannon);

            newbullet.SetActive(true);

            // Bullet
            BulletScript bullet = newbullet.GetComponent<BulletScript>();

            // Shooting on the water
            if (tankController.vehicleType == VehicleType.water)
            {
                // The bullet's layer and hit mask follow where the shooter is: water under a
                // bridge, open water, or ground.
                if (tankController.underBridge)
                {
                    newbullet.layer = 22;
                    bullet.hitMask = GameParams.Instance.bulletUnderBridgeMask;
                }
                else
                {
                    newbullet.layer = 26;
                    bullet.hitMask = GameParams.Instance.bulletWaterMask;
                }
            }
            // Shooting on the ground
            else
            {
                newbullet.layer = 8;
                bullet.hitMask = GameParams.Instance.bulletGroundMask;
            }

            // First position
            bullet.prevPos = shootBulletPos;

            bullet.SetState(tankController.weaponLevel, weaponsController.PowerUpState());
            bullet.destroyTime = weapon.lifeTime;
            bullet.underBridge = tankController.underBridge;
            bullet.skyVehicle = tankController.vehicleType == VehicleType.sky;

            bullet.velocity = newbullet.transform.forward * weapon.speed;

            // Damage
            bullet.isMine = photonView.isMine;
            // Example: damage 40, damageMultiMod 1.5 and damagePenalty 0.8 for a local player
            // using auto target gives (int)48.
            bullet.bulletDamage = (int)(weapon.damage * weaponsController.damageMultiMod 
                * (networkTank.IsMineAndNotNpc && MyProfile.autoTarget ? weapon.damagePenalty : 1));
            bullet.shooterId = shooter;
            bullet.shooterType = tankController.preferedType;

            // The owner's copies are simulated colliders, while other clients' copies are
            // kinematic triggers.
            bullet.rig.isKinematic = !photonView.isMine;

            bullet.collide.isTrigger = !photonView.isMine;

            bullet.type = weapon.type;

            bullet.sound = weapon.sound;

            // Ignore collision between bullet and tank
            BoxCollider[] boxs = GetComponents<BoxCollider>();

            // Keeps the bullets from colliding with the shooter's own box colliders.
            for (int i = 0; i < boxs.Length; i++)
            {
                Physics.IgnoreCollision(bullet.collide, boxs[i]);
            }
        }

        SoundManager.Instance.Play3D(weapon.sound, transform.position);
    }
}
