// Stand-in for Unity's Application and level loading: a scene table registered by the host, built on load.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }
	public enum SystemLanguage { Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, Unknown }

	// The scenes the host registers: index and name -> a builder that creates the root objects and their components.
	public static class SceneTable
	{
		class Entry { public int index; public string name; public Action build; }
		static readonly List<Entry> scenes = new List<Entry>();
		static Entry pending;
		static AsyncOperation pendingOp;

		public static void Register(int index, string name, Action build) {
			scenes.RemoveAll(e => e.index == index || e.name == name);
			scenes.Add(new Entry { index = index, name = name, build = build });
		}

		// Creates an object at a path such as "UI Root/Camera/Panel" (missing parents are made too) with the given components.
		public static GameObject Create(string path, params Type[] components) {
			Transform parent = null;
			string[] parts = path.Split('/');
			for (int i = 0; i < parts.Length - 1; i++) {
				Transform next = parent != null ? parent.Find(parts[i]) : GameObject.Find("/" + parts[i])?.transform;
				if (next == null) { next = new GameObject(parts[i]).transform; next.SetParent(parent, false); }
				parent = next;
			}
			GameObject go = new GameObject(parts[parts.Length - 1]);
			go.transform.SetParent(parent, false);
			foreach (Type t in components) go.AddComponent(t);
			return go;
		}

		internal static void Reset() { scenes.Clear(); pending = null; pendingOp = null; }

		static AsyncOperation Request(Entry e) {
			AsyncOperation op = new AsyncOperation();
			if (e == null) { Debug.LogError("Level couldn't be loaded because it has not been added to the build settings."); op.done = true; return op; }
			pending = e; pendingOp = op;
			return op;
		}
		internal static AsyncOperation Request(int index) { return Request(scenes.Find(e => e.index == index)); }
		internal static AsyncOperation Request(string name) { return Request(scenes.Find(e => e.name == name)); }

		internal static void ProcessPending() {
			if (pending == null) return;
			Entry e = pending; AsyncOperation op = pendingOp;
			pending = null; pendingOp = null;
			Engine.UnloadScene();
			Application.loadedLevel = e.index;
			Application.loadedLevelName = e.name;
			Time.levelLoadTime = Time.time;
			Engine.BeginBuild();
			try { e.build?.Invoke(); } finally { Engine.EndBuild(); }
			op.done = true;
			Engine.SendToAll("OnLevelWasLoaded", e.index);
		}
	}

	public static class Application
	{
		public static bool quitRequested;
		public static int loadedLevel { get; internal set; } = -1;
		public static string loadedLevelName { get; internal set; } = "";
		/// <summary>
		/// Always reports Android, whatever machine runs the code; Unity reports the platform the
		/// player actually runs on.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		/// <summary>
		/// Settable here, while Unity's systemLanguage is read-only.
		/// </summary>
		public static SystemLanguage systemLanguage { get; set; } = MachineLanguage();
		// The machine's interface language, as Unity reads the system's.
		static SystemLanguage MachineLanguage() {
			System.Globalization.CultureInfo c = System.Globalization.CultureInfo.CurrentUICulture;
			while (!c.Parent.Equals(System.Globalization.CultureInfo.InvariantCulture)) c = c.Parent;
			return Enum.TryParse(c.EnglishName, out SystemLanguage l) ? l : SystemLanguage.Unknown;
		}
		public static int targetFrameRate { get; set; } = -1;

		internal static void Reset() { quitRequested = false; loadedLevel = -1; loadedLevelName = ""; systemLanguage = MachineLanguage(); targetFrameRate = -1; }

		public static void LoadLevel(int index) { SceneTable.Request(index); }
		public static void LoadLevel(string name) { SceneTable.Request(name); }
		public static AsyncOperation LoadLevelAsync(int index) { return SceneTable.Request(index); }
		public static AsyncOperation LoadLevelAsync(string name) { return SceneTable.Request(name); }
		/// <summary>
		/// Only writes the address to the console; Unity hands it to the system's browser or
		/// handler.
		/// </summary>
		public static void OpenURL(string url) { Console.WriteLine("OpenURL: " + url); }
		/// <summary>
		/// Only sets quitRequested, which Engine.Run checks between frames; Unity shuts the player
		/// down.
		/// </summary>
		public static void Quit() { quitRequested = true; }
	}
}
