// Stand-in for the Unity player loop (not Unity): the host steps frames of a fixed delta; each
// frame runs Start, FixedUpdate and the physics step, Update, Invokes and coroutines, LateUpdate,
// end-of-frame coroutines and pending Destroys, as Unity orders them. Also Time.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float fixedDeltaTime = 0.02f;
		public static float realtimeSinceStartup { get; internal set; }
		public static float timeScale = 1f;
		public static int frameCount { get; internal set; }
	}

	public static class EngineHost
	{
		public static float frameDelta = 0.02f;
		// While true, new objects are being built as the editor would save them: no messages run
		// until EndEdit puts them into the scene.
		public static bool editing { get; private set; }
		public static readonly List<Exception> exceptions = new List<Exception>();

		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<GameObject> edited = new List<GameObject>();
		static readonly List<Behaviour> behaviours = new List<Behaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<Object, float>> toDestroy = new List<KeyValuePair<Object, float>>();
		static readonly List<Action> nextFrame = new List<Action>();
		static readonly Dictionary<Type, MethodInfo[]> loopMethods = new Dictionary<Type, MethodInfo[]>();
		static float fixedAccumulator;

		internal static void Register(GameObject go)
		{
			objects.Add(go);
			if (editing) edited.Add(go); else go.inScene = true;
		}
		internal static IEnumerable<GameObject> SceneObjects()
		{
			for (int i = 0; i < objects.Count; i++)
				if (!objects[i].destroyed && !objects[i].isAsset) yield return objects[i];
		}
		internal static void Track(Behaviour b) { if (!behaviours.Contains(b)) behaviours.Add(b); }
		internal static void Track(Coroutine co) { coroutines.Add(co); }

		public static void BeginEdit() { editing = true; }
		public static void EndEdit()
		{
			editing = false;
			GameObject[] built = edited.ToArray();
			edited.Clear();
			foreach (GameObject go in built)
				if (!go.destroyed && !go.isAsset && go.transform.parent == null) go.EnterScene();
		}

		// Makes a GameObject built while editing into an asset (a prefab): never in the scene.
		public static GameObject MakeAsset(GameObject go)
		{
			foreach (GameObject g in go.Tree()) { g.isAsset = true; edited.Remove(g); }
			return go;
		}

		// Runs an action at the start of the next frame (used by the network stand-ins' callbacks).
		public static void Post(Action action) { nextFrame.Add(action); }

		// Calls a message on every active MonoBehaviour, as SendMessage would, one object at a time.
		public static void Broadcast(string message, object argument = null)
		{
			foreach (Behaviour b in behaviours.ToArray())
				if (b is MonoBehaviour && b.isActiveAndEnabled) Messages.Send(b, message, argument);
		}

		public static void Step(int frames = 1)
		{
			for (int i = 0; i < frames; i++) Frame();
		}
		public static void Run(float seconds)
		{
			Step(Mathf.Max(1, Mathf.RoundToInt(seconds / frameDelta)));
		}

		// Time passes with no frame run, as while the application is suspended.
		public static void Sleep(float seconds) { Time.realtimeSinceStartup += seconds; }

		static void Frame()
		{
			Time.frameCount++;
			Time.deltaTime = frameDelta * Time.timeScale;
			Time.time += Time.deltaTime;
			// Here real time advances by the unscaled frameDelta, not by the wall clock as in
			// Unity, so only Step, Run and Sleep move realtimeSinceStartup; like Unity's, it
			// ignores timeScale.
			Time.realtimeSinceStartup += frameDelta;
			Input.BeginFrame();

			Action[] posted = nextFrame.ToArray();
			nextFrame.Clear();
			foreach (Action a in posted) Guard(a);
			SceneManagement.SceneManager.LoadPending();

			for (int pass = 0; pass < 10; pass++)
			{
				bool any = false;
				foreach (Behaviour b in behaviours.ToArray())
					if (!b.started && b.awoken && b.isActiveAndEnabled) { b.started = true; any = true; Messages.Send(b, "Start", null); }
				if (!any) break;
			}

			fixedAccumulator += Time.deltaTime;
			// Unity caps one frame's advance at Time.maximumDeltaTime, but this stub has no cap,
			// so with a large timeScale it runs as many fixed steps as the accumulated time
			// allows.
			while (fixedAccumulator >= Time.fixedDeltaTime - 1e-6f)
			{
				fixedAccumulator -= Time.fixedDeltaTime;
				// During these FixedUpdate calls Time.deltaTime and Time.time keep the frame's
				// values, whereas inside FixedUpdate in Unity they give fixedDeltaTime and
				// fixedTime.
				Call(1);
				Guard(Physics.Step);
			}

			Call(0);
			RunInvokes();
			RunCoroutines(false);
			Call(2);
			RunCoroutines(true);
			RunDestroys();
			Input.EndFrame();
		}

		static readonly string[] loopNames = { "Update", "FixedUpdate", "LateUpdate" };

		static void Call(int which)
		{
			foreach (Behaviour b in behaviours.ToArray())
			{
				if (!b.started || !b.isActiveAndEnabled) continue;
				MethodInfo[] m;
				if (!loopMethods.TryGetValue(b.GetType(), out m))
					loopMethods[b.GetType()] = m = loopNames.Select(n => Messages.Find(b.GetType(), n)).ToArray();
				if (m[which] != null) Messages.Invoke(b, m[which], null);
			}
		}

		static void RunInvokes()
		{
			foreach (Behaviour b in behaviours.ToArray())
			{
				var mb = b as MonoBehaviour;
				if (mb == null || mb.destroyed) continue;
				foreach (MonoBehaviour.Invocation inv in mb.invocations.ToArray())
				{
					if (inv.due > Time.time || !mb.invocations.Contains(inv)) continue;
					if (inv.rate > 0f) inv.due += inv.rate; else mb.invocations.Remove(inv);
					if (!mb.gameObject.activeInHierarchy) continue;
					MethodInfo m = Messages.Find(mb.GetType(), inv.method);
					if (m == null) Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + inv.method + " couldn't be called.");
					else Messages.Invoke(mb, m, null);
				}
			}
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine co in coroutines.ToArray())
				if (co.Ready(endOfFrame)) co.Step();
			coroutines.RemoveAll(c => c.done);
		}

		internal static void ScheduleDestroy(Object obj, float t)
		{
			toDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
		}

		static void RunDestroys()
		{
			foreach (var pair in toDestroy.ToArray())
			{
				if (pair.Value > Time.time + 1e-5f) continue;
				toDestroy.Remove(pair);
				if (pair.Key) DestroyNow(pair.Key);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			var go = obj as GameObject;
			if (go != null)
			{
				if (go.activeInHierarchy) go.Deactivate();
				go.transform.SetParentRaw(null);
				foreach (GameObject g in go.Tree().Reverse().ToArray())
				{
					foreach (Component c in g.components.ToArray()) DestroyComponent(c);
					g.destroyed = true;
					objects.Remove(g);
				}
				return;
			}
			var comp = obj as Component;
			if (comp != null)
			{
				if (comp is Behaviour && comp.gameObject.activeInHierarchy) ((Behaviour)comp).Disable(true);
				DestroyComponent(comp);
				comp.gameObject.components.Remove(comp);
				return;
			}
			obj.destroyed = true;
		}

		static void DestroyComponent(Component c)
		{
			var b = c as Behaviour;
			if (b != null && b.awoken) Messages.Send(b, "OnDestroy", null);
			var mb = c as MonoBehaviour;
			if (mb != null) { mb.StopAllCoroutines(); mb.CancelInvoke(); }
			c.destroyed = true;
			if (b != null) behaviours.Remove(b);
		}

		// Destroys every object that is not kept across scene loads.
		internal static void UnloadScene()
		{
			foreach (GameObject go in SceneObjects().ToArray())
				if (!go.destroyed && go.transform.parent == null && !go.persistent) DestroyNow(go);
		}

		// Forgets everything: a new process, for tests.
		public static void Reset()
		{
			foreach (GameObject go in objects.ToArray()) go.destroyed = true;
			foreach (Behaviour b in behaviours) b.destroyed = true;
			objects.Clear(); edited.Clear(); behaviours.Clear(); coroutines.Clear(); toDestroy.Clear(); nextFrame.Clear();
			exceptions.Clear();
			editing = false;
			fixedAccumulator = 0f;
			Time.time = Time.realtimeSinceStartup = 0f;
			Time.frameCount = 0;
			Time.timeScale = 1f;
			Random.InitState(0);
			Input.Reset();
			EventSystems.EventSystem.Reset();
			Physics.Reset();
			PlayerPrefs.DeleteAll();
			SceneManagement.SceneManager.Reset();
			ExitGames.Client.Photon.Chat.ChatClient.Reset();
			I2.Loc.LocalizationManager.Reset();
			global::PhotonNetwork.Reset();
		}

		static void Guard(Action a)
		{
			try { a(); } catch (Exception e) { Debug.LogException(e); }
		}
	}
}
