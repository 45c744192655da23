/*
 * Flies a fired shell each frame until it should go off, then reports what it hit. Launch must run
 * first: it sets working and the flight values for one of two modes. Straight shots move toward
 * endPosition at a fixed speed until a running distance counter hits zero. Plunging shots sample a
 * curve from Ammo.GetPoint and go off once their horizontal distance to the target stops
 * shrinking. Detonate clears working so Update stops, then hands hit results to the onHit
 * callback.
 */
using UnityEngine;

public class Shell : Ammo
{
    /// <summary>
    /// Current vertical rotation angle
    /// </summary>
    private float angle;
    
    /// <summary>
    /// Time of starting plunging flight
    /// </summary>
    private float flightStart;
    
    /// <summary>
    /// Distance to reach
    /// </summary>
    private float distanceToTarget;
    
    /// <summary>
    /// Vector2 of final position
    /// </summary>
    private Vector2 endPosition2D;
    
    /// <summary>
    /// Plunging flight acceleration
    /// </summary>
    private float acceleration;

    /// <summary>
    /// Flight
    /// </summary>
    public virtual void Update()
    {
        if (!working) { return; }
        if (!plunging)
        {
            transform.position = Vector3.MoveTowards(transform.position, endPosition, speed * Time.deltaTime);
            // Counts down the straight-line distance set in Launch; detonates once it reaches zero
            // or below.
            distanceToTarget -= speed * Time.deltaTime;
            if (distanceToTarget > 0) { return; }
        }
        else
        {
            // The time passed to GetPoint runs ahead of real time by acceleration, which grows
            // each frame.
            transform.position = Ammo.GetPoint(angle, startPosition, startRotation, flightStart, Time.time + acceleration);
            Vector2 v = new Vector2(transform.position.x, transform.position.z);
            float newDistance = Vector2.Distance(v, endPosition2D);
            // A distance that no longer shrinks means the shell passed its closest point, so it
            // falls through to Detonate.
            if (newDistance < distanceToTarget)
            {
                distanceToTarget = newDistance;
                acceleration += 0.13f;
                return;
            }
        }
        Detonate();
    }

    public override void Launch(Vector3 effectPosition, Vector3 endPosition, Vector3 endNormal, Hit hit, Transform target, bool plunging, byte random, OnHit onHit)
    {
        base.Launch(effectPosition, endPosition, endNormal, hit, target, plunging, random, onHit);
        this.onHit = onHit;
        working = true;

        if (plunging)
        {
                angle = startRotation.eulerAngles.x;
                // Maps the pitch so 350 becomes 10 and 20 becomes -20.
                angle = (angle > 180) ? (360 - angle) : (-angle);
                flightStart = Time.time;
                Vector2 v = new Vector2(startPosition.x, startPosition.z);
                endPosition2D = new Vector2(endPosition.x, endPosition.z);
                distanceToTarget = Vector2.Distance(v, endPosition2D);
                acceleration = 0;
        }
        else
        {
                distanceToTarget = Vector3.Distance(startPosition, endPosition);
        }
    }

    public override void Detonate()
    {
        working = false;
        base.Detonate();
        Utils.Despawn(transform, 3);
        if (onHit == null) { return; }
        if (type == Type.HE)
        {
            onHit(Ammo.Explode(endPosition, transform.forward, explosionRadius));
        }
        else
        {
            RaycastHit raycastHit;
            // Non-HE shells cast a ray up to 450 units from the launch point, and report only if
            // it hits something.
            if (Physics.Raycast(startPosition, transform.forward, out raycastHit, 450, Preferences.raycastMaskWithoutLocalBonusWallsIR))
            {
                onHit(new System.Collections.Generic.List<HitContainer> { new HitContainer { raycastHit = raycastHit, endDirection = transform.forward } });
            }
        }
    }
}
