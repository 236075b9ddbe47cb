using UnityEngine;

/// <summary>
/// Where a weapon sits on a vehicle model.
/// </summary>
[System.Serializable]
public class InGameWeaponSetting {
	public Transform turret;
	public Transform muzzfleFire;
	public Transform bulletSpawnPoint;
}
