// Stand-in for UnityEngine's application services (not Unity): Input from state that the host
// sets, Screen, Application, SystemInfo, PlayerPrefs in memory, Debug to standard output,
// Resources (assets the host registered, or files under Resources/), scene loading through the
// host, NavMeshObstacle, and WWW's URL escaping.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public enum KeyCode { Return, Escape }

	public enum TouchPhase { Began, Moved, Stationary, Ended }

	public struct Touch
	{
		public int fingerId;
		public Vector2 position;
		public TouchPhase phase;
	}

	public static class Input
	{
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		static readonly HashSet<string> pending = new HashSet<string>(), down = new HashSet<string>();
		static readonly List<Touch> fingers = new List<Touch>();

		public static float GetAxis(string axisName) { float v; return axes.TryGetValue(axisName, out v) ? v : 0f; }
		public static bool GetButtonDown(string buttonName) { return down.Contains(buttonName); }
		public static bool GetKeyDown(KeyCode key) { return down.Contains(key.ToString()); }
		public static Touch[] touches { get { return fingers.ToArray(); } }
		public static int touchCount { get { return fingers.Count; } }
		public static Touch GetTouch(int index) { return fingers[index]; }

		// The host's part: an axis held at a value, and a key or button pressed for the next frame.
		public static void SetAxis(string axisName, float value) { axes[axisName] = value; }
		public static void Press(string keyOrButton) { pending.Add(keyOrButton); }
		// A finger put down (Began), moved (Moved) or lifted (Ended) for the next frame; after that
		// frame it rests (Stationary) or, lifted, is gone.
		public static void SetTouch(int fingerId, Vector2 position, TouchPhase phase)
		{
			int i = fingers.FindIndex(t => t.fingerId == fingerId);
			var touch = new Touch { fingerId = fingerId, position = position, phase = phase };
			if (i < 0) fingers.Add(touch); else fingers[i] = touch;
		}

		internal static void BeginFrame() { down.UnionWith(pending); pending.Clear(); }
		internal static void EndFrame()
		{
			down.Clear();
			fingers.RemoveAll(t => t.phase == TouchPhase.Ended);
			for (int i = 0; i < fingers.Count; i++) fingers[i] = new Touch { fingerId = fingers[i].fingerId, position = fingers[i].position, phase = TouchPhase.Stationary };
		}
		internal static void Reset() { axes.Clear(); pending.Clear(); down.Clear(); fingers.Clear(); }
	}

	public static class Screen
	{
		public static int width = 1920, height = 1080;
	}

	public static class Application
	{
		public static bool runInBackground;
		public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }
	}

	// URL escaping as WWW does it: UTF-8, %XX, and a space as '+'.
	public static class WWW
	{
		public static string EscapeURL(string s) { return Uri.EscapeDataString(s).Replace("%20", "+"); }
		public static string UnEscapeURL(string s) { return Uri.UnescapeDataString(s.Replace('+', ' ')); }
	}

	public static class SystemInfo
	{
		// The same from run to run on one machine and user, as a device's id is.
		public static string deviceUniqueIdentifier
		{
			get { return Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName))).ToLowerInvariant(); }
		}
	}

	public static class PlayerPrefs
	{
		static readonly Dictionary<string, object> values = new Dictionary<string, object>();
		public static int GetInt(string key, int defaultValue = 0) { object v; return values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue; }
		public static void SetInt(string key, int value) { values[key] = value; }
		public static void Save() {}
		public static void DeleteAll() { values.Clear(); }
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.WriteLine("Error: " + message); }
		public static void LogException(Exception exception)
		{
			EngineHost.exceptions.Add(exception);
			Console.WriteLine(exception);
		}
	}

	public class TextAsset : Object
	{
		public string text { get; private set; }
		public TextAsset(string text) { this.text = text; }
	}

	public static class Resources
	{
		static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

		// The host registers prefabs and other assets by the path the game loads them by.
		public static void Register(string path, Object asset) { assets[path] = asset; }

		public static Object Load(string path, Type systemTypeInstance)
		{
			Object asset;
			if (assets.TryGetValue(path, out asset) && systemTypeInstance.IsInstanceOfType(asset)) return asset;
			return FromFiles(path, systemTypeInstance).FirstOrDefault();
		}
		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

		public static T[] LoadAll<T>(string path) where T : Object
		{
			var found = assets.Where(a => a.Key.StartsWith(path + "/") && a.Value is T).Select(a => (T)a.Value).ToList();
			found.AddRange(FromFiles(path, typeof(T), true).Cast<T>());
			return found.ToArray();
		}

		static IEnumerable<Object> FromFiles(string path, Type type, bool all = false)
		{
			string dir = Root();
			if (dir == null) yield break;
			string full = Path.Combine(dir, path);
			IEnumerable<string> files = all && Directory.Exists(full) ? Directory.GetFiles(full)
				: Directory.Exists(Path.GetDirectoryName(full)) ? Directory.GetFiles(Path.GetDirectoryName(full), Path.GetFileName(full) + ".*") : new string[0];
			foreach (string file in files.OrderBy(f => f, StringComparer.Ordinal))
			{
				string n = Path.GetFileNameWithoutExtension(file);
				if (type == typeof(TextAsset) || type == typeof(Object)) yield return new TextAsset(File.ReadAllText(file)) { name = n };
				else if (type == typeof(Sprite)) yield return Sprite.Create(n);
			}
		}

		// The Resources folder of the project: the first one found from the program's folder up.
		static string Root()
		{
			for (var d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
				if (Directory.Exists(Path.Combine(d.FullName, "Resources")) && File.Exists(Path.Combine(d.FullName, "Game.csproj")))
					return Path.Combine(d.FullName, "Resources");
			return null;
		}
	}
}

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		// The host's part: the scenes of the build in index order, and the code that builds one.
		public static string[] scenesInBuild = new string[0];
		public static Action<string> build;
		static string pending;

		public static void LoadScene(int sceneBuildIndex) { LoadScene(scenesInBuild[sceneBuildIndex]); }
		public static void LoadScene(string sceneName) { pending = sceneName; }

		// As in Unity, the scene is swapped at the start of the next frame.
		internal static void LoadPending()
		{
			if (pending == null) return;
			string sceneName = pending;
			pending = null;
			EngineHost.UnloadScene();
			EngineHost.BeginEdit();
			try { build(sceneName); }
			finally { EngineHost.EndEdit(); }
		}

		internal static void Reset() { pending = null; }
	}
}

namespace UnityEngine.AI
{
	public enum NavMeshObstacleShape { Box }

	public class NavMeshObstacle : Behaviour
	{
		public NavMeshObstacleShape shape;
		public bool carving, carveOnlyStationary;
		public float carvingTimeToStationary = 0.5f;
	}
}
