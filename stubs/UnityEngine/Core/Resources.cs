// Stand-in for Unity's Resources: ScriptableObject assets read from Resources/<path>.json, other assets blank placeholders.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
		static readonly JsonSerializerOptions options = new JsonSerializerOptions {
			IncludeFields = true,
			NumberHandling = JsonNumberHandling.AllowReadingFromString | JsonNumberHandling.AllowNamedFloatingPointLiterals,
			Converters = { new JsonStringEnumConverter() }
		};

		internal static void Clear() { cache.Clear(); }

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static Object Load(string path, Type type) {
			string key = type.FullName + ":" + path;
			if (!cache.TryGetValue(key, out Object asset)) cache[key] = asset = Create(path, type);
			return asset;
		}
		public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }
		public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }
		public static ResourceRequest LoadAsync(string path, Type type) { return new ResourceRequest { loaded = Load(path, type), done = true }; }

		static Object Create(string path, Type type) {
			string name = path.Substring(path.LastIndexOf('/') + 1);
			string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
			if (File.Exists(file)) {
				JsonObject json = JsonNode.Parse(File.ReadAllText(file), null, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }).AsObject();
				Type t = typeof(ScriptableObject).IsAssignableFrom(type) ? type : AssetType(json);
				if (t != null && type.IsAssignableFrom(t)) {
					json.Remove("$type");
					ScriptableObject so = (ScriptableObject)json.Deserialize(t, options);
					so.name = name;
					Placeholders.Fill(so);
					return so;
				}
			}
			if (typeof(ScriptableObject).IsAssignableFrom(type)) return null;
			if (type == typeof(GameObject) || type == typeof(Object)) return PrefabTable.Compose(path) ?? Placeholders.Prefab(name);
			if (typeof(Component).IsAssignableFrom(type)) return type.IsAbstract ? null : (PrefabTable.Compose(path) ?? Placeholders.Prefab(name)).GetComponent(type);
			if (type.IsAbstract || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return null;
			Object o = (Object)Activator.CreateInstance(type, true);
			o.name = name;
			return o;
		}

		// An untyped load names its asset class in "$type", or takes the ScriptableObject class whose fields hold every key.
		static Type AssetType(JsonObject json) {
			if (json["$type"] != null) return Engine.FindType((string)json["$type"]);
			Type best = null;
			foreach (var asm in AppDomain.CurrentDomain.GetAssemblies()) {
				Type[] types;
				try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types; }
				foreach (Type t in types) {
					if (t == null || t.IsAbstract || !typeof(ScriptableObject).IsAssignableFrom(t)) continue;
					bool all = true;
					foreach (var p in json) all &= t.GetField(p.Key, BindingFlags.Instance | BindingFlags.Public) != null;
					if (all && (best == null || t.GetFields().Length < best.GetFields().Length)) best = t;
				}
			}
			return best;
		}
	}

	// The prefab table: the host registers how the prefabs under a folder of Resources are composed, as the
	// engine's prefab assets held them. A path that no folder composes loads as a blank placeholder.
	public static class PrefabTable
	{
		static readonly List<KeyValuePair<string, Func<string, GameObject>>> folders = new List<KeyValuePair<string, Func<string, GameObject>>>();

		// compose gets the path under the folder (e.g. "T34@Proxy" for "Units/Proxy/") and returns the prefab, or null.
		public static void Register(string folder, Func<string, GameObject> compose) {
			folders.RemoveAll(f => f.Key == folder);
			folders.Add(new KeyValuePair<string, Func<string, GameObject>>(folder, compose));
		}

		// Creates a part of a prefab at a path under root (missing parents are made too), or the root itself
		// when root is null; the part is an asset, as Instantiate copies it into the scene.
		public static GameObject Create(GameObject root, string path, params Type[] components) {
			Transform parent = root == null ? null : root.transform;
			string[] parts = path.Split('/');
			for (int i = 0; i < parts.Length - 1; i++) {
				Transform next = parent.Find(parts[i]);
				if (next == null) { next = new GameObject(parts[i], true).transform; next.SetParent(parent, false); }
				parent = next;
			}
			GameObject go = new GameObject(parts[parts.Length - 1], true);
			if (parent != null) go.transform.SetParent(parent, false);
			foreach (Type t in components) go.AddComponent(t);
			return go;
		}

		// Fields of a prefab component that the asset holds empty: set to null, and no placeholder fills them.
		public static void KeepNull(Component component, params string[] fields) {
			if (component.nulls == null) component.nulls = new HashSet<string>();
			foreach (string field in fields) {
				component.nulls.Add(field);
				component.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(component, null);
			}
		}

		internal static GameObject Compose(string path) {
			foreach (var f in folders)
				if (path.StartsWith(f.Key, StringComparison.Ordinal)) return f.Value(path.Substring(f.Key.Length));
			return null;
		}

		internal static void Reset() { folders.Clear(); }
	}
}
