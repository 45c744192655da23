// Stand-in for Unity's GameObject: components, tag, layer, active state, lookups and messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed partial class GameObject
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeFlag = true, keepOnLoad, isAsset, placeholder, hiddenChild;
		internal int depth;
		Transform tr;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, false) { }
		public GameObject(string name, params Type[] components) : this(name) {
			foreach (Type t in components) AddComponent(t);
		}
		internal GameObject(string name, bool asset) {
			this.name = name;
			isAsset = asset;
			tr = new Transform();
			tr.go = this;
			components.Add(tr);
			if (!asset) Engine.Register(this);
		}

		public GameObject gameObject { get { return this; } }
		public Transform transform { get { return tr; } }
		/// <summary>
		/// Any string is accepted and stored; Unity rejects a tag not defined in its tag manager
		/// with an error, as it also does in CompareTag and FindGameObjectsWithTag.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }
		public bool CompareTag(string tag) { return this.tag == tag; }

		public bool activeSelf { get { return activeFlag; } }
		public bool activeInHierarchy {
			get { return activeFlag && !isAsset && !destroyed && (tr.parent == null || tr.parent.gameObject.activeInHierarchy); }
		}
		[Obsolete] public bool active { get { return activeInHierarchy; } set { SetActive(value); } }
		public void SetActive(bool value) {
			if (value == activeFlag) return;
			bool was = activeInHierarchy;
			activeFlag = value;
			bool now = activeInHierarchy;
			if (was != now) Engine.ActivationChanged(this, now);
		}

		public Component AddComponent(Type type) {
			if (type == typeof(Transform)) return tr;
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type need in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
					if (need != null && GetComponent(need) == null) AddComponent(need);
			return Attach(type);
		}
		internal Component Attach(Type type) {
			Component c = (Component)Activator.CreateInstance(type, true);
			c.go = this;
			components.Add(c);
			Engine.ComponentAdded(c);
			return c;
		}
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		/// <summary>
		/// An unknown class name makes FindType give null, and AddComponent then throws; Unity logs
		/// an error and returns null instead.
		/// </summary>
		public Component AddComponent(string className) { return AddComponent(Engine.FindType(className)); }

		public Component GetComponent(Type type) {
			foreach (Component c in components)
				if (type.IsInstanceOfType(c) && !c.destroyed) return c;
			// On a placeholder object, a missing concrete component type is added and returned
			// instead of null; Unity's GetComponent just returns null.
			if (placeholder && !type.IsAbstract && !type.IsInterface && typeof(Component).IsAssignableFrom(type)) return AddComponent(type);
			return null;
		}
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(string type) { Type t = Engine.FindType(type); return t == null ? null : GetComponent(t); }

		public Component[] GetComponents(Type type) {
			return components.FindAll(c => type.IsInstanceOfType(c) && !c.destroyed).ToArray();
		}
		public T[] GetComponents<T>() { return Array.ConvertAll(GetComponents(typeof(T)), c => (T)(object)c); }

		public Component GetComponentInChildren(Type type) {
			Component[] all = GetComponentsInChildren(type, false);
			return all.Length > 0 ? all[0] : null;
		}
		public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T)); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) {
			List<Component> found = new List<Component>();
			Collect(type, includeInactive, found);
			return found.ToArray();
		}
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
			return Array.ConvertAll(GetComponentsInChildren(typeof(T), includeInactive), c => (T)(object)c);
		}
		void Collect(Type type, bool includeInactive, List<Component> found) {
			if (!includeInactive && !activeInHierarchy) return;
			foreach (Component c in components)
				if (type.IsInstanceOfType(c) && !c.destroyed) found.Add(c);
			foreach (Transform child in tr.children) child.gameObject.Collect(type, includeInactive, found);
		}
		public Component GetComponentInParent(Type type) {
			for (Transform t = tr; t != null; t = t.parent) {
				if (!t.gameObject.activeInHierarchy) continue;
				foreach (Component c in t.gameObject.components)
					if (type.IsInstanceOfType(c) && !c.destroyed) return c;
			}
			return null;
		}
		public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) {
			if (!Messages.Send(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
		public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) {
			bool any = false;
			foreach (Transform t in Engine.Subtree(tr)) any |= Messages.Send(t.gameObject, methodName, parameter);
			if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
		}
		public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) {
			bool any = false;
			for (Transform t = tr; t != null; t = t.parent) any |= Messages.Send(t.gameObject, methodName, value);
			if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessageUpwards " + methodName + " has no receiver!");
		}

		public static GameObject Find(string name) {
			bool rooted = name.StartsWith("/");
			string[] parts = name.Trim('/').Split(new[] { '/' }, 2);
			foreach (GameObject go in Engine.Objects()) {
				if (go.placeholder || go.name != parts[0] || !go.activeInHierarchy) continue;
				if (rooted && go.tr.parent != null) continue;
				if (parts.Length == 1) return go;
				Transform t = go.tr.Find(parts[1]);
				if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
			}
			return null;
		}
		public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
		public static GameObject FindGameObjectWithTag(string tag) {
			GameObject[] all = FindGameObjectsWithTag(tag);
			return all.Length > 0 ? all[0] : null;
		}
		public static GameObject[] FindGameObjectsWithTag(string tag) {
			return Engine.Objects().FindAll(go => go.tag == tag && go.activeInHierarchy).ToArray();
		}
	}
}
