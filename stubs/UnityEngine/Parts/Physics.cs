// Stand-in for Unity's physics (colliders, rigidbodies, raycasts): parts keep their values; nothing is simulated and rays hit nothing.
namespace UnityEngine
{
	public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

	public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }

	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;

		public Rigidbody attachedRigidbody { get { return GetComponent<Rigidbody>(); } }
		public Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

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
			return false;
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) {
			return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
		}

		public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) {
			return new RaycastHit[0];
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1) { return new Collider[0]; }

		public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true) { }
	}
}
