// Stand-in for UnityEngine's renderers, particles, animation and audio (not Unity): nothing is
// drawn or heard; each keeps what it is told (playing, emitted count, state, clip, colour) so that
// it can be read back.
using System;

namespace UnityEngine
{
	public class Texture : Object {}

	public class Sprite : Object
	{
		public static Sprite Create(string name) { return new Sprite { name = name }; }
	}

	public class Material : Object
	{
		public Color color = Color.white;
		public Vector2 mainTextureOffset;
		/// <summary>
		/// This does nothing, whereas Unity assigns the texture to the named property.
		/// </summary>
		public void SetTexture(string name, Object value) {}
	}

	public class Mesh : Object {}

	public class Renderer : Component
	{
		public bool enabled = true;
		// Always true: nothing here culls.
		public bool isVisible = true;
		Material[] m_Materials = { new Material() };

		public Material material { get { return m_Materials[0]; } set { m_Materials[0] = value; } }
		public Material[] materials { get { return m_Materials; } set { m_Materials = value; } }
	}

	public class MeshRenderer : Renderer {}

	public class LineRenderer : Renderer
	{
		public void SetPosition(int index, Vector3 position) {}
	}

	public class TextMesh : Component
	{
		public string text = "";
	}

	public class ParticleSystem : Component
	{
		public bool isPlaying { get; private set; }
		public int emitted { get; private set; }
		public Vector3 lastEmitPosition { get; private set; }
		readonly EmissionModule m_Emission = new EmissionModule();
		MainModule m_Main = new MainModule();

		public EmissionModule emission { get { return m_Emission; } }
		public MainModule main { get { return m_Main; } }

		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
		/// <summary>
		/// This only counts; Unity would create particles.
		/// </summary>
		public void Emit(int count) { emitted += count; }
		public void Emit(EmitParams emitParams, int count) { emitted += count; lastEmitPosition = emitParams.position; }

		public class EmissionModule
		{
			public bool enabled = true;
		}

		public class MainModule
		{
			public MinMaxCurve startRotationZ;
		}

		public struct MinMaxCurve
		{
			public float constant;
		}

		public struct EmitParams
		{
			public Vector3 position;
		}
	}

	public class Animator : Behaviour
	{
		public string state { get; private set; }
		public void Play(string stateName) { state = stateName; }
	}

	public class AudioClip : Object
	{
		public static AudioClip Create(string name) { return new AudioClip { name = name }; }
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f, pitch = 1f, spatialBlend, minDistance = 1f;
		public bool loop, playOnAwake = true;
		public Audio.AudioMixerGroup outputAudioMixerGroup;
		public bool isPlaying { get; private set; }

		void Awake() { if (playOnAwake && clip != null) isPlaying = true; }
		public void Play() { isPlaying = true; }
		/// <summary>
		/// The delay is ignored here, whereas Unity starts the clip that many samples later.
		/// </summary>
		public void Play(ulong delay) { isPlaying = true; }
		public void Stop() { isPlaying = false; }
	}

	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;

		/// <summary>
		/// The ray starts at the camera's position, whereas Unity starts it on the near clip plane.
		/// </summary>
		public Ray ScreenPointToRay(Vector3 pos)
		{
			float h = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad), w = h * Screen.width / Screen.height;
			var local = new Vector3((pos.x / Screen.width * 2f - 1f) * w, (pos.y / Screen.height * 2f - 1f) * h, 1f);
			return new Ray(transform.position, transform.rotation * local);
		}
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixerGroup : Object {}
}
