using UnityEngine;

/// <summary>
/// The bullets of a turret's or boss's machine gun, a particle system under the turret. While it
/// emits, every shot interval the bullets hit the first collider in front of them on the
/// collision layers, within their reach; the gun's owner sends the damage. A disabled gun (a
/// destroyed turret) deals none.
/// </summary>
[RequireComponent(typeof(ParticleSystem))]
public class SuperWeaponMachineGunCollision : MonoBehaviour {

	[HideInInspector] public ParticleSystem.EmissionModule pSystemEmission;

	SuperWeaponMachineGun gun;
	LayerMask collisionLayers;
	float timer;

	public void Setup(){
		gun = GetComponentInParent<SuperWeaponMachineGun>();
		pSystemEmission = GetComponent<ParticleSystem>().emission;
		pSystemEmission.enabled = false;
	}

	/// <summary>
	/// The bullets collide with what the gun shoots at.
	/// </summary>
	public void SetCollisionLayer(){
		collisionLayers = GetComponentInParent<SuperWeaponMachineGun>().weaponShootLayers;
	}

	void Update(){
		if(gun == null || !gun.enabled || !pSystemEmission.enabled) return;
		timer += Time.deltaTime;
		if(timer < gun.weapon.delay) return;
		timer = 0f;

		RaycastHit hit;
		if(!gun.photonView.isMine || !Physics.Raycast(transform.position, transform.forward, out hit, gun.weapon.speed * gun.weapon.lifeTime, collisionLayers))
			return;
		if(!hit.collider.CompareTag("tank")){
			HitSpark.Instance.Emit(hit.point, hit.normal);
			return;
		}
		HitSparkVehicle.Instance.Emit(hit.point);
		NetworkTank nt = hit.collider.GetComponent<NetworkTank>();
		if(!nt.dead && !NetworkRoomManager.Instance.SameTeam(gun.owner, nt.MyId())){
			// A turret's damage is a percentage of the target's hp, given as a negative amount.
			short damage = gun.damagePercent != 0 ? (short)gun.damagePercent : (short)gun.weapon.damage;
			nt.photonView.RPC("AddDamage", PhotonTargets.All, damage, (byte)gun.owner, (byte)gun.weaponName, Utils.ByteAngle(nt.transform.position, transform.position));
		}
	}
}
