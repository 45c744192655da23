/*
 * Lets the player drag and resize on-screen touch controls in a layout editor, then stores or
 * restores that layout in PlayerPrefs. A click selects a control by its object name, lights its
 * "Selected" child sprite and sets the size slider from the control's current width. Pressing on
 * that same control starts a drag, which Update and LateUpdate apply frame by frame until release.
 * EnableControlsPosition loads saved values when the editor opens. OnSaveControlsPositionClick
 * writes all ten controls back, clears the selection and hides the editor, while the default
 * button restores hard-coded positions and sizes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SettingsControlsPosition : MonoBehaviour 
{

	public Transform firePrimary;
	public Transform fireSecondary;
	public Transform cameraMode;
	public Transform minimap;
	public Transform leftJoystick;
	public Transform chat;
	public Transform chatWindow;
	public Transform smoke;
	public Transform nightVision;
	public Transform radio;
	
	public UISlider sliderControlSize;
		
	private float _x;
	private float _y;
	/// <summary>
	/// Scale from screen pixels to UI units, replaced in Start by the root's pixel-size adjustment;
	/// with 0.5, a 20-pixel mouse move shifts a control by 10 units.
	/// </summary>
	private float _adjustment = 0.5f;
	private bool _buttonPressed;
	private Transform _selectedControlObj;
	private string _selectedControlName;
	private UISprite _selectedControlBackground;
	private Vector3 _startMousePosition;
	
	/// <summary>
	/// Per control name, x is the smallest size, y the largest and z the default used by the reset
	/// button. Keys are matched against UI object names, so a selectable control must carry exactly
	/// one of these names or the indexer throws KeyNotFoundException.
	/// </summary>
	private Dictionary<string, Vector3> controlsSize = new Dictionary<string, Vector3>(); 
	/// <summary>
	/// Default local x and y per control name, used only by SetControlToBasic; each control keeps
	/// its own z.
	/// </summary>
	private Dictionary<string, Vector2> controlsPosition = new Dictionary<string, Vector2>();
	
	#region

	private void Start()
	{
		controlsSize.Add("firePrimary", new Vector3(100f, 200f, 135f));
		controlsSize.Add("fireSecondary", new Vector3(100f, 200f, 135f));
		controlsSize.Add("cameraMode", new Vector3(50f, 150f, 115f ));
		controlsSize.Add("minimap", new Vector3(150f, 350f, 250f));
		controlsSize.Add("leftJoystick", new Vector3(150f, 350f, 250f));
		controlsSize.Add("chat", new Vector3(40f, 100f, 59f));
		controlsSize.Add("chatWindow", new Vector3(200f, 500f, 400f));
		controlsSize.Add("nightVision", new Vector3(70f, 200f, 112f));
		controlsSize.Add("smoke", new Vector3(50f, 150f, 100f));
		controlsSize.Add("radio", new Vector3(50f, 150f, 80f));

		controlsPosition.Add("firePrimary", new Vector2(-200f,150f));
		controlsPosition.Add("fireSecondary", new Vector2(-90f,290f));
		controlsPosition.Add("cameraMode", new Vector2(-63f,410f));
		controlsPosition.Add("minimap", new Vector2(0f,0f));
		controlsPosition.Add("leftJoystick", new Vector2(150f,150f));
		controlsPosition.Add("chat", new Vector2(0f,0f));
		controlsPosition.Add("chatWindow", new Vector2(10f,0f));
		controlsPosition.Add("nightVision", new Vector2(56f,-20f));
		controlsPosition.Add("smoke", new Vector2(-180f,378f));
		controlsPosition.Add("radio", new Vector2(45f,70f));

		_adjustment = UIRoot.GetPixelSizeAdjustment(this.gameObject);
	}
	
	/// <summary>
	/// Turns mouse travel since the last applied frame into a UI-space offset for LateUpdate; both
	/// methods do nothing unless a control is selected and held.
	/// </summary>
	private void Update()
	{
		if (_selectedControlObj == null || !_buttonPressed)
		{
			return;
		}
		
		_x = _adjustment * (Input.mousePosition.x - _startMousePosition.x);
		_y = _adjustment * (Input.mousePosition.y - _startMousePosition.y);
	}
	
	/// <summary>
	/// Adds the offset, then moves the reference point to the current mouse position so the next
	/// frame measures only new travel; without that reset, the whole distance from the press would
	/// be added again every frame.
	/// </summary>
	private void LateUpdate()
	{
		if (_selectedControlObj == null || !_buttonPressed)
		{
			return;
		}
		
		_selectedControlObj.localPosition = new Vector3(_selectedControlObj.localPosition.x + _x, 
			_selectedControlObj.localPosition.y + _y, _selectedControlObj.localPosition.z);
		_startMousePosition = Input.mousePosition;
	}

	#endregion
	
	
	/// <summary>
	/// Controls without saved values keep their current layout. Prefs keys use underscore names,
	/// unlike the camel-case object names used for selection and defaults.
	/// </summary>
	public void EnableControlsPosition()
	{
		gameObject.SetActive(true);

		LoadControlParamFromPrefs(firePrimary, "fire_primary");
        LoadControlParamFromPrefs(fireSecondary, "fire_secondary");
		LoadControlParamFromPrefs(cameraMode, "camera_mode");
		LoadControlParamFromPrefs(minimap, "minimap");
		LoadControlParamFromPrefs(leftJoystick, "left_joystick");
		LoadControlParamFromPrefs(chat, "chat");
		LoadControlParamFromPrefs(chatWindow, "chat_window");
		LoadControlParamFromPrefs(nightVision, "night_vision");
		LoadControlParamFromPrefs(smoke, "smoke");
		LoadControlParamFromPrefs(radio, "radio");
	}
	
	private void LoadControlParamFromPrefs(Transform control, string prefsName)
	{
		// A size of 0 is read as nothing saved, since 0 is also what a missing key returns.
		float size = PlayerPrefs.GetFloat("settings.control." + prefsName + ".size",0);
		if (size != 0)
		{			
			// Most controls are square. The chat window is half as tall as it is wide, and night
			// vision keeps a width-to-height ratio of 1.244, so size 112 gives 112 by 90.
			if (control != chatWindow && control != nightVision)
			{
				control.GetComponent<UISprite>().width = Mathf.RoundToInt(size);
				control.GetComponent<UISprite>().height = Mathf.RoundToInt(size);
			}
			else if (control == chatWindow)
			{
				control.GetComponent<UISprite>().width = Mathf.RoundToInt(size);
				control.GetComponent<UISprite>().height = Mathf.RoundToInt(size/2);
			}
			else
			{
				control.GetComponent<UISprite>().width = Mathf.RoundToInt(size);
				control.GetComponent<UISprite>().height = Mathf.RoundToInt(size/ 1.244f);
			}
		} 
		
		// -2000 marks a missing coordinate, and the position is applied only when both coordinates
		// are present.
		float positionX = PlayerPrefs.GetFloat("settings.control." + prefsName + ".positionX",-2000);
		float positionY = PlayerPrefs.GetFloat("settings.control." + prefsName + ".positionY",-2000);
		
		if (positionX != -2000 && positionY != -2000)
		{
			control.localPosition = new Vector3(positionX, positionY, control.localPosition.z);
		}	
	}
	
	/// <summary>
	/// Nothing selected: select the clicked object and show the slider. Clicking the selected
	/// object again deselects it and hides the slider. Clicking a different object moves the
	/// highlight and keeps the slider visible.
	/// </summary>
	public void OnControlButtonClick()
	{			
		//if there selected nothing
		if (_selectedControlObj == null)
		{
			_selectedControlObj = UICamera.selectedObject.transform;
			_selectedControlName = UICamera.selectedObject.name;
			
			// Each control needs a child named "Selected" with a UISprite, which serves as its
			// highlight.
			_selectedControlBackground = _selectedControlObj.FindChild("Selected").GetComponent<UISprite>();
			_selectedControlBackground.enabled = true;
			
			sliderControlSize.gameObject.SetActive(true);
			Vector2 xy = controlsSize[_selectedControlName];
			
			// Maps the current width into 0..1 over the name's range; firePrimary at width 150
			// with range 100 to 200 gives (150-100)/(200-100) = 0.5. The Vector3 converts to
			// Vector2, dropping the default size.
			sliderControlSize.value = (_selectedControlObj.GetComponent<UISprite>().width - xy.x) / (xy.y - xy.x);
		}
		//if you press twice on same object than diselect it
		else if (_selectedControlObj == UICamera.selectedObject.transform)
		{
			_selectedControlBackground.enabled = false;
			
			// Also ends any drag, so Update and LateUpdate stop moving the control.
			_buttonPressed = false;
			_selectedControlObj = null;
			_selectedControlName = string.Empty;
			_selectedControlBackground = null;
			
			sliderControlSize.gameObject.SetActive(false);
		}
		//if you press any control and have another selected
		else
		{
			_selectedControlBackground.enabled = false;
			
			_selectedControlObj = UICamera.selectedObject.transform;
			_selectedControlName = UICamera.selectedObject.name;
			
			_selectedControlBackground = _selectedControlObj.FindChild("Selected").GetComponent<UISprite>();
			_selectedControlBackground.enabled = true;
			

			Vector2 xy = controlsSize[_selectedControlName];
			sliderControlSize.value = (_selectedControlObj.GetComponent<UISprite>().width - xy.x) / (xy.y - xy.x);
		}
	}
	
	public void OnControlButtonRelease()
	{
		if (_buttonPressed)
		{
			_buttonPressed = false;
		}
	}
	
	/// <summary>
	/// A drag starts only on the control that is already selected, identified by the hovered
	/// object's name; the mouse position here is the reference for the first frame's offset.
	/// </summary>
	public void OnControlButtonPress()
	{	
		if (_selectedControlObj != null && UICamera.hoveredObject.name.Equals(_selectedControlName))
		{			
			_buttonPressed = true;
			_startMousePosition = Input.mousePosition;
		}
	}
	
	/// <summary>
	/// Inverse of the mapping in OnControlButtonClick: slider 0.5 for firePrimary gives
	/// 0.5*(200-100)+100 = 150. The shape rules match loading, but here the control is identified
	/// by its name.
	/// </summary>
	public void OnSliderChangeSize()
	{
		if (_selectedControlObj == null)
		{
			return;
		}
		
		float size = sliderControlSize.value * (controlsSize[_selectedControlName].y - controlsSize[_selectedControlName].x) + controlsSize[_selectedControlName].x;
		
		if (!_selectedControlName.Equals("chatWindow") && !_selectedControlName.Equals("nightVision"))
		{
			_selectedControlObj.GetComponent<UISprite>().width = Mathf.RoundToInt(size);
			_selectedControlObj.GetComponent<UISprite>().height = Mathf.RoundToInt(size);
		}
		else if (_selectedControlName.Equals("chatWindow"))
		{
			_selectedControlObj.GetComponent<UISprite>().width = Mathf.RoundToInt(size);
			_selectedControlObj.GetComponent<UISprite>().height = Mathf.RoundToInt(size/2);
		}
		else
		{
			_selectedControlObj.GetComponent<UISprite>().width = Mathf.RoundToInt(size);
			_selectedControlObj.GetComponent<UISprite>().height = Mathf.RoundToInt(size/1.244f);
		}
	}
	
	/// <summary>
	/// After saving, the selection and drag state are cleared the same way as a deselect.
	/// </summary>
	public void OnSaveControlsPositionClick()
	{
		WriteControlParamToPrefs(firePrimary, "fire_primary");
        WriteControlParamToPrefs(fireSecondary, "fire_secondary");
		WriteControlParamToPrefs(cameraMode, "camera_mode");
		WriteControlParamToPrefs(minimap, "minimap");
		WriteControlParamToPrefs(leftJoystick, "left_joystick");
		WriteControlParamToPrefs(chat, "chat");
		WriteControlParamToPrefs(chatWindow, "chat_window");
		WriteControlParamToPrefs(smoke, "smoke");
		WriteControlParamToPrefs(nightVision, "night_vision");
		WriteControlParamToPrefs(radio, "radio");
		
		sliderControlSize.gameObject.SetActive(false);
		
		if (_selectedControlBackground != null)
		{
			_selectedControlBackground.enabled = false;	
		}
		
		_buttonPressed = false;
		_selectedControlObj = null;
		_selectedControlName = string.Empty;
		_selectedControlBackground = null;
		
		gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Only the width is stored as the size; for the chat window and night vision, the height is
	/// recomputed from it on load.
	/// </summary>
	private void WriteControlParamToPrefs(Transform control, string name)
	{
		PlayerPrefs.SetFloat("settings.control." + name + ".size", control.GetComponent<UISprite>().width);
		PlayerPrefs.SetFloat("settings.control." + name + ".positionX", control.localPosition.x);
		PlayerPrefs.SetFloat("settings.control." + name + ".positionY", control.localPosition.y);
	}
	
	/// <summary>
	/// Nothing is written to PlayerPrefs until save is clicked.
	/// </summary>
	public void OnLoadDefaultControlParametersClick()
	{
		SetControlToBasic(firePrimary, "firePrimary");
        SetControlToBasic(fireSecondary, "fireSecondary");
		SetControlToBasic(cameraMode, "cameraMode");
		SetControlToBasic(minimap, "minimap");
		SetControlToBasic(leftJoystick, "leftJoystick");
		SetControlToBasic(chat, "chat");
		SetControlToBasic(chatWindow, "chatWindow");
		SetControlToBasic(smoke, "smoke");
		SetControlToBasic(nightVision, "nightVision");
		SetControlToBasic(radio, "radio");
	}
	
	private void SetControlToBasic(Transform control, string controlName)
	{
		control.localPosition = new Vector3(controlsPosition[controlName].x, controlsPosition[controlName].y, control.localPosition.z);
		
		// The defaults follow the same shape rules: chatWindow at 400 gives 400 by 200, and
		// nightVision at 112 gives 112 by 90.
		if (control != chatWindow && control != nightVision)
		{
			control.GetComponent<UISprite>().width = Mathf.RoundToInt(controlsSize[controlName].z);
			control.GetComponent<UISprite>().height = Mathf.RoundToInt(controlsSize[controlName].z);
		}
		else if (control == chatWindow)
		{
			control.GetComponent<UISprite>().width = Mathf.RoundToInt(controlsSize[controlName].z);
			control.GetComponent<UISprite>().height = Mathf.RoundToInt(controlsSize[controlName].z/2);
		}
		else
		{
			control.GetComponent<UISprite>().width = Mathf.RoundToInt(controlsSize[controlName].z);
			control.GetComponent<UISprite>().height = Mathf.RoundToInt(controlsSize[controlName].z / 1.244f);
		}
	}
} // class end
