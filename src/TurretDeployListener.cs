using UnityEngine;

/// <summary>
/// Tells when the deploy animation of the object it sits on has played: deployed turns true
/// deployTime seconds after the object is shown.
/// </summary>
public class TurretDeployListener : MonoBehaviour
{
	[SerializeField]
	private float deployTime = 1.5f;

	[HideInInspector]
	public bool deployed;

	private void OnEnable ()
	{
		deployed = false;
		Invoke ("Deployed", deployTime);
	}

	private void Deployed ()
	{
		deployed = true;
	}
}
