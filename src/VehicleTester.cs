/*
 * Debug panel that shows one vehicle at a time: each child Image is labeled with the vehicle at
 * its index and turns green while that vehicle is active, grey otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class VehicleTester : MonoBehaviour
{
	public GameObject[] vehicles;

	private Image[] buttons;

	private void Awake()
	{
		// Images pair with vehicles by index, so vehicles needs at least as many entries as there
		// are images.
		this.buttons = base.GetComponentsInChildren<Image>();
		for (int i = 0; i < this.buttons.Length; i++)
		{
			this.buttons[i].GetComponentInChildren<Text>().text = this.vehicles[i].name;
		}
		this.ToggleVehicle(0);
	}

	private void Update()
	{
		for (int i = 0; i < this.buttons.Length; i++)
		{
			this.buttons[i].color = ((!this.vehicles[i].activeInHierarchy) ? Color.grey : Color.green);
		}
	}

	public void ToggleVehicle(int id)
	{
		// Ids at or past the end of vehicles are ignored.
		if (id < this.vehicles.Length)
		{
			for (int i = 0; i < this.vehicles.Length; i++)
			{
				this.vehicles[i].SetActive(false);
			}
			this.vehicles[id].SetActive(true);
			if (DebugButtons.Instance)
			{
				DebugButtons.Instance.SetVehicle();
			}
		}
	}
}
