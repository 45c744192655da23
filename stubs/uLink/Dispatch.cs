// Part of the uLink and uLobby stand-ins: calls handlers by name (any visibility) with arguments read from a
// BitStream, and the hidden pump object that delivers network traffic on later frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace uLink
{
	public static class Dispatch
	{
		const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		// Methods of that name, most-derived declaration first.
		static IEnumerable<MethodInfo> Methods(Type type, string name)
		{
			for (; type != null && type != typeof(UnityEngine.MonoBehaviour); type = type.BaseType)
				foreach (MethodInfo method in type.GetMethods(Declared))
					if (method.Name == name)
						yield return method;
		}

		// One value per parameter, read in order: a BitStream parameter takes the rest of args, a
		// parameter of info's type gets info.
		public static object[] ReadArgs(BitStream args, ParameterInfo[] parameters, object info)
		{
			object[] values = new object[parameters.Length];
			for (int i = 0; i < parameters.Length; i++) {
				Type type = parameters[i].ParameterType;
				if (info != null && type == info.GetType())
					values[i] = info;
				else if (type == typeof(BitStream))
					values[i] = args.ReadRest();
				else
					values[i] = args.Read(type);
			}
			return values;
		}

		// Calls the first method of that name on target whose parameters can be read from args;
		// false when there is none.
		public static bool Invoke(object target, string name, BitStream args, object info)
		{
			foreach (MethodInfo method in Methods(target.GetType(), name)) {
				object[] values;
				try {
					values = ReadArgs(args.Clone(), method.GetParameters(), info);
				}
				catch (Exception e) {
					Debug.LogError("uLink: cannot read the arguments of " + target.GetType().Name + "." + name + ": " + e.Message);
					continue;
				}
				Call(target, method, values);
				return true;
			}
			return false;
		}

		// A message: the first method of that name taking no more parameters than args has gets
		// the leading args.
		public static bool Send(object target, string name, params object[] args)
		{
			foreach (MethodInfo method in Methods(target.GetType(), name)) {
				int count = method.GetParameters().Length;
				if (count > args.Length)
					continue;
				object[] values = new object[count];
				Array.Copy(args, values, count);
				Call(target, method, values);
				return true;
			}
			return false;
		}

		static void Call(object target, MethodInfo method, object[] values)
		{
			try {
				IEnumerator routine = method.Invoke(target, values) as IEnumerator;
				UnityEngine.MonoBehaviour behaviour = target as UnityEngine.MonoBehaviour;
				if (routine != null && behaviour != null)
					behaviour.StartCoroutine(routine);
			}
			catch (TargetInvocationException e) {
				Engine.errors.Add(e.InnerException);
				Debug.LogException(e.InnerException);
			}
		}

		// False for a destroyed engine object.
		internal static bool Alive(object target)
		{
			UnityEngine.Object engineObject = target as UnityEngine.Object;
			return ReferenceEquals(engineObject, null) || engineObject != null;
		}

		internal static bool InvokeOn(GameObject gameObject, string name, BitStream args, object info)
		{
			bool found = false;
			foreach (UnityEngine.MonoBehaviour behaviour in gameObject.GetComponents<UnityEngine.MonoBehaviour>())
				found |= Invoke(behaviour, name, args, info);
			return found;
		}

		internal static void SendTo(GameObject gameObject, string name, params object[] args)
		{
			foreach (UnityEngine.MonoBehaviour behaviour in gameObject.GetComponents<UnityEngine.MonoBehaviour>())
				Send(behaviour, name, args);
		}
	}

	// Each frame: delivers the events (connection changes), then the messages (RPCs, instantiations,
	// state) while Network.isMessageQueueRunning, then sends the state of owned views and lets the
	// lobby connect. Only what was queued before the frame is delivered in it.
	class Pump : UnityEngine.MonoBehaviour
	{
		static Pump instance;
		static readonly Queue<Action> events = new Queue<Action>();
		static readonly Queue<Action> messages = new Queue<Action>();

		internal static void Ensure()
		{
			if (instance != null)
				return;
			GameObject pump = new GameObject("uLink pump");
			DontDestroyOnLoad(pump);
			instance = pump.AddComponent<Pump>();
		}

		internal static void Post(Action action, bool held)
		{
			(held ? messages : events).Enqueue(action);
			Ensure();
		}

		internal static void ClearMessages()
		{
			messages.Clear();
		}

		internal static void Clear()
		{
			events.Clear();
			messages.Clear();
		}

		void Update()
		{
			Run(events, false);
			Run(messages, true);
			Network.SendStates();
			uLobby.Lobby.Poll();
		}

		static void Run(Queue<Action> queue, bool held)
		{
			for (int count = queue.Count; count > 0 && queue.Count > 0 && (!held || Network.isMessageQueueRunning); count--) {
				try {
					queue.Dequeue()();
				}
				catch (Exception e) {
					Engine.errors.Add(e);
					Debug.LogException(e);
				}
			}
		}
	}
}
