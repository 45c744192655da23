// Host commands for trying the AI and the sign-in plugin as a developer does: a prefab dropped into the running scene, an AI's
// working memory set, a component's value shown, a static method of the game called.
using System;
using System.Globalization;
using System.Reflection;
using UnityEngine;

public static partial class Commands
{
	// spawn Resources/path name [x y z]: instantiates the prefab in the running scene under that name.
	static void Spawn(string arg, string rest) {
		string[] words = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		Vector3 position = Vector3.zero;
		if (words.Length == 4) position = new Vector3(Number(words[1]), Number(words[2]), Number(words[3]));
		GameObject go = (GameObject)UnityEngine.Object.Instantiate(Resources.Load(arg, typeof(GameObject)), position, Quaternion.identity);
		go.name = words[0];
		Console.WriteLine("spawned " + go.name + " at " + position);
	}

	static float Number(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

	// memory object item value: sets a bool item of the working memory of that object's AI.
	static void Memory(string path, string rest) {
		string[] words = rest.Split(' ');
		GameObject go = FindPath(path) ?? throw new Exception("no active object " + path);
		RAIN.Core.AIRig rig = go.GetComponent<RAIN.Core.AIRig>() ?? throw new Exception(path + " has no AI");
		rig.AI.WorkingMemory.SetItem(words[0], bool.Parse(words[1]));
	}

	// show object Type.member: prints that member of the object's component of that type.
	static void Show(string path, string member) {
		GameObject go = FindPath(path) ?? throw new Exception("no active object " + path);
		int dot = member.LastIndexOf('.');
		Type t = Engine.FindType(member.Substring(0, dot)) ?? throw new Exception("no type " + member);
		Component c = go.GetComponent(t) ?? throw new Exception(path + " has no " + t.Name);
		MemberInfo m = Member(t, member.Substring(dot + 1)) ?? throw new Exception("no member " + member);
		Console.WriteLine(path + " " + member + " = " + Get(m, c));
	}

	// call Type.Method [args]: calls a static method of the game with string arguments.
	static void Call(string arg, string rest) {
		int dot = arg.LastIndexOf('.');
		Type t = Engine.FindType(arg.Substring(0, dot)) ?? throw new Exception("no type " + arg);
		object[] args = rest.Length == 0 ? new object[0] : rest.Split(' ');
		MethodInfo m = t.GetMethod(arg.Substring(dot + 1), BindingFlags.Static | BindingFlags.Public, null, Array.ConvertAll(args, a => typeof(string)), null)
			?? throw new Exception("no static method " + arg + " taking " + args.Length + " strings");
		try { m.Invoke(null, args); } catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
	}
}
