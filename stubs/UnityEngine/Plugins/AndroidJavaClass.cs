// Stand-in for Unity's AndroidJavaClass: static calls are logged and handed to the stand-in of that Java class (a C# class of
// the same full name), if there is one; UnityPlayer.UnitySendMessage brings the Java side's answers to a scene object.
using System;
using System.Reflection;

namespace UnityEngine
{
	public class AndroidJavaClass : IDisposable
	{
		private readonly string className;

		public AndroidJavaClass(string className) {
			this.className = className;
		}

		public void CallStatic(string methodName, params object[] args) {
			Debug.Log("[Android] " + className + "." + methodName + "(" + string.Join(", ", args) + ")");
			MethodInfo method = typeof(AndroidJavaClass).Assembly.GetType(className)?.GetMethod(methodName, BindingFlags.Public | BindingFlags.Static);
			if (method != null) method.Invoke(null, args);
		}

		public void Dispose() { }
	}
}

namespace com.unity3d.player
{
	using UnityEngine;

	public static class UnityPlayer
	{
		public static void UnitySendMessage(string gameObjectName, string methodName, string message) {
			Debug.Log("[Android] UnitySendMessage(" + gameObjectName + ", " + methodName + ", " + message + ")");
			GameObject target = GameObject.Find(gameObjectName);
			if (target != null) target.SendMessage(methodName, message);
		}
	}
}
