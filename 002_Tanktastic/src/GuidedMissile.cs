/*
 * Homing missile that steers by moving a child "beacon" transform, which a SmoothLookAtConstraint
 * turns the missile toward. Each frame Update repositions the beacon around the tracked target, so
 * the missile climbs over the target and then dives on it. Update then moves the missile forward
 * at speed and raycasts 5 units ahead to detonate. A missile that runs past flightTime detonates
 * in the air, and the first IR decoy it meets knocks it off course. Launch must run first to start
 * the timer and enable work.
 */
using UnityEngine;

public class GuidedMissile : Missile {

	public float flightTime = 10;	// seconds
	
	private float launchTime;
	private bool deviated = false;
	private Transform target;
	
	private SmoothLookAtConstraint _constraint;
	private SmoothLookAtConstraint constraint {
		get {
			// Looked up once and then cached.
			return _constraint ?? (_constraint = GetComponent<SmoothLookAtConstraint>());
		}
	}
  
    private Transform _beacon;
    private Transform beacon {
        get {
            // Found once by name among the children and cached; the constraint turns the missile
            // toward this point.
            return _beacon == null ? (_beacon = transform.FindChild("beacon")) : _beacon;
        }
    }

    public override void Update() {
        base.Update();

        if (!working)
            return;

        // The timeout detonates with the unit effect at the endPosition given to Launch.
        if (Time.time - launchTime > flightTime) {
            SetHitFX(Hit.Unit);
            Detonate();
            return;
        }

        if (constraint.target != null && target != null) {
            float flat_dist = Vector2.Distance(new Vector2(transform.position.x, transform.position.z), new Vector2(target.position.x, target.position.z));

            // Within 13 horizontal units the missile aims at the target itself and also pitches
            // itself at 120°/s until it is within 1° of the target's angle from vertical.
            if (flat_dist < 13) {
                beacon.position = target.position;
              
                float ang_miss = Vector3.Angle(transform.forward, Vector3.up);
                float ang_need = Vector3.Angle(target.position - transform.position, Vector3.up);
                if (Mathf.Abs(ang_miss - ang_need) > 1) {
                    transform.Rotate(120 * Time.deltaTime * (ang_need > ang_miss ? 1 : -1), 0, 0);
                }
            } else if (Vector3.Distance(startPosition, transform.position) < 4) {
                beacon.position = target.position;
            } else {
                // perp_miss points upward, at right angles to the launch-to-target line, so
                // line_offset is the missile's height above that line. While it is under 5 and the
                // target is more than 50 units away, the beacon sits 10 above the target;
                // otherwise it sits 5 above.
                Vector3 perp_st = Vector3.Cross(target.position - startPosition, Vector3.up).normalized;
                Vector3 perp_miss = Vector3.Cross(perp_st, target.position - startPosition).normalized;
                float line_offset = Vector3.Dot(transform.position - startPosition, perp_miss);

                if (line_offset < 5 && flat_dist > 50) {
                    beacon.position = target.position + new Vector3(0, 10, 0);
                } else {
                    beacon.position = target.position + new Vector3(0, 5, 0);
                }
            }
        }

		transform.Translate(Vector3.forward * Time.deltaTime * speed, Space.Self);
		RaycastHit hit = new RaycastHit();
		// The ray uses one mask when a hit callback exists and another when it doesn't.
		if (Physics.Raycast(transform.position, transform.forward, out hit, 5, onHit != null ? Preferences.raycastGuidedMissileOwner : Preferences.raycastGuidedMissileProxy)) {
            if (hit.collider.gameObject.layer == LayerMask.NameToLayer("IR Decoy")) {
                // After the first deviation, later decoy hits neither deflect nor detonate the
                // missile.
                if (deviated)
                    return;
                
                constraint.target = null;
                // Each 4-bit half of random maps 0..15 to -30..30 degrees. For example, 0x8F gives
                // a pitch of 2 and a yaw of 30.
                transform.Rotate((random >> 4) * 4 - 30, (random & 15) * 4 - 30, 0);
                deviated = true;
            }
			else {
				SetHitFX(GetHitType(hit));
				endNormal = -transform.rotation.eulerAngles;
				endPosition = hit.point;
				Detonate();
			}
		}
	}

	public override void Launch (Vector3 effectPosition, Vector3 endPosition, Vector3 endNormal, Hit hit, Transform target, bool plunging, byte random, OnHit onHit) {
        base.Launch(effectPosition, endPosition, endNormal, hit, target, plunging, random, onHit);
		// Clears any previous target. Only transforms tagged Unit or Player are tracked; for
		// anything else the missile flies straight.
		this.target = null;
		constraint.target = null;
		if (target != null) {
			if ((target.tag == "Unit") || (target.tag == "Player")) {
				this.target = target;
				constraint.target = beacon;
			}  
		}

		deviated = false;
		launchTime = Time.time;
        this.onHit = onHit;
	}
}
