/*
 * Drives one gun of a unit: aiming spread, trigger handling, ammo firing, clip and reload timing,
 * and barrel recoil. Only the master instance reads input in Update, where it refreshes spread and
 * aim point, turns key presses into the firing flag and calls the private Fire. That Fire checks
 * clip, module damage and the HUD lock for guided missiles, adds random spread, spends a charge
 * and hands the shot to Ammo.CalculateTrajectory. The trajectory callback spawns the projectile
 * through the public overload and raises FireEvent. An empty clip starts ReloadCoroutine, and each
 * shot runs Recoil, which cycles the barrels.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

public class WeaponController : MonoBehaviour
{
    /// <summary>
    /// Wraps one of the byte codes below.
    /// </summary>
    public class AmmoType
    {
        public const byte Default = 0;
        public const byte AP = 1;
        public const byte APDS = 2;
        public const byte HE = 3;
        public const byte HEAT = 4;
        public const byte Rocket = 5;
        public const byte ATM = 6;

        /// <summary>
        /// Codes are not validated, and an unknown byte behaves like Default in both angle methods.
        /// </summary>
        private readonly byte type = AP;

        public AmmoType(byte type)
        {
            this.type = type;
        }

        public bool isDefault
        {
            get { return type == Default; }
        }

        public bool isAP
        {
            get { return type == AP; }
        }

        public bool isAPDS
        {
            get { return type == APDS; }
        }

        public bool isHE
        {
            get { return type == HE; }
        }

        public bool isHEAT
        {
            get { return type == HEAT; }
        }

        public bool isRocket
        {
            get { return type == Rocket; }
        }

        public bool isATM
        {
            get { return type == ATM; }
        }

        public bool isExplosive
        {
            // Only HE and Rocket count as explosive; HEAT and ATM do not.
            get { return type == HE || type == Rocket; }
        }

        public bool isKinematic
        {
            get { return type == AP || type == APDS; }
        }

        public float GetNormalizedAngle(float angle)
        {
            // Scales the input angle per type, then clamps it to 1–89. AP with 50 gives 42.5.
            // Default and ATM force 0, which the clamp turns into 1.
            switch(type)
            {
                case Default:
                    angle = 0;
                    break;
                case AP:
                    angle *= 0.85f;
                    break;
                case APDS:
                    angle *= 0.9f;
                    break;
                case HE:
                    angle = angle;
                    break;
                case HEAT:
                    angle *= 1f;
                    break;
                case Rocket:
                    angle = angle;
                    break;
                case ATM:
                    angle = 0;
                    break;
                default:
                    angle = 0;
                    break;
            }

            return Mathf.Clamp(angle, 1, 89);
        }

        public float GetRicochetAngle(float angle)
        {
            // Returns the complement of the clamped angle. AP at 30 gives 60. APDS at 60 first
            // drops to 55 and gives 35. HE, HEAT, Rocket and ATM force 0, which clamps to 1 and
            // always gives 89.
            switch(type)
            {
                case Default:
                    break;
                case AP:
                    break;
                case APDS:
                    angle -= 5;
                    break;
                case HE:
                case HEAT:
                case Rocket:
                case ATM:
                    angle = 0;
                    break;
                default:
                    break;
            }

            return 90 - Mathf.Clamp(angle, 1, 89);
        }
    }

    public enum AmmoName : byte
    {
        Default = 0,
        ShellAP01 = 1,
        ShellAPDS01 = 2,
        ShellHE01 = 3,
        ShellHEAT01 = 4,
        ShellAP02 = 5,
        ShellAPDS02 = 6,
        ShellHE02 = 7,
        ShellHEAT02 = 8,
        ShellAP03 = 9,
        ShellAPDS03 = 10,
        ShellHE03 = 11,
        RocketHE01 = 13,
        GuidedMissileHEAT01 = 14,
        ShellHE04 = 15
    }

    public delegate void FireEventHandler(Vector3 pos, Quaternion rot, Vector3 endPosition, Vector3 endNormal, Ammo.Hit hit, Transform target, bool plunging, AmmoName ammo, byte rnd);

    public delegate void HitEventHandler(Ammo.HitContainer hitContainer, AmmoName ammo);

    public delegate void ReloadEventHandler(float time);

    public const float MIN_PLUNGING_ANGLE = 1.0f;

    public const float PLUNGING_POWER = 75f;

    private const float AUTOMATIC_FIRE_DELAY = 0.1f;

    private const float FIRE_TRIGGER_DELAY = 0.2f;

    /// <summary>
    /// Scales the random spread per ammo. Every AmmoName member has an entry, so a lookup fails
    /// only for a byte cast outside the enum. Default and the guided missile get no spread.
    /// </summary>
    private static readonly Dictionary<AmmoName, float> DEVIATION_MULTIPLICATORS = new Dictionary<AmmoName, float>
    {
        {AmmoName.Default, 0f},
        {AmmoName.ShellAP01, 1.1f},
        {AmmoName.ShellAP02, 1.1f},
        {AmmoName.ShellAP03, 1.1f},
        {AmmoName.ShellAPDS01, 0.8f},
        {AmmoName.ShellAPDS02, 0.8f},
        {AmmoName.ShellAPDS03, 0.8f},
        {AmmoName.ShellHE01, 1.5f},
        {AmmoName.ShellHE02, 1.5f},
        {AmmoName.ShellHE03, 1.5f},
        {AmmoName.ShellHE04, 2f},
        {AmmoName.ShellHEAT01, 2f},
        {AmmoName.ShellHEAT02, 2f},
        {AmmoName.RocketHE01, 2f},
        {AmmoName.GuidedMissileHEAT01, 0f}
    };

    public event ReloadEventHandler ReloadEvent;

    public event FireEventHandler FireEvent;

    public event HitEventHandler HitEvent;

    public event System.Action HaveNotTargetEvent;

    public event System.Action TooCloseEvent;

    /// <summary>
    /// Guided missile shots are refused while this is zero or below.
    /// </summary>
    public ObscuredInt _countATMshell = 1;

    /// <summary>
    /// Reduces spread linearly: 0 keeps full spread and 1 removes it.
    /// </summary>
    public float accuracy;

    public float barrelLength = 4f;

    public float recoilingDistance = 0.5f;

    public float recoilingForce = 0.5f;

    public float gunRecoilSpeed = 9f;

    public float gunReturnSpeed = 4f;

    /// <summary>
    /// Minimum number of seconds between shots, compared with lastFireTime in Update.
    /// </summary>
    public float firingRate = 0.5f;

    public float reloadingTime = 5.0f;

    public Vector2 deviationVector = new Vector2(0, 0);

    /// <summary>
    /// Shots left before a reload. Zero also blocks firing while ReloadCoroutine runs.
    /// </summary>
    public ObscuredInt chargesInClip = 0;

    public Vector3 targetPosition = Vector3.zero;

    /// <summary>
    /// These fields hide the inherited transform and rigidbody properties with values cached in
    /// Awake.
    /// </summary>
    protected Transform transform;

    protected Rigidbody rigidbody;

    /// <summary>
    /// Only a master instance reads input, fires on its own, pushes the unit on recoil and applies
    /// hits.
    /// </summary>
    public bool master;

    public KeyCode trigger;

    public Transform[] barrels;

    /// <summary>
    /// Index of the barrel the next shot leaves from; Recoil advances it and wraps it to 0.
    /// </summary>
    private int currentBarrel;

    public bool automatic;

    public bool plunging;

    private bool firing;

    private float triggerTime;

    private float lastFireTime;

    public int calibre;

    public AmmoName ammo;

    /// <summary>
    /// Movement-driven spread factor, kept in 0–1 by CalculateDeviation. Each fired shot sets it to
    /// 1.
    /// </summary>
    public float deviation;

    public int clipSize;

    private Vector3 _lastPosition;

    private Quaternion _lastRotation;

    /// <summary>
    /// Any unlisted ammo, including non-explosive names, logs an error and falls back to 20.
    /// </summary>
    public static float GetExplosionRadius(AmmoName ammoName)
    {
        switch(ammoName)
        {
            case AmmoName.ShellHE01:
                return 20;
            case AmmoName.ShellHE02:
                return 10;
            case AmmoName.ShellHE03:
                return 10;
            case AmmoName.ShellHE04:
                return 30;
            case AmmoName.RocketHE01:
                return 30;
            default:
                Debug.LogError("Not implemented!");
                return 20;
        }
    }

    public WeaponController align;

    private bool _isReloading;

    /// <summary>
    /// Extra seconds added to reloadingTime; only the guided missile has one, which is 5.
    /// </summary>
    public static float GetReloadAddition(AmmoName ammoName)
    {
        switch(ammoName)
        {
            case AmmoName.GuidedMissileHEAT01:
                return 5;
            default:
                return 0;
        }
    }

    protected void Awake()
    {
        transform = base.transform;
        // Recoil pushes the root's rigidbody, so the weapon must sit under an object that has one.
        rigidbody = transform.root.rigidbody;

        // Seeding the last pose makes the first frame read as no movement, instead of a jump from
        // the origin.
        _lastPosition = transform.position;
        _lastRotation = transform.rotation;
    }

    public void OnEnable()
    {
        // With no ammo chosen, the clip stays empty until LoadFirstAmmo or a reload fills it.
        if(ammo != AmmoName.Default)
        {
            chargesInClip = clipSize;
        }
    }

    public void OnDisable()
    {
        chargesInClip = 0;

        firing = false;
    }

    protected void Update()
    {
        if(!master)
        {
            return;
        }

        float time = Time.time;

        CalculateDeviation();
        CalculateTargetingPosition();

        // The primary weapon key serves weapons without align, and the secondary key serves those
        // with it.
        if((align == null && InputManager.GetKeyDown((KeyCode)Preferences.primaryWeapon))
           || (align != null && InputManager.GetKeyDown((KeyCode)Preferences.secondaryWeapon)))
        {
            if(ammo != AmmoName.Default)
            {
                // On press, an automatic weapon starts firing, while a single-shot one stays idle
                // and only records the press time.
                firing = true && automatic;
                triggerTime = time;
            }
        }

        if((align == null && InputManager.GetKeyUp((KeyCode)Preferences.primaryWeapon))
           || (align != null && InputManager.GetKeyUp((KeyCode)Preferences.secondaryWeapon)))
        {
            if(ammo != AmmoName.Default)
            {
                // On release, an automatic weapon stops, while a single-shot one is armed to fire.
                firing = !automatic;
            }
        }

        // Both modes also wait firingRate after the last shot. A single-shot weapon fires once,
        // and only while less than 0.2 s has passed since the press. An automatic weapon starts
        // 0.1 s after the press and repeats every firingRate while the key is held.
        if(firing && time > lastFireTime + firingRate)
        {
            if(!automatic && time < triggerTime + FIRE_TRIGGER_DELAY)
            {
                Fire();
                firing = false;
            }
            else if(automatic && time > triggerTime + AUTOMATIC_FIRE_DELAY)
            {
                Fire();
            }
        }
        if(align != null)
        {
            // A weapon with align aims at the point where the aligned weapon's ray hits.
            transform.LookAt(align.targetPosition);
        }
    }

    private void Fire()
    {
        if(!master || chargesInClip <= 0 || UnitIntegrity.WeaponDamaged)
        {
            return;
        }

        Game.Instance.lastActivity = Time.time;

        // This is set before the guided missile checks, so a refused missile shot still waits
        // firingRate before the next attempt.
        lastFireTime = Time.time;

        if(ammo == AmmoName.GuidedMissileHEAT01)
        {
            if(_countATMshell <= 0)
            {
                return;
            }

            if(UnitHUD.Instance.lockingState == UnitHUD.LockingState.NoTarget)
            {
                HaveNotTargetEvent.Invoke();
                return;
            }

            if(UnitHUD.Instance.lockingState == UnitHUD.LockingState.Locking)
            {
                return;
            }

            // A locked target closer than 70 units is refused with TooCloseEvent.
            if(UnitHUD.Instance.lockingState == UnitHUD.LockingState.Locked && UnitHUD.Instance.lockedTarget != null && Vector3.Distance(UnitHUD.Instance.lockedTarget.position, transform.position) < 70f)
            {
                TooCloseEvent.Invoke();
                return;
            }
        }

        Vector3 pos = barrels[currentBarrel].position;
        Quaternion rot = barrels[currentBarrel].rotation;

        // Plunging applies when it is enabled and the barrel's x Euler angle lies between 180 and
        // 359. In Unity's 0–360 range, that means the barrel is pitched up by more than 1 degree.
        bool pl = plunging && ((rot.eulerAngles.x) > 180 && (rot.eulerAngles.x) < 359);
        // Spread in degrees is a random point in the unit circle times the ammo multiplier, times
        // 3 when plunging, times 0.3–1 from deviation, times (1 - accuracy). ShellHE01 with
        // deviation 0 and accuracy 0.5 gets at most 1.5 × 0.3 × 0.5 = 0.225 degrees.
        deviationVector = Random.insideUnitCircle * DEVIATION_MULTIPLICATORS[ammo] * (pl ? 3 : 1) * (0.3f + deviation * 0.7f) * (1f - accuracy);
        rot *= Quaternion.Euler(deviationVector.x, deviationVector.y, 0);

        // The charge is spent here, before the trajectory result arrives.
        chargesInClip--;

        Ammo.CalculateTrajectory(pos, rot, pl, delegate(Vector3 endPosition, Vector3 endNormal, Ammo.Hit hit, Transform target)
        {
            // Two random nibbles form one byte in 0–255, so 3 and 5 give 0x35 = 53. The same byte
            // goes to the local projectile and to FireEvent listeners.
            byte rndm = ((byte)((Random.Range(0, 16) << 4) + Random.Range(0, 16)));
            // Guided missiles are aimed at the HUD's locked target rather than at whatever the
            // trajectory reached.
            Fire(pos, rot, endPosition, endNormal, hit, ammo == AmmoName.GuidedMissileHEAT01 ? UnitHUD.Instance.lockedTarget : target, pl, ammo, rndm);
            deviation = 1;
            if(FireEvent != null)
            {
                FireEvent(pos, rot, endPosition, endNormal, hit, ammo == AmmoName.GuidedMissileHEAT01 ? UnitHUD.Instance.lockedTarget : target, pl, ammo, rndm);
            }
        });

        // Emptying the clip starts a reload at once.
        if(chargesInClip <= 0)
        {
            Reload();
        }

        UnitHUD.Instance.SetPreviousWeapon(ammo, align);
    }

    /// <summary>
    /// Fires toward a world point: the direction is taken from this object's position, and the
    /// projectile leaves from the current barrel. It does not check master, clip, damage or lock,
    /// and it starts no reload.
    /// </summary>
    public void Fire(Vector3 t)
    {
        Vector3 pos = barrels[currentBarrel].position;
        Quaternion rot = Quaternion.LookRotation(t - transform.position);

        bool pl = plunging && ((rot.eulerAngles.x) > 180 && (rot.eulerAngles.x) < 359);
        deviationVector = Random.insideUnitCircle * DEVIATION_MULTIPLICATORS[ammo] * (pl ? 3 : 1) * (0.3f + deviation * 0.7f) * (1f - accuracy);
        rot *= Quaternion.Euler(deviationVector.x, deviationVector.y, 0);

        lastFireTime = Time.time;
        chargesInClip--;

        Ammo.CalculateTrajectory(pos, rot, pl, delegate(Vector3 endPosition, Vector3 endNormal, Ammo.Hit hit, Transform target)
        {
            byte rndm = ((byte)((Random.Range(0, 16) << 4) + Random.Range(0, 16)));
            Fire(pos, rot, endPosition, endNormal, hit, target, pl, ammo, rndm);
            deviation = 1;
            if(FireEvent != null)
            {
                FireEvent(pos, rot, endPosition, endNormal, hit, target, pl, ammo, rndm);
            }
        });
    }

    public void Fire(Vector3 startPosition, Quaternion startRotation, Vector3 endPosition, Vector3 endNormal, Ammo.Hit hit, Transform target, bool plunging, AmmoName ammoName, byte random)
    {
        // Recoil also advances currentBarrel, so each call moves the next shot to the following
        // barrel.
        StartCoroutine(Recoil());

        // The prefab is looked up by the enum member's name, such as ShellHE01.
        Transform ammoTransform = Utils.Spawn("Ammo", ammoName.ToString(), startPosition, startRotation);

        // Each hit with a DamageReceiver receives Damage along the shot direction with 10.
        // HitEvent is raised once per hit classed as a unit.
        var handler = new Ammo.OnHit(hitContainers =>
        {
            foreach(var hitContainer in hitContainers.Where(container => container.raycastHit.transform.GetComponent<DamageReceiver>() != null))
            {
                hitContainer.raycastHit.transform.GetComponent<DamageReceiver>().Damage(startRotation * Vector3.forward, 10f);
            }

            foreach(var hitContainer in hitContainers.Where(container => HitEvent != null && Ammo.GetHitType(container.raycastHit) == Ammo.Hit.Unit))
            {
                HitEvent(hitContainer, ammoName);
            }
        });

        // The projectile starts barrelLength ahead of the start point along the shot direction.
        // Non-master instances pass no hit handler, so only the master applies damage and raises
        // HitEvent.
        ammoTransform.GetComponent<Ammo>().Launch(startPosition + startRotation * Vector3.forward * barrelLength, endPosition, endNormal, hit, target, plunging, random, master ? handler : null);
    }

    private void CalculateDeviation()
    {
        Vector3 position = transform.position;
        Quaternion rotation = transform.rotation;

        // Both differences are per-second rates: distance and angle divided by the frame time.
        float positionDifference = Vector3.Distance(position, _lastPosition) / Time.deltaTime;
        float rotationDifference = Quaternion.Angle(rotation, _lastRotation) / Time.deltaTime;

        _lastPosition = position;
        _lastRotation = rotation;

        // Moving faster than 2 units/s adds speed/500, so 10 units/s adds 0.02 per frame. Turning
        // faster than 5 degrees/s adds rate/750. Otherwise each line subtracts deltaTime/2, so a
        // still weapon decays twice per frame and falls from 1 to 0 in one second.
        deviation = positionDifference > 2 ? Mathf.Clamp01(deviation + positionDifference / 500.0f) : Mathf.Clamp01(deviation - Time.deltaTime / 2);
        deviation = rotationDifference > 5 ? Mathf.Clamp01(deviation + rotationDifference / 750.0f) : Mathf.Clamp01(deviation - Time.deltaTime / 2);

        Quaternion rot = barrels[currentBarrel].rotation;

        bool pl = plunging && ((rot.eulerAngles.x) > 180 && (rot.eulerAngles.x) < 359);
        // This value is the spread bound without randomness or accuracy; Fire replaces it with the
        // actual offset.
        deviationVector = new Vector2(1, 1) * DEVIATION_MULTIPLICATORS[ammo] * (pl ? 3 : 1) * (0.3f + deviation * 0.7f);
    }

    private void CalculateTargetingPosition()
    {
        RaycastHit raycastHit;
        // The aim point is the first masked hit within 400 units, or the point 400 units ahead
        // when nothing is hit.
        targetPosition = (Physics.Raycast(transform.position, transform.rotation * Vector3.forward, out raycastHit, 400.0f, Preferences.raycastMaskWithoutLocalBonusWallsIR) ? raycastHit.point : GetRawDirection());
    }

    public Vector3 GetRawDirection()
    {
        return new Ray(transform.position, transform.rotation * Vector3.forward).GetPoint(400.0f);
    }

    public void LoadFirstAmmo(AmmoName ammoName)
    {
        ammo = ammoName;
        // Fills the clip instantly, unlike LoadAmmo, which empties it and waits a full reload.
        chargesInClip = clipSize;
    }

    public void LoadAmmo(AmmoName ammoName)
    {
        ammo = ammoName;

        Reload();
    }

    public void Reload()
    {
        // Emptying the clip first blocks firing for the whole reload.
        chargesInClip = 0;

        // The string overloads allow a running reload to be stopped. Restarting resets the timer,
        // so the clip fills only a full reload time after the latest call.
        StopCoroutine("ReloadCoroutine");
        StartCoroutine("ReloadCoroutine");
    }

    private IEnumerator ReloadCoroutine()
    {
        if(ReloadEvent != null)
        {
            // Listeners get the total wait; with reloadingTime 5, the guided missile waits 10
            // seconds.
            ReloadEvent(reloadingTime + GetReloadAddition(ammo));
        }

        yield return new WaitForSeconds(reloadingTime + GetReloadAddition(ammo));
        // Refills to clipSize, whatever ammo is loaded at that moment.
        chargesInClip = clipSize;
    }

    protected IEnumerator Recoil()
    {
        Transform tube = barrels[currentBarrel];

        Vector3 tubePosition = tube.localPosition;

        // The index moves on before the zero-force exit, so barrels cycle even without recoil
        // motion.
        if(++currentBarrel >= barrels.Length)
        {
            currentBarrel = 0;
        }

        if(recoilingForce == 0)
        {
            yield break;
        }

        if(master)
        {
            // Applies an impulse opposite this weapon's facing, only on the master.
            rigidbody.AddForce(-transform.forward * recoilingForce, ForceMode.Impulse);
        }

        // The tube slides back along its own z at gunRecoilSpeed until it passes
        // -recoilingDistance. It then returns at gunReturnSpeed until z reaches 0, moving one step
        // per frame.
        while(tube.localPosition.z > -recoilingDistance)
        {
            tube.Translate(0, 0, -gunRecoilSpeed * Time.deltaTime);
            yield return null;
        }

        while(tube.localPosition.z < 0)
        {
            tube.Translate(0, 0, gunReturnSpeed * Time.deltaTime);
            yield return null;
        }

        // Restores the exact starting position, removing the overshoot from the last step.
        tube.localPosition = tubePosition;
    }
}
