// Stand-in for Unity's Instantiate: deep copy of an object hierarchy, references inside it remapped to the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Cloner
	{
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly object Keep = new object();

		internal static Object Clone(Object original) {
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			if (original is GameObject || original is Component) {
				GameObject src = original as GameObject ?? ((Component)original).gameObject;
				var pairs = new List<KeyValuePair<Component, Component>>();
				Engine.BeginBuild();
				GameObject root = Copy(src, null, map, pairs);
				root.name = src.name + "(Clone)";
				foreach (var p in pairs) CopyFields(p.Key, p.Value, map, 0);
				Engine.EndBuild();
				return (Object)map[original];
			}
			Object copy = (Object)Create(original.GetType());
			CopyFields(original, copy, map, 0);
			copy.name = original.name + "(Clone)";
			return copy;
		}

		static object Create(Type t) {
			return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
		}

		static GameObject Copy(GameObject src, Transform parent, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs) {
			GameObject dst = new GameObject(src.name, false) {
				tag = src.tag, layer = src.layer, activeFlag = src.activeFlag, placeholder = src.placeholder, depth = src.depth, hideFlags = src.hideFlags
			};
			map[src] = dst;
			Transform st = src.transform, dt = dst.transform;
			map[st] = dt;
			if (parent != null) {
				if (src.hiddenChild) dt.AttachHidden(parent); else dt.SetParent(parent, false);
			}
			dt.localPosition = parent == null ? st.position : st.localPosition;
			dt.localRotation = parent == null ? st.rotation : st.localRotation;
			dt.localScale = st.localScale;
			foreach (Component c in src.components) {
				if (c is Transform || c.destroyed) continue;
				Component d = dst.Attach(c.GetType());
				d.serialized = c.serialized;
				d.nulls = c.nulls;
				if (c is Behaviour b) ((Behaviour)d).enabled = b.enabled;
				map[c] = d;
				pairs.Add(new KeyValuePair<Component, Component>(c, d));
			}
			foreach (Transform child in st.children.ToArray())
				if (!child.destroyed) Copy(child.gameObject, dt, map, pairs);
			return dst;
		}

		static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth) {
			// Copies each declared instance field up the type chain, and that includes private
			// fields without SerializeField: only readonly and NonSerialized fields are skipped.
			// Unity's Instantiate copies only serialized fields and leaves other private fields at
			// their initial values.
			for (Type t = src.GetType(); !Placeholders.IsCore(t); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(Fields)) {
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
					object v = CopyValue(f.GetValue(src), map, depth);
					if (v != Keep) f.SetValue(dst, v);
				}
		}

		static object CopyValue(object v, Dictionary<object, object> map, int depth) {
			if (v == null || v is string || v.GetType().IsValueType) return v;
			if (v is Object o) return map.TryGetValue(o, out object m) ? m : o;
			if (depth > 8) return Keep;
			Type t = v.GetType();
			if (v is Array a && t.GetArrayRank() == 1) {
				Array copy = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) copy.SetValue(Element(a.GetValue(i), map, depth), i);
				return copy;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
				IList copy = (IList)Activator.CreateInstance(t);
				foreach (object e in (IList)v) copy.Add(Element(e, map, depth));
				return copy;
			}
			if (Placeholders.IsPlainSerializable(t)) {
				object copy = Create(t);
				CopyFields(v, copy, map, depth + 1);
				return copy;
			}
			return Keep;
		}

		static object Element(object e, Dictionary<object, object> map, int depth) {
			object c = CopyValue(e, map, depth + 1);
			return c == Keep ? e : c;
		}
	}
}
