// Stand-in for Unity's message dispatch: finds a method by name on a MonoBehaviour (any visibility, most-derived first).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Messages
	{
		static readonly Dictionary<KeyValuePair<Type, string>, List<MethodInfo>> cache = new Dictionary<KeyValuePair<Type, string>, List<MethodInfo>>();

		static List<MethodInfo> Candidates(Type type, string name) {
			var key = new KeyValuePair<Type, string>(type, name);
			if (cache.TryGetValue(key, out List<MethodInfo> list)) return list;
			list = new List<MethodInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1) list.Add(m);
			cache[key] = list;
			return list;
		}

		public static MethodInfo Find(Type type, string name, object value, bool hasValue) {
			MethodInfo none = null, one = null;
			foreach (MethodInfo m in Candidates(type, name)) {
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length == 0) { if (none == null) none = m; }
				else if (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value)) {
					if (one == null || (one.DeclaringType == m.DeclaringType && ps[0].ParameterType.IsSubclassOf(one.GetParameters()[0].ParameterType))) one = m;
				}
			}
			return hasValue ? one ?? none : none ?? one;
		}

		public static object Invoke(object target, MethodInfo m, object value) {
			try {
				return m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { value });
			} catch (TargetInvocationException e) {
				Engine.errors.Add(e.InnerException);
				Debug.LogException(e.InnerException);
				return null;
			}
		}

		// Calls the named method on one behaviour; returns its result (null when absent).
		public static object Call(MonoBehaviour mb, string name, object value, bool hasValue) {
			MethodInfo m = Find(mb.GetType(), name, value, hasValue);
			return m == null ? null : Invoke(mb, m, value);
		}

		// Sends a message to every behaviour of an active object; IEnumerator results run as coroutines.
		public static bool Send(GameObject go, string name, object value) {
			if (!go.activeInHierarchy) return false;
			bool any = false;
			foreach (Component c in go.components.ToArray()) {
				if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
				MethodInfo m = Find(mb.GetType(), name, value, value != null);
				if (m == null) continue;
				any = true;
				if (Invoke(mb, m, value) is IEnumerator e) Coroutines.Start(mb, e, null);
			}
			// Unity's SendMessage by default logs an error when no behaviour has the method; this
			// stub only returns false.
			return any;
		}
	}
}
