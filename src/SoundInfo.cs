using UnityEngine;

/// <summary>
/// A sound of the game: its clip and how it is played. mixer indexes SoundManager.mixers.
/// </summary>
[System.Serializable]
public class SoundInfo {
	public SoundName name;
	public AudioClip clip;
	public float volume = 1f;
	public float minDistance = 5f;
	public float pitchRange = 0.1f;
	public int mixer;
}
