/*
 * Rocket that either flies straight to the predicted end point or follows the ballistic arc from
 * its launch pose. In straight mode it detonates within 0.1 units of endPosition. In plunging mode
 * it detonates as soon as its horizontal distance to the end point stops shrinking.
 */
using UnityEngine;

public class Rocket : Missile {

    /// <summary>
    /// Plunging-flight state, set by Launch.
    /// </summary>
    private float angle;
    private float flightStart;
    private float distanceToTarget;
    private Vector2 endPosition2D;
    private float acceleration;

    public override void Update() {
        base.Update();

        if (!working)
            return;

        if (!plunging) {
            transform.position = Vector3.MoveTowards(transform.position, endPosition, speed * Time.deltaTime);
            if (Vector3.Distance(transform.position, endPosition) < 0.1f) {
                Detonate();
            }
        } else {
            // Each frame adds 0.085 s to the time offset, so the rocket runs ahead of real time
            // along the arc. After 10 frames it is 0.85 s further along.
            transform.position = GetPoint(angle, startPosition, startRotation, flightStart, Time.time + acceleration);
            Vector2 p = new Vector2(transform.position.x, transform.position.z);
            float newDistance = Vector2.Distance(p, endPosition2D);
            if (newDistance < distanceToTarget) {
                distanceToTarget = newDistance;
                // Aims at the point 0.2 s further along the arc, so the nose follows the direction
                // of travel.
                transform.LookAt(GetPoint(angle, startPosition, startRotation, flightStart, Time.time + acceleration + 0.2f));
                acceleration += 0.085f;
            } else {
                Detonate();
            }
        }
    }

    public override void Launch (Vector3 effectPosition, Vector3 endPosition, Vector3 endNormal, Hit hit, Transform target, bool plunging, byte random, OnHit onHit) {
        base.Launch(effectPosition, endPosition, endNormal, hit, target, plunging, random, onHit);
        this.onHit = onHit;
        if (plunging) {
            // Uses the same pitch-to-elevation conversion as CalculateTrajectory, so the flown arc
            // matches the predicted one.
            this.angle = startRotation.eulerAngles.x;
            angle = angle > 180 ? 360 - angle : -angle;
            this.flightStart = Time.time;
            Vector2 p = new Vector2(startPosition.x, startPosition.z);
            this.endPosition2D = new Vector2(endPosition.x, endPosition.z);
            distanceToTarget = Vector2.Distance(p, endPosition2D);
            acceleration = 0;
        }
    }
}
