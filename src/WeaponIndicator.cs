/*
 * Ground marker drawn under the local vehicle: a spinning circle plus an arrow that follows the
 * active weapon's turret yaw, tinted by whether that weapon can shoot. It registers itself as the
 * static Instance, and weaponController is assigned from outside. Until it is assigned, and for
 * missile weapons or a dead tank, both parts stay hidden.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using CodeStage.AntiCheat.ObscuredTypes;

public class WeaponIndicator : MonoBehaviour 
{
	[Header("Weapon Indicator")]
	[HideInInspector] public WeaponsController weaponController;
	Renderer[] rend;
	[SerializeField] Transform circle;
	
	[SerializeField] Transform arrow;
	
	[SerializeField] float rotSpeed = 20f;

	// As Awake paints the renderers.
	bool canShoot = true;

	public static WeaponIndicator Instance;

	void Awake()
	{
		rend = GetComponentsInChildren<Renderer>();

		for( int i = 0; i < rend.Length; i++ )
		{
			// Painting with the active colour here matches canShoot starting true, so CanShoot is
			// called only on a real change.
			rend[ i ].material.color = ColorManager.Instance.indicatorActive;
		}
		
		Instance = this;
		
		Deactivate();
	}

	void OnEnable()
	{
		WeaponIndicatorUpdate();
	}

	void Update()
	{
		WeaponIndicatorUpdate();
	}
	
	void CanShoot( bool can )
	{
		canShoot = can;
		for( int i = 0; i < rend.Length; i++ )
		{
			if( can )
			{
				rend[ i ].material.color = ColorManager.Instance.indicatorActive;
			}
			else
			{
				rend[ i ].material.color = ColorManager.Instance.indicatorDisabled;
			}
		}
	}

	/// <summary>
	/// Missile types have no aim indicator; every other type shows one.
	/// </summary>
	bool UseIndicator( WeaponType type )
	{
		switch( type )
		{
			case WeaponType.missile:
			case WeaponType.lightMissile:
				return false;
			default:
				return true;
		}
	}

	void Activate()
	{
		if (!circle.gameObject.activeSelf)
			circle.gameObject.SetActive(true);
		if (!arrow.gameObject.activeSelf)
			arrow.gameObject.SetActive(true);
	}

	void Deactivate()
	{
		if (circle.gameObject.activeSelf)
			circle.gameObject.SetActive(false);
		if (arrow.gameObject.activeSelf)
			arrow.gameObject.SetActive(false);
	}

	void WeaponIndicatorUpdate()
	{
		if (!weaponController)
		{
			Deactivate();
			return;
		}
		if( !UseIndicator( weaponController.activeWeapon.weapon.type ) || weaponController.networkTank.dead )
		{
			Deactivate();
			return;
		}
		if( weaponController.activeWeapon.canShoot != canShoot )
			CanShoot( weaponController.activeWeapon.canShoot );

		Activate();
		// Adds to the current rotation each frame, so the circle spins continuously at rotSpeed
		// degrees per second.
		circle.rotation *= Quaternion.Euler(0, 0, rotSpeed * Time.deltaTime);
		arrow.rotation = Quaternion.Euler(0, weaponController.activeWeapon.turret.eulerAngles.y, 0);
		transform.position = weaponController.transform.position + Vector3.up * 0.1f;
	}
}
