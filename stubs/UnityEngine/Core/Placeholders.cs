// Stand-in for the scene data Unity would have deserialized: blank placeholders for unassigned serialized fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Placeholders
	{
		/// <summary>
		/// Unity follows nested serializable classes about ten levels deep; this stub fills
		/// placeholders only two levels down.
		/// </summary>
		const int MaxDepth = 2;
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static bool IsCore(Type t) {
			return t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour)
				|| t == typeof(MonoBehaviour) || t == typeof(Transform) || t == typeof(GameObject) || t == typeof(ScriptableObject);
		}
		internal static bool IsPlainSerializable(Type t) {
			return t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t) && !typeof(Object).IsAssignableFrom(t)
				&& t != typeof(string) && !(t.Namespace ?? "").StartsWith("System");
		}
		// Unity serializes lists and arrays only of the element types it serializes; others stay null.
		static bool IsListOf(Type t, out Type element) {
			element = t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
			return element != null && Serialized(element);
		}
		static bool Serialized(Type et) {
			return et.IsPrimitive || et.IsEnum || et == typeof(string) || typeof(Object).IsAssignableFrom(et) || IsPlainSerializable(et)
				|| (et.IsValueType && et.Namespace == "UnityEngine");
		}

		internal static void Fill(Component c) { FillFields(c, c.go, c.go.depth); }
		internal static void Fill(ScriptableObject so) { FillFields(so, null, 0); }

		static void FillFields(object target, GameObject owner, int depth) {
			for (Type t = target.GetType(); !IsCore(t); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(Fields)) {
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true))) continue;
					if (target is Component held && held.nulls != null && held.nulls.Contains(f.Name)) continue;
					Type ft = f.FieldType;
					object v = f.GetValue(target);
					// Unity leaves an unassigned object reference field null; here such a field
					// gets a blank placeholder object or component, or stays null past the depth
					// limit.
					if (typeof(Object).IsAssignableFrom(ft)) {
						if (v == null) f.SetValue(target, Make(ft, f.Name, owner, depth));
					} else if (ft.IsArray && ft.GetArrayRank() == 1 && Serialized(ft.GetElementType())) {
						Type et = ft.GetElementType();
						if (v == null) f.SetValue(target, v = Array.CreateInstance(et, 0));
						FillList((IList)v, et, f.Name, owner, depth);
					} else if (IsListOf(ft, out Type lt)) {
						if (v == null) f.SetValue(target, v = Activator.CreateInstance(ft));
						FillList((IList)v, lt, f.Name, owner, depth);
					} else if (ft == typeof(string)) {
						if (v == null) f.SetValue(target, "");
					} else if (IsPlainSerializable(ft) && depth < MaxDepth) {
						if (v == null && ft.GetConstructor(Type.EmptyTypes) != null) f.SetValue(target, v = Activator.CreateInstance(ft));
						if (v != null) FillFields(v, owner, depth + 1);
					}
				}
		}

		static void FillList(IList list, Type et, string name, GameObject owner, int depth) {
			for (int i = 0; i < list.Count; i++) {
				if (typeof(Object).IsAssignableFrom(et)) { if (list[i] == null) list[i] = Make(et, name + i, owner, depth); }
				else if (IsPlainSerializable(et) && list[i] != null && depth < MaxDepth) FillFields(list[i], owner, depth + 1);
			}
		}

		static Object Make(Type t, string name, GameObject owner, int depth) {
			if (t.IsAbstract) return null;
			bool part = t == typeof(GameObject) || t == typeof(Object) || typeof(Component).IsAssignableFrom(t);
			if (part && depth >= MaxDepth) return null;
			if (t == typeof(GameObject) || t == typeof(Object)) return Blank(name, owner, depth + 1);
			if (typeof(Component).IsAssignableFrom(t)) {
				GameObject g = Blank(name, owner, depth + 1);
				return t == typeof(Transform) ? g.transform : g.AddComponent(t);
			}
			if (typeof(ScriptableObject).IsAssignableFrom(t)) return ScriptableObject.CreateInstance(t);
			if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return null;
			Object o = (Object)Activator.CreateInstance(t, true);
			o.name = name;
			return o;
		}

		static GameObject Blank(string name, GameObject owner, int depth) {
			GameObject g = new GameObject(name, owner == null || owner.isAsset) { placeholder = true, depth = depth };
			if (owner != null) g.transform.AttachHidden(owner.transform);
			return g;
		}

		// A part that a placeholder creates when asked for it by Find or GetChild.
		internal static Transform Child(Transform parent, string name) {
			GameObject g = new GameObject(name, parent.gameObject.isAsset) { placeholder = true, depth = parent.gameObject.depth };
			g.transform.SetParent(parent, false);
			return g.transform;
		}

		// A prefab asset that Resources.Load gives when the game has no data for it.
		internal static GameObject Prefab(string name) { return new GameObject(name, true) { placeholder = true }; }
	}
}
