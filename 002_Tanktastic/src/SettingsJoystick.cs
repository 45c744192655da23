/*
 * Rebinds gamepad buttons and axes for game actions and shows each binding on a label. An assign
 * click marks a label as waiting and records whether it expects a button or an axis. From then on,
 * Update polls input every frame until something qualifies, stores it in the Preferences field
 * chosen by the label's object name and writes it on the label. Enabling the panel refreshes every
 * label from Preferences, disabling it cancels a pending wait, and the default button resets all
 * bindings and labels.
 */
using UnityEngine;
using System;

public class SettingsJoystick : MonoBehaviour 
{
	public UILabel lblPrimaryWeapon;
	public UILabel lblSecondaryWeapon;
	public UILabel lblChangeWeapon;
	public UILabel lblNightVision;
	public UILabel lblMap;
	public UILabel lblCamera;
	public UILabel lblSelect;
	public UILabel lblMenu;
	public UILabel lblSmoke;
	public UILabel lblRadio;
	
	public UILabel lblTankForwardBack;
	public UILabel lblTankLeftRight;
	public UILabel lblTurretUpDown;
	public UILabel lblTurretLeftRight;
	public UILabel lblMenuUpDown;
	public UILabel lblMenuLeftRight;
		
	/// <summary>
	/// Holds the label's GameObject name, matched against the switch cases when saving; a name no
	/// case covers updates the label text but leaves Preferences unchanged.
	/// </summary>
	private string currentButtonName = string.Empty;
	/// <summary>
	/// True from an assign click until the next accepted input; only then does Update poll.
	/// </summary>
	private bool expectationPressing;
	private UILabel currentControlLabel;
    
	/// <summary>
	/// True when waiting for a key or button, false when waiting for an axis.
	/// </summary>
	private bool waitButton;
	
	#region

    private void Update()
	{
		if (expectationPressing)
		{
			WaitForPressing();
		}
	}
	
	private void OnEnable()
	{
		LoadJoystickButtonsFromPrefs();
	}
	
	/// <summary>
	/// Drops a pending wait; the label's waiting text is replaced by the stored binding the next
	/// time OnEnable runs.
	/// </summary>
	private void OnDisable()
	{
		expectationPressing = false;
        currentControlLabel = null;
    }
	
	#endregion
	
	
	private void WaitForPressing()
	{		
		Array keyCodes = Enum.GetValues(typeof(KeyCode));
		
		if (waitButton)
		{
			// Tries every KeyCode in enum order and takes the first one pressed this frame. The
			// three mouse buttons are skipped, so a UI click cannot become the binding.
			for(int i =0; i< keyCodes.Length; i++)
			{
				if (InputManager.GetKeyDown((KeyCode)keyCodes.GetValue(i)) && !keyCodes.GetValue(i).ToString().Equals(KeyCode.Mouse0.ToString()) && !keyCodes.GetValue(i).ToString().Equals(KeyCode.Mouse1.ToString()) && !keyCodes.GetValue(i).ToString().Equals(KeyCode.Mouse2.ToString()))
				{
					SaveButtonToPrefs((KeyCode)keyCodes.GetValue(i));
					return;
				}			
			}
		}
		else
		{
			// Axes are tried in a fixed order and need a deflection above 0.4 in either direction,
			// so -0.5 on Vertical qualifies while a resting stick near 0 does not. If two axes
			// move together, the earlier one in this list wins.
			if (Math.Abs(InputManager.GetAxis("Horizontal")) > 0.4f)
			{
				SaveAxisToPrefs("Horizontal");
				return;
			}
		
			if (Math.Abs(InputManager.GetAxis("Vertical")) > 0.4f)
			{
				SaveAxisToPrefs("Vertical");
				return;
			}
		
			if (Math.Abs(InputManager.GetAxis("Right Horizontal")) > 0.4f)
			{
				SaveAxisToPrefs("Right Horizontal");
				return;
			}
		
			if (Math.Abs(InputManager.GetAxis("Right Vertical")) > 0.4f)
			{
				SaveAxisToPrefs("Right Vertical");
				return;
			}
		
			if (Math.Abs(InputManager.GetAxis("Joy Horizontal")) > 0.4f)
			{
				SaveAxisToPrefs("Joy Horizontal");
				return;
			}
		
			if (Math.Abs(InputManager.GetAxis("Joy Vertical")) > 0.4f)
			{
				SaveAxisToPrefs("Joy Vertical");
				return;
			}
		}
	}
	
	private void SaveButtonToPrefs(KeyCode key)
	{
		// The label is written first because its reference is cleared next; currentButtonName
		// stays set until after the switch has used it.
		currentControlLabel.text = key.ToString();
		
		expectationPressing = false;
        currentControlLabel = null;
		
		switch(currentButtonName)
		{
			case "primaryWeapon" :
				// Stored as the KeyCode's integer value, which LoadButton casts back for display.
				Preferences.primaryWeapon = (int)key;
			  	break;
			case "secondaryWeapon" :
				Preferences.secondaryWeapon = (int)key;
			  	break; 
			case "changeWeapon" :
				Preferences.changeWeapon = (int)key;
			  	break; 
			case "nightVision" :
				Preferences.nightVision = (int)key;
				break;
			case "camera" :
				Preferences.camera = (int)key;
			  	break; 
			case "map" :
				Preferences.map = (int)key;
			  	break; 
			case "menu" :
				Preferences.menu = (int)key;
			  	break; 
			case "select" :
				Preferences.select = (int)key;
			  	break;
			case "smoke" :
				Preferences.smoke = (int)key;
				break;
			case "radio" :
				Preferences.radio = (int)key;
				break;
		}

        currentButtonName = string.Empty;
	}
	
	private void SaveAxisToPrefs(string name)
	{	
		currentControlLabel.text = name;
		
		expectationPressing = false;
        currentControlLabel = null;
		
		switch(currentButtonName)
		{
			case "tankForwardBack" :
				// Axes are stored by their input-axis name, the same string shown on the label.
				Preferences.verticalAxis = name;
			  	break;
			case "tankLeftRight" :
				Preferences.horizontalAxis = name;
			  	break;
			case "turretUpDown" :
				Preferences.rightVerticalAxis = name;
			  	break;
			case "turretLeftRight" :
				Preferences.rightHorizontalAxis = name;
			  	break;
			case "menuUpDown" :
				Preferences.menuUpDown = name;
			  	break;
			case "menuLeftRight" :
				Preferences.menuLeftRight = name;
			  	break;
		}

        currentButtonName = string.Empty;
	}
	
	/// <summary>
	/// Rewrites the labels directly, so the panel shows the defaults without waiting for OnEnable.
	/// </summary>
	public void OnDefaultJoystickClick()
	{		
		Preferences.verticalAxis = "Vertical";
		Preferences.horizontalAxis = "Horizontal";
		Preferences.rightHorizontalAxis = "Right Horizontal";
		Preferences.rightVerticalAxis = "Right Vertical";
		Preferences.menuUpDown = "Joy Vertical";
		Preferences.menuLeftRight = "Joy Horizontal";
		Preferences.primaryWeapon = (int) KeyCode.JoystickButton6;
		Preferences.secondaryWeapon = (int) KeyCode.JoystickButton7;
		Preferences.changeWeapon = (int) KeyCode.JoystickButton0;
		Preferences.nightVision = (int) KeyCode.JoystickButton14;
		Preferences.camera = (int) KeyCode.JoystickButton3;
		Preferences.map = (int) KeyCode.JoystickButton4;
		Preferences.select = (int) KeyCode.JoystickButton11;
		Preferences.menu = (int) KeyCode.Escape;
		Preferences.smoke = (int) KeyCode.JoystickButton1;
        Preferences.radio = (int) KeyCode.JoystickButton13;

		lblPrimaryWeapon.text = ((KeyCode)Preferences.primaryWeapon).ToString();
		lblSecondaryWeapon.text = ((KeyCode)Preferences.secondaryWeapon).ToString();
		lblChangeWeapon.text = ((KeyCode)Preferences.changeWeapon).ToString();
		lblNightVision.text = ((KeyCode)Preferences.nightVision).ToString();
		lblMap.text = ((KeyCode)Preferences.map).ToString();
		lblCamera.text = ((KeyCode)Preferences.camera).ToString();
		lblSelect.text = ((KeyCode)Preferences.select).ToString();
		lblMenu.text = ((KeyCode)Preferences.menu).ToString();
		lblSmoke.text = ((KeyCode)Preferences.smoke).ToString();
        lblRadio.text = ((KeyCode)Preferences.radio).ToString();
		
		lblTankForwardBack.text = Preferences.verticalAxis;
		lblTankLeftRight.text = Preferences.horizontalAxis;
		lblTurretUpDown.text = Preferences.rightVerticalAxis;
		lblTurretLeftRight.text = Preferences.rightHorizontalAxis;
		lblMenuUpDown.text  = Preferences.menuUpDown;
		lblMenuLeftRight.text = Preferences.menuLeftRight;
	}
	
	private void LoadJoystickButtonsFromPrefs()
	{
		LoadButton(lblPrimaryWeapon, Preferences.primaryWeapon);
		LoadButton(lblSecondaryWeapon, Preferences.secondaryWeapon);
		LoadButton(lblChangeWeapon, Preferences.changeWeapon);
		LoadButton(lblNightVision, Preferences.nightVision);
		LoadButton(lblMap, Preferences.map);
		LoadButton(lblCamera, Preferences.camera);
		LoadButton(lblSelect, Preferences.select);
		LoadButton(lblMenu, Preferences.menu);
		LoadButton(lblSmoke, Preferences.smoke);
        LoadButton(lblRadio, Preferences.radio);
		
		LoadAxis(lblTankForwardBack, Preferences.verticalAxis);
		LoadAxis(lblTankLeftRight, Preferences.horizontalAxis);
		LoadAxis(lblTurretUpDown, Preferences.rightVerticalAxis);
		LoadAxis(lblTurretLeftRight, Preferences.rightHorizontalAxis);
		LoadAxis(lblMenuUpDown, Preferences.menuUpDown);
		LoadAxis(lblMenuLeftRight, Preferences.menuLeftRight);
	}
	
	private void LoadButton(UILabel label, int key)
	{
		// The label shows the enum name, such as JoystickButton6; a value with no named KeyCode
		// shows as its number.
		label.text = ((KeyCode)key).ToString();
	}
	
	private void LoadAxis(UILabel label, string name)
	{
		label.text = name;
	}
	
	/// <summary>
	/// The label is the clicked button's first child, and that label's object name becomes the
	/// action key.
	/// </summary>
	public void OnAssignJoystickButtonClick()
	{
		// If another label was still waiting, its text goes back to the localized prompt, so only
		// one label shows the waiting text.
		if (currentControlLabel != null)
		{
			currentControlLabel.text = Localization.Get("assign-button");
		}
		
		currentControlLabel = UICamera.selectedObject.transform.GetChild(0).GetComponent<UILabel>();
		currentControlLabel.text = Localization.Get("waiting-for-pressing");
		
		// Objects whose name contains "Axis" wait for an axis; every other name waits for a
		// button.
		waitButton = !UICamera.selectedObject.name.Contains("Axis");
		
		UICamera.selectedObject = null;
		currentButtonName = currentControlLabel.name;
		expectationPressing = true;	
	}
} // class end
