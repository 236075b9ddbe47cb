/*
 * Shows a muzzle flash briefly: CannonShoot reactivates the object, restarting a visible flash,
 * and a coroutine hides it after time seconds.
 */
using System.Collections;
using UnityEngine;

public class MuzzleFireScript : MonoBehaviour
{
	[Header("MuzzleFire Script")]
	[SerializeField]
	float time = 0.05f;

	void Awake()
	{
		gameObject.SetActive(false);
	}

	public void CannonShoot()
	{
		if (gameObject.activeSelf)
			gameObject.SetActive(false);
		gameObject.SetActive(true);
		StopAllCoroutines();
		StartCoroutine(Shoot());
	}

	IEnumerator Shoot()
	{
		yield return new WaitForSeconds(time);
		gameObject.SetActive(false);
	}
}
