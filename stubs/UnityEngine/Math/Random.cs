// Stand-in for Unity's Random: a seeded generator, so runs repeat exactly.
namespace UnityEngine
{
	public static class Random
	{
		static int _seed;
		static System.Random _rng = new System.Random(0);

		public static int seed {
			get { return _seed; }
			set { _seed = value; _rng = new System.Random(value); }
		}

		/// <summary>
		/// Never returns 1 here; Unity's value can be 1.
		/// </summary>
		public static float value { get { return (float)_rng.NextDouble(); } }

		public static int Range(int min, int max) { return min < max ? _rng.Next(min, max) : min; }
		public static float Range(float min, float max) { return min + (max - min) * value; }

		public static Vector2 insideUnitCircle {
			get {
				Vector2 v;
				do v = new Vector2(value * 2f - 1f, value * 2f - 1f); while (v.sqrMagnitude > 1f);
				return v;
			}
		}
		public static Vector3 insideUnitSphere {
			get {
				Vector3 v;
				do v = new Vector3(value * 2f - 1f, value * 2f - 1f, value * 2f - 1f); while (v.sqrMagnitude > 1f);
				return v;
			}
		}
	}
}
