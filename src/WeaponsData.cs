/*
 * Persistent singleton holding weapon settings read from TitleData, plus static auto-aim tuning
 * values. Awake keeps the first instance and destroys any duplicate, and also destroys itself when
 * title data isn't loaded yet. GetSetting builds a per-vehicle copy of a weapon's settings from
 * its base entry and the vehicle's stats.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

public class WeaponsData : MonoBehaviour 
{
	#region Singleton

	public static WeaponsData Instance;

	public static ObscuredFloat autoAimRange;
	public static ObscuredFloat autoAimDefaultError;
	public static ObscuredFloat autoAimMachineError;
	public static ObscuredFloat autoAimMissileError;
	public static ObscuredFloat autoAimTurretSpeed;
	
	void Awake()
	{
		if( Instance == null )
			Instance = this;
		else
		{
			DestroyImmediate( gameObject );
			return;
		}

		if( TitleData.loaded )
			settings = TitleData.GetWeaponSettings();
		else
		{
			DestroyImmediate( gameObject );
			return;
		}

		DontDestroyOnLoad( gameObject );
	}

	#endregion

    /// <summary>
    /// Returns the base damage of the first matching entry, unscaled by stats, or 0 when the type
    /// is absent.
    /// </summary>
    public float GetForce(WeaponType type)
    {
	    for( int i = 0; i < settings.Length; i++ )
		    if( settings[ i ].type == type )
			    return settings[ i ].damage;

	    return 0f;
    }

	[SerializeField] WeaponSettings[] settings;

	/// <summary>
	/// Fire speed is normalised by the maximum stat before evaluating the curves; fireSpeed 50
	/// against a maximum of 100 reads each curve at 0.5. Burst is truncated, so 2.9 becomes 2. An
	/// absent type leaves the default WeaponSettings as the base.
	/// </summary>
	public WeaponSettings GetSetting(WeaponType weaponType, UIStats stat = default(UIStats))
	{
		var s = new WeaponSettings();
		
		for (var i = 0; i < settings.Length; i++)
		{
			if (settings[i].type == weaponType)
			{
				s = settings[i];
				break;
			}
		}

		WeaponSettings newSettings = new WeaponSettings
		{
			type = s.type,
			damage = s.damage * stat.attack,
			
			burst = (int)s.burstCurve.Evaluate(stat.fireSpeed / TitleData.MaxStatValues.fireSpeed),
			delay = s.delayCurve.Evaluate(stat.fireSpeed / TitleData.MaxStatValues.fireSpeed),
			wait = s.waitCurve.Evaluate(stat.fireSpeed / TitleData.MaxStatValues.fireSpeed),

			speed = s.speed,
			minSpeed = s.minSpeed,
			maxSpeed = s.maxSpeed,
			speedError = s.speedError,
			acceleration = s.acceleration,
			
			minError = s.minError,
			maxError = s.maxError,
			errorTime = s.errorTime,
			autoAimDistance = s.autoAimDistance,
			autoAimRange = s.autoAimRange,
			shootOnRelease = s.shootOnRelease,
			lifeTime = s.lifeTime,
			sound = s.sound,
			damagePenalty = s.damagePenalty
		};
		// The spread gun keeps its base damage, ignoring the attack stat.
		if( weaponType == WeaponType.spreadGun )
			newSettings.damage = s.damage;

		return newSettings;
	}
}
