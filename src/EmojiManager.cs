/*
 * Pools emoji effect instances, keeping one list per emoji index. PlayEmoji reuses an inactive
 * instance of the requested index under the given parent, or creates one. StopEmoji and StopAll
 * hide instances without destroying them, so they can be reused.
 */
using UnityEngine;
using System.Collections.Generic;

public class EmojiManager : MonoBehaviour {


	[Header("Emoji Manager")]
	public Sprite[] emojiPreview;

	[SerializeField]
	private GameObject[] emojis;

	/// <summary>
	/// Each list grows only when no inactive instance of its emoji is free.
	/// </summary>
	private List<GameObject>[] pool;

	public static EmojiManager Instance;



	private void Awake() {
		Instance = this;
		pool = new List<GameObject>[emojis.Length];
		for (int i=0; i<pool.Length; i++) {
			pool [i] = new List<GameObject> ();
		}
	}

	public void PlayEmoji (byte id, Transform paren) {
		if (id < 0 || id >= pool.Length) {
			return;
		}
		// An emoji destroyed with the vehicle that it was shown over leaves the pool.
		pool [id].RemoveAll (x => x == null);
		for (int i=0; i<pool [id].Count; i++) {
			if (!pool [id] [i].activeSelf) {
				pool [id] [i].transform.SetParent (paren);
				pool [id] [i].transform.localPosition = Vector3.zero;
				pool [id] [i].SetActive (true);
				return;
			}
		}
		// When no instance is free a new one is made.
		GameObject x = Instantiate (emojis [id]);
		x.transform.SetParent (paren, false);
		x.transform.localPosition = Vector3.zero;
		pool [id].Add (x);
	}

	public void StopEmoji(Transform paren) {
		for (int i = 0; i < pool.Length; i++) {
			// Drops destroyed instances before reading activeSelf on them.
			pool [i].RemoveAll (x => x == null);
			for (int j=0; j<pool[i].Count; j++) {
				if (pool [i][j].activeSelf && pool[i][j].transform.parent == paren) {
					pool[i][j].SetActive (false);
					// Hides at most one active instance per emoji index under this parent.
					break;
				}
			}
		}
	}

	public void StopAll () {
		for (int i = 0; i < pool.Length; i++) {
			pool [i].RemoveAll (x => x == null);
			for (int j = 0; j < pool [i].Count; j++) {
				if (pool [i] [j].activeSelf) {
					pool [i] [j].SetActive (false);
				}
			}
		}
	}
}
