// Stand-in for NGUI's helpers NGUITools, EventDelegate, UICamera and Localization: children are cloned under a parent, delegate lists call their targets, the UI camera's submit key clicks the selected object, and no text is loaded.
using System.Collections.Generic;
using UnityEngine;

public static class NGUITools {
	public static float soundVolume = 1f;

	public static GameObject AddChild(GameObject parent, GameObject prefab) {
		GameObject go = (GameObject)UnityEngine.Object.Instantiate(prefab);
		if (go != null && parent != null) {
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	public static bool GetActive(GameObject go) {
		return go != null && go.activeInHierarchy;
	}

	/// <summary>
	/// The clip is not played here; NGUI's PlaySound plays it at soundVolume.
	/// </summary>
	public static void PlaySound(AudioClip clip) { }

	public static T FindInParents<T>(GameObject go) where T : Component {
		for (Transform t = go != null ? go.transform : null; t != null; t = t.parent) {
			T comp = t.GetComponent<T>();
			if (comp != null) return comp;
		}
		return null;
	}
}

public class EventDelegate {
	public delegate void Callback();

	Callback mCallback;

	public EventDelegate(Callback call) {
		mCallback = call;
	}

	public void Execute() {
		if (mCallback != null) mCallback();
	}

	public static EventDelegate Add(List<EventDelegate> list, Callback callback) {
		foreach (EventDelegate ed in list)
			if (ed.mCallback != null && ed.mCallback.Equals(callback)) return ed;
		EventDelegate d = new EventDelegate(callback);
		list.Add(d);
		return d;
	}

	public static void Execute(List<EventDelegate> list) {
		if (list == null) return;
		for (int i = 0; i < list.Count; i++) list[i].Execute();
	}
}

public class UICamera : MonoBehaviour {
	public enum ControlScheme { Mouse, Touch, Controller }

	public static GameObject selectedObject;
	public static GameObject hoveredObject;
	public static ControlScheme currentScheme = ControlScheme.Mouse;
	static List<UICamera> list = new List<UICamera>();

	public KeyCode submitKey1 = KeyCode.JoystickButton0;

	public static Camera mainCamera {
		get { UICamera first = list.Find(c => c); return first ? first.GetComponent<Camera>() : null; }
	}

	protected void OnEnable() { list.Add(this); }
	protected void OnDisable() { list.Remove(this); }

	// As NGUI's first camera does: the submit key clicks the selected object.
	protected void Update() {
		if (list.Find(c => c) == this && selectedObject != null && Input.GetKeyDown(submitKey1)) selectedObject.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
	}
}

public static class Localization {
	public static string language = "English";

	/// <summary>
	/// In this stub the key itself comes back in every language; NGUI looks it up in the loaded
	/// localization and falls back to the key only when it has no entry.
	/// </summary>
	public static string Get(string key) {
		return key;
	}
}
