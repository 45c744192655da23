// Stand-in for Unity's Input: keys pressed by the host for one frame, axes set by the host, no touches.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

		// The host presses a key: it is down (and held) for the next frame and released after it.
		public static void Press(KeyCode key) { down.Add(key); }
		public static void SetAxis(string axisName, float value) { axes[axisName] = value; }

		internal static void EndFrame() { up.Clear(); up.UnionWith(down); down.Clear(); }
		internal static void Reset() { down.Clear(); up.Clear(); axes.Clear(); mousePosition = Vector3.zero; }

		public static bool GetKey(KeyCode key) { return down.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
		public static float GetAxis(string axisName) { return axes.TryGetValue(axisName, out float v) ? v : 0f; }
		public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }
		public static Vector3 mousePosition { get; set; }
		public static Touch[] touches { get { return new Touch[0]; } }
		public static int touchCount { get { return 0; } }
		public static Touch GetTouch(int index) { return touches[index]; }
	}
}
