// The host's pointer commands: a press on a widget, a move of the pointer and the release, as NGUI's touch input reports them.
using System;
using UnityEngine;

public static partial class Commands
{
	static GameObject pressed;

	// press path x y: the pointer goes down at (x, y) on that widget; it is hovered and selected, and its onPress lists run.
	static void Press(string path, string at) {
		GameObject go = FindPath(path) ?? throw new Exception("no active object " + path);
		Pointer(at);
		UICamera.hoveredObject = go;
		UICamera.selectedObject = go;
		pressed = go;
		foreach (UIEventTrigger trigger in go.GetComponents<UIEventTrigger>()) EventDelegate.Execute(trigger.onPress);
		go.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
	}

	// move x y: the pointer moves to (x, y).
	static void Pointer(string at) {
		string[] xy = at.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		Input.mousePosition = new Vector3(Number(xy[0]), Number(xy[1]), 0f);
	}

	// release: the pointer comes up from the pressed widget; its onRelease lists run.
	static void Release() {
		GameObject go = pressed ?? throw new Exception("nothing is pressed");
		pressed = null;
		foreach (UIEventTrigger trigger in go.GetComponents<UIEventTrigger>()) EventDelegate.Execute(trigger.onRelease);
		go.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
	}
}
