/*
 * Spins its object each frame about a local axis at a configurable rate in degrees per second.
 */
using UnityEngine;

public class Propeller : MonoBehaviour
{
	private Transform _transform;
	
	public Vector3 direction = Vector3.right;
	public float speed       = 90f;		//in angle / second
	
	void Start()
	{
		// Cached once here; Update reads this reference every frame.
		_transform = transform;
	}
	
	void Update()
	{
		//rotate (framerate independent)
		_transform.Rotate(direction, speed * Time.deltaTime, Space.Self);
	}
}
