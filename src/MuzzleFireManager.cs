/*
 * Plays pooled muzzle-flash effects: Shoot finds the first configured entry matching weapon type,
 * level and power-up, reuses an inactive instance or creates one, then parents it at the given
 * transform and triggers it. Nothing plays when effects are off in the profile.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class MuzzleStruct
{
	public WeaponType type;
	public CurrentPowerUp powerUp;
	public int level;
	public GameObject pSystem;
	public List<GameObject> pool;
}

public class MuzzleFireManager : MonoBehaviour
{
	[Header("MuzzleFire Manager")]
	[SerializeField]
	MuzzleStruct[] muzzleFire;
	public static MuzzleFireManager Instance;
	bool effects = true;

	void Awake()
	{
		Instance = this;
        effects = MyProfile.Instance ? MyProfile.Instance.Effects : true;
	}

	public void Shoot(WeaponType type, CurrentPowerUp pu, int level, Transform trans)
	{
        if (!effects) return;
		for (int i = 0; i < muzzleFire.Length; i++)
		{
			// Any power-up forces level 0, so power-up flashes are matched by type and power-up
			// only.
			if (pu != CurrentPowerUp.none)
				level = 0;
			if ((muzzleFire[i].type == type) && (muzzleFire[i].level == level) && (muzzleFire[i].powerUp == pu))
			{
				GameObject freeFire = null;
				if (muzzleFire[i].pool == null)
					muzzleFire[i].pool = new List<GameObject>();
				for (int j = 0; j < muzzleFire[i].pool.Count; j++)
				{
					// A destroyed pooled object tests false, so its slot is refilled in place;
					// otherwise the first inactive instance is reused.
					if (muzzleFire[i].pool[j])
					{
						if (!muzzleFire[i].pool[j].activeSelf)
						{
							freeFire = muzzleFire[i].pool[j];
							break;
						}
					}
					else
					{
						freeFire = GameObject.Instantiate(muzzleFire[i].pSystem);
						muzzleFire[i].pool[j] = freeFire;
						break;
					}
				}
				if (freeFire == null)
				{
					freeFire = GameObject.Instantiate(muzzleFire[i].pSystem);
					muzzleFire[i].pool.Add(freeFire);
				}
				freeFire.transform.position = trans.position;
				freeFire.transform.rotation = trans.rotation;
				freeFire.transform.parent = trans;
				freeFire.GetComponent<MuzzleFireScript>().CannonShoot();
				break;
			}
		}
	}
}
