/*
 * Emits particles by hand rather than through the emission module: one per fixed stretch of
 * distance, one per fixed time interval, or both. When the object covers several stretches in one
 * frame, the particles are spread along the line from the last emission point. Setup reruns on
 * each enable, so a reused object does not join its trail to where it was disabled.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class TrailEmitter : MonoBehaviour
{
	[SerializeField] private int rateOverDistance;
	[Header("By Distance")]
	[SerializeField] private bool emitByDistance = true;

	[Header("By Time")]
	[SerializeField] private bool emitByTime;
	[SerializeField] private int rateOverTime;
	
	[Header("Force Rotation")]
	[SerializeField] private bool localRotationToWorld = true;

	private float dist = 0f;
	private float maxDist = 9f;
	private Vector3 lastPos, lastEmitPos;
	private Transform _transform;
	private float delt = 0.1f, deltaByTime = 0.1f;
	private float initialRotation;
	private ParticleSystem.MainModule mainMod;
	private ParticleSystem.MinMaxCurve minMax;
	private float timer;
	
	private ParticleSystem.EmitParams emitParams;
	private ParticleSystem ps;

	private Vector3 p = Vector3.zero;
	private float am;

	void Awake()
	{
		_transform = transform;
		ps = GetComponent<ParticleSystem>();
		var em = ps.emission;
		// Emission is off, so only the Emit calls below produce particles.
		em.enabled = false;
		
		mainMod = ps.main;
		initialRotation = mainMod.startRotationZ.constant;
		
		emitParams = new ParticleSystem.EmitParams();
		emitParams.position = Vector3.zero;
		
		Setup();
	}
	
	void OnEnable()
	{
		Setup();
	}
	
	void Setup()
	{
		// A rate of 0 keeps the default step of 0.1.
		if( rateOverDistance != 0 )
		{
			delt = 1f / rateOverDistance;
		}
		
		if( rateOverTime != 0 )
		{
			deltaByTime = 1f / rateOverTime;
		}

		lastPos = transform.position;
		lastEmitPos = lastPos;
		timer = 0f;
		dist = 0f;
	}
	
	void Update()
	{
		if( emitByDistance )
		{
			Vector3 pos = _transform.position;
			float frameDist = (lastPos-pos).magnitude;
			
			// Moves of maxDist or more in one frame add no distance, and particles start again there.
			if( frameDist < maxDist )
			{
				dist += frameDist;
			}
			else
			{
				lastEmitPos = pos;
			}

			lastPos = pos;
			
			if( dist >= delt )
			{
				// With delt 0.2 and dist 0.9 this gives 4 particles, at 0, 0.25, 0.5 and 0.75 of
				// the way. The leftover 0.1 is dropped when dist resets.
				int ets = Mathf.FloorToInt(dist/delt);
				
				if( ets>1 )
				{
					for(int v = 0; v<ets; v++ )
					{
						am = (float)v/ets;
						
						p.x = lastEmitPos.x + (pos.x-lastEmitPos.x)*am;
						p.y = lastEmitPos.y + (pos.y-lastEmitPos.y)*am;
						p.z = lastEmitPos.z + (pos.z-lastEmitPos.z)*am;
						emitParams.position = p;
						
						ps.Emit(emitParams, 1);
					}
				}
				else
				{
					// Uses the system's own settings rather than emitParams.
					ps.Emit(1);
				}
				
				lastEmitPos = pos;
				dist = 0f;
			}
		}

		if( emitByTime )
		{
			timer += Time.deltaTime;
			if( timer >= deltaByTime )
			{
				// Any time past the interval is discarded, so at most one particle is emitted per
				// frame.
				timer= 0f;
				ps.Emit(1);
			}
		}

		if ( localRotationToWorld )
		{
			// Start rotation follows the yaw: a yaw of 90° gives -90°, about -1.571 rad. This is
			// set after emitting, so it applies to next frame's particles.
			initialRotation = -(180f-_transform.rotation.eulerAngles.y)*Mathf.Deg2Rad;
			minMax = mainMod.startRotationZ;
			minMax.constant = initialRotation;
			mainMod.startRotationZ = minMax;
		}
	}
}
