/*
 * Awake makes a number of flat sources equal to channels on this object and the same number of 3D
 * sources as children. Play and Play3D take these in turn from two rings, while Play3DLoop draws
 * from a separate list that grows whenever every loop source is busy. Before any play, the clip,
 * volume, minimum distance and mixer group are copied from the named SoundInfo onto the chosen
 * source.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// Plays the game's sounds by name: flat ones through a ring of sources on this object, 3D ones
/// from sources placed at the point; a looping 3D sound keeps its source until the caller stops it.
/// </summary>
public class SoundManager : MonoBehaviour {

	public static SoundManager Instance;

	[Header("Sound Manager")]
	public AudioMixerGroup[] mixers;
	[SerializeField] private SoundInfo[] sounds;
	[SerializeField] private int channels = 8;

	AudioSource[] flat, spatial;
	int nextFlat, nextSpatial;
	List<AudioSource> loops = new List<AudioSource>();

	void Awake(){
		Instance = this;
		flat = new AudioSource[channels];
		spatial = new AudioSource[channels];
		for(int i = 0; i < channels; i++){
			flat[i] = gameObject.AddComponent<AudioSource>();
			flat[i].playOnAwake = false;
			spatial[i] = NewSpatialSource();
		}
	}

	AudioSource NewSpatialSource(){
		GameObject go = new GameObject("Sound3D");
		go.transform.SetParent(transform, false);
		AudioSource source = go.AddComponent<AudioSource>();
		source.playOnAwake = false;
		// A spatialBlend of 1 makes the source fully 3D.
		source.spatialBlend = 1f;
		return source;
	}

	public SoundInfo GetInfo(SoundName sound){
		for(int i = 0; i < sounds.Length; i++)
			if(sounds[i].name == sound)
				return sounds[i];
		// Returns null when no entry has that name.
		return null;
	}

	void Set(AudioSource source, SoundInfo info){
		source.clip = info.clip;
		source.volume = info.volume;
		source.minDistance = info.minDistance;
		// Pitch is set back to 1 because sources are reused between sounds.
		source.pitch = 1f;
		// info.mixer is an index into the mixers array.
		source.outputAudioMixerGroup = mixers[info.mixer];
	}

	public void Play(SoundName sound, ulong delay = 0){
		AudioSource source = flat[nextFlat];
		// With 8 channels, the ninth call reuses the first source and cuts off its sound if it is
		// still playing.
		nextFlat = (nextFlat + 1) % flat.Length;
		Set(source, GetInfo(sound));
		source.loop = false;
		source.Play(delay);
	}

	public void Play3D(SoundName sound, Vector3 position){
		AudioSource source = spatial[nextSpatial];
		nextSpatial = (nextSpatial + 1) % spatial.Length;
		Set(source, GetInfo(sound));
		source.loop = false;
		source.transform.position = position;
		source.Play();
	}

	public AudioSource Play3DLoop(SoundName sound, Vector3 position){
		// A loop source counts as free once it stops playing, so callers stop the returned source
		// to hand it back; a loop that is never stopped keeps its source for good.
		AudioSource source = loops.Find(s => !s.isPlaying);
		if(source == null){
			source = NewSpatialSource();
			loops.Add(source);
		}
		Set(source, GetInfo(sound));
		source.loop = true;
		source.transform.position = position;
		source.Play();
		return source;
	}
}
