/*
 * Runs a recurring area debuff that every client plays out in step. After a random delay the
 * owning client picks a spot inside localSpawnRadius and a length from durationTime and broadcasts
 * both. Each client then moves the zone there, shows the marker, and after markerDuration starts
 * ticking AffectLoop every half second. The loop swaps the marker for land or water effects,
 * debuffs living tanks in range, and at the end hides the effects and schedules the next
 * activation.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections.Generic;
using System.Collections;

public class DebuffZone : Photon.MonoBehaviour {


	[Header("Debuff Zone")]
	[SerializeField]
	private DebuffType type;
	[SerializeField]
	private ObscuredFloat affectDuration = 10;
	[SerializeField]
	private ObscuredInt debuffPercent = 50;
	[SerializeField]
	private float delayBetweenVFXAndDebuff;
	[SerializeField]
	private float affectRadius;
	[SerializeField]
	private float markerDuration = 5;
	[SerializeField]
	private Vector2 durationTime = new Vector2 (10, 20);
	[SerializeField]
	private Vector2 delayTime = new Vector2 (10, 20);
	[SerializeField]
	private float localSpawnRadius;
	[SerializeField]
	private GameObject marker;
	[SerializeField]
	private GameObject effect;
	[SerializeField]
	private GameObject waterEffect;

	private float maxDuration;
	private float currentDuration;
	private float affectStartTime;

	/// <summary>
	/// Ids of tanks already hit in the current activation, so each tank is debuffed at most once
	/// per activation; cleared when a new one starts.
	/// </summary>
	private List<int> affectedPlayers = new List<int> ();

	private void Awake() {
		marker.SetActive (false);
		effect.SetActive (false);
		waterEffect.SetActive (false);
	}

	private IEnumerator Start () {
		while (!NetworkRoomManager.Instance) {
			yield return null;
		}
		// This runs on every client, but MasterActivator sends the RPC only from the owner.
		Invoke ("MasterActivator", Random.Range (delayTime.x, delayTime.y));
	}

	private void MasterActivator () {
		if (photonView.isMine) {
			Vector2 randomPos = Random.insideUnitCircle * localSpawnRadius;
			photonView.RPC ("DebuffActivate", PhotonTargets.AllViaServer, randomPos, Random.Range(durationTime.x, durationTime.y));
		}
	}

	private void AffectLoop () {

		//Turn off marker, affect after the configured delay
		if (marker.activeSelf) {
			marker.SetActive (false);
			affectStartTime = delayBetweenVFXAndDebuff + Time.time;
		}

		//Turn on VFXs
		if (!effect.activeSelf && !waterEffect.activeSelf) {
			if (Utils.OnWater (transform.position, 2)) {
				waterEffect.SetActive (true);
			} else {
				effect.SetActive (true);
			}
		}

		//Affect
		if (delayBetweenVFXAndDebuff > 0 && affectStartTime > Time.time) {
			return;
		}

		for (int i = 0; i < GamePool.Instance.networkTank.Count; i++) {
			var tank = GamePool.Instance.networkTank [i];
				Vector3 dist = tank.transform.position - transform.position;
				dist.y = 0;
			// Uses horizontal distance only, compared squared against the radius.
			if (!tank.dead && !affectedPlayers.Contains(tank.MyId())
			    && dist.sqrMagnitude < affectRadius * affectRadius)
				{
					affectedPlayers.Add (tank.MyId ());
					switch (type) {
						case DebuffType.fireSpeed:
							// A debuffPercent of 50 becomes a factor of 0.5.
							tank.tankController.EMPAffect (debuffPercent / 100f, affectDuration);
							break;
						case DebuffType.movement:
							tank.tankController.SpeedBoostPicked (debuffPercent / 100f, affectDuration, true);
							break;
					}
				}
		}

		// Matches the 0.5 s repeat interval, so a 15 s duration ends on the 30th tick.
		currentDuration += 0.5f;

		if (currentDuration >= maxDuration) {
			CancelInvoke ("AffectLoop");
			effect.SetActive (false);
			waterEffect.SetActive (false);
			Invoke ("MasterActivator", Random.Range (delayTime.x, delayTime.y));
		}

	}

	[PunRPC]
	private void DebuffActivate (Vector2 position, float duration) {
		currentDuration = 0;
		// The Vector2 is an XZ offset: (3, 4) becomes local position (3, 0, 4).
		Vector3 relativePosition = position;
		relativePosition.z = relativePosition.y;
		relativePosition.y = 0;
		transform.localPosition = relativePosition;
		marker.SetActive (true);
		affectedPlayers.Clear ();
		InvokeRepeating ("AffectLoop", markerDuration, 0.5f);
		maxDuration = duration;
	}
}
