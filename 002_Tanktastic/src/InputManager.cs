using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Login forInput change. 
/// </summary>
public class InputManager : MonoBehaviour {

	#region Singleton declaratio
	/// <summary>
	/// Set by the first Awake. Any later copy destroys its own GameObject, so only the first
	/// instance polls the controller status.
	/// </summary>
	private static InputManager _instance;
	#endregion

	#region Variables
	/// <summary>
	/// Name of axis 
	/// </summary>
	private static readonly List<string> AxisKeys= new List<string>();
	/// <summary>
	/// Name of all buttons used by code
	/// </summary>
	private static readonly List<KeyCode> ButtonKeys = new List<KeyCode>();
	/// <summary>
	/// Dictionary to find value of input axis by its name.
	/// </summary>
	private static readonly Dictionary<string, float> Axises = new Dictionary<string, float>();
	/// <summary>
	/// Dictionary to find KeyDown event of input axis by its name.
	/// </summary>
	private static readonly Dictionary<KeyCode, bool> ButtonsDown = new Dictionary<KeyCode, bool>();
	/// <summary>
	/// Dictionary to find KeyUp event of input axis by its name.
	/// </summary>
	private static readonly Dictionary<KeyCode, bool> ButtonsUp = new Dictionary<KeyCode, bool>();

	/// <summary>
	/// Indicates if game should use button events.
	/// </summary>
	public static bool isMogaConnected=false;

	private Moga_ControllerManager mogaControllerManager;
	private Moga_Input mogaInput;

	public static string[] axis = new[]
	{
		"Horizontal",
		"Vertical",
		"Right Horizontal",
		"Right Vertical",
		"Joy Horizontal",
		"Joy Vertical",
		"Joy Right Horizontal",
		"Joy Right Vertical"
    };
	
	public static KeyCode[] keyCodes = new[]
	{
		KeyCode.JoystickButton0,
		KeyCode.JoystickButton1,
		KeyCode.JoystickButton2,
		KeyCode.JoystickButton3,
		KeyCode.JoystickButton4,
		KeyCode.JoystickButton5,
		KeyCode.JoystickButton6,
		KeyCode.JoystickButton7,
		KeyCode.JoystickButton8,
		KeyCode.JoystickButton9,
		KeyCode.JoystickButton10,
		KeyCode.JoystickButton11,
		KeyCode.JoystickButton12,
		KeyCode.JoystickButton13,
		KeyCode.JoystickButton14,
		KeyCode.JoystickButton15,
		KeyCode.JoystickButton16,
		KeyCode.JoystickButton17,
		KeyCode.JoystickButton18,
		KeyCode.JoystickButton19,
		KeyCode.Escape
	};
	#endregion
	/// <summary>
	/// Called when script instance is being loaded
	/// </summary>
	public void Awake()
	{
		// Singleton
		if (_instance != null)
		{
			Destroy(gameObject);
			return;
		}
		_instance = this;
		DontDestroyOnLoad(this);

		// Manages moga
		mogaControllerManager = GetComponent<Moga_ControllerManager>();
		mogaInput = GetComponent<Moga_Input>();
	}
	/// <summary>
	/// Called when created instance is active
	/// </summary>
	public void Start()
	{
		// Status polling starts 1 s after Start and repeats every 2 s. Until the next poll,
		// isMogaConnected can lag a connect or disconnect by up to about 2 s, and input keeps
		// coming from the previous source.
		Moga_Input.RegisterMogaController();

		// Start moga controller management
		InvokeRepeating("GetMogaControllerStatus", 1f, 2f);
	}
	/// <summary>
	/// Called once per frame. Watches for axis button changes.
	/// </summary>
	public void Update()
	{
		// Get axis
		foreach (var axisKey in AxisKeys)
		{
			// Get axes from MOGAUL or from default Input
			Axises[axisKey] = isMogaConnected ? Moga_Input.GetAxis(axisKey) : Input.GetAxis(axisKey);
		}

		// Release button events
		foreach (var key in ButtonKeys)
		{
			// Flags set through SetKeyDown or SetKeyUp last only until this runs. GetKeyDown and
			// GetKeyUp OR them with the device state, so a simulated press and a real one read the
			// same way.
			ButtonsDown[key] = false;
			ButtonsUp[key] = false;
		}
	}
	/// <summary>
	/// Get Moga status.
	/// </summary>
	private void GetMogaControllerStatus()
	{
		// A missing Moga_ControllerManager component keeps the flag false, so Unity's Input is
		// used.
		isMogaConnected = (mogaControllerManager != null && mogaControllerManager.isControllerConnected());
	}
	/// <summary>
	/// Watches for axis and returns its value.
	/// </summary>
	/// <returns>value of input axis button</returns>
	public static float GetAxis(string axis)
	{
		// An unknown axis is registered and reads 0 on this first call. From the next Update on,
		// it is refreshed from the active input source.
		if (Axises.ContainsKey(axis))
		{
			return Axises[axis];
		}
		AxisKeys.Add(axis);
		Axises.Add(axis, 0);
		return Axises[axis];
	}
	/// <summary>
	/// Set up axis value.
	/// </summary>
	public static void SetAxis(string axis, float value)
	{
		if (!Axises.ContainsKey(axis))
		{
			AxisKeys.Add(axis);
			Axises.Add(axis, 0);
		}
	    // A value is written only while the stored one is under 0.1 in magnitude and the new one
	    // is below a fifth of the screen width, e.g. under 256 at 1280 px. Update overwrites it
	    // from the device on the next frame for every registered axis.
	    if (Math.Abs(Axises[axis]) < 0.1f && Mathf.Abs(value) < Screen.width/5.0f)
		Axises[axis] = value;
	}
	/// <summary>
	/// Registers cursor event on keyboard click.
	/// </summary>
	/// <param name="code">Name of the arrow button.</param>
	/// <param name="pressed">If key is pressed.</param>
	public static void SetKeyDown(KeyCode code, bool pressed)
	{
		// ButtonKeys, ButtonsDown and ButtonsUp are always extended together, so the dictionary
		// indexers in these methods never miss a registered key.
		if (!ButtonKeys.Contains(code))
		{
			ButtonKeys.Add(code);
			ButtonsDown.Add(code, pressed);
			ButtonsUp.Add(code, false);
		}
		ButtonsDown[code] = pressed;
	}
	/// <summary>
	/// Registers keyboard button up event.
	/// </summary>
	/// <param name="code"></param>
	/// <param name="pressed"></param>
	public static void SetKeyUp(KeyCode code, bool pressed)
	{
		if (!ButtonKeys.Contains(code))
		{
			ButtonKeys.Add(code);
			ButtonsDown.Add(code, false);
			ButtonsUp.Add(code, pressed);
		}
		ButtonsUp[code] = pressed;
	}
	/// <summary>
	/// Is button down
	/// </summary>
	/// <param name="code"></param>
	/// <returns></returns>
	public static bool GetKeyDown(KeyCode code)
	{
		if (!ButtonKeys.Contains(code))
		{
			ButtonKeys.Add(code);
			ButtonsDown.Add(code, false);
			ButtonsUp.Add(code, false);
		}

		// Either source triggers the event: a device press, or a flag set by SetKeyDown since the
		// last Update.
		if (isMogaConnected)
			return Moga_Input.GetKeyDown(code) || ButtonsDown[code];

		return Input.GetKeyDown(code) || ButtonsDown[code];
	}
	/// <summary>
	/// Is button up
	/// </summary>
	/// <param name="code"></param>
	/// <returns></returns>
	public static bool GetKeyUp(KeyCode code)
	{
		if (!ButtonKeys.Contains(code))
		{
			ButtonKeys.Add(code);
			ButtonsDown.Add(code, false);
			ButtonsUp.Add(code, false);
		}

		if (isMogaConnected)
			return Moga_Input.GetKeyUp(code) || ButtonsUp[code];

		return Input.GetKeyUp(code) || ButtonsUp[code];
	}
}
