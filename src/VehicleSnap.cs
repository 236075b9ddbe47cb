/*
 * Keeps a vehicle's visible body resting on its snap points and tilted to the plane through the
 * first three of them. For amphibian vehicles, a periodic downward line cast marks ramp ground.
 * There each point is dropped onto the floor and the body height eases to their average. Elsewhere
 * the points wobble by Perlin noise, a sine bob or a short dip after an impact. ChangeNoise eases
 * the noise amplitude toward a new value, and AddImpactNoise starts a dip that fades over
 * noiseImpactDuration. Nothing moves while the vehicle is dead or its body renderer is not
 * visible.
 */
using UnityEngine;

public class VehicleSnap : MonoBehaviour
{
	[Header("Vehicle Snap")]
	[SerializeField] private Transform[] snapPoint;
	[SerializeField] private float maxYDifference = 0.2f;
	[SerializeField] private float noise = 0.05f;
	[SerializeField] private float rotationAmount = 0.06f;
	
	private int arrayLength;
	/// <summary>
	/// The impact ratio falls linearly from 1 to 0 over these 0.4 s.
	/// </summary>
	private float noiseImpactDuration = 0.4f;
	private float noiseImpactMax = 0.15f;
	private RaycastHit hit;
	private InGameVehicleData ig;
	private Vector3[] originPosition;
	private TankController tankController;
	private NetworkTank networkTank;
	private VehicleType lastType;
	private Transform sp;
	private Vector3 start, end, vv, v, dir;
	private float noiseImpact;
	private float noiseImpactTimer;
	private bool changinNoise;
	private float[] impactPerPoint;
	private float rayCastTimer;
	/// <summary>
	/// Set in Awake and only changed for amphibian vehicles, so other vehicles never snap to the
	/// floor.
	/// </summary>
	private bool onRampl;
	
	[HideInInspector] public float targetNoise;
	
	private Transform _transform;
	
	void Awake()
	{
		_transform = transform;
		arrayLength = snapPoint.Length;
		ig = GetComponentInChildren<InGameVehicleData>();
		tankController = GetComponent<TankController>();
		networkTank = GetComponent<NetworkTank>();
		
		originPosition = new Vector3[arrayLength];
		impactPerPoint = new float[arrayLength];
		for(int i = 0; i < arrayLength; i++)
		{
			originPosition[i] = snapPoint[i].localPosition;
		}
		
		lastType = tankController.vehicleType;
		onRampl = false;
	}
	
	void Update()
	{
		if ( networkTank.dead ) return;

		if( !ig ) ig = GetComponentInChildren<InGameVehicleData>();
		if( !ig.vehicleDetail.renderer.isVisible )
		{
			return;
		}

		float delta = Time.deltaTime;
		if( changinNoise )
		{
			// Eases toward targetNoise at a rate of delta*5, then snaps exactly once within 0.01.
			noise = Mathf.Lerp(noise, targetNoise, delta*5f );
			float dif = noise-targetNoise;
			if( dif < 0.01f && dif > -0.01f )
			{
				changinNoise = false;
				noise = targetNoise;
			}
		}
		
		if( tankController.amphibian )
		{
			// Casts every 0.3 s from world y 0.2 down to -0.7 against layer 25.
			if( rayCastTimer > 0.3f )
			{
				rayCastTimer = 0f;

				start = _transform.position;
				start.y = 0.2f;
				end = start;
				end.y = -0.7f;

				onRampl = Physics.Linecast( start, end, out hit, (1<<25) );
			}
			
			rayCastTimer += delta;
		}

		if( onRampl )
		{
			float maxHeight = -10f;
			
			for(int i = 0;i<arrayLength;i++)
			{			
				sp = snapPoint[i];

				// An inactive point ends the whole Update for this frame, skipping the tilt and
				// the impact timer decay.
				if( sp.gameObject.activeSelf )
				{
					start = sp.position;
					start.y = 0.2f;
					end = start;
					end.y = -0.7f;
					if( Physics.Linecast( start, end, out hit, GameParams.Instance.floor.value ) )
					{
						sp.position = hit.point;
					}
					
					if( sp.position.y > maxHeight )
					{
						maxHeight = sp.position.y;
					}
					
					snapPoint[i] = sp;
				}
				else return;
			}
			
			for(int i = 0;i<arrayLength;i++)
			{
				vv = snapPoint[i].position;

				// Heights are kept in [-0.6, 0]. Points more than maxYDifference below the highest
				// are raised: with the highest at -0.1 and 0.2, anything below -0.3 becomes -0.3.
				if (vv.y < -0.6f || vv.y > 0)
				{
					vv.y = Mathf.Clamp( vv.y, -0.6f, 0f);
					snapPoint[i].position = vv;
				}

				if( vv.y < maxHeight-maxYDifference )
				{
					vv.y = Mathf.Clamp( vv.y, -0.6f, 0f);
					vv.y = maxHeight-maxYDifference;
					snapPoint[i].position = vv;
				}
			}

			v = ig.transform.position;
			// Averages the first three points, scaled by 0.333, so at least three snap points are
			// needed.
			v.y = (snapPoint[0].transform.position.y + snapPoint[1].transform.position.y + snapPoint[2].transform.position.y)*0.333f;

			// A change of vehicle type places the body at once instead of easing it there.
			if( lastType==tankController.vehicleType )
			{
				ig.transform.position = Vector3.Lerp( ig.transform.position, v, delta*10f );
			}
			else
			{
				lastType = tankController.vehicleType;
				ig.transform.position = v;
			}
		}
		else
		{
			if( lastType != tankController.vehicleType )
			{
				lastType = tankController.vehicleType;
			}
						
			if( tankController.vehicleType == VehicleType.sky )
			{
				// Sky bob of 0.025*(0.5 - cos 5t), ranging from -0.0125 to 0.0375.
				ig.transform.localPosition = Vector3.up * ((0.5f - Mathf.Cos(Time.time*5))*0.025f);
			}
			else
			{
				ig.transform.localPosition = Vector3.Lerp( ig.transform.localPosition, (tankController.vehicleType == VehicleType.water?Vector3.up*ig.inWaterHeight:Vector3.zero), delta*10f );
			}
			
			float ratio = 0f;
			if( noiseImpactTimer > 0 )
			{
				ratio = noiseImpactTimer/noiseImpactDuration;
			}

			noiseImpact = Mathf.Lerp( 0f, noiseImpactMax, ratio );
			
			for(int i = 0;i<arrayLength;i++)
			{
				noiseImpact = Mathf.Lerp(0f, impactPerPoint[i], ratio );

				// A positive dip overrides the other motion for that point.
				if( noiseImpact > 0 )
				{
					snapPoint[i].localPosition = originPosition[i] - (Vector3.up*noiseImpact);
				}
				else if ( tankController.vehicleType == VehicleType.ground )
				{
					// Perlin is sampled at the point's world x,z, so the offset lies in [-noise,
					// noise].
					snapPoint[i].localPosition = originPosition[i] + Vector3.up * ((1f - (Mathf.PerlinNoise( snapPoint[i].position.x, snapPoint[i].position.z )*2f))*noise);
				}
				else
				{
					// Each point bobs at its own frequency, i+1, which rocks the plane.
					snapPoint[i].localPosition = originPosition[i] + Vector3.up * (0.5f - Mathf.Sin(Time.time*(i+1)))*rotationAmount;
				}
			}
		}
		
		if ( tankController.vehicleType == VehicleType.sky && noiseImpact == 0f ) 
		{		
			// In the air the tilt leans toward a blend of the ground normal, up scaled by speed,
			// and the velocity.
			ig.transform.up = Vector3.Slerp( ig.transform.up, (GetNormal()+Vector3.up*((float)tankController.tankSpeed*2f)+tankController.playerVelocity).normalized, delta*5f );
		}
		else ig.transform.up = GetNormal();
		
		// Composes the vehicle's rotation onto the tilt so the body keeps its heading.
		ig.transform.rotation *= _transform.rotation;
		
		noiseImpactTimer -= delta;
		if( noiseImpactTimer < 0f ) noiseImpactTimer = 0f;
	}
	
	public Vector3 GetNormal()
	{
		// Point order sets the facing. Points (0,0,0), (0,0,1) and (1,0,0) give (0,1,0).
		dir = Vector3.Cross( snapPoint[1].position-snapPoint[0].position, snapPoint[2].position-snapPoint[0].position ).normalized;
		return dir;
	}
	
	public void ChangeNoise( float n )
	{
		changinNoise = true;
		targetNoise = n;
	}
	
	/// <summary>
	/// Each point dips by its horizontal distance from the hit. At distance 2 with force 1 that is
	/// 0.3.
	/// </summary>
	public void AddImpactNoise( Vector3 dir, WeaponType type )
	{
		// Restarts the full dip. dir is an offset from the vehicle's position, and heights are
		// ignored.
		noiseImpactTimer = noiseImpactDuration;

		Vector3 v = _transform.position + dir;
		v.y = 0f;

		for(int i = 0;i<arrayLength;i++)
		{
			Vector3 sp = snapPoint[i].position;
			sp.y = 0f;
			float mag = (v-sp).magnitude;
			impactPerPoint[i] = mag * noiseImpactMax * WeaponsData.Instance.GetForce(type);
		}
	}
}
