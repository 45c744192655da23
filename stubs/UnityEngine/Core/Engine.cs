// Stand-in for Unity's player loop: object registry, lifecycle calls, frame steps, invokes and deferred destroys.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Engine
	{
		public static float frameTime = 1f / 30f;
		public static readonly List<Exception> errors = new List<Exception>();

		static List<GameObject> objects = new List<GameObject>();
		static List<Component> built = new List<Component>();
		static int buildDepth;
		static List<KeyValuePair<Object, float>> destroys = new List<KeyValuePair<Object, float>>();
		class Invocation { public MonoBehaviour mb; public string name; public float due, rate; }
		static List<Invocation> invokes = new List<Invocation>();

		public static void Reset() {
			foreach (GameObject go in objects) { go.destroyed = true; foreach (Component c in go.components) c.destroyed = true; }
			objects.Clear(); built.Clear(); buildDepth = 0; destroys.Clear(); invokes.Clear(); errors.Clear();
			Coroutines.Clear();
			SceneTable.Reset();
			PrefabTable.Reset();
			Resources.Clear();
			Time.Reset();
			Input.Reset();
			Application.Reset();
		}

		public static void Step() {
			Time.BeginFrame();
			SceneTable.ProcessPending();
			RunStarts();
			while (Time.fixedTime + Time.fixedDeltaTime <= Time.time) {
				Time.fixedTime += Time.fixedDeltaTime;
				Time.inFixed = true;
				CallAll("FixedUpdate");
				Time.inFixed = false;
				Coroutines.Resume(Coroutines.Fixed);
			}
			RunStarts();
			CallAll("Update");
			RunInvokes();
			Coroutines.Resume(Coroutines.Frame);
			CallAll("LateUpdate");
			// OnGUI gets one call per frame here, and GUI.Button answers from the host's pressed
			// caption; Unity calls OnGUI several times a frame, once per GUI event such as layout,
			// repaint and input.
			CallAll("OnGUI");
			GUI.pressed = null;
			Coroutines.Resume(Coroutines.EndOfFrame);
			RunDestroys();
			SceneTable.ProcessPending();
			Input.EndFrame();
		}

		public static void Run(float seconds) {
			int frames = Mathf.CeilToInt(seconds / frameTime);
			for (int i = 0; i < frames && !Application.quitRequested; i++) Step();
		}

		internal static void Register(GameObject go) { objects.Add(go); }
		public static List<GameObject> Objects() { return objects.FindAll(g => !g.destroyed); }
		internal static List<Transform> Subtree(Transform t) {
			List<Transform> list = new List<Transform> { t };
			for (int i = 0; i < list.Count; i++) list.AddRange(list[i].children);
			return list;
		}
		static List<MonoBehaviour> Behaviours(GameObject go) {
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (Component c in go.components) if (c is MonoBehaviour mb && !mb.destroyed) list.Add(mb);
			return list;
		}

		public static Type FindType(string name) {
			foreach (var asm in AppDomain.CurrentDomain.GetAssemblies()) {
				Type t = asm.GetType(name);
				if (t != null) return t;
			}
			foreach (var asm in AppDomain.CurrentDomain.GetAssemblies()) {
				Type[] types;
				try { types = asm.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { types = e.Types; }
				foreach (Type t in types) if (t != null && t.Name == name) return t;
			}
			return null;
		}

		// Building: scene builders and Instantiate add components first, then placeholders are filled and Awake runs.
		internal static bool building { get { return buildDepth > 0; } }
		internal static void BeginBuild() { buildDepth++; }
		internal static void EndBuild() {
			if (buildDepth == 1)
				for (int i = 0; i < built.Count; i++) if (built[i].serialized && !built[i].destroyed) Placeholders.Fill(built[i]);
			if (--buildDepth > 0) return;
			List<Component> list = built;
			built = new List<Component>();
			foreach (Component c in list) c.pendingBuild = false;
			foreach (Component c in list)
				if (c is MonoBehaviour mb && !mb.destroyed && !mb.awoken && mb.go.activeInHierarchy) Wake(mb);
		}

		internal static void ComponentAdded(Component c) {
			if (building || c.go.isAsset || c.go.placeholder) c.serialized = true;
			if (building) { c.pendingBuild = true; built.Add(c); return; }
			if (c.serialized) Placeholders.Fill(c);
			if (c is MonoBehaviour mb && c.go.activeInHierarchy) Wake(mb);
		}

		static void Wake(MonoBehaviour mb) {
			if (mb.pendingBuild || mb.awoken) return;
			mb.awoken = true;
			Messages.Call(mb, "Awake", null, false);
			if (mb.enabled && !mb.enableSent && !mb.destroyed && mb.go.activeInHierarchy) {
				mb.enableSent = true;
				Messages.Call(mb, "OnEnable", null, false);
			}
		}

		internal static void ActivationChanged(GameObject go, bool active) {
			foreach (Transform t in Subtree(go.transform))
				foreach (MonoBehaviour mb in Behaviours(t.gameObject)) {
					if (active) {
						if (!t.gameObject.activeInHierarchy || mb.pendingBuild) continue;
						if (!mb.awoken) Wake(mb);
						else if (mb.enabled && !mb.enableSent) { mb.enableSent = true; Messages.Call(mb, "OnEnable", null, false); }
					} else {
						Coroutines.Stop(mb, c => true);
						if (mb.enableSent) { mb.enableSent = false; Messages.Call(mb, "OnDisable", null, false); }
					}
				}
		}

		internal static void EnabledChanged(MonoBehaviour mb) {
			if (!mb.awoken || mb.go == null || !mb.go.activeInHierarchy) return;
			if (mb.enabled && !mb.enableSent) { mb.enableSent = true; Messages.Call(mb, "OnEnable", null, false); }
			else if (!mb.enabled && mb.enableSent) { mb.enableSent = false; Messages.Call(mb, "OnDisable", null, false); }
		}

		static bool Live(MonoBehaviour mb) { return !mb.destroyed && mb.enabled && mb.go.activeInHierarchy; }
		static List<MonoBehaviour> AllLive() {
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (GameObject go in objects)
				if (go.activeInHierarchy) foreach (MonoBehaviour mb in Behaviours(go)) if (mb.enabled && mb.awoken) list.Add(mb);
			return list;
		}
		static void RunStarts() {
			foreach (MonoBehaviour mb in AllLive())
				if (!mb.started && Live(mb)) {
					mb.started = true;
					object r = Messages.Call(mb, "Start", null, false);
					if (r is System.Collections.IEnumerator e) Coroutines.Start(mb, e, null);
				}
		}
		static void CallAll(string message) {
			foreach (MonoBehaviour mb in AllLive())
				if (mb.started && Live(mb)) Messages.Call(mb, message, null, false);
		}
		public static void SendToAll(string message, object value) {
			foreach (GameObject go in Objects()) Messages.Send(go, message, value);
		}

		internal static void AddInvoke(MonoBehaviour mb, string name, float time, float rate) {
			invokes.Add(new Invocation { mb = mb, name = name, due = Time.time + time, rate = rate });
		}
		internal static void CancelInvoke(MonoBehaviour mb, string name) {
			invokes.RemoveAll(i => i.mb == (object)mb && (name == null || i.name == name));
		}
		internal static bool IsInvoking(MonoBehaviour mb, string name) {
			return invokes.Exists(i => i.mb == (object)mb && i.name == name);
		}
		static void RunInvokes() {
			foreach (Invocation inv in invokes.ToArray()) {
				if (inv.mb.destroyed) { invokes.Remove(inv); continue; }
				if (inv.due > Time.time || !invokes.Contains(inv)) continue;
				if (inv.rate > 0f) inv.due += inv.rate; else invokes.Remove(inv);
				if (Messages.Find(inv.mb.GetType(), inv.name, null, false) == null) Debug.LogError("Trying to Invoke method: " + inv.mb.GetType().Name + "." + inv.name + " couldn't be called.");
				else Messages.Call(inv.mb, inv.name, null, false);
			}
		}

		internal static void DestroyLater(Object obj, float t) { destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + t)); }
		static void RunDestroys() {
			for (bool any = true; any;) {
				any = false;
				foreach (var d in destroys.ToArray())
					if (d.Value <= Time.time) { destroys.Remove(d); DestroyNow(d.Key); any = true; }
			}
		}

		internal static void DestroyNow(Object obj) {
			if (obj.destroyed) return;
			if (obj is GameObject go) {
				List<Transform> tree = Subtree(go.transform);
				foreach (Transform t in tree)
					foreach (MonoBehaviour mb in Behaviours(t.gameObject)) Stop(mb, true);
				foreach (Transform t in tree)
					foreach (MonoBehaviour mb in Behaviours(t.gameObject)) Stop(mb, false);
				go.transform.Detach();
				foreach (Transform t in tree) {
					foreach (Component c in t.gameObject.components) c.destroyed = true;
					t.gameObject.destroyed = true;
					objects.Remove(t.gameObject);
				}
			} else if (obj is Component c) {
				if (c is Transform) { Debug.LogError("Can't destroy Transform component of '" + c.name + "'."); return; }
				if (c is MonoBehaviour mb) { Stop(mb, true); Stop(mb, false); }
				c.destroyed = true;
				c.go.components.Remove(c);
			} else obj.destroyed = true;
		}
		static void Stop(MonoBehaviour mb, bool disable) {
			if (disable) {
				Coroutines.Stop(mb, c => true);
				CancelInvoke(mb, null);
				if (mb.enableSent) { mb.enableSent = false; Messages.Call(mb, "OnDisable", null, false); }
			} else if (mb.awoken) Messages.Call(mb, "OnDestroy", null, false);
		}

		internal static void UnloadScene() {
			foreach (GameObject go in Objects())
				if (go.transform.parent == null && !go.keepOnLoad && (go.hideFlags & HideFlags.DontSave) == 0) DestroyNow(go);
		}
	}
}
