/*
 * Drives a tracked chassis by setting motor torque, brake torque and sideways grip on each
 * WheelCollider. On the master copy, every Update zeroes a side's input when the engine or that
 * track is damaged, reads the gear multiplier and lets the turning boost tmp decay. It then calls
 * CalculateMotorForce for each left wheel with side 1 and each right wheel with side -1. That
 * method picks idle braking, turning in place with counter-rotating tracks, straight driving, or
 * turning on the move with one track boosted and the other braked. Grip drops to 0.1 past 26° of
 * roll, and a wheel turning against firm input is braked.
 */
using System;
using UnityEngine;

public class TrackChassisController : GroundChassisController
{
	#region private fields
	
	/// <summary>
	/// Steer below this drives straight; above it, steer is rescaled from here to 0..1.
	/// </summary>
	private const float ROTATION_DEADZONE = 0.35f;
    /// <summary>
    /// Accel below this, with any steer, turns the tank in place.
    /// </summary>
    private const float MOVEMENT_DEADZONE = 0.25f;
    /// <summary>
    /// Roll limit in degrees; the 334 below is its mirror, 360 - 26.
    /// </summary>
    private const byte THRESHOLD_Z_ANGLE = 26;

    [SerializeField]  protected float nMotorTorque = 2.0f;                    /* Частичный множитель для расчета скорости на разных передачах */
    
    private float deltay_brake = 0.35f;
    /// <summary>
    /// Boost for the driven track, kept in 1..1.5. Each boosted wheel call adds 0.004, and each
    /// Update takes off 0.01.
    /// </summary>
    public float tmp = 1;
	
	#endregion
	
	#region Mono events

    protected override void Awake()
	{
		base.Awake();
		if(!master)
			return;
    }

    protected override void Start()
	{
		base.Start();
		if(!master)
			return;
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

    /// <summary>
	/// Updates physical wheels of chassis.
	/// </summary>
	private void UpdatePhysicalWheels()
	{
		// A damaged engine zeroes both sides and a damaged track only its own; zero input then
		// falls into the idle case and brakes.
		byte engine = (byte) ( UnitIntegrity.EngineDamaged ? 0 : 1 ); // 0 or 1
		byte leftTrack  = (byte) ( (UnitIntegrity.LeftTrackDamaged  ? 0 : 1) * engine ); // 0 or 1
		byte rightTrack = (byte) ( (UnitIntegrity.RightTrackDamaged ? 0 : 1) * engine ); // 0 or 1

        // This is reread every frame, so the serialized value lasts only until the first Update.
        nMotorTorque = GetGearValue();

		tmp = Mathf.Clamp(tmp - 0.01f, 1,1.5f);

		foreach( WheelCollider wheelCollider in leftPhysicalWheels )
            CalculateMotorForce(wheelCollider, delta.x * leftTrack, delta.y * leftTrack, 1);
        
		foreach( WheelCollider wheelCollider in rightPhysicalWheels )
            CalculateMotorForce(wheelCollider, delta.x * rightTrack, delta.y * rightTrack, -1);
    }
	
	
	protected override void CalculateMotorForce( WheelCollider wheelCollider, float steer, float accel, sbyte side ) // side = 1: left, side == -1: right
    {
        // Brake grows linearly with speed and is clamped to minBrake..maxBrake. With 400..800 and
        // maxVelocity 10, speed 15 gives 15 * 40 = 600.
        brakeMove = ( maxBrake - minBrake ) / maxVelocity;
        brakeMove = Mathf.Clamp(rigidbody.velocity.magnitude * brakeMove, minBrake, maxBrake);

        float absAccel = Math.Abs( accel );
        float absSteer = Math.Abs( steer );

        WheelFrictionCurve sf = wheelCollider.sidewaysFriction;

        #region rotation code
        // In the idle case, grip climbs by stiffnessRotateP per call, up to 1.
        if (absAccel < 0.05f && absSteer < 0.05f)
        {
            // Если нажат тормоз или не нажата педаль газа
            wheelCollider.motorTorque = 0;
            wheelCollider.brakeTorque = brakeMove * 4;
            sf.stiffness = Mathf.Clamp(sf.stiffness + stiffnessRotateP, minOnMoveStiffness, 1);
        }
        else
            if (absAccel < MOVEMENT_DEADZONE) // Поворот на месте
            {
                // Pivot speed follows the whole stick length with steer's sign, so steer 0.3 and
                // accel 0.2 give about 0.36. The opposite side signs spin the tracks against each
                // other.
                steer = Mathf.Sqrt(steer * steer + accel * accel) * Mathf.Sign(steer);
                absSteer = 1;
                wheelCollider.brakeTorque = rotateOnStandBrakeTorque;
                wheelCollider.motorTorque = steer * side * rotateOnStandTorque;
                // stayFactor runs from 0.996 at rest to 0.95 at maxVelocity. Grip is then
                // minOnStayStiffness plus 0.004 to 0.05, which lets the tracks slide sideways
                // while pivoting.
                float stayFactor = 0.95f + 0.046f * (1 - rigidbody.velocity.magnitude / maxVelocity);
                sf.stiffness = 1 + minOnStayStiffness - Mathf.Clamp(absSteer * stayFactor, 0, 1);
            }
            else
            {
                // When reversing, steer's sign flips, which swaps which track is boosted and which
                // is braked.
                steer *= (accel < -0.25f ? -1 : 1);

                wheelCollider.brakeTorque = 0;
                // Drive is cut when xAngle exceeds maxXAngle and accel shares its sign; otherwise
                // xAngle * angleParam is taken off the torque.
                if (Mathf.Abs(xAngle) > maxXAngle && accel * xAngle > 0)
                {
                    wheelCollider.motorTorque = 0;
                }
                else
                    if (absSteer < ROTATION_DEADZONE)
                    {
                        wheelCollider.motorTorque = accel * forwardTorque * nMotorTorque - xAngle * angleParam;
                        sf.stiffness = Mathf.Clamp(sf.stiffness + stiffnessRotateP, minOnMoveStiffness, sideWayFR);
                    }
                    else
                    {
                        // Rescales steer past the deadzone: 0.35 gives 0, 0.675 gives 0.5 and 1
                        // gives 1.
                        float _steer = (Mathf.Abs(steer) - ROTATION_DEADZONE) / (1 - ROTATION_DEADZONE) * Mathf.Sign(steer);
                        // Drive magnitude is kept at least 0.4, lowered by half the excess of
                        // _steer over 0.9. At _steer 1 the floor is 0.35.
                        float _accel = Mathf.Clamp((Mathf.Abs(accel)), 0.4f-(Math.Abs(_steer) > 0.9f ? (Math.Abs(_steer) - 0.9f)/2 : 0), 1) * Mathf.Sign(accel);

                        // The track whose side sign matches steer gets torque scaled up to
                        // steerWhenRotate at full steer, times tmp.
                        if (steer * side > 0)
                        {
                            tmp = Mathf.Clamp(tmp + 0.004f, 1, 1.5f);
                            wheelCollider.motorTorque = tmp * (Mathf.Abs(_steer) * (steerWhenRotate - 1) + 1) * _accel * forwardTorque * nMotorTorque - xAngle * angleParam;

                        }
                        else
                        {
                            // The other track brakes harder as _steer grows: base at 0.35, base
                            // plus 0.65 of the range at 1. Its drive falls to zero at full steer.
                            wheelCollider.brakeTorque = rotateOnMoveBrakeTorque +
                                (rotateOnMoveBrakeTorqueMax - rotateOnMoveBrakeTorque) * (Mathf.Abs(_steer) - deltay_brake);
                            wheelCollider.motorTorque = (1 - Mathf.Abs(_steer)) * _accel * forwardTorque * nMotorTorque - xAngle * angleParam;
                            
                        }
                        // A fixed low grip while turning on the move lets the tracks slip.
                        sf.stiffness = minOnMoveStiffness + 0.008f;
                        
                    }
                }

            // eulerAngles.z runs 0..360, so these two ranges mean a roll of more than 26° either
            // way.
            if(transform.eulerAngles.z < 180 && transform.eulerAngles.z > THRESHOLD_Z_ANGLE 
                ||transform.eulerAngles.z > 180 && transform.eulerAngles.z < 334)
                sf.stiffness = 0.1f;
        #endregion

        // WheelFrictionCurve is a struct, so the changed copy takes effect only once assigned
        // back.
        wheelCollider.sidewaysFriction = sf;
      
        // A wheel spinning against input beyond 0.3 gets brakeMove, replacing the brake set above.
        // Accel is under 0.25 in the idle and pivot cases, so only the moving cases reach this.
        if ((wheelCollider.rpm > 0 && accel < -0.3) || (wheelCollider.rpm < 0 && accel > 0.3))
        {
            wheelCollider.brakeTorque = brakeMove;
        }
	}

}
