// Base of map objects that take hits (trees, destructibles); DestructionManager syncs them by index.
using UnityEngine;

public abstract class DamageReceiver : MonoBehaviour {
	public int index;
	public bool destroyed;
	public string particleSystemName;
	// Share of the hitting body's velocity that is kept after it runs into the object.
	public float speedSuspension = 0.5f;

	protected new Transform transform;

	public abstract void Damage(Vector3 sourceDirection, float power);

	public abstract void Recover();
}
