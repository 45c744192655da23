// Stand-in for the MOGA gamepad plug-in: no gamepad is ever connected, so every axis is 0 and no key is pressed.
using UnityEngine;

public class Moga_ControllerManager : MonoBehaviour
{
	public bool isControllerConnected() {
		return false;
	}
}

public class Moga_Input : MonoBehaviour
{
	public static void RegisterMogaController() { }

	public static float GetAxis(string axisName) {
		return 0f;
	}

	public static bool GetKeyDown(KeyCode key) {
		return false;
	}

	public static bool GetKeyUp(KeyCode key) {
		return false;
	}
}
