/*
 * Serializable tuning for one weapon type: damage, burst, delay and wait, each timing value with
 * its own curve, speed limits, error range, auto-aim, lifetime and sound.
 */
using UnityEngine;

[System.Serializable]
public class WeaponSettings
{
	public WeaponType type;

	public float damage;

	public int burst;

	public float delay;

	public float wait;

	public AnimationCurve burstCurve;

	public AnimationCurve delayCurve;

	public AnimationCurve waitCurve;

	public float speed;

	public float minSpeed;

	public float maxSpeed;

	public float speedError;

	public float acceleration;

	public float minError;

	public float maxError;

	public float errorTime;

	public float autoAimDistance;

	public float autoAimRange;

	public bool shootOnRelease;

	public float lifeTime;

	public SoundName sound;

	/// <summary>
	/// damagePenalty starts at 1; the other fields start at zero, false or null.
	/// </summary>
	public float damagePenalty = 1f;
}
