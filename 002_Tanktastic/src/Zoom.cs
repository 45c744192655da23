// Sight zoom in the first-person view: a two-finger pinch (or the mouse wheel) narrows or widens the main camera's field of view.
using UnityEngine;

public class Zoom : MonoBehaviour {
	// True while the player is zooming; steering and aiming wait meanwhile.
	public static bool zoomEnable;

	public float minFieldOfView = 7.5f;
	public float maxFieldOfView = 60f;
	// Degrees of field of view per pixel of change in the distance between the two fingers.
	public float pinchSpeed = 0.1f;
	// Degrees of field of view per unit of the mouse wheel.
	public float wheelSpeed = 20f;

	private Camera sight;
	private float lastDistance;

	void Awake() {
		sight = GetComponent<Camera>();
	}

	void Update() {
		float change = -Input.GetAxis("Mouse ScrollWheel") * wheelSpeed;
		if (Input.touchCount == 2) {
			float distance = Vector2.Distance(Input.touches[0].position, Input.touches[1].position);
			// The first frame of a pinch only takes the fingers' distance as the baseline.
			if (zoomEnable)
				change += (lastDistance - distance) * pinchSpeed;
			lastDistance = distance;
			zoomEnable = true;
		} else {
			zoomEnable = change != 0;
		}
		sight.fieldOfView = Mathf.Clamp(sight.fieldOfView + change, minFieldOfView, maxFieldOfView);
	}

	void OnDisable() {
		zoomEnable = false;
	}
}
