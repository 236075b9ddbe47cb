/*
 * Shows or hides every child object together as one group.
 */
using UnityEngine;

public class EffectManager : MonoBehaviour {

	private Transform[] vfx;

	public static EffectManager Instance;

	private void Awake() {
		Instance = this;
		// Includes inactive children and this object's own transform, so hiding deactivates this
		// object too.
		vfx = GetComponentsInChildren<Transform> (true);
	}

	private void Start() {
		if (MyProfile.Instance && !MyProfile.Instance.Effects) {
			ShowVfx (false);
		} else {
			ShowVfx (true);
		}
	}

	public void ShowVfx (bool val) {
		for (int i=0; i<vfx.Length; i++) {
			vfx [i].gameObject.SetActive (val);
		}
	}
}
