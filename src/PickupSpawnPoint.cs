/*
 * Map location that times and chooses non-currency pickups. Awake replaces the inspector list with
 * every enum value except shield and the four currency types, then marks the point available.
 * SetNewTime starts a countdown to a room time, and Update advances internalClock while the room
 * clock is valid, calling Ready once the start time passes. TimerPercent feeds the timer UI, and
 * GetPickup draws a weighted random type among those the manager allows.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PickupSpawnPoint : MonoBehaviour {
	#region fields
	[Header("Pickup Spawn Point")]
	public Vector2 minMaxTime;
	/// <summary>
	/// Overwritten in Awake, so inspector values are discarded.
	/// </summary>
	public PickUpList[] pickups;
	
	private float totalWaitTime;
	private float internalClock;

	[HideInInspector]
	public bool available;

	private float startSpawnTime;

	/// <summary>
	/// Reused as a scratch buffer by Awake and GetPickup.
	/// </summary>
	private List<PickUpList> chances = new List<PickUpList>(8);
	private System.Random rand = new System.Random();
    #endregion
    #region enegine callbacks
    private void Awake() {
		// In the tutorial, only points under a TutorialManager stay active.
		if (NetworkManager.tutorial && GetComponentInParent<TutorialManager>() == null) {
			gameObject.SetActive(false);
		}

		Array types = Enum.GetValues(typeof(PickUpList));
		for (int i = 0; i < types.Length; i++) {
			switch ((PickUpList)types.GetValue(i)) {
                case PickUpList.shieldMulti:
				case PickUpList.money:
				case PickUpList.diamond:
				case PickUpList.fuel:
				case PickUpList.vip:
					break;
				default:
					chances.Add((PickUpList)types.GetValue(i));
					break;
			}
		}
		pickups = chances.ToArray();
		
		SetAvailable();
	}

	private void Update() {
		if (available || NetworkManager.matchOver) {
			return;
		}

		if (!NetworkRoomManager.Instance) {
			return;
		}

		if (!NetworkManager.Instance.roomTime.isOk) {
			return;
		}

		internalClock += Time.deltaTime;

		if (NetworkManager.Instance.roomTime.RoomTime > startSpawnTime) {
			Ready();
		}
	}
	#endregion
	#region main methods
	/// <summary>
	/// Reports internalClock / totalWaitTime: 3 s into a 12 s wait gives 0.25. Ready sets both to
	/// 1, which shows a full timer, while an available point shows 0.
	/// </summary>
	public float TimerPercent() {
		if (available) {
			return 0;
		}
		float v = 0;
		if (totalWaitTime != 0) {
			v = internalClock / totalWaitTime;
		}
		return v;
	}

	public void SetNewTime(float spawnTime) {
		startSpawnTime = spawnTime;
		// Wait length measured from the current room time, used as the TimerPercent denominator.
		totalWaitTime = spawnTime - NetworkManager.Instance.roomTime.RoomTime;
		available = false;
		internalClock = 0;
		enabled = true;
	}

	public void SetAvailable() {
		internalClock = 0;
		totalWaitTime = 1;
		available = true;
		enabled = false;
	}

	public void Ready() {
		available = false;
		totalWaitTime = 1;
		internalClock = 1;
		enabled = false;
	}

	/// <summary>
	/// With weights 1 and 3, the total is 4 and the cumulative offsets are 0.25 and 1.0; r = 0.3
	/// picks the second type. The draw returns null when the manager allows none.
	/// </summary>
	public PickUpList? GetPickup() {
		float total = 0;

		chances.Clear();
		for(int i = 0; i < pickups.Length; i++) {
			if (PickupsManager.Instance.IsPickUpAvailable(pickups[i])) {
				chances.Add(pickups[i]);
				total += PickUps.pickups[pickups[i]].weight;
			}
		}
		if(chances.Count == 0) {
			return null;
		}

		float r = (float)rand.NextDouble();
		float offset = 0;
		for(int i = 0; i < chances.Count; i++) {
			offset += (PickUps.pickups[chances[i]].weight/total);
			if (r < offset) {
				return chances[i];
			}
		}
		// Reached only if float rounding leaves r at or above the last offset.
		return chances[UnityEngine.Random.Range(0,chances.Count)];
	}

	public float SpawnDelay() {
		return UnityEngine.Random.Range(minMaxTime.x, minMaxTime.y);
	}
    #endregion
}
