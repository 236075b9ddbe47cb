// Stand-in for UnityEngine's Ray and Bounds (not Unity): a ray with a unit direction and an
// axis-aligned box, for the physics stand-in's tests.
using System;

namespace UnityEngine
{
	public struct Ray
	{
		Vector3 m_Origin;
		Vector3 m_Direction;

		public Ray(Vector3 origin, Vector3 direction)
		{
			m_Origin = origin;
			m_Direction = direction.normalized;
		}

		public Vector3 origin { get { return m_Origin; } set { m_Origin = value; } }
		public Vector3 direction { get { return m_Direction; } set { m_Direction = value.normalized; } }

		public Vector3 GetPoint(float distance) { return m_Origin + m_Direction * distance; }
	}

	public struct Bounds
	{
		Vector3 m_Center;
		Vector3 m_Extents;

		public Bounds(Vector3 center, Vector3 size)
		{
			m_Center = center;
			m_Extents = size * 0.5f;
		}

		/// <summary>
		/// Unity's Bounds also has a size property, twice the extents. This stub offers only center
		/// and extents.
		/// </summary>
		public Vector3 center { get { return m_Center; } set { m_Center = value; } }
		public Vector3 extents { get { return m_Extents; } set { m_Extents = value; } }
		public Vector3 min { get { return m_Center - m_Extents; } }
		public Vector3 max { get { return m_Center + m_Extents; } }

		public bool Contains(Vector3 point)
		{
			Vector3 lo = min, hi = max;
			return point.x >= lo.x && point.x <= hi.x && point.y >= lo.y && point.y <= hi.y && point.z >= lo.z && point.z <= hi.z;
		}

		public bool Intersects(Bounds other)
		{
			Vector3 lo = min, hi = max, olo = other.min, ohi = other.max;
			return lo.x <= ohi.x && hi.x >= olo.x && lo.y <= ohi.y && hi.y >= olo.y && lo.z <= ohi.z && hi.z >= olo.z;
		}

		// Slab test. distance is where the ray enters the box; it is negative when the ray
		// starts inside.
		public bool IntersectRay(Ray ray, out float distance)
		{
			double tNear = double.NegativeInfinity, tFar = double.PositiveInfinity;
			Vector3 o = ray.origin, d = ray.direction, lo = min, hi = max;
			for (int axis = 0; axis < 3; axis++)
			{
				if (Math.Abs(d[axis]) < 1E-12f)
				{
					if (o[axis] < lo[axis] || o[axis] > hi[axis])
					{
						distance = 0f;
						return false;
					}
					continue;
				}
				double t1 = (lo[axis] - o[axis]) / (double)d[axis];
				double t2 = (hi[axis] - o[axis]) / (double)d[axis];
				if (t1 > t2) { double t = t1; t1 = t2; t2 = t; }
				if (t1 > tNear) tNear = t1;
				if (t2 < tFar) tFar = t2;
			}
			if (tNear > tFar || tFar < 0)
			{
				distance = 0f;
				return false;
			}
			distance = (float)tNear;
			return true;
		}

		public void Encapsulate(Vector3 point)
		{
			SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point));
		}

		/// <summary>
		/// This is private here. In Unity, SetMinMax is a public member of Bounds.
		/// </summary>
		void SetMinMax(Vector3 lo, Vector3 hi)
		{
			m_Extents = (hi - lo) * 0.5f;
			m_Center = lo + m_Extents;
		}
	}
}
