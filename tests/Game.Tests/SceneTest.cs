// Shared ground for the tests: each test starts as a new process of the game would, with a fresh
// engine and the game's statics as they were at load, and builds its scene with the start's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	public abstract class SceneTest : IDisposable
	{
		static readonly List<KeyValuePair<FieldInfo, object>> statics = Snapshot();

		protected SceneTest()
		{
			EngineHost.Reset();
			foreach (var s in statics)
			{
				if (!s.Key.IsInitOnly) s.Key.SetValue(null, Copy(s.Value));
				else if (s.Value is Array) Array.Copy((Array)s.Value, (Array)s.Key.GetValue(null), ((Array)s.Value).Length);
				else if (s.Value is IList) { var list = (IList)s.Key.GetValue(null); list.Clear(); foreach (object o in (IList)s.Value) list.Add(o); }
				else if (s.Value is IDictionary) { var d = (IDictionary)s.Key.GetValue(null); d.Clear(); foreach (DictionaryEntry e in (IDictionary)s.Value) d[e.Key] = e.Value; }
			}
		}

		static List<KeyValuePair<FieldInfo, object>> Snapshot()
		{
			var found = new List<KeyValuePair<FieldInfo, object>>();
			foreach (Type t in typeof(MyProfile).Assembly.GetTypes().Concat(typeof(Example.Program).Assembly.GetTypes()))
			{
				if (t.Namespace != null || t.IsGenericTypeDefinition) continue;
				System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(t.TypeHandle);
				foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsLiteral) found.Add(new KeyValuePair<FieldInfo, object>(f, Copy(f.GetValue(null))));
			}
			return found;
		}

		static object Copy(object value)
		{
			if (value is Array) return ((Array)value).Clone();
			if (value is IList || value is IDictionary)
			{
				var copy = Activator.CreateInstance(value.GetType());
				if (value is IList) foreach (object o in (IList)value) ((IList)copy).Add(o);
				else foreach (DictionaryEntry e in (IDictionary)value) ((IDictionary)copy)[e.Key] = e.Value;
				return copy;
			}
			return value;
		}

		protected static void Load(string scene) { Example.Scenes.Start(scene); }

		protected static T Find<T>(string name) where T : Component
		{
			foreach (T c in UnityEngine.Object.FindObjectsOfType<T>()) if (c.name == name) return c;
			return null;
		}

		public virtual void Dispose() { Assert.Empty(EngineHost.exceptions); }
	}
}
