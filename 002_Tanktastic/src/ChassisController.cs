/*
 * Base behaviour for a vehicle chassis that, only on instances marked master, caches the rigidbody
 * and each frame turns movement input into the delta vector and computes a signed pitch in xAngle
 * for subclasses. Awake caches the transform on every instance, and Update runs ProcessInput
 * before GetUnitXAngle.
 */
using UnityEngine;

public abstract class ChassisController : MonoBehaviour
{
    public const float MPS_TO_KPH    = 3.6f;
    public const float SWIM_TIME     = 15f;
	
	
    public bool master;
	protected Transform transform;
    protected Rigidbody rigidbody;
    protected float xAngle;
    protected Vector2 delta = Vector2.zero;
    
    protected virtual void Awake()
    {
        transform = base.transform;
        // Non-master instances stop here, so their rigidbody field is never assigned.
        if (!master) return;
		rigidbody = transform.rigidbody;
    }

    protected virtual void Start()
    {
        if (!master) return;
    }

    protected virtual void Update()
    {
        if (!master) return;

        ProcessInput();
        GetUnitXAngle();
    }

    protected virtual void OnEnable()
    {
    }

    protected virtual void OnDisable()
    {
    }
    
    private void ProcessInput()
    {
        if (Zoom.zoomEnable)
        {
            // While zoom is active, movement input is ignored and delta stays zero.
            delta.Set(0f, 0f);
        }
        else
        {
            delta.Set(InputManager.GetAxis(Preferences.horizontalAxis), InputManager.GetAxis(Preferences.verticalAxis) * Preferences.InvertVertical);
            // Input longer than 1 is scaled to unit length; any nonzero input records activity.
            if (delta.sqrMagnitude > 1f) delta.Normalize();
            if (delta.sqrMagnitude > 0f) Game.Instance.lastActivity = Time.time;
        }
    }

    private void GetUnitXAngle()
    {
        xAngle = transform.eulerAngles.x;
        // eulerAngles.x lies in 0..360, so 350 becomes 10 and 20 becomes -20.
        if (xAngle > 180) xAngle = 360 - xAngle;
        else xAngle *= -1;
    }
}
