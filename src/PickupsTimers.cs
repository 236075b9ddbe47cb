/*
 * Creates one Image per spawn point in Awake, placed at the point and laid flat by a 90° X
 * rotation, and each frame fills it with that point's TimerPercent. The whole timer display is
 * hidden in the tutorial.
 */
using UnityEngine;
using UnityEngine.UI;

public class PickupsTimers : MonoBehaviour {
	#region fields
	[Header("Pickups Timers")]
	[SerializeField]
	private GameObject prefab;

	private PickupSpawnPoint[] points;
	private Image[] img;
	private int arrayLenght;
	#endregion
	#region enegine callbacks
	private void Awake() {
		points = FindObjectsOfType<PickupSpawnPoint>();
		arrayLenght = points.Length;
		img = new Image[arrayLenght];

		for (int i = 0; i < arrayLenght; i++) {
			GameObject o = Instantiate(prefab, points[i].transform.position, Quaternion.Euler(90, 0, 0));
			o.transform.SetParent(transform,true);
			Image image = o.GetComponent<Image>();
			image.fillAmount = 0;
			img[i] = image;
		}

		if (NetworkManager.tutorial) {
			gameObject.SetActive(false);
		}

	}

	private void Update() {
		for(int i = 0; i < arrayLenght; i++) {
			img[i].fillAmount = points[i].TimerPercent();
		}
	}
	#endregion
}
