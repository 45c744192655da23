// Stand-in for the Unity engine's object model (UnityEngine.Object and the core component types).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class Object
	{
		static int nextId;
		readonly int id = ++nextId;
		string objName = "";
		internal bool destroyed;

		/// <summary>
		/// Returns the stored name even after the object is destroyed, while in Unity reading name
		/// on a destroyed object throws.
		/// </summary>
		public virtual string name { get { return objName; } set { objName = value; } }
		public HideFlags hideFlags { get; set; }

		public override int GetHashCode() { return id; }
		public override bool Equals(object other) { return other is Object o ? this == o : other == null && destroyed; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		public static bool operator ==(Object a, Object b) {
			bool an = (object)a == null, bn = (object)b == null;
			if (an && bn) return true;
			if (an) return b.destroyed;
			if (bn) return a.destroyed;
			return (object)a == (object)b;
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return (object)o != null && !o.destroyed; }

		public static Object Instantiate(Object original) { return Cloner.Clone(original); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
			Object o = Cloner.Clone(original);
			Transform t = o is GameObject g ? g.transform : o is Component c ? c.transform : null;
			if (t != null) { t.position = position; t.rotation = rotation; }
			return o;
		}

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t) { if (obj) Engine.DestroyLater(obj, t); }
		public static void DestroyImmediate(Object obj) { if (obj) Engine.DestroyNow(obj); }
		/// <summary>
		/// The flag is ignored in this stub; Unity refuses to destroy an asset unless
		/// allowDestroyingAssets is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { DestroyImmediate(obj); }
		public static void DontDestroyOnLoad(Object target) {
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null) go.keepOnLoad = true;
		}

		public static Object FindObjectOfType(Type type) {
			Object[] all = FindObjectsOfType(type);
			return all.Length > 0 ? all[0] : null;
		}
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static Object[] FindObjectsOfType(Type type) {
			List<Object> found = new List<Object>();
			foreach (GameObject go in Engine.Objects()) {
				if (!go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) found.Add(go);
				foreach (Component c in go.components)
					if (type.IsInstanceOfType(c) && c) found.Add(c);
			}
			return found.ToArray();
		}
		public static T[] FindObjectsOfType<T>() where T : Object { return Array.ConvertAll(FindObjectsOfType(typeof(T)), o => (T)o); }
	}

	public partial class Component : Object { }
	public partial class Behaviour : Component { }
	public partial class MonoBehaviour : Behaviour { }
	public sealed partial class GameObject : Object { }
	public partial class Transform : Component { }

	public partial class ScriptableObject : Object
	{
		/// <summary>
		/// Only runs the type's constructor here; Unity's CreateInstance also calls Awake and
		/// OnEnable on the new instance.
		/// </summary>
		public static ScriptableObject CreateInstance(Type type) { return (ScriptableObject)Activator.CreateInstance(type, true); }
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
	}
}
