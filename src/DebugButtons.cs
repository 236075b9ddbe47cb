using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The debug panel of the vehicle tester: it names the vehicle that the tester shows.
/// </summary>
public class DebugButtons : MonoBehaviour
{
	public static DebugButtons Instance;

	[SerializeField]
	private GameObject[] vehicles;
	[SerializeField]
	private Text vehicleName;

	private void Awake()
	{
		Instance = this;
	}

	public void SetVehicle()
	{
		foreach (GameObject vehicle in vehicles)
		{
			if (vehicle.activeSelf)
			{
				vehicleName.text = vehicle.name;
			}
		}
	}
}
