/*
 * Singleton pool of PlayerVFX holding pooledAmount copies of each prefab, where a prefab's index
 * is its PlayerState. StartVFX refreshes the player's active effect of that type, otherwise reuses
 * an idle one, and otherwise instantiates a new one. A time of 0 means the per-type default from
 * GetTime.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerVFXPool : MonoBehaviour {
	[Header("Player VFX Pool")]
	[SerializeField]
	private GameObject[] prefabs;

	[SerializeField]
	private int pooledAmount = 1;

	private List<PlayerVFX> pool;


	public static PlayerVFXPool Instance;

	private void Awake() {
		Instance = this;
	}

	private void Start() {
		pool = new List<PlayerVFX>();
		for(int i = 0; i < pooledAmount; i++) {
			for(int j = 0; j < prefabs.Length; j++) {
				// The -10 timeout caches no particle system, and the missing player hides each
				// entry on its first Update.
				PlayerVFX o = new PlayerVFX(Instantiate(prefabs[j]),null,(PlayerState)j, -10f);
				pool.Add(o);
			}
		}
	}

	private void Update() {
		for(int i = 0; i < pool.Count; i++) {
			pool[i].Update();
		}
	}

	public void StartVFX(NetworkTank player, PlayerState type, float time = 0) {
		for(int i = 0; i < pool.Count; i++) {
			// The Exists check stops an idle entry from being used when this player's active copy
			// sits later in the list; the loop then reaches that copy and resets it.
			if (!pool[i].vfx.activeSelf && pool[i].type == type && !pool.Exists(p => p.vfx.activeSelf && p.type == type && p.linkedPlayer == player)) {
				pool[i].Start(player, time == 0 ? GetTime(type) : time);
				return;
			} else if (pool[i].vfx.activeSelf && pool[i].type == type && pool[i].linkedPlayer == player) {
				pool[i].ResetTime(time == 0 ? GetTime(type) : time);
				return;
			}
		}

		PlayerVFX o = new PlayerVFX(Instantiate(prefabs[(int)type]), player, type, time == 0 ? GetTime(type) : time);
		pool.Add(o);
	}

	public void StopVFX(NetworkTank player, PlayerState type) {
		for(int i = 0; i < pool.Count; i++) {
			if(pool[i].type == type && pool[i].linkedPlayer == player) {
				pool[i].Stop();
			}
		}
	}

	/// <summary>
	/// Casts PlayerState to PickUpList, so the two enums' numeric values must match. Shield uses
	/// the catalog lifetime truncated to int, and any other state returns 0, which selects particle
	/// mode.
	/// </summary>
	private float GetTime(PlayerState sta) {
		switch (sta) {
			case PlayerState.bulletDelayMulti:
			case PlayerState.damageMulti:
			case PlayerState.playerSpeedMulti:
				return PickUps.pickups[(PickUpList)sta].time;
			case PlayerState.shieldMulti:
				return (int)Catalog.Instance.GetTech((int)Tech.shield).lifeTime;
		}
		return 0;
	}
}
