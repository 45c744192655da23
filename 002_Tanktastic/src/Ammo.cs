/*
 * Base behaviour for fired projectiles. The static CalculateTrajectory predicts where a shot ends,
 * using either one straight raycast or raycasts between sampled points of a ballistic arc, and
 * passes the result to an OnFire callback. OnSpawned records the start pose. Launch then stores
 * the predicted end point, picks the impact effect from the hit kind and spawns the muzzle effect,
 * and Detonate spawns the impact effect at that stored end. Explode collects the surfaces an
 * explosion reaches, keeping at most one entry per unit hierarchy. OnSpawned has to run before
 * Launch, because Launch orients the muzzle effect with startRotation.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public abstract class Ammo : MonoBehaviour {

    /// <summary>
    /// Number of sample points on the plunging arc. The raycast loop in CalculateTrajectory is
    /// fixed at 4 segments and reads sample index 4, so both have to change together with this
    /// value.
    /// </summary>
    protected const int PLUNGING_ACCURACY = 5;
    /// <summary>
    /// Launch speed fed to the Trajectory formulas by CalculateTrajectory and GetPoint. It is
    /// independent of the per-instance speed field.
    /// </summary>
    protected const float VELOCITY = 80;

    /// <summary>
    /// Captured from the transform in OnSpawned. Subclasses use it as the origin of the flight
    /// path.
    /// </summary>
    protected Vector3 startPosition = Vector3.zero;
    protected Quaternion startRotation = Quaternion.identity;
    /// <summary>
    /// Set by Launch and read by Detonate to place and orient the impact effect. Missile subclasses
    /// may overwrite it when they strike something.
    /// </summary>
    protected Vector3 endPosition = Vector3.zero;
    protected Vector3 endNormal = Vector3.zero;

    protected bool plunging;

    /// <summary>
    /// Ammo.Launch does not assign this, so subclasses store the callback themselves. While it is
    /// null, Missile.Detonate reports no hits.
    /// </summary>
    protected OnHit onHit;
    
    /// <summary>
    /// Hit effects
    /// </summary>
    public enum HitFX : byte
    {
        None,
        HitBuilding,
        HitDirt,
        HitUnit,
        HitWater,
        Explosion04,
        Shot01,
        Shot02,
        Rocket02,
        Shot03
    }

    /// <summary>
    /// The member name, taken through ToString, is the effect name passed to Utils.Spawn, so
    /// renaming a member changes which effect spawns.
    /// </summary>
    public HitFX start = HitFX.Shot01;
    /// <summary>
    /// Impact effect, chosen by SetHitFX from the kind of surface hit.
    /// </summary>
    public HitFX end;
    public HitFX hitDirt = HitFX.HitDirt;
    public HitFX hitUnit = HitFX.HitUnit;
    public HitFX hitBuilding = HitFX.HitBuilding;
    public HitFX hitWater = HitFX.HitWater;

    /// <summary>
    /// Missile.Launch sets this to true and Missile.Detonate sets it back to false. Update does
    /// nothing while it is false.
    /// </summary>
    protected bool working = false;

    public float speed = 20;
    public float explosionRadius = 20;

    public enum Type : byte
    {
        HEAT,
        AP,
        HE,
        APDS
    }

    public Type type;

    public enum Hit : byte
    {
        None,
        Miss,
        Unit,
        Building,
        Ground,
        Water,
        Tree
    }

    /// <summary>
    /// Hides Component.transform with a field cached in Awake, so subclasses that override Awake
    /// must call the base version.
    /// </summary>
    protected new Transform transform;

    /// <summary>
    /// Extra launch data. GuidedMissile splits it into its high and low 4 bits to pick a decoy
    /// deviation.
    /// </summary>
    protected byte random;

    public virtual void Awake () {
        this.transform = base.transform;
    }

    /// <summary>
    /// Setting the trail time negative for one frame, then back to 1, drops trail points left over
    /// from the object's previous flight before the trail starts drawing again.
    /// </summary>
    public virtual IEnumerator OnSpawned() {
        startPosition = transform.position;
        startRotation = transform.rotation;
        ParticleSystem particles = GetComponentInChildren<ParticleSystem>();
        if (particles != null)
            particles.Play();
        TrailRenderer trail = GetComponent<TrailRenderer>();
        if (trail != null) {
            trail.time = -1;
            yield return null;
            trail.time = 1;
        }
        yield break;
    }

    public virtual void OnDespawned() {
        ParticleSystem ps = GetComponentInChildren<ParticleSystem>();
        if (ps != null) {
            ps.Clear();
            ps.Stop();
        }
    }

    /// <summary>
    /// target and onHitDelegate are unused here. The start effect uses startRotation from
    /// OnSpawned, not the effectPosition direction.
    /// </summary>
    public virtual void Launch (Vector3 effectPosition, Vector3 endPosition, Vector3 endNormal, Hit hit, Transform target, bool plunging, byte random, OnHit onHitDelegate) {
        this.plunging = plunging;
        this.endPosition = endPosition;
        this.endNormal = endNormal;
        this.random = random;
        SetHitFX(hit);

        // instantiate start FX

        if (start != HitFX.None)
            Utils.Spawn("Particles", start.ToString(), effectPosition, startRotation);        
    }

    /// <summary>
    /// Ground, Building, Unit and Water pick the matching configurable effect. Tree, Miss and None
    /// give no impact effect.
    /// </summary>
    public void SetHitFX(Hit hit) {
        switch (hit) {
            case Hit.Ground: {
                end = hitDirt;
                break;
            }
            case Hit.Building: {
                end = hitBuilding;
                break;
            }
            case Hit.Unit: {
                end = hitUnit;
                break;
            }
            case Hit.Water: {
                end = hitWater;
                break;
            }
            default: {
                end = HitFX.None;
                break;
            }
        }
    }

    /// <summary>
    /// The effect faces along endNormal, so it points out of the struck surface.
    /// </summary>
    public virtual void Detonate() {
        // instantiate end FX
        if (end != HitFX.None)
            Utils.Spawn("Particles", end.ToString(), endPosition ,Quaternion.LookRotation(endNormal));
    }

    /// <summary>
    /// One surface reached by an explosion, paired with the direction from the explosion centre to
    /// the struck point.
    /// </summary>
    public class HitContainer {
        public RaycastHit raycastHit;
        public Vector3 endDirection;
    }

    /// <summary>
    /// First casts a 3-unit ray starting 0.5 units behind the point; a surface found this way is
    /// the direct hit and is given distance 0. Then every collider tagged Unit inside the radius is
    /// probed with a ray from the centre, and it counts only if the first thing that ray strikes is
    /// also tagged Unit, so cover blocks it. The probe hits are sorted farthest first and skipped
    /// when their root is already listed. For example, colliders on one tank at 4 and 7 units keep
    /// only the 7-unit entry, and a directly hit tank gets no second entry.
    /// </summary>
    protected static List<HitContainer> Explode(Vector3 point, Vector3 direction, float radius) {
        List<HitContainer> hitContainers = new List<HitContainer>(3);
        RaycastHit hit;

        if (Physics.Raycast(point - direction * 0.5f, direction, out hit, 3) && hit.transform != null) {
            hit.distance = 0;
            hitContainers.Add(new HitContainer { raycastHit = hit, endDirection = hit.point - point }); // in case of direct hit, explosion hit should be added first to count damages correctly
        }

        RaycastHit containerHit = new RaycastHit();
        Collider[] colliders = Physics.OverlapSphere(point, radius);
        List<RaycastHit> hits = new List<RaycastHit>(10);
        foreach (Collider collider in colliders) {
            if (collider.tag == "Unit" && Physics.Raycast(point, collider.transform.position - point, out containerHit, radius) && containerHit.transform.tag == "Unit") {
                hits.Add(containerHit);
            }
        }

        hits.Sort(RaycastHitComparator);
        foreach (RaycastHit wreckHit in hits) {
            bool add = true;
            foreach (HitContainer hitContainer in hitContainers) {
                if (wreckHit.transform.root == hitContainer.raycastHit.transform.root) {
                    add = false; // do not add second hit on the same tank
                    break;
                }
            }
            if (add)
                hitContainers.Add(new HitContainer { raycastHit = wreckHit, endDirection = wreckHit.point - point });
        }
        return hitContainers;
    }

    private static int RaycastHitComparator(RaycastHit first, RaycastHit second) {
        // Sorts descending by distance.
        return second.distance.CompareTo(first.distance);
    }

    /// <summary>
    /// Receives the end point, surface normal, hit kind and struck transform computed by
    /// CalculateTrajectory.
    /// </summary>
    public delegate void OnFire (Vector3 endPosition, Vector3 endNormal, Ammo.Hit hit, Transform target);

    public delegate void OnHit(List<HitContainer> hitContainers);

    /// <summary>
    /// Calculates the initial end point of the trajectory.
    /// </summary>
    public static void CalculateTrajectory (Vector3 position, Quaternion rotation, bool plunging, OnFire onFire) {

        // These defaults are used when the straight ray finds nothing, with the normal pointing
        // back toward the shooter.
        Vector3 endPosition = position;
        Vector3 endNormal = rotation * Vector3.back;
        Hit hit = Hit.None;
        Transform target = null;

        if (plunging) {
            // Converts Unity's pitch, which runs from 0 to 360 with raised barrels above 180, into
            // elevation. A barrel raised 20° reads 340 and gives 20; one lowered 10° reads 10 and
            // gives -10.
            float angle = rotation.eulerAngles.x;
            angle = angle > 180f ? 360f - angle : -angle;
            float flightTime = Trajectory.FlightTime(VELOCITY, angle);
            
            // Samples the arc at equal time steps from launch to landing. With a flight time of 4
            // s, the samples are at 0, 1, 2, 3 and 4 s.
            Vector3[] parabolka = new Vector3[PLUNGING_ACCURACY];
            for (int i = 0; i < PLUNGING_ACCURACY; i++) {
                float xt = Trajectory.xt(VELOCITY, angle, flightTime/(PLUNGING_ACCURACY - 1) * i);
                float yt = Trajectory.yt(VELOCITY, angle, flightTime / (PLUNGING_ACCURACY - 1) * i);
                // Flattening the forward vector makes xt purely horizontal travel, with the height
                // coming only from yt.
                Vector3 forward = rotation * Vector3.forward;
                forward.y = 0;
                parabolka[i] = position + xt * forward.normalized;
                parabolka[i].y += yt;
            }

            RaycastHit hitTemp = new RaycastHit();
            // The first three rays are limited to their segment's length. The last ray, cast from
            // sample 3 toward sample 4, has no length limit, so it still finds ground lying below
            // the final sample. The loop stops at the first hit.
            for (int i = 0; i < 4; i++) {
                if (Physics.Raycast(parabolka[i], parabolka[i + 1] - parabolka[i], out hitTemp, i < 3 ? Vector3.Distance(parabolka[i], parabolka[i + 1]) : Mathf.Infinity, Preferences.raycastMaskWithoutLocalBonusWallsIR)) {
                    break;
                }
            }

            // With no hit, the shot ends at the last sample with an upward normal. A plunging shot
            // is always reported as Ground, whatever it struck.
            endPosition = hitTemp.transform == null ? parabolka[4] : hitTemp.point;
            endNormal = hitTemp.transform == null ? Vector3.up : hitTemp.normal;
            hit = Hit.Ground;
            target = hitTemp.transform;
            
        } else {
            RaycastHit hitTemp;
            // Direct fire checks 400 units along the barrel. A miss ends the shot at that distance
            // with hit kind None.
            if (Physics.Raycast(position, rotation * Vector3.forward, out hitTemp, 400, Preferences.raycastMaskWithoutLocalBonusWallsIR)) {
                endPosition = hitTemp.point;
                endNormal = hitTemp.normal;
                target = hitTemp.transform;
                hit = GetHitType(hitTemp);
            } else {
                endPosition = position + rotation * Vector3.forward * 400;
            }
        }


        onFire(endPosition, endNormal, hit, target);
    }

    /// <summary>
    /// Both Unit and Player tags count as Unit hits. Any other tag, or a hit with no transform,
    /// counts as Miss.
    /// </summary>
    public static Hit GetHitType (RaycastHit hit) {

        if (hit.transform == null) {
            return Hit.Miss;
        }
        switch (hit.transform.tag) {
            case "Unit":
            case "Player": {
                return Hit.Unit;
            }
            case "Building": {
                return Hit.Building;
            }
            case "Terrain": {
                return Hit.Ground;
            }
            case "Water": {
                return Hit.Water;
            }
            case "Tree": {
                return Hit.Tree;
            }
            default: {
                return Hit.Miss;
            }
        }
    }

    /// <summary>
    /// Returns the point on the arc reached time - flStart seconds after launch, moving
    /// horizontally along stRot's flattened forward direction.
    /// </summary>
    protected static Vector3 GetPoint (float ang, Vector3 stPos, Quaternion stRot, float flStart, float time) {
        float xt = Trajectory.xt(VELOCITY, ang, time - flStart);
        float yt = Trajectory.yt(VELOCITY, ang, time - flStart);
        Vector3 forward = stRot * Vector3.forward;
        forward.y = 0;
        Vector3 point = stPos + xt * forward.normalized;
        point.y += yt;
        return point;
    }
}
