// Shared ground for the tests: each test starts as a new process of the game would, with a fresh
// engine and the game's statics as they were at load, and builds its scene with the start's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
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
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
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

		// The pickup spawn points draw their types from an unseeded System.Random: seeded here, as the
		// engine's Random is, so that a test's match plays the same at each run.
		protected static void Load(string scene)
		{
			Example.Scenes.Start(scene);
			foreach (PickupSpawnPoint point in UnityEngine.Object.FindObjectsOfType<PickupSpawnPoint>())
				typeof(PickupSpawnPoint).GetField("rand", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(point, new System.Random(0));
		}

		protected static T Find<T>(string name) where T : Component
		{
			foreach (T c in UnityEngine.Object.FindObjectsOfType<T>()) if (c.name == name) return c;
			return null;
		}

		// A player's command, read by the start; one that can't be carried out throws.
		protected static void Command(params string[] words) { Assert.True(Example.Program.Command(words)); }

		protected static void Click(string button) { Command("click", button); }

		protected static string Text(string name) { return Find<UnityEngine.UI.Text>(name).text; }

		// Frames go by until done, for at most the given seconds.
		protected static bool RunUntil(Func<bool> done, float seconds)
		{
			for (float t = 0f; t < seconds; t += EngineHost.frameDelta)
			{
				if (done()) return true;
				EngineHost.Step();
			}
			return done();
		}

		// The RPCs of that name sent so far, on the object's view or on any.
		protected static PhotonNetwork.SentRpc[] Sent(string method, Component on = null)
		{
			return PhotonNetwork.sentRpcs.Where(r => r.methodName == method && (on == null || r.view == on.GetComponent<PhotonView>())).ToArray();
		}

		// A hit as a cannon shell sends it: the damage (a percent of the full hp when negative) and the shooter.
		protected static void Hit(NetworkTank tank, int damage, int shooter)
		{
			tank.photonView.RPC("AddDamage", PhotonTargets.All, (short)damage, (byte)shooter, (byte)WeaponType.cannon, (byte)0);
		}

		// Another player's room, listed in the SQL lobby with the properties that the game's rooms carry.
		protected static void ListRoom(string name, string map, MatchType mode = MatchType.freeForAll, MapType type = MapType.Normal, int eventId = -1)
		{
			var properties = new ExitGames.Client.Photon.Hashtable
			{
				{ RoomProperties.map, map }, { RoomProperties.mode, (int)mode }, { RoomProperties.skillLevel, 0 },
				{ RoomProperties.strength, MyProfile.Instance.profile.GetStrongestVehicle() }, { RoomProperties.legion, "false" },
				{ RoomProperties.TeamRed, "false" }, { RoomProperties.TeamBlue, "false" }, { RoomProperties.type, (int)type },
				{ RoomProperties.eventId, eventId }, { RoomProperties.npcNamesSeed, 7 }
			};
			PhotonNetwork.AddRoom(name, new RoomOptions { MaxPlayers = 8, PlayerTtl = 10000, CustomRoomProperties = properties,
				CustomRoomPropertiesForLobby = properties.Keys.Cast<string>().ToArray() }, new TypedLobby("SqlLobby", LobbyType.SqlLobby), "Ann");
		}

		// The match from the start, run until the player's vehicle is in.
		protected static NetworkTank InMatch()
		{
			Load("match");
			Assert.True(RunUntil(() => Player() != null, 5f));
			return Player().GetComponent<NetworkTank>();
		}

		// A bot that stands still at a point.
		protected static NetworkTank Bot(Vector3 at)
		{
			NetworkManager.Instance.AddNpc();
			NPCVehicle npc = GamePool.Instance.npcs[GamePool.Instance.npcs.Count - 1];
			npc.enabled = false;
			npc.transform.position = at;
			EngineHost.Step();
			return npc.GetComponent<NetworkTank>();
		}

		// The player's vehicle, once the camera follows it.
		protected static TankController Player() { return CameraSmoothFollow.Instance ? CameraSmoothFollow.Instance.tankController : null; }

		protected static bool InHangar() { return Find<ShineAnimation>("StoreShine") != null; }

		public virtual void Dispose() { Assert.Empty(EngineHost.exceptions); }
	}
}
