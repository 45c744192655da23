// The host's commands for trying map props and developer tools: load a level, add a component to a scene object and
// link its fields as a developer does in the editor, press an OnGUI button, and show objects' state
// and components' values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;

public static partial class Commands
{
	// level Name|index: loads that scene, as Application.LoadLevel does.
	static void Level(string arg) {
		if (int.TryParse(arg, out int index)) Application.LoadLevel(index); else Application.LoadLevel(arg);
	}

	// add path/to/object Type: adds the component to that object (made at that path if there is none), as a developer
	// does in the editor; its object fields stay empty until linked.
	static void Add(string rest) {
		string path = rest.Substring(0, rest.LastIndexOf(' ')), typeName = rest.Substring(rest.LastIndexOf(' ') + 1);
		Type t = Engine.FindType(typeName) ?? throw new Exception("no type " + typeName);
		GameObject go = FindPath(path) ?? SceneTable.Create(path);
		go.AddComponent(t);
	}

	// link Type.field path/to/object (or LiveType): points the live component's field at that object, or at the object of
	// the live component of that type (its GameObject, its Transform or its component of the field's type, found in its
	// children too), as a developer drags it in the inspector.
	static void Link(string arg, string path) {
		int dot = arg.LastIndexOf('.');
		Component c = Live(arg.Substring(0, dot));
		MemberInfo m = Member(c.GetType(), arg.Substring(dot + 1)) ?? throw new Exception("no field " + arg);
		GameObject go = Engine.Objects().Find(g => PathOf(g) == path) ?? Live(path).gameObject;
		Type t = TypeOf(m);
		Put(m, c, t == typeof(GameObject) ? go : (object)go.GetComponentInChildren(t) ?? throw new Exception(path + " has no " + t.Name));
	}

	// gui Caption: the OnGUI buttons with that caption report a press during the next frame.
	static void Gui(string caption) { GUI.pressed = caption; }

	// get Type.member: prints the value of a live component's field or property (objects by name, lists item by item).
	static void GetValue(string arg) {
		int dot = arg.LastIndexOf('.');
		Type t = Engine.FindType(arg.Substring(0, dot)) ?? throw new Exception("no type " + arg.Substring(0, dot));
		MemberInfo m = Member(t, arg.Substring(dot + 1)) ?? throw new Exception("no member " + arg);
		bool isStatic = m is FieldInfo f ? f.IsStatic : ((PropertyInfo)m).GetGetMethod(true).IsStatic;
		object value = Get(m, isStatic ? null : Live(t.Name));
		Console.WriteLine(arg + " = " + Text(value));
	}

	static string Text(object value) {
		if (value is UnityEngine.Object o) return o ? o.name : "null";
		if (value is IEnumerable list && !(value is string)) {
			List<string> items = new List<string>();
			foreach (object item in list) items.Add(Text(item));
			return "[" + string.Join(", ", items) + "]";
		}
		return value == null ? "null" : System.Convert.ToString(value, CultureInfo.InvariantCulture);
	}

	// tree path/to/object: the object and its children, with their active state, rotation, renderers and scripts.
	static void Tree(string path) {
		GameObject root = Engine.Objects().Find(g => PathOf(g) == path) ?? throw new Exception("no object " + path);
		Tree(root.transform);
	}

	static void Tree(Transform t) {
		string line = PathOf(t.gameObject) + (t.gameObject.activeInHierarchy ? "" : " (inactive)");
		if (t.eulerAngles != Vector3.zero) line += " rotation " + t.eulerAngles;
		foreach (Renderer r in t.GetComponents<Renderer>())
			line += " " + r.GetType().Name + (r.enabled ? " on" : " off") + (r.sharedMaterial == null ? ""
				: " " + r.sharedMaterial.name + (r.sharedMaterial.color != Color.white ? " " + r.sharedMaterial.color : "")
				+ (r.sharedMaterial.mainTexture == null ? "" : " " + r.sharedMaterial.mainTexture.name));
		foreach (MonoBehaviour b in t.GetComponents<MonoBehaviour>()) line += " " + b.GetType().Name;
		Console.WriteLine(line);
		foreach (Transform child in t) Tree(child);
	}
}
