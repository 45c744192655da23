/*
 * Flies a helicopter with rigidbody forces. On the master copy, Update reads the right stick into
 * thrust and roll, scales them and the inherited delta by the lh/lv/rh/rv factors, spins the
 * rotors and casts a ray down onto the T4MObj layer to measure height above ground. FixedUpdate
 * then uses those per-frame values to move a target height, apply drag, scale lift toward holding
 * that height, and add pitch, roll and yaw torques with self-levelling terms. Enabling makes it
 * hold its current height above ground, and disabling clears the target and stops both rotors.
 */
using UnityEngine;

public class HelicopterChassisController : ChassisController
{
    public float targetHeight;

    float groundHeight;
    float rotorPower;
    float groundEffect;

    public Propeller mainRotor;
    public Propeller tailRotor;

    float thrustInput;
    float rollInput;
    public float lh = 0.7f; // left horizontal factor
    public float lv = 0.8f; //left vertical factor
    public float rh = 0.1f; //right horizontal factor
    public float rv = 0.1f; //right vertical factor
    
    public float engineForce = 700000;
    public Vector3 turningTorques = new Vector3(400000, 500000, 200000);
    public float pitchRecenterTorque = 0.95f;
    public float rollRecenterTorque = 0.9f;
    public Vector3 drag = new Vector3(12, 8, 5);

    public float minHeight = 3;
    public float maxHeight = 60;
    /// <summary>
    /// Height above ground at which the lift bonus from groundEffect falls to zero.
    /// </summary>
    float groundEffectHeight = 20;

    void Awake()
    {
        base.Awake();
        if (!master)
            return;

        rigidbody.drag = 0.7f;
        rigidbody.angularDrag = 2;
        rigidbody.interpolation = RigidbodyInterpolation.Interpolate;

        // IgnoreLayerCollision is global, so every object on these two layers stops colliding, not
        // only this unit.
        Physics.IgnoreLayerCollision(LayerMask.NameToLayer("LocalUnitLayer"), LayerMask.NameToLayer("Walls"), true);
    }

    internal void Start()
    {
        base.Start();
        if (!master)
            return;
    }

    void OnEnable()
    {
        base.OnEnable();
        RaycastHit hit;
        // Starting from the current height above ground makes the helicopter hold altitude when
        // enabled; with no hit within 300, the previous target stays.
        if (Physics.Raycast(transform.position, -Vector3.up, out hit, 300, 1 << LayerMask.NameToLayer("T4MObj")))
            targetHeight = hit.distance;
    }

    void OnDisable()
    {
        base.OnDisable();
        targetHeight = 0;
        tailRotor.speed = 0;
        mainRotor.speed = 0;
    }

    void Update()
    {
        base.Update();
        if (!master)
            return;

        thrustInput = InputManager.GetAxis(Preferences.rightVerticalAxis) * Preferences.InvertRightVertical;
        rollInput = InputManager.GetAxis(Preferences.rightHorizontalAxis);

        delta.x *= lh;
        delta.y *= lv;
        thrustInput *= rv;
        rollInput  *= rh;

        tailRotor.speed = Mathf.Lerp(tailRotor.speed, 1000 + delta.x * 500, Time.deltaTime / 2);
        mainRotor.speed = Mathf.Lerp(mainRotor.speed, 1000 + thrustInput * 400, Time.deltaTime / 2);

        // Without a ground hit, groundHeight keeps world y and groundEffect stays 0. At 5 above
        // ground, groundEffect is 1 - 5/20 = 0.75.
        groundHeight = transform.position.y;
        groundEffect = 0;

        RaycastHit hit;
        if (Physics.Raycast(transform.position, -Vector3.up, out hit, 300, 1 << LayerMask.NameToLayer("T4MObj")))
        {
            groundHeight = transform.position.y - hit.point.y;
            groundEffect = Mathf.Clamp01(1 - groundHeight / groundEffectHeight);
        }
    }

    void FixedUpdate()
    {
        if (!master)
            return;

        // Only active stick input moves the target, to the height predicted 2 s ahead plus thrust.
        // Full stick gives thrustInput 0.1 after rv, so 1 unit above the prediction, clamped to
        // 3..60.
        if (Mathf.Abs(thrustInput) > 0.01f)
            targetHeight = Mathf.Clamp(groundHeight + rigidbody.velocity.y * 2 + thrustInput * 10, minHeight, maxHeight);

        Vector3 localVelocity = transform.InverseTransformDirection(rigidbody.velocity);
        // Scaling local velocity by drag and again by speed makes drag grow with the square of
        // speed, and stronger sideways (12) than vertically (8) or forward (5).
        Vector3 dragForce = -Vector3.Scale(localVelocity, drag) * rigidbody.velocity.magnitude;
        rigidbody.AddForce(transform.TransformDirection(dragForce));

        float heightEstimation = groundHeight + rigidbody.velocity.y * 2;
        // The clamped error is shifted, so power ranges 0..1 and is 0.5 at target. Target 10 with
        // predicted height 8 gives 0.5 + 0.5, full power. Lift reaches three times engineForce
        // when groundEffect is 1.
        float errorToGroundEstimation = 0.5f + Mathf.Clamp(targetHeight - heightEstimation, -0.5f, 0.5f);
        rotorPower = Mathf.Lerp(rotorPower, errorToGroundEstimation, Time.deltaTime * 20);
        rigidbody.AddForce(transform.up * engineForce * (1 + 2 * groundEffect) * rotorPower);

        //Pitch
        float curPitch = Mathf.Asin(transform.forward.y);
        // Pitch input torque fades with the tilt already made in the direction the input pushes,
        // reaching zero at 90°; curPitch is in radians.
        float pitchFactor = 1 - Mathf.Clamp01(-curPitch * Mathf.Sign(delta.y) / (Mathf.PI / 2));
        rigidbody.AddTorque(transform.right * turningTorques.x * delta.y * pitchFactor); 
        // This recentring torque is proportional to the pitch angle and turns the nose back toward
        // level.
        rigidbody.AddTorque(transform.right * pitchRecenterTorque * turningTorques.x * curPitch);

        //Roll
        rigidbody.AddTorque(-transform.forward * turningTorques.z * rollInput/2);
        // asin(right.y) is the bank angle, and this term pulls it back to level. The next line
        // adds bank from yaw input, growing with |curPitch|.
        rigidbody.AddTorque(-transform.forward * rollRecenterTorque * turningTorques.z * Mathf.Asin(transform.right.y));
        rigidbody.AddTorque(-transform.forward * turningTorques.z * delta.x * Mathf.Abs(curPitch)/2);

        //Yaw
        rigidbody.AddTorque(transform.up * turningTorques.y * delta.x);
    }
}
