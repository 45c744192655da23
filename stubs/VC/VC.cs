// Stand-in for the Virtual Controls touch joystick and button: keeps the settings the game gives them; no touch input.
using UnityEngine;

public class VCAnalogJoystickBase : MonoBehaviour
{
	public string xAxisName;
	public string yAxisName;
	public float dragDeltaMagnitudeMaxPixels;
	public bool positionAtTouchLocation;
	public bool visibleWhenNotActive;
}

public class VCButtonBase : MonoBehaviour
{
}
