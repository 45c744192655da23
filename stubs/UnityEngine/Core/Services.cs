// Stand-in for Unity's runtime services: Time (fixed step per frame), Debug (stdout), Screen, SystemInfo, PlayerPrefs (JSON file).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class Time
	{
		internal static bool inFixed;
		internal static float levelLoadTime;
		static float scaledDelta;
		public static float time { get; private set; }
		public static float deltaTime { get { return inFixed ? fixedDeltaTime : scaledDelta; } }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float fixedTime { get; internal set; }
		/// <summary>
		/// Unity reads this from the real clock; here it only advances by the host's frame time in
		/// BeginFrame.
		/// </summary>
		public static float realtimeSinceStartup { get; private set; }
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get; private set; }

		internal static void BeginFrame() {
			frameCount++;
			scaledDelta = Engine.frameTime * timeScale;
			time += scaledDelta;
			realtimeSinceStartup += Engine.frameTime;
		}
		internal static void Reset() {
			inFixed = false; levelLoadTime = 0f; scaledDelta = 0f; time = 0f; fixedTime = 0f;
			realtimeSinceStartup = 0f; timeScale = 1f; frameCount = 0; fixedDeltaTime = 0.02f;
		}
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		public static void Log(object message, Object context) { Log(message); }
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
		public static void LogWarning(object message, Object context) { LogWarning(message); }
		public static void LogError(object message) { Console.WriteLine("Error: " + message); }
		public static void LogError(object message, Object context) { LogError(message); }
		public static void LogException(Exception exception) { Console.WriteLine("Exception: " + exception); }
		public static void LogException(Exception exception, Object context) { LogException(exception); }
		/// <summary>
		/// The Draw calls and Break do nothing here; Unity draws these lines in the editor's Scene
		/// view, and Break pauses the editor.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
		public static void DrawRay(Vector3 start, Vector3 dir) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
		public static void Break() { }
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class Screen
	{
		/// <summary>
		/// Unity's Screen size is read-only and reports the real window; here it is settable and
		/// starts at 1280 by 720.
		/// </summary>
		public static int width { get; set; } = 1280;
		public static int height { get; set; } = 720;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}

	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier { get; set; } = "0123456789abcdef0123456789abcdef";
		public static bool supportsImageEffects { get { return false; } }
	}

	public static class PlayerPrefs
	{
		class Store {
			public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
			public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
			public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
		}
		static string file = "PlayerPrefs.json";
		static Store store;

		// Points the prefs at another file (tests); the values are read again from it.
		public static void UseFile(string path) { file = path; store = null; }

		static Store Values() {
			if (store == null) store = File.Exists(file) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(file)) : new Store();
			return store;
		}
		static Store Cleared(string key) { Store s = Values(); s.ints.Remove(key); s.floats.Remove(key); s.strings.Remove(key); return s; }

		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { return Values().ints.TryGetValue(key, out int v) ? v : defaultValue; }
		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static float GetFloat(string key, float defaultValue) { return Values().floats.TryGetValue(key, out float v) ? v : defaultValue; }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { return Values().strings.TryGetValue(key, out string v) ? v : defaultValue; }
		/// <summary>
		/// Each Set writes the whole file at once, whereas Unity keeps changes in memory until Save
		/// or quit.
		/// </summary>
		public static void SetInt(string key, int value) { Cleared(key).ints[key] = value; Save(); }
		public static void SetFloat(string key, float value) { Cleared(key).floats[key] = value; Save(); }
		public static void SetString(string key, string value) { Cleared(key).strings[key] = value; Save(); }
		public static bool HasKey(string key) { Store s = Values(); return s.ints.ContainsKey(key) || s.floats.ContainsKey(key) || s.strings.ContainsKey(key); }
		public static void DeleteAll() { store = new Store(); Save(); }
		public static void Save() { File.WriteAllText(file, JsonSerializer.Serialize(Values())); }
	}
}
