// The start: does Unity's part (scene table, frame loop, typed input, screen dump) and reads commands from stdin.
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args) {
		Scenes.Register();
		Servers.LobbyServer lobby = Servers.LobbyServer.Install();
		// `--lobby-version N` makes the lobby report another game version, so "update-game" can be tried.
		int at = Array.IndexOf(args, "--lobby-version");
		if (at >= 0 && at + 1 < args.Length) lobby.version = ushort.Parse(args[at + 1]);
		Application.LoadLevel(0);
		Engine.Step();
		string line;
		while (!Application.quitRequested && (line = Console.ReadLine()) != null) {
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#")) continue;
			Console.WriteLine("> " + line);
			if (!Commands.Run(line)) Engine.Step();
		}
		Engine.SendToAll("OnApplicationQuit", null);
		return 0;
	}
}

// The host's commands; each is followed by one frame, except `wait`, which runs its own frames.
public static partial class Commands
{
	const BindingFlags Members = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

	// Runs one command; returns true when it ran frames itself.
	public static bool Run(string line) {
		string[] parts = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
		string arg = parts.Length > 1 ? parts[1] : "";
		try {
			switch (parts[0]) {
				case "click":
					if (IsTypeMember(arg)) ClickHandler(arg); else ClickObject(line.Substring(5).Trim());
					return false;
				case "set": Set(arg, parts.Length > 2 ? parts[2] : ""); return false;
				case "key": Input.Press((KeyCode)Enum.Parse(typeof(KeyCode), arg, true)); return false;
				case "press": Press(arg, parts.Length > 2 ? parts[2] : ""); return false;
				case "move": Pointer(line.Substring(5)); return false;
				case "release": Release(); return false;
				case "wait": Engine.Run(float.Parse(arg, CultureInfo.InvariantCulture)); return true;
				case "screen": Dump(); return false;
				case "spawn": Spawn(arg, parts.Length > 2 ? parts[2] : ""); return false;
				case "memory": Memory(arg, parts.Length > 2 ? parts[2] : ""); return false;
				case "show": Show(arg, parts.Length > 2 ? parts[2] : ""); return false;
				case "call": Call(arg, parts.Length > 2 ? parts[2] : ""); return false;
				case "axis": Axis(line.Substring(4)); return false;
				case "label": Label(arg, parts.Length > 2 ? parts[2] : ""); return false;
				default: Console.WriteLine("unknown command: " + line); return false;
			}
		} catch (Exception e) {
			Console.WriteLine("command failed: " + e);
			return false;
		}
	}

	static bool IsTypeMember(string arg) {
		int dot = arg.LastIndexOf('.');
		return dot > 0 && !arg.Contains("/") && Engine.FindType(arg.Substring(0, dot)) != null;
	}

	static Component Live(string typeName) {
		Type t = Engine.FindType(typeName) ?? throw new Exception("no type " + typeName);
		return (Component)UnityEngine.Object.FindObjectOfType(t) ?? throw new Exception("no live " + typeName);
	}

	static MethodInfo Method(Type t, string name) {
		for (; t != null; t = t.BaseType)
			foreach (MethodInfo m in t.GetMethods(Members | BindingFlags.DeclaredOnly))
				if (m.Name == name && m.GetParameters().Length == 0) return m;
		return null;
	}

	static MemberInfo Member(Type t, string name) {
		for (; t != null; t = t.BaseType) {
			MemberInfo[] found = t.GetMember(name, MemberTypes.Field | MemberTypes.Property, Members | BindingFlags.DeclaredOnly);
			if (found.Length > 0) return found[0];
		}
		return null;
	}

	static object Get(MemberInfo m, object target) { return m is FieldInfo f ? f.GetValue(target) : ((PropertyInfo)m).GetValue(target); }
	static void Put(MemberInfo m, object target, object value) { if (m is FieldInfo f) f.SetValue(target, value); else ((PropertyInfo)m).SetValue(target, value); }
	static Type TypeOf(MemberInfo m) { return m is FieldInfo f ? f.FieldType : ((PropertyInfo)m).PropertyType; }

	// click Type.Method: calls the handler on the live component, as a button wired to it would.
	static void ClickHandler(string arg) {
		int dot = arg.LastIndexOf('.');
		Component c = Live(arg.Substring(0, dot));
		MethodInfo m = Method(c.GetType(), arg.Substring(dot + 1)) ?? throw new Exception("no method " + arg);
		object r;
		try { r = m.Invoke(m.IsStatic ? null : c, null); } catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
		if (r is IEnumerator e2 && c is MonoBehaviour mb) mb.StartCoroutine(e2);
	}

	// click path/to/object: selects the widget, runs its onClick lists and sends it OnClick, as NGUI does.
	static void ClickObject(string path) {
		GameObject go = FindPath(path) ?? throw new Exception("no active object " + path);
		Type camera = Engine.FindType("UICamera");
		MemberInfo selected = camera == null ? null : Member(camera, "selectedObject");
		if (selected != null) Put(selected, null, go);
		foreach (Component c in go.GetComponents<Component>()) {
			string kind = c.GetType().Name;
			if (kind != "UIButton" && kind != "UIEventTrigger") continue;
			if (Method(c.GetType(), "OnClick") != null) continue;
			MemberInfo isEnabled = Member(c.GetType(), "isEnabled");
			if (isEnabled != null && !(bool)Get(isEnabled, c)) continue;
			object list = Get(Member(c.GetType(), "onClick"), c);
			MethodInfo execute = Engine.FindType("EventDelegate")?.GetMethod("Execute", BindingFlags.Static | BindingFlags.Public, null, new[] { list.GetType() }, null);
			if (execute != null) execute.Invoke(null, new[] { list });
		}
		go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
	}

	// set Type.field value: types into the UIInput (or sets the UIToggle, UISlider, UIPopupList) held in that field.
	static void Set(string arg, string value) {
		int dot = arg.LastIndexOf('.');
		Component c = Live(arg.Substring(0, dot));
		MemberInfo field = Member(c.GetType(), arg.Substring(dot + 1)) ?? throw new Exception("no field " + arg);
		object held = Get(field, c);
		if (!(held is UnityEngine.Object)) { Put(field, c, Convert(value, TypeOf(field))); return; }
		GameObject go = held as GameObject ?? ((Component)held).gameObject;
		foreach (Component w in held is Component one ? new[] { one } : go.GetComponents<Component>()) {
			MemberInfo m = Member(w.GetType(), "value");
			if (m == null) continue;
			Put(m, w, Convert(value, TypeOf(m)));
			return;
		}
		throw new Exception(arg + " holds no widget with a value");
	}

	static object Convert(string value, Type t) {
		if (t == typeof(string)) return value;
		if (t.IsEnum) return Enum.Parse(t, value, true);
		if (!t.IsPrimitive && t.GetMethod("Parse", new[] { typeof(string) }) is MethodInfo parse) return parse.Invoke(null, new object[] { value });
		return System.Convert.ChangeType(value, t, CultureInfo.InvariantCulture);
	}

	public static string PathOf(GameObject go) {
		string path = go.name;
		for (Transform t = go.transform.parent; t != null; t = t.parent) path = t.name + "/" + path;
		return path;
	}

	static GameObject FindPath(string path) {
		foreach (GameObject go in Engine.Objects())
			if (go.activeInHierarchy && PathOf(go) == path) return go;
		return null;
	}

	// screen: the active panels and the text of every active label that shows one.
	static void Dump() {
		foreach (GameObject go in Engine.Objects()) {
			if (!go.activeInHierarchy) continue;
			foreach (Component c in go.GetComponents<Component>()) {
				if (c is Behaviour b && !b.enabled) continue;
				if (IsKind(c.GetType(), "UIPanel")) Console.WriteLine("panel " + PathOf(go));
				else if (IsKind(c.GetType(), "UILabel") && !string.IsNullOrEmpty((string)Get(Member(c.GetType(), "text"), c))) Console.WriteLine(PathOf(go) + " = " + Get(Member(c.GetType(), "text"), c));
			}
		}
	}

	static bool IsKind(Type t, string name) {
		for (; t != null; t = t.BaseType) if (t.Name == name) return true;
		return false;
	}
}
