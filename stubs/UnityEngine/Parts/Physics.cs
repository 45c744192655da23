// Stand-in for Unity's physics (colliders, rigidbodies, raycasts): parts keep their values; nothing is simulated, and
// rays hit only the mesh colliders whose mesh has a size, at the mesh's box.
namespace UnityEngine
{
	public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

	public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }

	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;

		/// <summary>
		/// Looks only on the collider's own object, while Unity also finds a rigidbody on a parent.
		/// </summary>
		public Rigidbody attachedRigidbody { get { return GetComponent<Rigidbody>(); } }
		/// <summary>
		/// A zero-size box at the object's position, while Unity gives the collider's world-space
		/// bounds.
		/// </summary>
		public Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

		/// <summary>
		/// Never hits in this stub, unlike Unity, which tests the ray against this collider.
		/// </summary>
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) {
			hitInfo = new RaycastHit();
			return false;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh;
	}

	public struct WheelFrictionCurve
	{
		public float extremumSlip, extremumValue, asymptoteSlip, asymptoteValue, stiffness;
	}

	public struct JointSpring
	{
		public float spring, damper, targetPosition;
	}

	public class WheelCollider : Collider
	{
		public float radius = 0.5f;
		public float suspensionDistance = 0.3f;
		public JointSpring suspensionSpring;
		public WheelFrictionCurve sidewaysFriction;
		public float motorTorque, brakeTorque, steerAngle;

		public bool isGrounded { get { return false; } }
		public float rpm { get { return 0f; } }
	}

	public class Collider2D : Behaviour { }

	public class Rigidbody : Component
	{
		public Vector3 velocity, angularVelocity, centerOfMass;
		public float mass = 1f;
		public float drag;
		public float angularDrag = 0.05f;
		public bool isKinematic;
		public bool detectCollisions = true;
		public RigidbodyInterpolation interpolation;

		/// <summary>
		/// Velocity stays unchanged in this stub, while in Unity forces change the rigidbody's
		/// motion.
		/// </summary>
		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) { }
		public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { }
	}

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public int triangleIndex { get; set; }
		public Collider collider { get; set; }
		public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
		public Transform transform { get { return collider != null ? collider.transform : null; } }
	}

	public class Collision
	{
		public Collider collider;
		public Vector3 relativeVelocity;

		public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
		public Transform transform { get { return collider != null ? collider.transform : null; } }
		public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = -5;

		public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) {
			hitInfo = new RaycastHit();
			Vector3 d = direction.normalized;
			foreach (MeshCollider c in Object.FindObjectsOfType<MeshCollider>()) {
				if (!c.enabled || c.sharedMesh == null || c.sharedMesh.bounds.size == Vector3.zero || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
				Bounds b = Box(c, c.sharedMesh);
				// Slab test: the ray's entry distance into the box, if it enters within maxDistance.
				float near = 0f, far = maxDistance;
				for (int i = 0; i < 3; i++) {
					float o = origin[i], v = d[i], lo = b.min[i], hi = b.max[i];
					if (Mathf.Abs(v) < 1e-6f) { if (o < lo || o > hi) far = -1f; continue; }
					float t1 = (lo - o) / v, t2 = (hi - o) / v;
					near = Mathf.Max(near, Mathf.Min(t1, t2));
					far = Mathf.Min(far, Mathf.Max(t1, t2));
				}
				if (near > far || (hitInfo.collider != null && near >= hitInfo.distance)) continue;
				hitInfo = new RaycastHit { point = origin + d * near, distance = near, collider = c };
			}
			return hitInfo.collider != null;
		}

		// A mesh's box placed by a part's transform, or a point at the part's position without a mesh.
		internal static Bounds Box(Component part, Mesh mesh) {
			if (mesh == null) return new Bounds(part.transform.position, Vector3.zero);
			return new Bounds(part.transform.TransformPoint(mesh.bounds.center), Vector3.Scale(mesh.bounds.size, part.transform.lossyScale));
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) {
			return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
		}

		/// <summary>
		/// Finds nothing in this stub, while Unity returns each collider the swept sphere touches.
		/// </summary>
		public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) {
			return new RaycastHit[0];
		}

		/// <summary>
		/// Always empty in this stub, while Unity lists the colliders touching the sphere.
		/// </summary>
		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1) { return new Collider[0]; }

		public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true) { }
	}
}
