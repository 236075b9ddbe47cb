/*
 * A networked on/off switch for a particle-based gun. Setup loads the WeaponSettings for
 * weaponBase and prepares the SuperWeaponMachineGunCollision child. Shoot and StopShooting send an
 * RPC only when the local shooting flag changes, and the RPCs toggle particle emission and a
 * looping sound on every client. When a BossAnim child exists, the owner drives firing from its
 * fire flag every frame.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

public class SuperWeaponMachineGun : Photon.MonoBehaviour
{
    [Header("SuperWeapon - MachineGun")]
    public WeaponType weaponName;
    public WeaponType weaponBase;
    public Transform turret;
    public Transform muzzleFire;
    public Transform bulletSpawnPoint;
    public int owner;

    [HideInInspector]
    public ObscuredShort damagePercent = 0;
    [HideInInspector]
    public SuperWeaponMachineGunCollision machineGun;
    [HideInInspector]
    public WeaponSettings weapon;

    [HideInInspector]
    public bool shooting;
    [HideInInspector]
    public LayerMask weaponShootLayers;
    [HideInInspector]
    public BossAnim anim;
    [HideInInspector]
    public bool shootWithAnim;
    AudioSource audioSource;

    void Awake()
    {
        anim = GetComponentInChildren<BossAnim>(true);
    }

    private void Update()
    {
        if (!photonView.isMine)
        {
            return;
        }

        // Boss
        if (anim)
        {
            if (anim.fire)
            {
                Shoot();
            }
            else
            {
                StopShooting();
            }
        }
    }

    /// <summary>
    /// Disabling the component sends the stop RPC if it was firing, so remote clients stop their
    /// effects too.
    /// </summary>
    void OnDisable()
    {
        StopShooting();
    }

    /// <summary>
    /// Must run before any start or stop RPC arrives, because those RPCs use machineGun and weapon.
    /// </summary>
    public void Setup(UIStats stats)
    {
        machineGun = turret.GetComponentInChildren<SuperWeaponMachineGunCollision>(true);

        weapon = WeaponsData.Instance.GetSetting(weaponBase, stats);

        machineGun.Setup();
    }

    public void Shoot()
    {
        if (shooting)
        {
            return;
        }

        shooting = true;

        photonView.RPC("StartSuperWeaponMachineGun", PhotonTargets.All);
    }

    public void StopShooting()
    {
        if (!shooting)
        {
            return;
        }

        shooting = false;
        photonView.RPC("StopSuperWeaponMachineGun", PhotonTargets.All);
    }

    #region Machine Gun

    public void StartMachineGunSound()
    {
        // Only a flameThrower weapon type gets a looping sound; other types fire silently here.
        if (weapon.type == WeaponType.flameThrower) // Spray Gun
        {
            audioSource = SoundManager.Instance.Play3DLoop(weapon.sound, transform.position);
        }
    }

    public void StopMachineGunSound()
    {
        if (audioSource == null)
        {
            return;
        }
        if (audioSource.isPlaying)
        {
            audioSource.Stop();
        }
        audioSource = null;
    }

    [PunRPC]
    void StartSuperWeaponMachineGun()
    {
        if (!turret.gameObject.activeSelf)
        {
            return;
        }

        // Emission is turned on only if it is off and the collision child is active, so the sound
        // loop is not started twice.
        if (!machineGun.pSystemEmission.enabled && machineGun.gameObject.activeSelf)
        {
            machineGun.pSystemEmission.enabled = true;

            StartMachineGunSound();
        }
    }

    [PunRPC]
    void StopSuperWeaponMachineGun()
    {
        // Clears the flag on every client, including those that never called Shoot.
        shooting = false;

        // With the turret inactive, only the sound is stopped and emission is left as it is.
        if (!turret.gameObject.activeSelf)
        {
            StopMachineGunSound();
            return;
        }

        if (machineGun.pSystemEmission.enabled && machineGun.gameObject.activeSelf)
        {
            machineGun.pSystemEmission.enabled = false;
        }

        StopMachineGunSound();
    }

    #endregion
}
