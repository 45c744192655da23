// Stand-in for Unity's Component, Behaviour and MonoBehaviour (lifecycle state, invokes, coroutines).
using System;
using System.Collections;

namespace UnityEngine
{
	public partial class Component
	{
		internal GameObject go;
		internal bool serialized, pendingBuild;
		// Serialized fields that the asset holds empty (null), so no placeholder fills them.
		internal System.Collections.Generic.HashSet<string> nulls;

		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go.transform; } }
		public override string name { get { return go != null ? go.name : base.name; } set { if (go != null) go.name = value; else base.name = value; } }
		public string tag { get { return go.tag; } set { go.tag = value; } }
		/// <summary>
		/// Plain string comparison; Unity's CompareTag also logs an error when the tag is not
		/// defined.
		/// </summary>
		public bool CompareTag(string tag) { return go.tag == tag; }

		public Component GetComponent(Type type) { return go.GetComponent(type); }
		public T GetComponent<T>() { return go.GetComponent<T>(); }
		public Component GetComponent(string type) { return go.GetComponent(type); }
		public Component[] GetComponents(Type type) { return go.GetComponents(type); }
		public T[] GetComponents<T>() { return go.GetComponents<T>(); }
		public Component GetComponentInChildren(Type type) { return go.GetComponentInChildren(type); }
		public T GetComponentInChildren<T>() { return go.GetComponentInChildren<T>(); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return go.GetComponentsInChildren(type, includeInactive); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return go.GetComponentsInChildren<T>(includeInactive); }
		public Component GetComponentInParent(Type type) { return go.GetComponentInParent(type); }
		public T GetComponentInParent<T>() { return go.GetComponentInParent<T>(); }

		public void SendMessage(string methodName) { go.SendMessage(methodName); }
		public void SendMessage(string methodName, object value) { go.SendMessage(methodName, value); }
		public void SendMessage(string methodName, SendMessageOptions options) { go.SendMessage(methodName, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { go.SendMessage(methodName, value, options); }
		public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { go.BroadcastMessage(methodName, parameter, options); }
		public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { go.SendMessageUpwards(methodName, value, options); }
	}

	public partial class Behaviour
	{
		bool enabledFlag = true;
		public bool enabled {
			get { return enabledFlag; }
			set {
				if (value == enabledFlag) return;
				enabledFlag = value;
				if (this is MonoBehaviour mb) Engine.EnabledChanged(mb);
			}
		}
	}

	public partial class MonoBehaviour
	{
		internal bool awoken, started, enableSent;

		public void Invoke(string methodName, float time) { Engine.AddInvoke(this, methodName, time, -1f); }
		public void InvokeRepeating(string methodName, float time, float repeatRate) { Engine.AddInvoke(this, methodName, time, repeatRate); }
		public void CancelInvoke() { Engine.CancelInvoke(this, null); }
		public void CancelInvoke(string methodName) { Engine.CancelInvoke(this, methodName); }
		public bool IsInvoking(string methodName) { return Engine.IsInvoking(this, methodName); }

		public Coroutine StartCoroutine(IEnumerator routine) { return Coroutines.Start(this, routine, null); }
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
		public Coroutine StartCoroutine(string methodName, object value) {
			if (Messages.Find(GetType(), methodName, value, value != null) == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
			object r = Messages.Call(this, methodName, value, value != null);
			return r is IEnumerator e ? Coroutines.Start(this, e, methodName) : null;
		}
		public void StopCoroutine(string methodName) { Coroutines.Stop(this, c => c.methodName == methodName); }
		public void StopCoroutine(IEnumerator routine) { Coroutines.Stop(this, c => c.root == routine); }
		public void StopCoroutine(Coroutine routine) { Coroutines.Stop(this, c => c == routine); }
		public void StopAllCoroutines() { Coroutines.Stop(this, c => true); }
	}
}
