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

		public int length { get { return keyList.Count; } }

		public Keyframe this[int index] { get { return keyList[index]; } }

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			float slope = timeEnd == timeStart ? 0f : (valueEnd - valueStart) / (timeEnd - timeStart);
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
		}

		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
		}

		// Returns the new key's index, or -1 when a key already sits at that time.
		public int AddKey(Keyframe key)
		{
			int i = 0;
			while (i < keyList.Count && keyList[i].time < key.time) i++;
			if (i < keyList.Count && keyList[i].time == key.time) return -1;
			keyList.Insert(i, key);
			return i;
		}

		// The new key gets a smooth tangent: the slope between its neighbours.
		public int AddKey(float time, float value)
		{
			int i = AddKey(new Keyframe(time, value));
			if (i < 0 || keyList.Count < 2) return i;
			Keyframe before = keyList[Math.Max(i - 1, 0)], after = keyList[Math.Min(i + 1, keyList.Count - 1)];
			float slope = (after.value - before.value) / (after.time - before.time);
			keyList[i] = new Keyframe(time, value, slope, slope);
			return i;
		}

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
