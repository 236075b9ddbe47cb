/*
 * On first contact with a water-tagged object, disables this collider and plays a pooled splash at
 * the contact point when the pool exists.
 */
using UnityEngine;

public class PropOverWaterCheck : MonoBehaviour {


	private void OnCollisionEnter (Collision coll) {
		if (coll.gameObject.CompareTag ("water")) {
			GetComponent<Collider> ().enabled = false;
			if (ObjectPooler.waterSplash) {
				GameObject splash = ObjectPooler.waterSplash.GetPooledObject ();
				splash.transform.position = coll.contacts [0].point;
				splash.SetActive (true);
			}
		}
	}




}
