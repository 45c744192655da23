// Water body (the object tagged "Water"): the volume in which vehicles swim or sink; its top is the surface.
using UnityEngine;

public class FloatableWater : MonoBehaviour {
	public Bounds waterBounds;
}
