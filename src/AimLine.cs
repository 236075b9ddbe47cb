/*
 * Draws a 20-unit aim line forward from the machine gun, shown only on the locally owned vehicle.
 */
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class AimLine : MonoBehaviour
{
	[Header("Aim Line")]
	[SerializeField] private Transform machineGun;

	private LineRenderer line;

	void Awake()
	{
		line = GetComponent<LineRenderer>();
	}
	
	void Start()
	{
		bool mine = transform.parent.gameObject.GetPhotonView().isMine;
		
		if( !mine )
		{
			line.enabled = false;
			// Disabling the component also stops Update, so the line is never moved for others'
			// vehicles.
			enabled = false;
		}
	}

	void Update()
	{
		line.SetPosition(0, machineGun.position);
		line.SetPosition(1, machineGun.position+transform.forward*20f);
	}
}
