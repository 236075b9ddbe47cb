using UnityEngine;

/// <summary>
/// The match music: plays the clip of currentTrack, from the first track at the start.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class MusicScript : MonoBehaviour {
    public static MusicScript Instance;

    [Header("Music")]
    [SerializeField]
    private AudioClip[] tracks;

    [HideInInspector]
    public Track currentTrack;

    private AudioSource source;

    private void Awake() {
        Instance = this;
        source = GetComponent<AudioSource>();
    }

    private void Start() {
        Change(currentTrack);
    }

    public void Change(Track track) {
        currentTrack = track;
        source.clip = tracks[(int)track];
        source.Play();
    }
}
