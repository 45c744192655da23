// Stand-in for Unity's LayerMask: layer bits and the project's layer names (unknown names get the next free user layer).
namespace UnityEngine
{
	public struct LayerMask
	{
		static readonly string[] names = new string[32];

		static LayerMask() {
			string[] builtIn = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };
			for (int i = 0; i < builtIn.Length; i++) names[i] = builtIn[i];
		}

		int mask;

		public int value { get { return mask; } set { mask = value; } }

		public static implicit operator int(LayerMask m) { return m.mask; }
		public static implicit operator LayerMask(int i) { LayerMask m; m.mask = i; return m; }

		public static int NameToLayer(string layerName) {
			lock (names) {
				int free = -1;
				for (int i = 0; i < 32; i++) {
					if (names[i] == layerName) return i;
					if (free < 0 && i >= 8 && names[i] == null) free = i;
				}
				if (free >= 0) names[free] = layerName;
				return free;
			}
		}


	}
}
