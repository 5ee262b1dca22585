// Stand-in for UnityEngine.Random: a seedable xorshift128 generator.
namespace UnityEngine
{
	public static class Random
	{
		static uint s0, s1, s2, s3;
		static int currentSeed;

		static Random()
		{
			// The generator starts from seed 0 on first use, so every run gives the same sequence,
			// whereas Unity seeds its generator randomly at startup.
			InitState(0);
		}

		public static int seed
		{
			get { return currentSeed; }
			set { InitState(value); }
		}

		public static void InitState(int seed)
		{
			currentSeed = seed;
			s0 = (uint)seed;
			s1 = s0 * 1812433253u + 1u;
			s2 = s1 * 1812433253u + 1u;
			s3 = s2 * 1812433253u + 1u;
		}

		static uint Next()
		{
			uint t = s0 ^ (s0 << 11);
			s0 = s1;
			s1 = s2;
			s2 = s3;
			s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
			return s3;
		}

		public static float value
		{
			get { return (Next() & 0x7FFFFF) / 8388607f; }
		}

		public static float Range(float min, float max)
		{
			float t = value;
			return min + (max - min) * t;
		}

		public static int Range(int min, int max)
		{
			if (min < max)
				return min + (int)(Next() % (uint)(max - min));
			if (min > max)
				return min - (int)(Next() % (uint)(min - max));
			return min;
		}

		public static Vector2 insideUnitCircle
		{
			get
			{
				float angle = Range(0f, 2f * Mathf.PI);
				float radius = Mathf.Sqrt(value);
				return new Vector2(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius);
			}
		}

		public static Vector3 onUnitSphere
		{
			get
			{
				float z = Range(-1f, 1f);
				float angle = Range(0f, 2f * Mathf.PI);
				float r = Mathf.Sqrt(1f - z * z);
				return new Vector3(Mathf.Cos(angle) * r, Mathf.Sin(angle) * r, z);
			}
		}

		public static Vector3 insideUnitSphere
		{
			get { return onUnitSphere * Mathf.Pow(value, 1f / 3f); }
		}
	}
}
