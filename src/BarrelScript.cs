using UnityEngine;

/// <summary>
/// Explosive barrel (or a gas truck, with a SyncedPathFollow on the same object). Every client
/// blows it up on the Explode RPC; only the owner, the master for a scene object, deals the blast
/// damage, credited to whoever set it off.
/// </summary>
public class BarrelScript : Photon.MonoBehaviour
{
	[SerializeField]
	private WeaponType type = WeaponType.explosiveBarrel;
	[SerializeField]
	private int hp = 1;
	/// <summary>
	/// Percent of a vehicle's hp taken by the blast.
	/// </summary>
	[SerializeField]
	private short explosionDamage = 40;
	[SerializeField]
	private float explosionRadius = 4;
	[SerializeField]
	private GameObject body;
	[SerializeField]
	private GameObject explosion;

	private bool exploded;
	private SyncedPathFollow path;

	private void Awake ()
	{
		path = GetComponent<SyncedPathFollow> ();
		explosion.SetActive (false);
		// The spawner sends a random turn of 0 to 90 degrees, so barrels do not all look alike.
		if (photonView.instantiationData != null) {
			transform.rotation = Quaternion.Euler (0, (byte)photonView.instantiationData [0], 0);
		}
	}

	private void Start ()
	{
		GamePool.Instance.AddBarrel (gameObject);
	}

	private void OnDestroy ()
	{
		if (GamePool.Instance) {
			GamePool.Instance.RemoveBarrel (gameObject);
		}
	}

	/// <summary>
	/// A hit takes damage off hp. Percent damage (negative), which area blasts send, and a
	/// neighbour's blast (chain) set it off at once.
	/// </summary>
	[PunRPC]
	private void Explode (short damage, byte shooterId, bool chain)
	{
		if (exploded) {
			return;
		}
		hp -= damage;
		if (hp > 0 && damage >= 0 && !chain) {
			return;
		}
		exploded = true;
		GamePool.Instance.RemoveBarrel (gameObject);
		if (photonView.isMine) {
			for (int i = 0; i < GamePool.Instance.vehicles.Count; i++) {
				Vector3 dist = transform.position - GamePool.Instance.vehicles [i].transform.position;
				dist.y = 0;
				if (dist.sqrMagnitude < explosionRadius * explosionRadius) {
					NetworkTank nt = GamePool.Instance.vehicles [i].GetComponent<NetworkTank> ();
					if (!nt.dead) {
						nt.photonView.RPC ("AddDamage", PhotonTargets.All, (short)-explosionDamage, shooterId, (byte)type, Utils.ByteAngle (nt.transform.position, transform.position));
					}
				}
			}
			GameObject[] barrels = GamePool.Instance.barrels.ToArray ();
			for (int i = 0; i < barrels.Length; i++) {
				Vector3 dist = transform.position - barrels [i].transform.position;
				dist.y = 0;
				if (dist.sqrMagnitude < explosionRadius * explosionRadius) {
					barrels [i].GetPhotonView ().RPC ("Explode", PhotonTargets.All, (short)0, shooterId, true);
				}
			}
		}
		SoundManager.Instance.Play3D (SoundName.generic_explotion, transform.position);
		body.SetActive (false);
		explosion.SetActive (true);
		GetComponent<Collider> ().enabled = false;
		if (path) {
			path.enabled = false;
		}
		Invoke ("Disable", 3);
	}

	/// <summary>
	/// A barrel the network spawned is removed for everyone by its owner; one placed in the map
	/// only hides, on every client.
	/// </summary>
	private void Disable ()
	{
		gameObject.SetActive (false);
		if (photonView.isMine && photonView.instantiationId > 0) {
			PhotonNetwork.Destroy (gameObject);
		}
	}

	/// <summary>
	/// Asked by a client's SyncedPathFollow in steering mode: the master answers that client with
	/// where the mover is on its path.
	/// </summary>
	[PunRPC]
	private void SendDataToMe (byte playerId)
	{
		for (int i = 0; i < PhotonNetwork.playerList.Length; i++) {
			if (PhotonNetwork.playerList [i].ID == playerId) {
				photonView.RPC ("PathData", PhotonNetwork.playerList [i], (byte)path.current, transform.position, path.vel, transform.eulerAngles.y);
				break;
			}
		}
	}

	/// <summary>
	/// The time the answer took moves the mover on by as much.
	/// </summary>
	[PunRPC]
	private void PathData (byte current, Vector3 pos, Vector3 vel, float ang, PhotonMessageInfo info)
	{
		path.NetworkSync (current, pos, vel, ang, (float)(PhotonNetwork.time - info.timestamp));
	}
}
