// Stand-in for the smooth look-at constraint: turns its object toward the target at speed radians per second.
using UnityEngine;

public class SmoothLookAtConstraint : MonoBehaviour
{
	public Transform target;
	public float speed = 1f;

	protected void LateUpdate() {
		if (target == null)
			return;
		Quaternion look = Quaternion.LookRotation(target.position - transform.position);
		transform.rotation = Quaternion.RotateTowards(transform.rotation, look, speed * Mathf.Rad2Deg * Time.deltaTime);
	}
}
