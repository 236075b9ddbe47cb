// Stand-in for UnityEngine.MonoBehaviour (not Unity): messages looked up by name whatever their
// access, coroutines with Unity's yield instructions, and the Invoke family by method name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal readonly List<Coroutine> coroutines = new List<Coroutine>();
		[NonSerialized] internal readonly List<Invocation> invocations = new List<Invocation>();

		public Coroutine StartCoroutine(IEnumerator routine) { return StartCoroutine(routine, null); }
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo m = Messages.Find(GetType(), methodName, value != null);
			if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
			var routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
			return StartCoroutine(routine, methodName);
		}
		Coroutine StartCoroutine(IEnumerator routine, string methodName)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (!gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			var co = new Coroutine(this, routine, methodName);
			coroutines.Add(co);
			EngineHost.Track(co);
			co.Step();
			return co;
		}

		public void StopCoroutine(Coroutine routine) { if (routine != null) routine.Stop(); }
		public void StopCoroutine(string methodName)
		{
			foreach (Coroutine co in coroutines.ToArray()) if (co.methodName == methodName) co.Stop();
		}
		public void StopAllCoroutines() { foreach (Coroutine co in coroutines.ToArray()) co.Stop(); }

		public void Invoke(string methodName, float time) { InvokeRepeating(methodName, time, -1f); }
		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			invocations.Add(new Invocation { method = methodName, due = Time.time + time, rate = repeatRate });
			EngineHost.Track(this);
		}
		public void CancelInvoke() { invocations.Clear(); }
		public void CancelInvoke(string methodName) { invocations.RemoveAll(i => i.method == methodName); }
		public bool IsInvoking(string methodName) { return invocations.Exists(i => i.method == methodName); }

		internal override void Disable(bool deactivating)
		{
			base.Disable(deactivating);
			if (deactivating) StopAllCoroutines();
		}

		internal class Invocation
		{
			public string method;
			public float due, rate;
		}
	}

	public class YieldInstruction {}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction {}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		internal readonly string methodName;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal bool done, atEndOfFrame;
		internal float resumeAt;
		int stepFrame;
		Coroutine waitingFor;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			this.owner = owner;
			this.methodName = methodName;
			stack.Push(routine);
		}

		internal void Stop()
		{
			done = true;
			owner.coroutines.Remove(this);
		}

		internal bool Ready(bool endOfFrame)
		{
			if (done || endOfFrame != atEndOfFrame || !atEndOfFrame && Time.frameCount <= stepFrame) return false;
			if (waitingFor != null && !waitingFor.done) return false;
			return Time.time >= resumeAt;
		}

		internal void Step()
		{
			waitingFor = null;
			stepFrame = Time.frameCount;
			atEndOfFrame = false;
			resumeAt = 0f;
			while (!done)
			{
				IEnumerator top = stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); Stop(); return; }
				if (done) return;
				if (!more)
				{
					stack.Pop();
					if (stack.Count == 0) { Stop(); return; }
					continue;
				}
				object y = top.Current;
				var nested = y as IEnumerator;
				if (nested != null) { stack.Push(nested); continue; }
				if (y is WaitForSeconds) resumeAt = Time.time + ((WaitForSeconds)y).seconds;
				else if (y is WaitForEndOfFrame) atEndOfFrame = true;
				else if (y is Coroutine) waitingFor = (Coroutine)y;
				return;
			}
		}
	}

	static class Messages
	{
		static readonly Dictionary<string, MethodInfo> cache = new Dictionary<string, MethodInfo>();

		internal static MethodInfo Find(Type type, string name, bool withArgument = false)
		{
			string key = type.FullName + ":" + name + withArgument;
			MethodInfo found;
			if (cache.TryGetValue(key, out found)) return found;
			for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethod
						&& (found == null || m.GetParameters().Length == (withArgument ? 1 : 0))) found = m;
			cache[key] = found;
			return found;
		}

		// Calls the named method if the behaviour has one; a returned IEnumerator runs as a coroutine.
		internal static bool Send(Behaviour b, string name, object arg)
		{
			MethodInfo m = Find(b.GetType(), name, arg != null);
			if (m == null) return false;
			Invoke(b, m, arg);
			return true;
		}

		internal static object Invoke(Behaviour b, MethodInfo m, object arg)
		{
			try
			{
				object result = m.Invoke(b, m.GetParameters().Length == 0 ? null : new[] { arg });
				var routine = result as IEnumerator;
				var mb = b as MonoBehaviour;
				// Here, a message of any name whose method returns an IEnumerator is started as a
				// coroutine. Unity does that only for the messages it allows to be coroutines,
				// such as Start, and logs an error for others such as Update.
				if (routine != null && mb != null && mb.gameObject.activeInHierarchy) mb.StartCoroutine(routine);
				return result;
			}
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
			return null;
		}
	}
}
