/*
 * Pooled effect that follows a player's effect pivot. Starting it with timeOut 0 caches the
 * ParticleSystem, and from then on it hides when the particles stop or the player dies. Without a
 * cached system, timeOut counts down each Update and the effect hides at 0 or when the player
 * dies.
 */
using UnityEngine;

public class PlayerVFX {
	public GameObject vfx;
	public NetworkTank linkedPlayer;
	public float timeOut;
    public PlayerState type;
	public Transform pivot;

	private ParticleSystem ps;

	public PlayerVFX(GameObject vfx, NetworkTank player,PlayerState type, float timeOut) {
		this.vfx = vfx;
		linkedPlayer = player;
		this.type = type;
		if (linkedPlayer != null) {
			pivot = player.effectPivots;
		}
		this.timeOut = timeOut;
		if(timeOut == 0 && ps == null) {
			ps = vfx.GetComponent<ParticleSystem>();
		}
	}

	public void Start(NetworkTank player, float timeOut) {
		vfx.SetActive(true);
		linkedPlayer = player;
		if (linkedPlayer != null) {
			pivot = linkedPlayer.effectPivots;
		}
		this.timeOut = timeOut;
		if (timeOut == 0 && ps == null) {
			ps = vfx.GetComponent<ParticleSystem>();
		}
	}

	public void Update() {
		if (!vfx.activeSelf) {
			return;
		}

		// A missing player or pivot hides the effect, which is how unlinked pool entries disappear
		// on their first Update.
		if (linkedPlayer == null || pivot == null) {
			vfx.SetActive(false);
			return;
		}

		if(linkedPlayer.dead || (timeOut <= 0)) {
			if (ps == null) {
				linkedPlayer = null;
				vfx.SetActive(false);
				return;
			}
		} 

		if(ps != null && linkedPlayer.dead) {
			linkedPlayer = null;
			vfx.SetActive(false);
			return;
		}

		// Timed effects count down here; particle effects hide once playback ends, but the pivot
		// copy below still runs that frame.
		if (ps == null) {
			timeOut -= Time.deltaTime;
		} else if (!ps.isPlaying) {
			vfx.SetActive(false);
		}

		vfx.transform.position = pivot.position;
		vfx.transform.rotation = pivot.rotation;
	}

	/// <summary>
	/// A time of 0 restarts the particle system from its beginning; other values just replace the
	/// countdown.
	/// </summary>
	public void ResetTime(float t) {
		timeOut = t;
		if (timeOut == 0) {
			if (ps == null) {
				ps = vfx.GetComponent<ParticleSystem>();
			}
			ps.Stop();
			ps.Play();
		}
	}

	public void Stop() {
		if (vfx.activeSelf) {
			vfx.SetActive(false);
		}

		if (linkedPlayer) {
			linkedPlayer = null;
		}
	}
}
