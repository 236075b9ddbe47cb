using UnityEngine;

/// <summary>
/// The match camera: it eases after the local player's vehicle, or after its killer once it is
/// dead, shakes when the vehicle is destroyed, and can look at something else for a while.
/// </summary>
public class CameraSmoothFollow : MonoBehaviour {

	public static CameraSmoothFollow Instance;

	[HideInInspector] public TankController tankController;
	[HideInInspector] public Transform killer;

	[Header("Camera Smooth Follow")]
	public Camera cam;
	[SerializeField] private Vector3 offset = new Vector3(0f, 14f, -7f);
	[SerializeField] private float followSpeed = 5f;
	[SerializeField] private float shakeTime = 0.5f;
	[SerializeField] private float shakeAmount = 0.2f;

	Transform timedTarget;
	float timedUntil, shakeTimer;

	void Awake(){
		Instance = this;
	}

	void LateUpdate(){
		Transform target = killer;
		if(timedTarget && Time.time < timedUntil)
			target = timedTarget;
		else if(!target && tankController)
			target = tankController.transform;
		if(!target) return;

		Vector3 pos = Vector3.Lerp(transform.position, target.position + offset, Time.deltaTime * followSpeed);
		if(tankController && tankController.shaking){
			tankController.shaking = false;
			shakeTimer = shakeTime;
		}
		if(shakeTimer > 0f){
			shakeTimer -= Time.deltaTime;
			pos += Random.insideUnitSphere * shakeAmount;
		}
		transform.position = pos;
	}

	/// <summary>
	/// Follows t instead of the player for time seconds.
	/// </summary>
	public void SetTargetByTime(Transform t, float time){
		timedTarget = t;
		timedUntil = Time.time + time;
	}
}
