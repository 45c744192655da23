/*
 * Drives ground-vehicle physics on the master instance. Awake finds a water body tagged "Water".
 * Start derives the speed caps and gear thresholds from the tuning fields. Each Update then clamps
 * linear and angular velocity, handles water, and averages wheel rpm for each side. Subclasses
 * supply CalculateMotorForce and read GetGearValue, which picks a gearbox multiplier by comparing
 * squared speed against speedStep. In water, a vehicle with a Boat component floats with slowed
 * gears; any other vehicle starts a 15-second sink countdown.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public abstract class GroundChassisController : ChassisController
{
	private readonly List<WheelCollider> groundedWheels = new List<WheelCollider>(4);
	private const float ZERO_SPEED_STEP = 1.93f;
	public float maxSpeed = 48f;
	public float maxRearSpeed = 25f;
	public float forwardTorque = 1600f;
	public float minForwardTorque = 1300f;
	public float maxBrakeTorque = 1500f;
	public float breakParam = 1.6f;
	public float rotateOnStandBrakeTorque = 800f;
	public float rotateOnMoveBrakeTorque = 350f;
	public float rotateOnMoveMultiply = 1.3f;
	public float rotateOnStandTorque = 2500f;
	public float minOnStayStiffness = 0.06f;
	public float minOnMoveStiffness = 0.05f;
	public float maxXAngle = 30f;
	public float steerWhenRotate = 2.25f;
	public float rotateOnMoveBrakeTorqueMax = 2500f;
	public float sideWayFR = 0.2f;
	public float maxBrake = 1500f;
	public float minBrake = 500f;
	public float stiffnessRotateP = 0.005f;
	public float angleParam = 10f;
	/// <summary>
	/// Ascending squared-speed thresholds for gear selection, filled by CalculateSpeedStep; index 0
	/// is not assigned there and is read as the base.
	/// </summary>
	protected float[] speedStep = new float[4];
    /// <summary>
    /// Angular speed cap at rest; LimitSpeed scales it up to four times this at maxVelocity.
    /// </summary>
    private const float MAX_ANGULAR_VELOCITY = 0.7853403f;
	public float rpmL;
	public float rpmR;
	public WheelCollider[] rightPhysicalWheels;
	public WheelCollider[] leftPhysicalWheels;
	public float maxVelocity;
	public float maxRearVelocity;
	protected float sqrMaxVelocity;
	protected float sqrMaxRearVelocity;
	public float brakeMove;
	/// <summary>
	/// Copy of gearbox taken when the water slowdown starts, so the original values can be restored
	/// on leaving; null until then.
	/// </summary>
	private float[] tmpGearbox = null;

	public float[] gearbox = new float[]
	{ 1.1f, 1f, 0.8f, 0.5f, 0.4f };

	private FloatableWater water = null;
	private Bounds waterBounds;
	private bool canSwim;
	private bool swiming;
	private bool sinking;
	private float timeUnderWater;

	public enum WheelSide : sbyte
	{
		Right = -1,
		Left = 1
	}

	protected abstract void CalculateMotorForce(WheelCollider wheelCollider, float steer, float accel, sbyte side);

    protected override void Awake()
    {
        base.Awake();

        // Non-master instances skip the water lookup, so waterBounds stays zero-sized and both
        // water checks return early.
        if (!master)
        {
            return;
        }

        GameObject waterBody = GameObject.FindGameObjectWithTag("Water");
        if (waterBody == null)
        {
            return;
        }

        water = waterBody.GetComponent<FloatableWater>();
        waterBounds = water.waterBounds;
        // A Boat component selects the floating path (CheckFloating) over the sinking path
        // (CheckSinking).
        canSwim = GetComponent<Boat>() != null;
    }

    protected override void Start()
    {
        base.Start();

        if (!master)
        {
            return;
        }

        // Overwrites the inspector value with torque lost per degree; defaults give (1600 - 1300)
        // / 30 = 10.
        angleParam = (forwardTorque - minForwardTorque) / maxXAngle;
        // Squared caps let LimitSpeed compare against sqrMagnitude without square roots.
        maxVelocity = maxSpeed / MPS_TO_KPH;
        sqrMaxVelocity = maxVelocity * maxVelocity;
        maxRearVelocity = maxRearSpeed / MPS_TO_KPH;
        sqrMaxRearVelocity = maxRearVelocity * maxRearVelocity;
        CalculateSpeedStep();
    }

    protected override void Update()
    {
        base.Update();

        if (!master)
        {
            return;
        }

        // Clamping runs before the water checks, which may then divide velocity further, and
        // before the rpm readouts.
        LimitSpeed();
        CheckFloating();
        CheckSinking();

        rpmL = CalculateSmoothRpm(leftPhysicalWheels);
		rpmR = CalculateSmoothRpm(rightPhysicalWheels);
	}

	private void LimitSpeed()
	{
		Vector3 velocity = rigidbody.velocity;
		Vector3 angularVelocity = rigidbody.angularVelocity;
		// The sign of the dot product picks the forward or reverse cap; zero velocity counts as
		// forward.
		if (Vector3.Dot(velocity, transform.forward) >= 0f)
		{
			if (velocity.sqrMagnitude > sqrMaxVelocity)
			{
				rigidbody.velocity = velocity.normalized * maxVelocity;
			}
		}
		else if (velocity.sqrMagnitude > sqrMaxRearVelocity)
		{
			rigidbody.velocity = velocity.normalized * maxRearVelocity;
		}
		// The cap grows with speed: at rest it is the base, at half maxVelocity it is 2.5 times,
		// and at maxVelocity it is 4 times.
		float maxAngularVelocity = MAX_ANGULAR_VELOCITY * (1 + 3 * velocity.magnitude / maxVelocity);
		if (angularVelocity.magnitude > maxAngularVelocity)
		{
			rigidbody.angularVelocity = angularVelocity.normalized * maxAngularVelocity;
		}
	}

	private void CalculateSpeedStep()
	{
		// With maxVelocity 10: speedStep[3] = 9.73² ≈ 94.67, step = (94.67 - 1.93) / 3 ≈ 30.91, so
		// with speedStep[0] at 0 the thresholds are 30.91 and 61.82.
		this.speedStep[3] = Mathf.Pow(this.maxVelocity - 0.27f, 2);
		float step = (this.speedStep[3] - ZERO_SPEED_STEP) / 3;
		this.speedStep[1] = this.speedStep[0] + step;
		this.speedStep[2] = this.speedStep[1] + step;
	}
	
	/// <summary>
	/// Averages rpm over grounded wheels only, falling back to all wheels when none touch the
	/// ground; an empty collection gives 0/0.
	/// </summary>
	private float CalculateSmoothRpm(ICollection<WheelCollider> wheels)
	{
		groundedWheels.Clear();
		foreach (WheelCollider wheelCollider in wheels.Where(wheelCollider => wheelCollider.isGrounded))
		{
			groundedWheels.Add(wheelCollider);
		}

		float rpmSum = 0f;
		foreach (WheelCollider wheelCollider in wheels)
		{
			rpmSum += wheelCollider.rpm;
		}

		float groundedRpmSum = 0f;
		foreach (WheelCollider wheelCollider in groundedWheels)
		{
			groundedRpmSum += wheelCollider.rpm;
		}
		return groundedWheels.Count == 0 ? rpmSum / wheels.Count : groundedRpmSum / groundedWheels.Count;
	}

	protected float GetGearValue()
	{
		float val = 1f;
		float squaredVelocity = rigidbody.velocity.sqrMagnitude;
		// Faster speeds move to later entries; with the defaults the multiplier falls from 1.1 to
		// 0.4, and anything at or above speedStep[3] uses gearbox[4].
		if(squaredVelocity < speedStep[0])
		{
			val = gearbox[0];
		}
		else if(squaredVelocity >= speedStep[0] && squaredVelocity < speedStep[1])
		{
			val = gearbox[1];
		}
		else if(squaredVelocity >= speedStep[1] && squaredVelocity < speedStep[2])
		{
			val = gearbox[2];
		}
		else if(squaredVelocity >= speedStep[2] && squaredVelocity < speedStep[3])
		{
			val = gearbox[3];
		}
		else if(squaredVelocity >= speedStep[3])
		{
			val = gearbox[4];
		}
		return val;
	}

    private void CheckFloating()
    {
        // A zero-sized bounds means no water body was found.
        if(waterBounds.size == Vector3.zero || !canSwim)
        {
            return;
        }

        // Any overlap between the rendered bounds and the water box counts as swimming.
        if (renderer.bounds.Intersects(waterBounds))
        {
            if (!swiming)
            {
                swiming = true;
                GetComponent<Boat>().Enable(water);
                rigidbody.drag = 0.3f;
                // The swiming flag ensures the gears are divided by 1.5 only once per entry, and
                // the clone keeps the exact originals for the exit branch.
                tmpGearbox = (float[])gearbox.Clone();
                for(byte i = 0; i < gearbox.Length; i++)
                {
                    gearbox[i] /= 1.5f;
                }
                rigidbody.velocity = rigidbody.velocity / 1.5f;
            }
            return;
        }
        if (!renderer.bounds.Intersects(waterBounds))
        {
            if (swiming)
            {
                swiming = false;
                rigidbody.drag = 0f;
                // Restores a copy, so a later entry can again divide a fresh array.
                gearbox = (float[])tmpGearbox.Clone();
            }
            return;
        }
    }

    private void CheckSinking()
    {
        if(waterBounds.size == Vector3.zero || canSwim)
        {
            return;
        }

        // Unlike floating, sinking tests only the vehicle's pivot point against the water box.
        if (!waterBounds.Contains(transform.position))
        {
            if (sinking)
            {
                sinking = false;
                rigidbody.drag = 0f;
                gearbox = (float[])tmpGearbox.Clone();
                if (UnitHUD.Instance != null)
                {
                    UnitHUD.Instance.SinkWarning(false, timeUnderWater);
                }
            }
        }
        else
        {
            if (!sinking)
            {
                sinking = true;
                rigidbody.drag = 0.3f;
                tmpGearbox = (float[])gearbox.Clone();
                for(byte i = 0; i < gearbox.Length; i++)
                {
                    gearbox[i] /= 1.5f;
                }
                rigidbody.velocity = rigidbody.velocity / 1.5f;
                // Real time is used, so the countdown does not depend on Time.timeScale; the HUD
                // shows 15 minus the elapsed seconds.
                timeUnderWater = Time.realtimeSinceStartup;
                if (UnitHUD.Instance != null)
                {
                    UnitHUD.Instance.SinkWarning(true, 15f - (Time.realtimeSinceStartup - timeUnderWater));
                }
            } else 
            {
                if (UnitHUD.Instance != null)
                {
                    UnitHUD.Instance.SinkWarning(true, 15f - (Time.realtimeSinceStartup - timeUnderWater));
                }
                // Once 15 real seconds pass while the pivot is still inside, every Update asks the
                // owner to sink.
                if (Time.realtimeSinceStartup - timeUnderWater > 15f)
                {
                    GetComponent<UnitGameLogic>().asOwner.Sink();
                }
            }
        }
    }
}
