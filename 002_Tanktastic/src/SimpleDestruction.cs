/*
 * A destructible prop with a box collider. Damage takes power off health, and once health is at or
 * below zero it raises OnDestruct. Destruct swaps the intact renderer for the wrecked one, turns
 * off the collider and can spawn particles. Recover undoes all of that and refills health.
 */
using UnityEngine;

[RequireComponent (typeof(BoxCollider))]
public class SimpleDestruction : DamageReceiver
{
  public MeshRenderer unharmedRenderer;
  public MeshRenderer destroyedRenderer;
  public float health = 30f;
  public float totalHealth = 30f;

  // ---------------------------------------------------

  public delegate void DestructEventHandler(SimpleDestruction destruction);

  public event DestructEventHandler OnDestruct;

  public void Awake()
  {
    health = totalHealth;
    transform = ((Component)this).transform;
  }

  public void OnTriggerEnter(Collider col)
  {
    // Takes the rigidbody from the root, so a child collider of a vehicle still counts as that
    // vehicle.
    Rigidbody b = col.transform.root.rigidbody;
    if (b == null || b.isKinematic || destroyed) // Does nothing, when we collider with something that does not have a rigidbody.
      return;
    // Only the horizontal part of the direction is kept. With the default 30 health, 30 - 500 =
    // -470, so a single contact raises OnDestruct.
    Damage(new Vector3(b.velocity.normalized.x, 0, b.velocity.normalized.z), 500f);
    // Scales the intruder's linear and angular speed by speedSuspension after it hits the prop.
    b.velocity *= speedSuspension;
    b.angularVelocity *= speedSuspension;
  }

  public override void Damage(Vector3 sourceDirection, float power)
  {
    // Health keeps going down after zero, so every later call raises OnDestruct again, not just
    // the first one.
    if ((health -= power) <= 0)
    {
      if (OnDestruct != null)
        OnDestruct(this);
    }
  }

  /// <summary>
  /// Destructs this instance of the object.
  /// </summary>
  public void Destruct()
  {
    // Makes repeated calls do nothing until Recover clears the flag.
    if (destroyed)
      return;
    destroyed = true;
    unharmedRenderer.enabled = false;
    destroyedRenderer.enabled = true;
    this.collider.enabled = false;

    if (!string.IsNullOrEmpty(particleSystemName))
    {
      Utils.Spawn("Particles", particleSystemName, this.transform.position, this.transform.rotation);
    }
  }

  public override void Recover()
  {
    unharmedRenderer.enabled = true;
    destroyedRenderer.enabled = false;
    this.collider.enabled = true;
    destroyed = false;
    health = totalHealth;
  } 
}
