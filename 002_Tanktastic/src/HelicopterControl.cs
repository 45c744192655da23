/*
 * Reads the two analog sticks every frame and hands them to the HelicopterController on the same
 * object, with both vertical axes negated before they are passed on.
 */
using UnityEngine;

public class HelicopterControl : MonoBehaviour
{
    private HelicopterController helicopterController;

    protected void Awake()
    {
        helicopterController = GetComponent<HelicopterController>();
    }


    public void Update()
    {
        float PitchInput = -Input.GetAxis("Vertical");
        float RollInput = Input.GetAxis("Horizontal");
        float ThrottleInput = -Input.GetAxis("Right Vertical");
        float YawInput = Input.GetAxis("Right Horizontal");

        // Move takes (roll, pitch, yaw, throttle).
        helicopterController.Move(RollInput, PitchInput, YawInput, ThrottleInput);
    }
}
