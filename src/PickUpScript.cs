/*
 * Pooled pickup placed by StartPickup, which either waits inactive until the shared room clock
 * reaches an enable time or activates the pickup at once. When activated, it shows the model for
 * its type and snaps its height to water or floor found by a downward raycast. Money, fuel,
 * diamond and vip pickups are magnetic: a half-second coroutine picks a nearby living player, and
 * Update lerps the pickup toward that player or back to its origin. Money and fuel outside the
 * tutorial ask the manager to remove them after destroyTime. Disable frees the claimed spawn point
 * and deactivates the object, and PickUps holds per-type modifier data that Set can replace from
 * JSON.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PickUpScript : MonoBehaviour {
	#region fields
	[Header("PickUp Script")]
	[SerializeField]
	private Vector2[] offsets;
	[SerializeField]
	private float destroyTime = 30f;
	/// <summary>
	/// Passed to PickupsManager.RemovePickup when the destroy timer fires.
	/// </summary>
	public short id;

	public PickUpList type;

	[SerializeField]
	private GameObject powerUp;
	[SerializeField]
	private GameObject money;
	[SerializeField]
	private GameObject diamond;
	[SerializeField]
	private GameObject fuel;
	[SerializeField]
	private GameObject vip;

	/// <summary>
	/// Child order matches enum values: SetItem activates effects.GetChild((int)r) for power-ups.
	/// </summary>
	[SerializeField]
	private Transform effects;

    [SerializeField]
    private GameObject spreadGun;
    [SerializeField]
    private GameObject spreadBomb;
    [SerializeField]
    private GameObject megaExplosion;
    [SerializeField]
    private GameObject turtle;
    [SerializeField]
    private GameObject kaiju;

	[HideInInspector]
	public bool onWater;

	[Header("Magnets!")]
	[SerializeField]
	private float minMagnetDistance = 2f;
	[SerializeField]
	private float maxMangetDistance = 4f;
	[SerializeField]
	private float magnetForce = 5f;
	private bool magnetic = false;
	private NetworkTank magnetTarget;
	/// <summary>
	/// Position after the height snap; it is the search centre, the point the pickup drifts back to
	/// without a target, and the fixed height kept during magnet movement.
	/// </summary>
	private Vector3 originPosition;

	/// <summary>
	/// Room time at which a delayed pickup turns on; EnableInTime polls against it.
	/// </summary>
	[HideInInspector]
	public float enableTime;

	/// <summary>
	/// Renderer of the shown model, set by SetItem before Update can run on an enabled pickup.
	/// </summary>
	private Renderer rend;

	private Transform _transform;
	private RaycastHit hit;
	private PickupSpawnPoint spawnPoint;

	/// <summary>
	/// Stored by a delayed StartPickup and replayed by EnableInTime.
	/// </summary>
	internal PickUpList nextPickup;
	private Vector3 nextPosition;

	#endregion
	#region enegine callbacks
	private void Awake() {
		_transform = transform;
	}

	private void Update() {
		// Offscreen pickups skip magnet movement entirely.
		if (!rend.isVisible) {
			return;
		}
		if (magnetic) {
			Vector3 pos = _transform.position;
			if (magnetTarget != null) {
				// The Lerp fraction is deltaTime * magnetForce, so with force 5 and a 0.02 s frame
				// the pickup covers 10% of the remaining distance each frame.
				pos = Vector3.Lerp(pos, magnetTarget.transform.position, Time.deltaTime * magnetForce);
			} else {
				pos = Vector3.Lerp(pos, originPosition, Time.deltaTime * magnetForce);
			}
			// Restoring y keeps the pull horizontal.
			pos.y = originPosition.y;
			_transform.position = pos;
		}
	}

	private void OnDisable() {
		// Runs on Disable, and also when Activate(false) turns the component off; a delayed pickup
		// therefore loses its reference, and StartPickup looks the point up again when
		// EnableInTime replays it.
		spawnPoint = null;
	}

	private void OnApplicationPause(bool pause) {
		if (!pause) {
			// A pickup still waiting (component off, object active) restarts its wait on resume;
			// StopAllCoroutines first keeps only one EnableInTime running.
			if (enabled == false && gameObject.activeSelf) {
				StopAllCoroutines();
				StartCoroutine(EnableInTime());
			}
		}
	}
	#endregion
	#region main methods
	/// <summary>
	/// Stops every coroutine (destroy timer, player search, waiting), sets collider and component
	/// to en, and hides every child model and effect, leaving SetItem to show the right one.
	/// </summary>
	private void Activate(bool en) {
		if (!gameObject.activeSelf) {
			gameObject.SetActive(true);
		}
		StopAllCoroutines();
		GetComponent<Collider>().enabled = en;
		enabled = en;
		for(int i = 0; i < transform.childCount; i++) {
			transform.GetChild(i).gameObject.SetActive(false);
		}
		for(int i = 0; i < effects.childCount; i++) {
			effects.GetChild(i).gameObject.SetActive(false);
		}
	}

	private IEnumerator DestroyPickup() {
		yield return new WaitForSeconds(destroyTime);
		PickupsManager.Instance.RemovePickup(id, true);
	}

	/// <summary>
	/// Distances are measured from originPosition, not the current position, and compared squared:
	/// a max distance of 4 means a limit of 16.
	/// </summary>
	private IEnumerator SearchingPlayers() {
		while (true) {
			yield return new WaitForSeconds(.5f);
			if (magnetTarget != null) {
				if (magnetTarget.dead) {
					magnetTarget = null;
				} else if ((magnetTarget.transform.position - originPosition).sqrMagnitude > (maxMangetDistance * maxMangetDistance)) {
					magnetTarget = null;
				}
			}
			if (magnetTarget == null) {
				// The result may be null, in which case the search retries on the next half-second
				// tick.
				magnetTarget = GamePool.Instance.ClosestPlayer(originPosition, minMagnetDistance);
			}
		}
	}

	/// <summary>
	/// Diamond, fuel and vip raise static counters in PickupsManager, and money does not; the four
	/// currency types start the player search. Weapon-style types only show their model, and
	/// anything else is treated as a power-up.
	/// </summary>
	private void SetItem(PickUpList r) {
		type = r;
		switch (type) {
			case PickUpList.money:
				StartCoroutine(SearchingPlayers());
				money.SetActive(true);
				rend = money.GetComponentInChildren<Renderer>();
				magnetic = true;
				break;
			case PickUpList.fuel:
				PickupsManager.fuelCount++;
				StartCoroutine(SearchingPlayers());
				fuel.SetActive(true);
				rend = fuel.GetComponentInChildren<Renderer>();
				magnetic = true;
				break;
			case PickUpList.diamond:
				PickupsManager.diamondCount++;
				StartCoroutine(SearchingPlayers());
				diamond.SetActive(true);
				rend = diamond.GetComponentInChildren<Renderer>();
				magnetic = true;
				break;
			case PickUpList.vip:
				PickupsManager.vipCount++;
				StartCoroutine(SearchingPlayers());
				vip.SetActive(true);
				rend = vip.GetComponentInChildren<Renderer>();
				magnetic = true;
				break;
            case PickUpList.spreadGun:
                magnetic = false;
                spreadGun.SetActive(true);
                rend = spreadGun.GetComponentInChildren<Renderer>();
                break;
            case PickUpList.spreadBomb:
                magnetic = false;
                spreadBomb.SetActive(true);
                rend = spreadBomb.GetComponentInChildren<Renderer>();
                break;
            case PickUpList.megaExplosion:
                magnetic = false;
                megaExplosion.SetActive(true);
                rend = megaExplosion.GetComponentInChildren<Renderer>();
                break;
            case PickUpList.turtle:
                magnetic = false;
                turtle.SetActive(true);
                rend = turtle.GetComponentInChildren<Renderer>();
                break;
            case PickUpList.kaiju:
                magnetic = false;
                kaiju.SetActive(true);
                rend = kaiju.GetComponentInChildren<Renderer>();
                break;
			default:
				magnetic = false;
				powerUp.SetActive(true);
				rend = powerUp.GetComponentInChildren<Renderer>();
				// Both child meshes share the texture offset picked by the enum value.
				powerUp.transform.GetChild(0).GetComponent<MeshRenderer>().material.mainTextureOffset = offsets[(int)r];
				powerUp.transform.GetChild(1).GetComponent<MeshRenderer>().material.mainTextureOffset = offsets[(int)r];
				effects.GetChild((int)r).gameObject.SetActive(true);
				break;
		}
	}

	/// <summary>
	/// Once room time reaches enableTime, StartPickup is replayed with eTime 0, which no longer
	/// exceeds room time, so it takes the immediate path.
	/// </summary>
	private IEnumerator EnableInTime() {
		while(enableTime > NetworkManager.Instance.roomTime.RoomTime) {
			yield return null;
		}
		StartPickup(nextPosition, nextPickup, 0);
	}

	public void StartPickup(Vector3 pos, PickUpList t, float eTime) {
		magnetic = false;
		magnetTarget = null;
		_transform.position = pos;

		// Currency pickups use no spawn point; all other types claim the one closest to pos.
		switch (t) {
			case PickUpList.fuel:
			case PickUpList.diamond:
			case PickUpList.vip:
			case PickUpList.money:
				spawnPoint = null;
				break;
			default:
				spawnPoint = PickupsManager.Instance.GetClosestSpawnPoint(pos);
				break;
		}

		// When the enable time is still in the future, the pickup stores its arguments and starts
		// the spawn point's countdown. It then hides and waits without running SetItem.
		if (eTime > NetworkManager.Instance.roomTime.RoomTime) {
			nextPickup = t;
			nextPosition = pos;
			if (spawnPoint) {
				spawnPoint.SetNewTime(eTime);
			}
			enableTime = eTime;
			Activate(false);
			StartCoroutine(EnableInTime());
			return;
		}

		// Marks the point ready so its timer shows full.
		if (spawnPoint != null) {
			spawnPoint.Ready();
		}

		Activate(true);
		SetItem(t);

		// The ray starts 1 unit above pos and hits only layer 17 (mask 1 << 17). Water gives y
		// -0.3 and floor gives 0.26; any other tag, or no hit, leaves y and onWater unchanged.
		if (Physics.Raycast(pos + Vector3.up * 1, Vector3.down, out hit, Mathf.Infinity, 1 << 17)) {
			if (hit.transform.CompareTag("water")) {
				pos.y = -.3f;
				onWater = true;
			} else if (hit.transform.CompareTag("floor")) {
				pos.y = .26f;
				onWater = false;
			}
		}
		originPosition = pos;
		_transform.position = pos;
		// Only money and fuel expire, and never in the tutorial.
		if (type == PickUpList.money || type == PickUpList.fuel) {
			if (!NetworkManager.tutorial) {
				StartCoroutine(DestroyPickup());
			}
		}
	}

	public void Disable() {
		magnetic = false;
		magnetTarget = null;
		if (spawnPoint != null) {
			spawnPoint.SetAvailable();
		}
		gameObject.SetActive(false);
	}

    #endregion
}

/// <summary>
/// Default modifier and duration per power-up; other code reads weight from the spawn point draw
/// and time from PlayerVFXPool.
/// </summary>
public class PickUps {
	public static Dictionary<PickUpList, PickUpData> pickups = new Dictionary<PickUpList, PickUpData>() {
		{ PickUpList.medkit,		new PickUpData(){mod = 250		, time = 0		} },
		{ PickUpList.damageMulti,   new PickUpData(){mod = 1.50f    , time = 15		} },
		{ PickUpList.shieldMulti,		new PickUpData(){mod = 2.5f		, time = 15		} },
		{ PickUpList.playerSpeedMulti,	new PickUpData(){mod = 1.5f		, time = 15		} },
		{ PickUpList.bulletDelayMulti,   new PickUpData(){mod = 0.5f    , time = 15		} },
	};

    /// <summary>
    /// Clears the table and adds ten entries from the JSON, including the weapon-style types that
    /// the defaults lack.
    /// </summary>
    public static void Set(string s) {
		PickupsJson pJs = JsonUtility.FromJson<PickupsJson>(s);
		pickups.Clear();
		pickups.Add(PickUpList.medkit, pJs.medkit);
		pickups.Add(PickUpList.bulletDelayMulti, pJs.bulletDelayMulti);
		pickups.Add(PickUpList.shieldMulti, pJs.shieldMulti);
		pickups.Add(PickUpList.damageMulti, pJs.damageMulti);
		pickups.Add(PickUpList.playerSpeedMulti, pJs.playerSpeedMulti);

        pickups.Add(PickUpList.spreadGun, pJs.spreadGun);
        pickups.Add(PickUpList.spreadBomb, pJs.spreadBomb);
        pickups.Add(PickUpList.megaExplosion, pJs.megaExplosion);
        pickups.Add(PickUpList.turtle, pJs.turtle);
        pickups.Add(PickUpList.kaiju, pJs.kaiju);
    }
}
