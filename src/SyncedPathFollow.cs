/*
 * Moves an object around a closed loop of points in one of two modes chosen by lookAtSpeed. With
 * -1 it glides from point to point at constant speed, and Sync rebuilds its position from room
 * time, so clients agree without messages. With any other value it steers with inertia and turns
 * to face its velocity, and Sync asks the master client for the current state, which NetworkSync
 * applies.
 */
using UnityEngine;
using System.Collections;

public class SyncedPathFollow : MonoBehaviour {


	[Header("Synced Path Follow")]
	[SerializeField]
	private float movementSpeed=1;
	[SerializeField]
	private float lookAtSpeed=-1;
	[SerializeField]
	public Vector3[] points;

	internal Vector3 vel = Vector3.zero;
	private Quaternion dir = Quaternion.identity;
	private float acc = 10;

	[SerializeField]
	private float iner = 0.02f;

	internal int current;
	private Vector3 target;
	private Transform _transform;

	private void Awake() {
		_transform = transform;
	}

	private IEnumerator Start () {
		target = points [current];
		_transform.position = target;

		// Needs at least two points.
		vel = (points [current + 1] - target).normalized * movementSpeed;

		// Polls every half second for up to 30 seconds until room time is ready.
		float timeOut = Time.time + 30;
		while (Time.time < timeOut && (!NetworkManager.Instance || !NetworkManager.Instance.roomTime || !NetworkManager.Instance.roomTime.isOk)) {
			yield return new WaitForSeconds (0.5f);
		}
		Sync ();
	}
	
	private void Update () {
		if (NetworkManager.matchOver) {
			gameObject.SetActive (false);
			return;
		}
			if (lookAtSpeed != -1) {
				_transform.position = Move (_transform.position, Time.deltaTime, out dir);
				_transform.rotation = Quaternion.Slerp(_transform.rotation, dir, Time.deltaTime * lookAtSpeed);
			} else {
				_transform.position = Move (_transform.position, Time.deltaTime);
			}
	}

	private void OnApplicationPause(bool pause) {
		if (!pause) {
			Sync ();
		}
	}

	private void Sync () {
		if (!NetworkManager.Instance) return;

		if (lookAtSpeed != -1) {
			BarrelScript bs = GetComponent<BarrelScript> ();
			if (bs && !bs.photonView.isMine) bs.photonView.RPC ("SendDataToMe", PhotonNetwork.masterClient, (byte)PhotonNetwork.player.ID);
			return;
		}
		if (!NetworkManager.Instance.roomTime || !NetworkManager.Instance.roomTime.isOk) return;
		float interval = 0.1f;
		float timestamp = NetworkManager.Instance.roomTime.RoomTimestamp / 1000f;
		float currentTime = 0;
		current = 0;
		target = points [current];
		Vector3 currentPos = target;

		// Replays the path from point 0 in 0.1 s steps up to the room time; at 12.34 s that is 124
		// steps.
		while (timestamp > currentTime) {
			currentPos = Move (currentPos, interval);
			currentTime += interval;
		}
		_transform.position = currentPos;
	}

	private Vector3 Move (Vector3 pos, float dt) {
		pos = Vector3.MoveTowards (pos, target, movementSpeed * dt);
		// Reaching a point advances to the next one, wrapping to 0 after the last; the rest of
		// that step's travel is dropped.
		if (pos == target) {
			current++;
			current %= points.Length;
			target = points [current];
		}
		return pos;
	}

	private Vector3 Move (Vector3 pos, float dt, out Quaternion dir) {
		Vector3 p = (target - pos);

		// Switches to the next target once within one unit of it.
		if (p.sqrMagnitude < 1) {
			current++;
			current %= points.Length;
			target = points [current];
			p = (target - pos);
		}
		vel += p.normalized * acc * dt;
		float speed = vel.magnitude;
		if (speed > movementSpeed) {
			vel = movementSpeed * vel.normalized;
			speed = movementSpeed;
		}
		// Bends the direction slightly toward the current facing while keeping the speed; with
		// iner 0.02 the facing adds 2 percent of the speed.
		Vector3 wind = _transform.forward * (iner * speed) + vel;
		vel = wind.normalized * speed;
		// Keeps the current rotation when nearly stopped, so no look rotation is built from a
		// near-zero vector.
		if (vel.sqrMagnitude > 0.1f)
			dir = Quaternion.LookRotation (vel.normalized);
		else
			dir = _transform.rotation;
		pos += vel * dt;
		return pos;
	}

	internal void NetworkSync (byte current, Vector3 pos, Vector3 vel, float ang, float dt) {
		if (current >= points.Length) {
			return;
		}
		this.current = current;
		this.vel = vel;
		target = points [current];
		transform.rotation = Quaternion.Euler (0, ang, 0);
		// A positive dt extrapolates one step ahead from the received position.
		if (dt > 0) {
			transform.position = Move (pos, dt, out dir);
		} else {
			transform.position = pos;
		}
	}
}
