// Stand-in for UnityEngine's AnimationCurve and Keyframe (not Unity): keys joined by cubic
// Hermite segments, held at the first and last value outside them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Keyframe
	{
		public float time;
		public float value;
		public float inTangent;
		public float outTangent;

		public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }

		public Keyframe(float time, float value, float inTangent, float outTangent)
		{
			this.time = time;
			this.value = value;
			this.inTangent = inTangent;
			this.outTangent = outTangent;
		}
	}

	[Serializable]
	public class AnimationCurve
	{
		List<Keyframe> keyList = new List<Keyframe>();

		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

		public Keyframe[] keys
		{
			get { return keyList.ToArray(); }
			set
			{
				keyList = new List<Keyframe>(value ?? new Keyframe[0]);
				keyList.Sort((p, q) => p.time.CompareTo(q.time));
			}
		}

		/// <summary>
		/// Outside the keys, this curve always holds the end values. In Unity that is only the
		/// default, and preWrapMode and postWrapMode can make the curve loop or ping-pong instead.
		/// </summary>
		public float Evaluate(float time)
		{
			int n = keyList.Count;
			if (n == 0) return 0f;
			if (time <= keyList[0].time) return keyList[0].value;
			if (time >= keyList[n - 1].time) return keyList[n - 1].value;
			int i = 1;
			while (keyList[i].time < time) i++;
			Keyframe k0 = keyList[i - 1], k1 = keyList[i];
			float dt = k1.time - k0.time;
			if (dt <= 0f) return k1.value;
			if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
			float s = (time - k0.time) / dt;
			float s2 = s * s, s3 = s2 * s;
			return (2f * s3 - 3f * s2 + 1f) * k0.value
				+ (s3 - 2f * s2 + s) * k0.outTangent * dt
				+ (-2f * s3 + 3f * s2) * k1.value
				+ (s3 - s2) * k1.inTangent * dt;
		}
	}
}
