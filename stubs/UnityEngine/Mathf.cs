// Stand-in for UnityEngine.Mathf (not Unity): the functions the game calls, and a Perlin noise
// of our own.
using System;
using System.Globalization;

namespace UnityEngine
{
	public static class Mathf
	{
		public const float Infinity = float.PositiveInfinity;
		public const float PI = (float)Math.PI;
		public const float Deg2Rad = (float)(Math.PI / 180.0);
		public const float Rad2Deg = (float)(180.0 / Math.PI);

		public static float Sin(float f) { return (float)Math.Sin(f); }
		public static float Cos(float f) { return (float)Math.Cos(f); }
		public static float Tan(float f) { return (float)Math.Tan(f); }
		public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
		public static float Abs(float f) { return Math.Abs(f); }
		public static int Abs(int value) { return Math.Abs(value); }
		public static float Min(float a, float b) { return a < b ? a : b; }
		public static int Min(int a, int b) { return a < b ? a : b; }
		public static float Max(float a, float b) { return a > b ? a : b; }
		public static int Max(int a, int b) { return a > b ? a : b; }

		// Math.Round rounds halves to even, so 2.5 gives 2 and 3.5 gives 4.
		public static int RoundToInt(float f) { return (int)Math.Round(f); }
		public static int FloorToInt(float f) { return (int)Math.Floor(f); }

		public static float Clamp(float value, float min, float max)
		{
			if (value < min) return min;
			if (value > max) return max;
			return value;
		}

		public static int Clamp(int value, int min, int max)
		{
			if (value < min) return min;
			if (value > max) return max;
			return value;
		}

		public static float Clamp01(float value) { return Clamp(value, 0f, 1f); }

		public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }

		// 2D gradient noise: a pseudo-random unit gradient at each lattice point, quintic fade
		// between the four corners, scaled from about -0.707..0.707 to 0..1.
		public static float PerlinNoise(float x, float y)
		{
			double fx = Math.Floor(x), fy = Math.Floor(y);
			int ix = (int)(long)fx, iy = (int)(long)fy;
			double dx = x - fx, dy = y - fy;
			double n00 = Gradient(ix, iy, dx, dy);
			double n10 = Gradient(ix + 1, iy, dx - 1, dy);
			double n01 = Gradient(ix, iy + 1, dx, dy - 1);
			double n11 = Gradient(ix + 1, iy + 1, dx - 1, dy - 1);
			double u = Fade(dx), v = Fade(dy);
			double nx0 = n00 + (n10 - n00) * u;
			double nx1 = n01 + (n11 - n01) * u;
			double n = nx0 + (nx1 - nx0) * v;
			// Clamped to 0..1, whereas Unity's PerlinNoise may return values slightly below 0 or
			// above 1; the noise values here also differ from Unity's at the same point.
			return Clamp01((float)(0.5 + n / Math.Sqrt(2.0)));
		}

		// Unity 2018 printed floats through 7 significant digits, halves away from zero, and
		// never as "-0.0".
		internal static string Format(float v, int decimals)
		{
			// NaN, infinities and magnitudes too large for the decimal cast skip the decimal path
			// and use float's own formatting instead.
			if (float.IsNaN(v) || float.IsInfinity(v) || Math.Abs(v) > 1E27f)
				return v.ToString("F" + decimals, CultureInfo.InvariantCulture);
			decimal d = Math.Round((decimal)v, decimals, MidpointRounding.AwayFromZero);
			if (d == 0m) d = 0m;
			return d.ToString("F" + decimals, CultureInfo.InvariantCulture);
		}

		static double Fade(double t) { return t * t * t * (t * (t * 6 - 15) + 10); }

		static double Gradient(int ix, int iy, double dx, double dy)
		{
			uint h = (uint)ix * 0x8da6b343u ^ (uint)iy * 0xd8163841u;
			h ^= h >> 15;
			h *= 0x2c1b3c6du;
			h ^= h >> 12;
			h *= 0x297a2d39u;
			h ^= h >> 15;
			double a = (h & 0xffff) / 65536.0 * 2 * Math.PI;
			return Math.Cos(a) * dx + Math.Sin(a) * dy;
		}
	}
}
