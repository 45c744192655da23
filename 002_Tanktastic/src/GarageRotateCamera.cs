/*
 * Orbits a camera around a target by touch. One finger rotates it, two fingers pinch to change its
 * distance, and a released drag keeps spinning while its speed decays. Update reads the touch
 * count and phases and sets the _bRotation and _bResizing flags. LateUpdate then turns _x, _y and
 * distance into a rotation and a position around target. Start needs a target, because it caches
 * the transform there and places the camera.
 */
using UnityEngine;

public class GarageRotateCamera : MonoBehaviour {
	public Transform	target;
	public Camera		camera;
	private float		distanceBegin;
	private float		distanceEnd;
	
	
	public float 		xSpeed		= 120.0f;
	public float		ySpeed		= 120.0f;
	private float		distance	 = 12.0f;
	
	// Позиция камеры
	private float		_x			= -190.75f;
	private float		_y			= 7.1599f;

	private Transform	_myTransform;
	
	// Используем пинч или больше точек - то выше всех установленных расстояний
	// _bRotation == false
	private bool		_bResizing;
	// Используем точку - то есть вращение камерой
	// _bResizing == false
	private bool		_bRotation;
	private double		_sizeTouch;
	private Quaternion	_rotation;
	private Vector3		_position;
	
	private float _lastX = 0;
	private float _lastY = 0;
	private bool _flagSlowdown;
	
	// Use this for initialization
	private void Start () {
		if (target == null) {
			Debug.LogError("We do not have a target");
		} else {
			_myTransform = transform;
			CameraSetUp();
		}
    }
	
	private void Update () {
		// Touch count picks the mode. Zero touches clear both flags. One touch starts rotation
		// only when it begins while UICamera.hoveredObject is null. Two touches cancel rotation
		// and record the starting finger gap for pinching.
		switch(Input.touchCount) {
			case 0:
				_bRotation = false;
				_bResizing = false;
				break;
			case 1:
				foreach (Touch touch in Input.touches) {
					if (touch.phase == TouchPhase.Began && UICamera.hoveredObject == null) {
						_bRotation = true;
					}
					// Lifting the single finger hands control to the slowdown in LateUpdate, which
					// reuses the last clamped axis values.
					if (touch.phase == TouchPhase.Ended && _bResizing == false) {
						_bRotation = false;
						_flagSlowdown = true;
					}
				}
				break;
			case 2:
				_bRotation = false;
				if (Input.touches[0].phase == TouchPhase.Began || Input.touches[1].phase == TouchPhase.Began) {
					if (UICamera.hoveredObject == null) {
						distanceBegin = Vector2.Distance(Input.touches[0].position,
															Input.touches[1].position);
						_bResizing = true;
					}
				}
				if (Input.touches[0].phase == TouchPhase.Ended || Input.touches[1].phase == TouchPhase.Ended) {
					_bResizing = false;
				}
				break;
		}
	}
	
	private void LateUpdate () {
		foreach (Touch touch in Input.touches) {
			if (touch.phase == TouchPhase.Moved) {
				if (_bRotation && _bResizing == false)
				{
					// With xSpeed 120 and an axis value of 1, _x grows by 120 * 0.02 = 2.4 degrees
					// for each moving touch.
					_x += Input.GetAxis("Mouse X") * xSpeed * 0.02f;
					_y -= Input.GetAxis("Mouse Y") * ySpeed * 0.02f;

					_lastX = Mathf.Clamp(Input.GetAxis("Mouse X"), -5, 5);
					_lastY = Mathf.Clamp(Input.GetAxis("Mouse Y"), -5, 5);
					// Pitch is kept between 2 and 40 degrees.
					_y = Mathf.Clamp(_y, 2, 40);
				}
				else if (_bResizing)
				{
					distanceEnd = Vector2.Distance(Input.touches[0].position,
						Input.touches[1].position);
					// Example: the gap grows from 300 to 400 pixels, so distance changes by (300 -
					// 400) * 0.01 = -1 and the camera moves closer, limited to 7 to 13.5.
					// Resetting distanceBegin makes each frame apply only its new delta.
					distance = Mathf.Clamp(distance + ((distanceBegin - distanceEnd) * 0.01f),
						7f, 13.5f);
					distanceBegin = distanceEnd;
				}
				_rotation = Quaternion.Euler(_y, _x, 0);
				// The camera sits distance units back along the rotated forward axis from target,
				// so it faces target.
				_position = _rotation * new Vector3(0.0f, 0.0f, -distance) + target.position;
				
				_myTransform.rotation = _rotation;
				_myTransform.position = _position;
			}
		}
		// Each frame adds the last delta, then moves _lastX by 0.2 and _lastY by 0.15 towards
		// zero. For example, _lastX of 1.0 steps through 0.8, 0.6 and onward until both values are
		// below 0.2 and the flag clears.
		if (_flagSlowdown) {
			_x += _lastX * xSpeed * 0.02f;
			if (Mathf.Abs(_lastX) < 0.2) {
				_lastX = 0;
			} else {
				_lastX = _lastX > 0 ? _lastX - 0.2f : _lastX + 0.2f;
			}
			_y -= _lastY * xSpeed * 0.02f;
			if (Mathf.Abs(_lastY) < 0.2) {
				_lastY = 0;
			} else {
				_lastY = _lastY > 0 ? _lastY - 0.15f : _lastY + 0.15f;
			}
			_y = Mathf.Clamp(_y, 2, 40);
			if (Mathf.Abs(_lastY) < 0.2 && Mathf.Abs(_lastX) < 0.2) {
				_flagSlowdown = false;
			}
			_rotation = Quaternion.Euler(_y, _x, 0);
			_position = _rotation * new Vector3(0.0f, 0.0f, -distance) + target.position;
				
			_myTransform.rotation = _rotation;
			_myTransform.position = _position;
		}
	}
	
	/// <summary>
	/// _x and _y are left unchanged here, so the next orbit update starts again from their values.
	/// </summary>
	public void CameraSetUp() {
		_myTransform.position = new Vector3(2.779166f, 2.595687f, 10.99747f);
		_myTransform.LookAt(target);
	}
}
