/*
 * Launches volleys of bombs from this object that arc down onto vehicles or random points, land,
 * damage what is near, and then clear away. A countdown runs while no bomb is flying or visible.
 * When it expires, the owning client picks landing spots and broadcasts them. Every client then
 * launches the bombs, simulates their flight under gravity and plays the landing effects, while
 * only the owner sends damage.
 */
using UnityEngine;
using System.Collections.Generic;

public class VolcanoBombs : Photon.MonoBehaviour {


	[Header("Volcano Bombs")]
	[SerializeField]
	private float explosionRadius;
	[SerializeField]
	private short explosionDamage;
	[SerializeField]
	private int spawnMinAmount;
	[SerializeField]
	private float gravity = -4;
	[SerializeField]
	private Vector2 timeDelay = new Vector2 (10, 20);
	[SerializeField]
	private Bomb[] bombs;


	private float timer;

	private void Awake() {
		// Negated once here, so every damage RPC carries the opposite sign of the inspector value.
		explosionDamage *= -1;
		for (int i = 0; i < bombs.Length; i++) {
			bombs [i].bomb.gameObject.SetActive (false);
			bombs [i].marker.SetActive (false);
			bombs [i].exploded = true;
		}
		if (!MyProfile.Instance) {
			gameObject.SetActive (false);
		}
	}

	private void Update () {
		bool needGen = true;
		for (int i = 0; i < bombs.Length; i++) {
			if (!bombs [i].exploded) {
				needGen = false;
				bombs [i].velocity += Vector3.up * gravity * Time.deltaTime;
				bombs [i].bomb.position += bombs [i].velocity * Time.deltaTime;

				// Ground level is y = 0; below it the bomb lands, shows its water effect (child 2)
				// or land effect (child 1) and deals damage.
				if (bombs [i].bomb.position.y < 0) {
					bombs [i].marker.SetActive (false);
					bombs [i].exploded = true;
					bombs [i].explotionTime = Time.time;
					if (Utils.OnWater (bombs [i].bomb.position, 2f)) {
						bombs [i].bomb.GetChild (2).gameObject.SetActive (true);
					} else {
						bombs [i].bomb.GetChild (1).gameObject.SetActive (true);
					}
					AddDamage (bombs [i].bomb.position);
				}
			} else {
				if (bombs [i].bomb.gameObject.activeSelf) {
					// After landing, child 0 hides at 2 s and the whole bomb at 8 s, which lets
					// the next countdown start.
					if (bombs [i].explotionTime + 8 < Time.time) {
						bombs [i].bomb.gameObject.SetActive (false);
					} else if (bombs [i].explotionTime + 2 < Time.time) {
						if (bombs [i].bomb.GetChild (0).gameObject.activeSelf) {
							bombs [i].bomb.GetChild (0).gameObject.SetActive (false);
						}
					}
				}
			}
			if (bombs [i].bomb.gameObject.activeSelf) {
				needGen = false;
			}
		}

		if (needGen) {
			// The timer starts at 0, so the first volley is requested on the first frame.
			timer -= Time.deltaTime;
			if (timer <= 0) {
				timer = Random.Range (timeDelay.x, timeDelay.y);
				Explode ();
			}
		}

	}

	private void Explode () {
		if (photonView.isMine) {
			List<int> tanksUsed = new List<int> ();

			// The int overload excludes bombs.Length, so at most one fewer bomb than there are
			// slots is launched.
			int amount = Random.Range (spawnMinAmount, bombs.Length);

			Vector2[] samples = new Vector2[amount];
			for (int i = 0; i < samples.Length; i++) {
				Vector3 spawn;
				// While there are fewer vehicles than the remaining amount, random sky points fill
				// in; with 5 bombs and 3 vehicles the first two spots are points and the last
				// three are the three distinct vehicles.
				if (GamePool.Instance.vehicles.Count < amount) {
					spawn = GamePool.Instance.RandomDistantPoint (VehicleType.sky, true);
					amount--;
				} else {
					int tank = Random.Range (0, GamePool.Instance.vehicles.Count);
					while (tanksUsed.Contains (tank)) {
						tank = Random.Range (0, GamePool.Instance.vehicles.Count);
					}
					tanksUsed.Add (tank);

					spawn = GamePool.Instance.vehicles [tank].transform.position;
				}
				// Only X and Z are sent; the receiver rebuilds them with y = 0.
				samples [i].x = spawn.x;
				samples [i].y = spawn.z;
			}

			photonView.RPC ("VolcanoExplode", PhotonTargets.AllViaServer, samples);
		}
	}

	private Vector3 GetVelocityTo (Vector3 pos, out Vector3 finalPos) {
		pos.y = 0;
		float sqrDist = (transform.position - pos).sqrMagnitude;

		Vector3 velocity = new Vector3 ();
		Vector3 tmpDirection = pos - transform.position;
		tmpDirection.y = 0;
		tmpDirection.Normalize ();

		velocity += Vector3.up * 2 + tmpDirection;


		Vector3 tPos = transform.position;
		Vector3 tSpeed = velocity;
		float mod = 1;

		// Steps the flight in 0.2 s intervals; if it lands short of the target distance, the
		// launch multiplier rises by 0.1 and the flight is replayed, so the result is the first
		// multiple that reaches at least that far.
		while (true) {//Simulating gravity force over it
			tSpeed += Vector3.up * gravity * 0.2f;
			tPos += tSpeed * 0.2f;
			if (tPos.y < 0) {//Ground touched
				if ((tPos - transform.position).sqrMagnitude >= sqrDist) {//Far away from start pos
					finalPos = tPos;
					// The marker sits just above the ground at the predicted landing point.
					finalPos.y = 0.1f;
					break;
				} else {
					tPos = transform.position;
					mod += 0.1f;
					tSpeed = (velocity) * mod;
				}
			}
		}

		return velocity * mod;

	}

	private void AddDamage (Vector3 pos) {


		// The sound plays on every client; hit checks and damage RPCs come only from the owner.
		SoundManager.Instance.Play3D (SoundName.generic_explotion, pos);
		if (photonView.isMine) {
			Vector3 dist;
			for (int i = 0; i < GamePool.Instance.vehicles.Count; i++) {
				if (GamePool.Instance.vehicles [i]) {
					dist = pos - GamePool.Instance.vehicles[i].transform.position;
					dist.y = 0;
					if (dist.sqrMagnitude < explosionRadius * explosionRadius) {
						NetworkTank nt = GamePool.Instance.vehicles [i].GetComponent<NetworkTank> ();
						if (!nt.dead) {
							nt.photonView.RPC ("AddDamage", PhotonTargets.All, explosionDamage, Const.EnviromentPhotonId, (byte)120, Utils.ByteAngle(nt.transform.position, transform.position));
						}
					}
				}
			}
			for (int i = 0; i < GamePool.Instance.barrels.Count; i++) {
				if (GamePool.Instance.barrels[i]) {
					dist = pos - GamePool.Instance.barrels[i].transform.position;
					dist.y = 0;
					if (dist.sqrMagnitude < explosionRadius * explosionRadius) {
						GamePool.Instance.barrels[i].GetComponent<BarrelScript>().photonView.RPC("Explode", PhotonTargets.All, explosionDamage, Const.EnviromentPhotonId, false);
					}
				}
			}
			for (int i = 0; i < GamePool.Instance.superWeapons.Count; i++) {
				if (GamePool.Instance.superWeapons[i]) {
					dist = pos - GamePool.Instance.superWeapons[i].transform.position;
					dist.y = 0;
					if (dist.sqrMagnitude < explosionRadius * explosionRadius) {
						// Each super weapon gets the damage RPC that matches its tag; other tags
						// are skipped.
						switch (GamePool.Instance.superWeapons[i].tag) {
							case "monster":
								GamePool.Instance.superWeapons [i].GetPhotonView().RPC ("AddMonsterDamage", PhotonTargets.All, explosionDamage, Const.EnviromentPhotonId, (byte)120);
								break;
							case "defenseturret":
								GamePool.Instance.superWeapons [i].GetPhotonView().RPC ("AddTurretDamage", PhotonTargets.All, explosionDamage, Const.EnviromentPhotonId,(byte)120);
								break;
							case "drone":
								GamePool.Instance.superWeapons [i].GetPhotonView().RPC ("AddDroneDamage", PhotonTargets.All, explosionDamage, Const.EnviromentPhotonId);
								break;
						}
					}
				}
			}
		}





	}

	[PunRPC]
	private void VolcanoExplode (Vector2[] pos) {
		// Every client restarts the countdown here, not only the owner.
		timer = Random.Range (timeDelay.x, timeDelay.y);
		for (int i = 0; i < pos.Length && i < bombs.Length; i++) {
			bombs [i].exploded = false;
			bombs [i].bomb.gameObject.SetActive (true);
			bombs [i].bomb.GetChild (0).gameObject.SetActive (true);
			bombs [i].bomb.GetChild (1).gameObject.SetActive (false);
			bombs [i].bomb.GetChild (2).gameObject.SetActive (false);

			bombs [i].marker.SetActive (true);

			// Each bomb starts at a random point inside a unit sphere around its parent's origin.
			bombs [i].bomb.localPosition = Random.insideUnitSphere;
			Vector3 finalPos;
			Vector3 target = pos [i];
			target.z = target.y;
			target.y = 0;
			bombs [i].velocity = GetVelocityTo (target, out finalPos);

			bombs [i].marker.transform.position = finalPos;
		}
	}




}
