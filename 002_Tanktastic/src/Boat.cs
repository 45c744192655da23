// Swimming part of amphibious vehicles: inside the water it lifts the hull back to the surface.
using UnityEngine;

public class Boat : MonoBehaviour {
	// Upward acceleration per metre of the hull's pivot below the floating line.
	public float buoyancy = 20f;
	// How deep the pivot sits under the surface when floating at rest.
	public float draught = 0.5f;

	private FloatableWater water;

	public void Enable(FloatableWater water) {
		this.water = water;
		enabled = true;
	}

	void FixedUpdate() {
		if (water == null || !water.waterBounds.Contains(transform.position))
			return;
		float surface = water.waterBounds.center.y + water.waterBounds.extents.y;
		float depth = surface - draught - transform.position.y;
		if (depth > 0)
			rigidbody.AddForce(Vector3.up * (depth * buoyancy * rigidbody.mass));
	}
}
