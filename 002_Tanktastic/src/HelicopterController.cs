/*
 * Flies a rigidbody helicopter from four stick inputs stored by Move. Each physics step it
 * measures height above the ground, updates a target altitude, applies speed-squared drag in local
 * axes, and lifts with rotor power smoothed toward an altitude-hold error. It then adds pitch,
 * roll and yaw torques, plus levelling torque when a stick is near centre. Inputs set by Move
 * persist until a whole frame passes without another call.
 */
using RAIN.Core;
using UnityEngine;

public class HelicopterController : MonoBehaviour 
{
	public AI ai;

	public float RotorPower;
	public float Altitude;
	public float TargetAltitude;
	
	public float EnginePower = 90000f;
	public int Mass = 5000;
	public Vector3 turningTorques = new Vector3(40000, 50000, 20000);
	public float pitchRecenterTorque = 0.8f;
	public float rollRecenterTorque = 0.8f;
	public Vector3 Drag = new Vector3(400, 300, 200);
	public float AngularDrag = 0.5f;
	
	public float RollInput;
	public float PitchInput;
	public float YawInput;
	public float ThrottleInput;
	private int moveFrame;
	
	public float MinAltitude = 20;
	public float MaxAltitude = 60;

	protected void Start()
	{
		rigidbody.mass = Mass;
		rigidbody.angularDrag = AngularDrag;
        rigidbody.interpolation = RigidbodyInterpolation.Interpolate;
	}

	protected void FixedUpdate()
	{
		CalculateAltitude();
		CalculateTargetAltitude();

		Vector3 vel = transform.InverseTransformDirection(rigidbody.velocity);


		// Each local velocity axis is scaled by its Drag weight and by total speed, so drag grows
		// with the square of speed: 10 m/s straight forward gives -200 * 10 * 10 = -20000 on z.
		Vector3 dragForce = -Vector3.Scale(vel, Drag) * rigidbody.velocity.magnitude;

		rigidbody.AddForce(transform.TransformDirection(dragForce));

		// Looks two seconds ahead, so the error runs from 0 to 1 and is 0.5 when the prediction
		// meets the target; for example, altitude 38 rising at 1 m/s toward a target of 40 gives
		// 0.5.
		float predictedAltitude = Altitude + 2f * rigidbody.velocity.y;
		float error = 0.5f + Mathf.Clamp(TargetAltitude - predictedAltitude, -0.5f, 0.5f);

		// With a 0.02 s fixed step the blend factor is 0.4, so rotor power closes 40% of the gap
		// each step.
		RotorPower = Mathf.Lerp(RotorPower, error, Time.deltaTime * 20);

		rigidbody.AddForce(transform.up * EnginePower * RotorPower);

		float pitchangle = Mathf.Asin(transform.forward.y);


		// pitchfactor grows from 0 to 1 as the tilt in the input's direction goes from 0 to 10
		// degrees (5 degrees gives 0.5), fading pitch torque out while the horizontal push below
		// takes over.
		float pitchfactor = Mathf.Clamp01(-pitchangle * Mathf.Sign(PitchInput) / (10f * Mathf.Deg2Rad));
		rigidbody.AddTorque(transform.right * turningTorques.x * PitchInput * (1f - pitchfactor));

		Vector3 currentForward = transform.forward;
		currentForward.y = 0;
		// The forward vector has y zeroed, so this force is purely horizontal; it applies only
		// past a 0.2 stick dead zone.
		Vector3 forwardForce = pitchfactor * EnginePower * 3 * currentForward * Mathf.Sign(PitchInput);
		if (Mathf.Abs(PitchInput) > 0.2)
			rigidbody.AddForce(forwardForce);

		//Roll
		float rollangle = Mathf.Asin(transform.right.y);
		// rollfactor falls from 1 to 0 as the bank in the input's direction reaches 15 degrees, so
		// roll torque stops growing the bank there.
		float rollfactor = 1 - Mathf.Clamp01(-rollangle * Mathf.Sign(RollInput) / (15f * Mathf.Deg2Rad));
		rigidbody.AddTorque(-transform.forward * turningTorques.z * RollInput * rollfactor);

		//Yaw
		rigidbody.AddTorque(transform.up * turningTorques.y * YawInput);

		//rerighting:
		if (Mathf.Abs(PitchInput) < 0.1)
			rigidbody.AddTorque(transform.right * pitchRecenterTorque * turningTorques.x * pitchangle);

		// With a stick near centre, torque proportional to the current angle turns the craft back
		// toward level; pitch above uses the same 0.1 threshold.
		if (Mathf.Abs(RollInput) < 0.1)
			rigidbody.AddTorque(-transform.forward * rollRecenterTorque * turningTorques.z * rollangle);

		// Callers set the inputs once a frame, so they hold through the physics steps of the next
		// frame and are cleared only once a frame has passed without Move.
		if (Time.frameCount > moveFrame + 1)
		{
			RollInput = 0;
			PitchInput = 0;
			YawInput = 0;
			ThrottleInput = 0;
		}
	}


	/// <summary>
	/// Stamps the frame that FixedUpdate checks before clearing inputs, and clamps each input to
	/// -1..1.
	/// </summary>
	public void Move(float roll, float pitch, float yaw, float throttle)
	{
		moveFrame = Time.frameCount;
		RollInput = Mathf.Clamp(roll, -1, 1);
		PitchInput = Mathf.Clamp(pitch, -1, 1);
		YawInput = Mathf.Clamp(yaw, -1, 1);
		ThrottleInput = Mathf.Clamp(throttle, -1, 1);
	}

	/// <summary>
	/// Height above whatever collider lies straight below; if the ray hits nothing, world y is used
	/// instead.
	/// </summary>
	void CalculateAltitude()
	{
		RaycastHit hit;

		if (Physics.Raycast(transform.position, Vector3.down, out hit))
		{
			Altitude = transform.position.y - hit.point.y;
		}
		else
		{
			Altitude = transform.position.y;
		}
	}
	
	/// <summary>
	/// The target only moves while throttle is non-zero, becoming the two-second predicted height
	/// plus up to 10 m; otherwise it holds. With the defaults, the initial 0 is clamped up to 20.
	/// </summary>
	void CalculateTargetAltitude()
	{
		if (Mathf.Abs(ThrottleInput) > 0.001f)
		{
			TargetAltitude = Altitude + 2f * rigidbody.velocity.y + ThrottleInput * 10f;
		}
		
		TargetAltitude = Mathf.Clamp(TargetAltitude, MinAltitude, MaxAltitude);
	}
}
