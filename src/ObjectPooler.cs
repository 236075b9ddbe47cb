using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One pool per scene object: copies of its prefab, made inactive in advance and handed out
/// inactive for the caller to place and switch on. A copy is free again once it switches itself
/// off. Each pool is reached through the static field its poolName names.
/// </summary>
public class ObjectPooler : MonoBehaviour {

	public static ObjectPooler bullets, lightBullets, missiles, lightMissiles, homingMissile, grenade, spreadGunBullet, shieldHit, megaExplosion, waterSplash;

	[Header("Object Pooler")]
	[SerializeField] private string poolName;
	[SerializeField] private GameObject pooledObject;
	[SerializeField] private int pooledAmount = 10;

	List<GameObject> pooledObjects;

	void Awake(){
		switch(poolName){
			case "bullets": bullets = this; break;
			case "lightBullets": lightBullets = this; break;
			case "missiles": missiles = this; break;
			case "lightMissiles": lightMissiles = this; break;
			case "homingMissile": homingMissile = this; break;
			case "grenade": grenade = this; break;
			case "spreadGunBullet": spreadGunBullet = this; break;
			case "shieldHit": shieldHit = this; break;
			case "megaExplosion": megaExplosion = this; break;
			case "waterSplash": waterSplash = this; break;
		}
		pooledObjects = new List<GameObject>(pooledAmount);
		for(int i = 0; i < pooledAmount; i++)
			pooledObjects.Add(NewObject());
	}

	GameObject NewObject(){
		GameObject go = Instantiate(pooledObject, transform);
		go.SetActive(false);
		return go;
	}

	/// <summary>
	/// A free copy (a new one when all are busy), moved under parent when one is given.
	/// </summary>
	public GameObject GetPooledObject(Transform parent = null){
		GameObject go = null;
		for(int i = 0; i < pooledObjects.Count; i++){
			if(pooledObjects[i] && !pooledObjects[i].activeSelf){
				go = pooledObjects[i];
				break;
			}
		}
		if(go == null){
			go = NewObject();
			pooledObjects.Add(go);
		}
		if(parent)
			go.transform.SetParent(parent, false);
		return go;
	}
}
