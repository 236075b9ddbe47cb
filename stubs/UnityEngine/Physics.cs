// Stand-in for UnityEngine's physics (not Unity, no simulation of forces): a Rigidbody moves by
// its velocity each fixed step, and a dynamic one that has come into a solid collider, however it
// moved, is put back out at the nearest face that its constraints let it reach; ray and line
// casts test the active colliders' world bounds under the layer mask; where two colliders' bounds
// begin or end to overlap, one has a Rigidbody and the layer collision matrix lets them touch,
// OnTriggerEnter/Stay/Exit or OnCollisionEnter is sent, as Unity sends them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[Serializable]
	public struct LayerMask
	{
		int m_Mask;
		public int value { get { return m_Mask; } set { m_Mask = value; } }
		public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
		public static implicit operator LayerMask(int mask) { return new LayerMask { m_Mask = mask }; }
	}

	public class Collider : Component
	{
		bool m_Enabled = true;
		public bool isTrigger;

		public Collider() { Physics.colliders.Add(this); }

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
		internal bool active { get { return m_Enabled && !destroyed && gameObject.activeInHierarchy; } }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		public override Bounds bounds
		{
			get
			{
				Transform t = transform;
				var b = new Bounds(t.TransformPoint(center), Vector3.zero);
				for (int i = 0; i < 8; i++)
				{
					var corner = new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, (i & 4) == 0 ? -0.5f : 0.5f);
					b.Encapsulate(t.TransformPoint(center + Vector3.Scale(corner, size)));
				}
				return b;
			}
		}
	}

	[Flags]
	public enum RigidbodyConstraints { FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8 }

	public class Rigidbody : Component
	{
		public Vector3 velocity;
		/// <summary>
		/// angularVelocity is only stored, and Step never rotates a body. Unity turns a body by its
		/// angular velocity each physics step.
		/// </summary>
		public Vector3 angularVelocity;
		public bool isKinematic;
		public bool useGravity = true;
		public RigidbodyConstraints constraints;

		public Rigidbody() { Physics.bodies.Add(this); }
	}

	public struct ContactPoint
	{
		public Vector3 point;
	}

	public class Collision
	{
		public Collider collider { get; internal set; }
		public GameObject gameObject { get { return collider.gameObject; } }
		public Transform transform { get { return collider.transform; } }
		public ContactPoint[] contacts { get; internal set; }
	}

	public struct RaycastHit
	{
		public Vector3 point;
		public Vector3 normal;
		public Collider collider { get; internal set; }
		public Transform transform { get { return collider == null ? null : collider.transform; } }
	}

	public static class Physics
	{
		public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
		public const int DefaultRaycastLayers = ~(1 << 2);
		internal static readonly List<Collider> colliders = new List<Collider>();
		internal static readonly List<Rigidbody> bodies = new List<Rigidbody>();
		static readonly HashSet<long> ignored = new HashSet<long>();
		static HashSet<long> touching = new HashSet<long>();
		static readonly Dictionary<int, Collider> byId = new Dictionary<int, Collider>();

		static long Key(Collider a, Collider b)
		{
			int x = a.GetInstanceID(), y = b.GetInstanceID();
			return x < y ? ((long)x << 32) | (uint)y : ((long)y << 32) | (uint)x;
		}

		// The project's layer collision matrix: pairs of layers whose colliders never touch.
		static readonly HashSet<int> ignoredLayerPairs = new HashSet<int>();
		public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
		{
			int key = Mathf.Min(layer1, layer2) * 32 + Mathf.Max(layer1, layer2);
			if (ignore) ignoredLayerPairs.Add(key); else ignoredLayerPairs.Remove(key);
		}

		public static void IgnoreCollision(Collider collider1, Collider collider2) { IgnoreCollision(collider1, collider2, true); }
		public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore)
		{
			if (ignore) ignored.Add(Key(collider1, collider2)); else ignored.Remove(Key(collider1, collider2));
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return Cast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
		}
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return Cast(ray, out hitInfo, maxDistance, layerMask);
		}
		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers)
		{
			return Cast(new Ray(start, end - start), out hitInfo, Vector3.Distance(start, end), layerMask);
		}

		static bool Cast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = new RaycastHit();
			float best = maxDistance;
			foreach (Collider c in colliders.ToArray())
			{
				if (!c.active || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
				Bounds b = c.bounds;
				float d;
				if (b.Contains(ray.origin) || !b.IntersectRay(ray, out d) || d > best) continue;
				best = d;
				Vector3 p = ray.GetPoint(d);
				hitInfo = new RaycastHit { point = p, normal = FaceNormal(b, p), collider = c };
			}
			return hitInfo.collider != null;
		}

		static Vector3 FaceNormal(Bounds b, Vector3 p)
		{
			Vector3 rel = p - b.center, ext = b.extents;
			float x = ext.x > 0f ? Mathf.Abs(rel.x) / ext.x : 0f, y = ext.y > 0f ? Mathf.Abs(rel.y) / ext.y : 0f, z = ext.z > 0f ? Mathf.Abs(rel.z) / ext.z : 0f;
			if (y >= x && y >= z) return rel.y >= 0f ? Vector3.up : Vector3.down;
			if (x >= z) return rel.x >= 0f ? Vector3.right : Vector3.left;
			return rel.z >= 0f ? Vector3.forward : Vector3.back;
		}

		internal static void Step()
		{
			float dt = Time.fixedDeltaTime;
			bodies.RemoveAll(r => r.destroyed);
			colliders.RemoveAll(c => c.destroyed);
			foreach (Rigidbody r in bodies.ToArray())
			{
				if (r.isKinematic || !r.gameObject.activeInHierarchy) continue;
				if (r.useGravity) r.velocity += gravity * dt;
				r.transform.position += Free(r, r.velocity * dt);
			}

			var active = colliders.FindAll(c => c.active);
			var body = active.ConvertAll(c => c.attachedRigidbody);
			var box = active.ConvertAll(c => c.bounds);
			for (int i = 0; i < active.Count; i++)
			{
				if (active[i].isTrigger || body[i] == null || body[i].isKinematic) continue;
				for (int j = 0; j < active.Count; j++)
				{
					if (active[j].isTrigger || body[j] == body[i] || Ignored(active[i], active[j]) || !box[i].Intersects(box[j])) continue;
					Vector3 push = Separation(box[i], box[j], body[i].constraints);
					if (push == Vector3.zero) continue;
					// The body is moved out of the overlap, but its velocity is left as it was.
					// Unity also removes the velocity into the surface. Here a dynamic body
					// resting on a floor keeps gaining downward speed from gravity each step and
					// is pushed back up each time.
					body[i].transform.position += push;
					box = active.ConvertAll(c => c.bounds);
				}
			}

			var now = new HashSet<long>();
			var begun = new List<Collider[]>();
			for (int i = 0; i < active.Count; i++)
			{
				Collider a = active[i];
				Rigidbody ra = body[i];
				for (int j = i + 1; j < active.Count; j++)
				{
					Collider b = active[j];
					Rigidbody rb = body[j];
					if (ra == null && rb == null || ra == rb) continue;
					long key = Key(a, b);
					if (Ignored(a, b) || !box[i].Intersects(box[j])) continue;
					now.Add(key);
					byId[a.GetInstanceID()] = a;
					byId[b.GetInstanceID()] = b;
					if (!touching.Contains(key)) begun.Add(new[] { a, b });
					else if (a.isTrigger || b.isTrigger) { Trigger("OnTriggerStay", a, b); }
				}
			}
			foreach (long key in touching)
			{
				if (now.Contains(key)) continue;
				Collider a, b;
				if (!byId.TryGetValue((int)(key >> 32), out a) || !byId.TryGetValue((int)key, out b)) continue;
				if (a.active && b.active && (a.isTrigger || b.isTrigger)) Trigger("OnTriggerExit", a, b);
			}
			touching = now;
			foreach (Collider[] pair in begun)
			{
				Collider a = pair[0], b = pair[1];
				if (!a.active || !b.active) continue;
				if (a.isTrigger || b.isTrigger) Trigger("OnTriggerEnter", a, b);
				else if (Dynamic(a) || Dynamic(b)) { Collide(a, b); Collide(b, a); }
			}
		}

		static bool Ignored(Collider a, Collider b)
		{
			int la = a.gameObject.layer, lb = b.gameObject.layer;
			return ignored.Contains(Key(a, b)) || ignoredLayerPairs.Contains(Mathf.Min(la, lb) * 32 + Mathf.Max(la, lb));
		}

		// The shortest way out of b for a along an axis that a may move on, leaving them touching by
		// a contact's skin; none where they only touch.
		static Vector3 Separation(Bounds a, Bounds b, RigidbodyConstraints frozen)
		{
			const float skin = 0.001f;
			Vector3 push = Vector3.zero;
			float best = Mathf.Infinity, least = Mathf.Infinity;
			for (int i = 0; i < 3; i++)
			{
				float down = a.max[i] - b.min[i], up = b.max[i] - a.min[i], depth = Mathf.Min(down, up);
				least = Mathf.Min(least, depth);
				if (depth >= best || (frozen & (RigidbodyConstraints)(2 << i)) != 0) continue;
				best = depth;
				push = Vector3.zero;
				push[i] = up <= down ? up - skin : skin - down;
			}
			return least > skin ? push : Vector3.zero;
		}

		// A move without the axes that the body's constraints freeze.
		static Vector3 Free(Rigidbody r, Vector3 move)
		{
			for (int i = 0; i < 3; i++)
				if ((r.constraints & (RigidbodyConstraints)(2 << i)) != 0) move[i] = 0f;
			return move;
		}

		static bool Dynamic(Collider c)
		{
			Rigidbody r = c.attachedRigidbody;
			return r != null && !r.isKinematic;
		}

		static void Trigger(string message, Collider a, Collider b)
		{
			Send(a, message, b);
			Send(b, message, a);
		}

		static void Collide(Collider self, Collider other)
		{
			Bounds x = self.bounds, y = other.bounds;
			Vector3 min = Vector3.Max(x.min, y.min), max = Vector3.Min(x.max, y.max);
			Vector3 point = (min + max) * 0.5f;
			var collision = new Collision
			{
				collider = other,
				contacts = new[] { new ContactPoint { point = point } }
			};
			Send(self, "OnCollisionEnter", collision);
		}

		// The message goes to the collider's GameObject and, if it differs, to its Rigidbody's.
		static void Send(Collider to, string message, object argument)
		{
			to.gameObject.SendMessage(message, argument, SendMessageOptions.DontRequireReceiver);
			Rigidbody r = to.attachedRigidbody;
			if (r != null && r.gameObject != to.gameObject && to.active) r.gameObject.SendMessage(message, argument, SendMessageOptions.DontRequireReceiver);
		}

		internal static void Reset()
		{
			colliders.Clear(); bodies.Clear(); ignored.Clear(); ignoredLayerPairs.Clear(); touching.Clear(); byId.Clear();
		}
	}
}
