// Shared ground for the tests: each test starts a fresh engine and builds its scene with the
// start's code, as the player would see it.
using System;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	public abstract class SceneTest : IDisposable
	{
		protected SceneTest() { EngineHost.Reset(); }

		protected static void Load(string scene) { Example.Scenes.Start(scene); }

		protected static T Find<T>(string name) where T : Component
		{
			foreach (T c in UnityEngine.Object.FindObjectsOfType<T>()) if (c.name == name) return c;
			return null;
		}

		public virtual void Dispose() { Assert.Empty(EngineHost.exceptions); }
	}
}
