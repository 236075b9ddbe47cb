/*
 * Keeps a shield object on its ShieldWeapon's turret and layer each frame, passing every collision
 * or trigger contact to the weapon's OnCollision.
 */
using UnityEngine;

public class ShieldScript : MonoBehaviour
{
	[Header("Shield Script")]
	[HideInInspector]
	public ShieldWeapon weapon;
	[SerializeField]
	GameObject dashEffect;

	Collider[] colls;

	void Awake()
	{
		colls = GetComponentsInChildren<Collider>(true);
	}

	void Update()
	{
		if (gameObject.layer != weapon.gameObject.layer)
			gameObject.layer = weapon.gameObject.layer;
		transform.position = weapon.turret.position;
		transform.rotation = weapon.turret.rotation;
	}

	void OnCollisionEnter(Collision coll)
	{
		weapon.OnCollision(coll.transform);
	}

	void OnTriggerEnter(Collider coll)
	{
		weapon.OnCollision(coll.transform);
	}

	public void Setup()
	{
		if (weapon == null)
			return;
		for (int i = 0; i < colls.Length; i++)
			Physics.IgnoreCollision(colls[i], weapon.GetComponent<BoxCollider>());
		DashEffect(false);
	}

	public void DashEffect(bool en)
	{
		if (dashEffect)
			dashEffect.SetActive(en);
	}
}
