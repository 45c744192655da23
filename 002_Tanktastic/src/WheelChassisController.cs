/*
 * Drives a wheeled chassis. On the master copy, every Update reads the gear multiplier and calls
 * CalculateMotorForce once with a null wheel and side 0, and that method walks both wheel lists
 * itself. It eases the steer angle of the wheels in leftPhysicalWheels toward the stick, folds
 * steer into one drive value given equally to both sides, cuts grip when the hull rolls over and
 * brakes wheels turning against the input. Awake sets the brake range to 400..800, and Start
 * records each side's first-wheel grip, which the rollover check restores.
 */
using System;
using UnityEngine;

public class WheelChassisController : GroundChassisController
{
	#region private fields
	
	private const float ROTATION_DEADZONE = 0.35f;
    private const float MOVEMENT_DEADZONE = 0.25f;
    private const byte THRESHOLD_Z_ANGLE = 26;

    [SerializeField]
    protected float nMotorTorque = 2.0f;                    /* Частичный множитель для расчета скорости на разных передачах */
    public float maxSteer = 30;
    public float steer_speed = 60;

    private float deltay_brake = 0.35f;
    public float tmp = 1;
    private float leftStiffness, rightStiffness;
	
	#endregion

    #region Mono events

    protected override void Awake()
	{
		base.Awake();
		if(!master)
			return;
        maxBrake = 800;
        minBrake = 400;
    }

	protected override void Start()
	{
		base.Start();
		if(!master)
			return;
        // This needs at least one wheel in each list, since index 0 on an empty list throws.
        leftStiffness = leftPhysicalWheels[0].sidewaysFriction.stiffness;
        rightStiffness = rightPhysicalWheels[0].sidewaysFriction.stiffness;
	}
	
	protected override void Update()
	{
		base.Update();
		if(!master)
			return;
		
		UpdatePhysicalWheels();
	}

    protected override void OnEnable ()
    {
		base.OnEnable();
        GetComponent<ChassisAnimator>().enabled = true;
    }
    protected override void OnDisable()
    {
        base.OnDisable();
		GetComponent<ChassisAnimator>().enabled = false;
    }

    #endregion
    private void UpdatePhysicalWheels()
	{
		nMotorTorque = GetGearValue();

        tmp = Mathf.Clamp(tmp - 0.01f, 1, 1.5f);
    
        CalculateMotorForce(null, delta.x, delta.y, 0);
    }

    protected override void CalculateMotorForce( WheelCollider wheel, float steer, float accel, sbyte side )
	{
        // Brake grows linearly with speed, clamped to minBrake..maxBrake (400..800 as set in
        // Awake).
        brakeMove = (maxBrake - minBrake) / maxVelocity;
        brakeMove = Mathf.Clamp(rigidbody.velocity.magnitude * brakeMove, minBrake, maxBrake);

        float absAccel = Math.Abs( accel );
        float absSteer = Math.Abs( steer );
        foreach (WheelCollider wheelCollider in leftPhysicalWheels)
        {
            // Dividing by the remaining gap makes Lerp move about steer_speed degrees per second.
            // A 30° gap at 60 with deltaTime 0.02 gives t 0.04, a 1.2° step. A t above 1 is
            // clamped, so the angle lands on the target.
            wheelCollider.steerAngle =
                    Mathf.Lerp(wheelCollider.steerAngle, steer * maxSteer,
                    Time.deltaTime * steer_speed / Mathf.Abs(wheelCollider.steerAngle - steer * maxSteer));
        }
        // In the idle case every wheel gets no drive and four times brakeMove, and grip is left as
        // it was.
        if (absAccel < 0.05f && absSteer < 0.05f)
        {
            // Если нажат тормоз или не нажата педаль газа
            foreach (WheelCollider wheelCollider in leftPhysicalWheels)
            {
                wheelCollider.motorTorque = 0;
                wheelCollider.brakeTorque = brakeMove * 4;
            }

            foreach (WheelCollider wheelCollider in rightPhysicalWheels)
            {
                wheelCollider.motorTorque = 0;
                wheelCollider.brakeTorque = brakeMove * 4;
            }
        }
        else
        {
            // Mostly forward: steering takes away speed. At absAccel = 0.8 and absSteer = 0.3 the drive is 0.5.
            if (absAccel > 0.5f && absSteer < 0.5f)
            {
                if (accel > 0)
                    accel = absAccel - absSteer;
                else
                    accel = -1f * (absAccel - absSteer);
            }
            else if (absAccel < 0.5f && absSteer > 0.5f)
                {
                    if (accel >= 0)
                        accel = absSteer;
                    else
                        accel = -1f * absSteer;
                }

            // Both sides get the same drive, so turning comes from the steer angle and not from a
            // torque difference.
            WheelFrictionCurve sf;
            foreach (WheelCollider wheelCollider in leftPhysicalWheels)
            {
                sf = wheelCollider.sidewaysFriction;
                wheelCollider.brakeTorque = 0;
                // Drive is cut when xAngle exceeds maxXAngle and accel shares its sign; otherwise
                // xAngle * angleParam is taken off.
                if (Mathf.Abs(xAngle) > maxXAngle && accel * xAngle > 0)
                {
                    wheelCollider.motorTorque = 0;
                }
                else
                {
                    wheelCollider.motorTorque = accel * forwardTorque * nMotorTorque - xAngle * angleParam;
                }
                // When rolled more than 26°, grip drops to 0.1, the same as on tracks, and comes
                // back to the wheel's own grip once upright.
                if (transform.eulerAngles.z < 180 && transform.eulerAngles.z > THRESHOLD_Z_ANGLE
                ||transform.eulerAngles.z > 180 && transform.eulerAngles.z < 334)
                    sf.stiffness = 0.1f;
                else
                    sf.stiffness = leftStiffness;
                // The friction curve is a struct copy, so it must be written back to take effect.
                wheelCollider.sidewaysFriction = sf;
                // A wheel spinning against input beyond 0.3 is braked with brakeMove.
                if ((wheelCollider.rpm > 0 && accel < -0.3) || (wheelCollider.rpm < 0 && accel > 0.3))
                {
                    wheelCollider.brakeTorque = brakeMove;
                }
            }

            // Mirrors the left loop, restoring rightStiffness once the hull is upright.
            foreach (WheelCollider wheelCollider in rightPhysicalWheels)
            {
                sf = wheelCollider.sidewaysFriction;
                wheelCollider.brakeTorque = 0;
                if (Mathf.Abs(xAngle) > maxXAngle && accel * xAngle > 0)
                {
                    wheelCollider.motorTorque = 0;
                }
                else
                {
                    wheelCollider.motorTorque = accel * forwardTorque * nMotorTorque - xAngle * angleParam;
                }
                if (transform.eulerAngles.z < 180 && transform.eulerAngles.z > THRESHOLD_Z_ANGLE
                || transform.eulerAngles.z > 180 && transform.eulerAngles.z < 334)
                    sf.stiffness = 0.1f;
                else
                    sf.stiffness = rightStiffness;
                wheelCollider.sidewaysFriction = sf;
                if ((wheelCollider.rpm > 0 && accel < -0.3) || (wheelCollider.rpm < 0 && accel > 0.3))
                {
                    wheelCollider.brakeTorque = brakeMove;
                }
            }
        }
    }
}
