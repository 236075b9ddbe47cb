/*
 * Shared turret aiming and target selection for one weapon slot of a vehicle; subclasses supply
 * the firing itself through Shoot and StopShooting. SetData picks the primary or secondary slot's
 * transforms and caches sibling components, and Start relies on those to fetch stat-scaled
 * settings. Start also disables the script unless IsMineAndNotNpc holds. While active, Update
 * steers the turret each frame: with the right stick in manual mode, or in auto-target mode by
 * rescanning for a target about every half second and lerping toward it. AutoAimAngle is a
 * separate query that snaps a firing yaw to the nearest valid target inside the weapon's cone.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using UnityEngine;
using Random = UnityEngine.Random;

[RequireComponent(typeof(WeaponsController))]
public abstract class WeaponBase : Photon.MonoBehaviour 
{
	[Header("WeaponBase")]
	[SerializeField] public WeaponType type;
	public Transform turret;
	public WeaponSettings weapon;
	public Transform muzzleFire;
	/// <summary>
	/// Kept squared so it can be compared straight against sqrMagnitude; Awake replaces it with the
	/// squared value from WeaponsData.
	/// </summary>
	protected ObscuredFloat autoTargetRange = 7f * 7f; // radio auto target
	protected TankController tankController;
	protected NetworkTank networkTank;
	protected WeaponsController weaponsController;

	public ObscuredBool primary = false;

	[HideInInspector] public ObscuredBool active = false;
	public ObscuredBool aiming = false;
	public ObscuredBool canShoot = true;
	
	/// <summary>
	/// Multiplied by deltaTime as the Lerp factor, so at 60 fps the turret covers about 0.67 of the
	/// remaining turn each frame; Lerp clamps the factor at 1, so below 40 fps the turret snaps to
	/// the stick direction.
	/// </summary>
	private ObscuredFloat lerpSpeed = 40f; // tiempo de apuntado

	public Transform bulletSpawnPoint;
	/// <summary>
	/// Set only when the locked target carries a NetworkTank, so dead checks can be made on it.
	/// </summary>
	internal NetworkTank lockedTargetTank;
	internal Transform lockedTarget;
	/// <summary>
	/// Seconds since the last target scan; AutoWeaponUpdate rescans once it passes 0.5.
	/// </summary>
	private float autoTargetTimer;
	
	public abstract void Shoot(float angle, Ray ray, bool onRelease);
	public abstract void StopShooting();

	protected virtual void Awake()
	{
		autoTargetRange = WeaponsData.autoAimRange * WeaponsData.autoAimRange;
	}

    public virtual void SetData(InGameVehicleData ingameData)
    {
	    if (primary)
	    {
		    turret = ingameData.primaryWeapon.turret;
		    muzzleFire = ingameData.primaryWeapon.muzzfleFire;
		    bulletSpawnPoint = ingameData.primaryWeapon.bulletSpawnPoint;
	    }
	    else
	    {
		    turret = ingameData.secondaryWeapon.turret;
		    muzzleFire = ingameData.secondaryWeapon.muzzfleFire;
		    bulletSpawnPoint = ingameData.secondaryWeapon.bulletSpawnPoint;	
	    }

	    // Start reads tankController, so this must have run before Start.
	    tankController = GetComponent<TankController>();
	    weaponsController = GetComponent<WeaponsController>();
	    networkTank = GetComponent<NetworkTank>();
    }
	
	protected virtual void Start()
	{
		weapon = WeaponsData.Instance.GetSetting( type, tankController.stats );
		if (!networkTank.IsMineAndNotNpc)
		{
			enabled = false;
		}
	}

	public virtual void Activate()
	{
		active = true;
	}

	public virtual void Deactivate()
	{
		active = false;

		// Stopping here lets a subclass halt any ongoing fire whenever the weapon is switched off,
		// including at match end.
		StopShooting();
	}

	protected virtual void Update()
	{
		if (!active)
			return;
		if (NetworkManager.matchOver)
		{
			Deactivate();
			return;
		}
		// sumar tiempo de uso de arma
		if (primary)
			MyProfile.epValues.primary_weapon_used += Time.deltaTime;
		else
			MyProfile.epValues.secondary_weapon_used += Time.deltaTime;
		
		if (MyProfile.autoTarget)
		{
			AutoWeaponUpdate();
			AutoTurretMovement();
		}
		else
			WeaponUpdate();
	}
	
	public virtual void UpdateAll()
	{
	}
	
	public virtual void Dead()
	{
		enabled = false;
	}

	public virtual void NotUnderBridge()
	{
		if (!tankController.underBridge)
			return;
	}
	
	public virtual void UnderBridge()
	{
		if (tankController.underBridge)
			return;
	}

	/// <summary>
	/// Scans vehicles, super weapons and barrels as one index range and keeps the nearest target
	/// within autoAimDistance that is under autoAimRange degrees from the turret's forward and
	/// reached by RayCastOtherPlayer. Vehicles must be alive and on another team unless in the
	/// tutorial; other objects pass without that check. With 3 vehicles, 1 super weapon and 2
	/// barrels, i 0 to 2 are vehicles, i 3 is super weapon 0, and i 4 and 5 are barrels 0 and 1.
	/// Returns the passed or current turret yaw if nothing qualifies.
	/// </summary>
	public float AutoAimAngle( float angle = float.PositiveInfinity )
	{
		float distance = weapon.autoAimDistance * weapon.autoAimDistance;
		if( angle == float.PositiveInfinity )
			angle = turret.rotation.eulerAngles.y;

		for( int i = 0; i < GamePool.Instance.vehicles.Count + GamePool.Instance.superWeapons.Count + GamePool.Instance.barrels.Count; i++ )
		{
			Transform target;
			if (i < GamePool.Instance.vehicles.Count)
				target = GamePool.Instance.vehicles[i].transform;
			else if (i - GamePool.Instance.vehicles.Count < GamePool.Instance.superWeapons.Count)
				target = GamePool.Instance.superWeapons[i - GamePool.Instance.vehicles.Count].transform;
			else
				target = GamePool.Instance.barrels[i - GamePool.Instance.vehicles.Count - GamePool.Instance.superWeapons.Count].transform;

			if( target == transform )
				continue;
			
			Vector3 dir = new Vector3( target.position.x - turret.position.x, 0, target.position.z - turret.position.z );
			float d = dir.sqrMagnitude;
			if( d < distance )
			{
				dir.Normalize();
				float a = Vector3.Angle( dir, turret.forward );
				// si esta dentro del rango y no choca con otro jugador ni esta "atras" del jugador
				if( Mathf.Abs( a ) < weapon.autoAimRange && RayCastOtherPlayer( target ) )
				{
					NetworkTank t = target.GetComponent<NetworkTank>();
					if (t)
					{
						if (NetworkManager.tutorial || (!t.dead && !NetworkRoomManager.Instance.SameTeam(t.MyId(), networkTank.MyId())))
						{
							// Shrinking the limit to each accepted target makes later candidates
							// qualify only if closer.
							distance = d;
							angle = Quaternion.LookRotation(dir).eulerAngles.y;
						}
					}
					else
					{
						distance = d;
						angle = Quaternion.LookRotation(dir).eulerAngles.y;
					}
				}
			}
		}
		
		return angle;
	}

	/// <summary>
	/// Returns true only when a vehicle was found. Objects without NetworkTank and live squad units
	/// are still written to target, so the caller's out variable may hold infantry even on a false
	/// return. Barrels are not scanned here.
	/// </summary>
	private bool AutoTarget(out Transform target, bool ignoreRaycast = false)
	{
		float distanceInfantry = autoTargetRange;
		float distance = autoTargetRange;
		Transform vehicle = null;
		target = null;
		
		for( int maxIndex = GamePool.Instance.vehicles.Count + GamePool.Instance.superWeapons.Count, i = 0; i < maxIndex; i++ )
		{
			Transform t;
			if (i < GamePool.Instance.vehicles.Count)
				t = GamePool.Instance.vehicles[i].transform;
			else
				t = GamePool.Instance.superWeapons[i - GamePool.Instance.vehicles.Count].transform;
			
			if( t == transform )
				continue;
			
			Vector3 dir = new Vector3( t.position.x - turret.position.x, 0, t.position.z - turret.position.z );
			float d = dir.sqrMagnitude;
			// Vehicles and infantry keep separate best distances, so each kind only competes with
			// its own.
			if( d < distanceInfantry || d < distance )
			{
				if( ignoreRaycast || RayCastOtherPlayer( t ) )
				{
					NetworkTank vTank = t.GetComponent<NetworkTank>();
					if (vTank)
					{
						if (d < distance)
						{
							if (NetworkManager.tutorial ||
							    (!vTank.dead &&
							     !NetworkRoomManager.Instance.SameTeam(vTank.MyId(), networkTank.MyId())))
							{
								distance = d;
								vehicle = t;
							}
						}
					}
					else if( d < distanceInfantry )
					{
						distanceInfantry = d;
						target = t;
					}
				}
			}
		}
		
		if (SquadController.Instance && SquadController.Instance.gameObject.activeSelf)
		{
			for (int i = 0; i < SquadController.Instance.unit.Length; i++)
			{
				if(!SquadController.Instance.unit[i].alive)
					continue;
				
				Transform t = SquadController.Instance.unit[i].transform;
				Vector3 dir = new Vector3(t.position.x - turret.position.x, 0, t.position.z - turret.position.z);
				float d = dir.sqrMagnitude;
				if (d < distanceInfantry)
				{
					if (ignoreRaycast || RayCastOtherPlayer(t))
					{
						distanceInfantry = d;
						target = t;
					}
				}
			}
		}
		
		// si hay un vehicle cerca, siempre ataca al vehicle antes que a un soldado
		if( vehicle )
		{
			target = vehicle;
			return true;
		}

		return false;
	}
	
	/// <summary>
	/// Casts a level line at a fixed height, below zero when under a bridge, and succeeds only if
	/// the first collider hit on weaponShootLayers belongs exactly to t's transform, so anything in
	/// between blocks the shot.
	/// </summary>
	public bool RayCastOtherPlayer( Transform t )
	{
		if( t == null || t == transform )
			return false;
		
		RaycastHit hit;
		Vector3 origin = turret.position;
		origin.y = tankController.underBridge ? -0.25f : 0.25f;
		if( Physics.Linecast( origin, new Vector3( t.position.x, origin.y, t.position.z ), out hit, weaponsController.weaponShootLayers.value ) )
		{
			if( hit.collider.transform == t )
			{
				return true;
			}
		}
		
		return false;
	}
	
	protected void AddAngleError( ref float angle )
	{
		// Only human players in auto-target mode get spread; with an error of 5 the angle moves
		// uniformly by up to 5 degrees either way.
		if (MyProfile.autoTarget && !tankController.npc)
		{
			angle += WeaponsData.autoAimDefaultError * Random.Range( -1f, 1f );
		}
	}

	protected void AutoWeaponUpdate(bool ignoreRaycast = false)
	{
		if (lockedTarget)
		{
			// Drops the lock when the target is hidden or beyond the squared auto-target range.
			if (!lockedTarget.gameObject.activeSelf || (lockedTarget.position - turret.position).sqrMagnitude > autoTargetRange) 
			{
				lockedTarget = null;
				lockedTargetTank = null;
			}
		}

		if (lockedTargetTank && lockedTargetTank.dead)
		{
			if (lockedTargetTank.transform == lockedTarget)
				lockedTarget = null;
			lockedTargetTank = null;
		}
		
		// While the fire button is held with a lock in place, the lock is kept rather than
		// rescanned. lockedTarget is overwritten by the out parameter even on a false return, and
		// lockedTargetTank is updated only on true.
		if( autoTargetTimer > 0.5f && (!AutoTargetButton.fire || lockedTarget == null) )
		{
			if (AutoTarget(out lockedTarget, ignoreRaycast) && lockedTarget != null)
				lockedTargetTank = lockedTarget.GetComponent<NetworkTank>();
			autoTargetTimer = 0;
		}
		autoTargetTimer += Time.deltaTime;
	}

	void WeaponUpdate()
	{
		// Touch stick and gamepad axes are summed so either input steers.
		float xAxis = TouchJoystick.rightAxis.x + Input.GetAxis("Horizontal2");
		float yAxis = TouchJoystick.rightAxis.y + Input.GetAxis("Vertical2");
		
		aiming = false;
		if (xAxis != 0 || yAxis != 0)
		{
			TurretMovement(xAxis, yAxis);
			aiming = true;
		}
	}

	void TurretMovement(float xAxis, float yAxis)
	{
		// Stick x maps to world right and y to world forward, so input (1, 0) gives a yaw of 90
		// degrees.
		float ang = Quaternion.LookRotation(xAxis * Vector3.right + yAxis * Vector3.forward ).eulerAngles.y;
		
		turret.rotation = Quaternion.Lerp(turret.rotation, Quaternion.Euler( 0, ang, 0 ), Time.deltaTime * lerpSpeed );
		ang = turret.rotation.eulerAngles.y;
	}
	
	private void AutoTurretMovement()
	{
		if (lockedTarget)
		{
			Vector3 dir = lockedTarget.position - turret.position;
			dir.y = 0;
			
			turret.rotation = Quaternion.Lerp(turret.rotation, Quaternion.LookRotation(dir.normalized), Time.deltaTime * WeaponsData.autoAimTurretSpeed);
		}
		else
		{
			// With no target, the turret eases back to its rest orientation relative to the hull
			// at half the aim speed.
			turret.localRotation = Quaternion.Lerp(turret.localRotation, Quaternion.identity, Time.deltaTime * (float)WeaponsData.autoAimTurretSpeed * 0.5f);
		}
	}
}
