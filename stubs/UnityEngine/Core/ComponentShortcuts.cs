// Stand-in for Unity 4's shortcut properties (rigidbody, renderer, audio, ...): the component of that kind, or null.
namespace UnityEngine
{
	public partial class Component
	{
		public Rigidbody rigidbody { get { return go.rigidbody; } }
		public Renderer renderer { get { return go.renderer; } }
		public AudioSource audio { get { return go.audio; } }
		public Camera camera { get { return go.camera; } }
		public Collider collider { get { return go.collider; } }
		public Collider2D collider2D { get { return go.collider2D; } }
		public Animation animation { get { return go.animation; } }
		public ParticleSystem particleSystem { get { return go.particleSystem; } }
	}

	public sealed partial class GameObject
	{
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Collider2D collider2D { get { return GetComponent<Collider2D>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
	}
}
