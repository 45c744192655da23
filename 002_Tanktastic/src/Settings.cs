/*
 * Edits player settings in a panel with Controls, Graphics and Other tabs. EnableSettings reads
 * each value from PlayerPrefs or Preferences and converts it into the range its control uses.
 * OnApplySettingsClick converts the values back, saves them and closes the panel, while
 * OnBackSettingsClick restores the saved volumes and closes it. The volume sliders act live
 * through OnChangeVolumeSound and OnChangeVolumeMusic, which is why Back must undo them. The radio
 * frequency is saved as a five-digit integer but edited as "NN.NNN" text.
 */
using UnityEngine;
using System;

public class Settings : MonoBehaviour
{
	public GameObject panelSettings;
	public GameObject panelControls;
	public GameObject panelGraphics;
	public GameObject panelOther;
	
	public UISprite sprBtnControls;
	public UISprite sprBtnGraphics;
	public UISprite sprBtnOther;
	
	public UISlider slrSensitivity;
	public UISlider slrViewDistance;
	public UISlider slrEffects;
	public UISlider slrVolumeSound;
	public UISlider slrVolumeMusic;
	
	public UIToggle chkDebug;
	
	public UIPopupList lstGraphicsQualityTerrain;
	public UIPopupList lstGraphicsQualitySkys;
	public UIPopupList lstGraphicsQualityUnits;
	public UIPopupList lstGraphicsQualityTextures;
	public UIPopupList lstGraphicsQualityShadows;
	
	public UIToggle chkInversionTank;
	public UIToggle chkInversionTurret;
	public UIToggle chkTurretOne;
	public UIToggle chkTurretTwo;
	public UIToggle chkDynamicJoystick;
	public UIToggle chkMultitouch;
	public UIToggle chkSlider;
	
	public SettingsControlsPosition _SettingsControlsPosition;
	
	public UIInput inputFrequency;
	public GameObject panelJoystick;
	
	AudioSource _music;
	
	void Awake ()
	{
		// The settings panel is active for its first half second and is then hidden by
		// InitializeSizeElements.
		panelSettings.SetActive (true);
		Invoke("InitializeSizeElements", 0.5f);
	}
	
	void InitializeSizeElements ()
	{
		// Music is found only if a LoginMusic object exists half a second after Awake; otherwise
		// _music stays null and music volume changes are skipped.
		if (GameObject.Find("LoginMusic") != null) {
			_music = GameObject.Find ("LoginMusic").GetComponent <AudioSource> ();
		}
		panelSettings.SetActive(false);
	}
	
	public void EnableSettings ()
	{
		panelSettings.SetActive (true);
		
		panelControls.SetActive (true);
		panelGraphics.SetActive (false);
		panelJoystick.SetActive (false);
		panelOther.SetActive (false);
		
		sprBtnControls.spriteName = "settings_button_active";
		sprBtnGraphics.spriteName = "settings_button";
		sprBtnOther.spriteName = "settings_button";
		
		slrVolumeSound.value = PlayerPrefs.GetFloat("settings.sound.volume", 1);
		slrVolumeMusic.value = PlayerPrefs.GetFloat("settings.music.volume", 1);
		
		// Stored sensitivity is the slider value times 0.4, so the default 0.15 puts the slider at
		// 0.375.
		slrSensitivity.value = PlayerPrefs.GetFloat("aiming-sensivity", 0.15f) / 0.4f;
		// Stored view distance runs from 300 to 500 across the slider; the default 301 shows as
		// 0.005.
		slrViewDistance.value = (PlayerPrefs.GetInt("view-distance", 301) - 300) / 200f;
		
		var effectsLevel = PlayerPrefs.GetInt("settings.graphics.effects", 1);
		// Effects level 0 maps to slider 0, level 1 to 0.5, and any other value to 1.
		switch (effectsLevel) {
			case 0:
				slrEffects.value = 0;
				break;
			case 1:
				slrEffects.value = 0.5f;
				break;
			default:
				slrEffects.value = 1;
				break;
		}
		
		// Stored values are list indexes, so a value outside the items list throws here.
		lstGraphicsQualityTerrain.value = lstGraphicsQualityTerrain.items [PlayerPrefs.GetInt("settings.graphics.terrain", 1)];
		lstGraphicsQualitySkys.value = lstGraphicsQualitySkys.items [PlayerPrefs.GetInt("settings.graphics.skys", 1)];
		lstGraphicsQualityUnits.value = lstGraphicsQualityUnits.items [PlayerPrefs.GetInt("settings.graphics.units", 1)];
		// Textures are stored reversed: list index 2 saves 0, which OnApplySettingsClick passes to
		// masterTextureLimit as full resolution. This assumes the list has three items.
		lstGraphicsQualityTextures.value = lstGraphicsQualityTextures.items [2 - PlayerPrefs.GetInt("settings.graphics.textures", 0)];
		lstGraphicsQualityShadows.value = lstGraphicsQualityShadows.items [PlayerPrefs.GetInt("settings.graphics.shadows", 1)];
		
		chkDebug.value = PlayerPrefs.GetInt("settings.other.debug", 0) != 0;
		
		// Tank inversion is checked when the stored value is anything but 1, and turret inversion
		// only when it is exactly 1; the defaults leave both unchecked.
		chkInversionTank.value = PlayerPrefs.GetInt("settings.inversion.vertical", 1) != 1;
		chkInversionTurret.value = (PlayerPrefs.GetInt ("settings.inversion.right-vertical", -1) == 1);
		
		// Each pair of checkboxes gets opposite values; apply reads only chkTurretOne and
		// chkMultitouch.
		chkTurretOne.value = Preferences.ControlTurret == 0;
		chkTurretTwo.value = Preferences.ControlTurret != 0;	
		
		// The dynamic joystick box is checked when the preference is 0, and apply writes 0 when it
		// is checked.
		chkDynamicJoystick.value = Preferences.DynamicJoystick == 0;
		chkMultitouch.value = Preferences.Zoom != 0;
		chkSlider.value = Preferences.Zoom == 0;
		
		// 39000 becomes "39.000". The two Substring calls need at least five digits, which the
		// 39000 to 60000 range provides.
		inputFrequency.value = PlayerPrefs.GetInt("settings.radio.frequency", 39000).ToString().Substring(0, 2) + "." + PlayerPrefs.GetInt("settings.radio.frequency", 39000).ToString().Substring(2, 3);
		// Garage camera rotation is off while the panel is open, and DisableSettings turns it back
		// on.
		GameObject.Find ("Main Camera").GetComponent <GarageRotateCamera>().enabled = false;
		
	}
	
	public void DisableSettings ()
	{
		panelSettings.SetActive (false);
		GetComponent <Garage> ().nowShowing = Garage.MenuItem.MainMenu;
		GameObject.Find ("Main Camera").GetComponent <GarageRotateCamera>().enabled = true;
	}
	
	public void OnApplySettingsClick ()
	{
		float sensivity = slrSensitivity.value;
		// Zero is raised to 0.01, so the saved sensitivity is at least 0.004.
		if (sensivity == 0) {
			sensivity = 0.01f;
		}
	
		PlayerPrefs.SetFloat("aiming-sensivity", sensivity * 0.4f);
		
		float viewDistance = slrViewDistance.value;
		// Zero becomes 0.01, so the lowest saved distance is 302; slider 1 gives 500.
		if (viewDistance == 0) {
			viewDistance = 0.01f;
		}
		PlayerPrefs.SetInt("view-distance", (int)Math.Round(viewDistance * 200 + 300));
		
		// These are exact comparisons: only 0 and 0.5 give levels 0 and 1, and any other slider
		// value saves 2.
		if (slrEffects.value == 0) {
			PlayerPrefs.SetInt("settings.graphics.effects", 0);
		} else if (slrEffects.value == 0.5d) {
			PlayerPrefs.SetInt("settings.graphics.effects", 1);
		} else {
			PlayerPrefs.SetInt("settings.graphics.effects", 2);
		}
		
		PlayerPrefs.SetFloat("settings.sound.volume", slrVolumeSound.value);
		PlayerPrefs.SetFloat("settings.music.volume", slrVolumeMusic.value);
		
		PlayerPrefs.SetInt("settings.graphics.terrain", lstGraphicsQualityTerrain.items.IndexOf (lstGraphicsQualityTerrain.value));
		PlayerPrefs.SetInt("settings.graphics.skys", lstGraphicsQualitySkys.items.IndexOf (lstGraphicsQualitySkys.value));
		
		PlayerPrefs.SetInt("settings.graphics.units", lstGraphicsQualityUnits.items.IndexOf (lstGraphicsQualityUnits.value));
		// The camouflage shader's maximumLOD is 1000 for units level 1 and 900 otherwise; if
		// Shader.Find returns null, this assignment throws.
		Shader.Find("Tanktastic/Unit with Camouflage Advanced").maximumLOD = PlayerPrefs.GetInt("settings.graphics.units", 1) == 1 ? 1000 : 900;
		
		PlayerPrefs.SetInt("settings.graphics.textures", 2 - lstGraphicsQualityTextures.items.IndexOf (lstGraphicsQualityTextures.value));
		QualitySettings.masterTextureLimit = PlayerPrefs.GetInt("settings.graphics.textures", 0);
		
		PlayerPrefs.SetInt("settings.graphics.shadows", lstGraphicsQualityShadows.items.IndexOf (lstGraphicsQualityShadows.value));
		
		PlayerPrefs.SetInt("settings.other.debug", chkDebug.value ? 1 : 0);
		
		// Checked tank inversion saves -1, and checked turret inversion saves 1.
		Preferences.InvertVertical = chkInversionTank.value ? -1 : 1;
		Preferences.InvertRightVertical = chkInversionTurret.value ? 1 : -1;
		Preferences.ControlTurret = chkTurretOne.value ? 0 : 1;
		Preferences.Zoom = chkMultitouch.value ? 1 : 0;
		
		Preferences.DynamicJoystick = chkDynamicJoystick.value ? 0 : 1;
		
		// A field left unsubmitted is first put into "NN.NNN" form as a submit does; then the dot at
		// index 2 is removed and the value clamped to 39000 to 60000.
		OnSubmitFrequency();
		PlayerPrefs.SetInt("settings.radio.frequency", Mathf.Clamp(Convert.ToInt32(inputFrequency.value.Remove(2, 1)), 39000, 60000));
		
		DisableSettings();
	}
	
	public void OnSubmitFrequency ()
	{
		// Commas and dots are stripped before parsing, so "45.500" becomes 45500, while "45,5"
		// becomes 455, which is out of range and reverts to the saved value with a warning.
		string value = inputFrequency.value.Replace (",", string.Empty);
		value = value.Replace (".", string.Empty);
		try {
			int convertFrequency = Convert.ToInt32 (value);
			if (convertFrequency < 39000 || convertFrequency > 60000) {
				convertFrequency = PlayerPrefs.GetInt ("settings.radio.frequency", 39000);
				Garage.Instance.showWarningMessage(Localization.Get ("frequency-error"), 4);
			}
			inputFrequency.value = convertFrequency.ToString ().Substring (0, 2) + "." + convertFrequency.ToString ().Substring (2, 3);
		} catch {
			Garage.Instance.showWarningMessage(Localization.Get ("frequency-error"), 4);
			inputFrequency.value = PlayerPrefs.GetInt("settings.radio.frequency", 39000).ToString().Substring(0, 2) + "." + PlayerPrefs.GetInt("settings.radio.frequency", 39000).ToString().Substring(2, 3);
		}
	}
	
	public void OnChangeVolumeSound ()
	{
		// Sound volume is applied to both Unity and NGUI as the slider moves; it is saved only on
		// apply.
		AudioListener.volume = slrVolumeSound.value;
		NGUITools.soundVolume = slrVolumeSound.value;
	}
	
	public void OnChangeVolumeMusic ()
	{
		if (_music != null) {
			_music.volume = slrVolumeMusic.value;
		}
	}
	
	public void OnBackSettingsClick ()
	{
		// Back throws away live volume changes by reloading the saved values.
		AudioListener.volume = PlayerPrefs.GetFloat ("settings.sound.volume", 1f);
		NGUITools.soundVolume = PlayerPrefs.GetFloat ("settings.sound.volume", 1f);
		if (_music != null) {
			_music.volume = PlayerPrefs.GetFloat ("settings.music.volume", 1);
		}
		DisableSettings();
	}
	
	public void OnControlsSettingsClick ()
	{
		sprBtnControls.spriteName = "settings_button_active";
		sprBtnGraphics.spriteName = "settings_button";
		sprBtnOther.spriteName = "settings_button";
		
		panelGraphics.SetActive (false);
		panelOther.SetActive (false);
		panelControls.SetActive (true);
		panelJoystick.SetActive (false);
	}

	public void OnGraphicsSettingsClick ()
	{
		sprBtnControls.spriteName = "settings_button";
		sprBtnGraphics.spriteName = "settings_button_active";
		sprBtnOther.spriteName = "settings_button";
		
		panelControls.SetActive (false);
		panelGraphics.SetActive (true);
		panelOther.SetActive (false);
		panelJoystick.SetActive (false);
	}

	public void OnOtherSettingsClick ()
	{
		sprBtnControls.spriteName = "settings_button";
		sprBtnGraphics.spriteName = "settings_button";
		sprBtnOther.spriteName = "settings_button_active";
		
		panelControls.SetActive (false);
		panelGraphics.SetActive (false);
		panelOther.SetActive (true);
		panelJoystick.SetActive (false);
	}
	
	// Other
	public void OnControlsPositionClick ()
	{
		_SettingsControlsPosition.EnableControlsPosition();
	}
	
	public void OnAssignJoystickButtonsClick ()
	{
		// The joystick panel opens over the current tab, and every tab switch closes it again.
		panelJoystick.SetActive (true);
	}
	
	public void OnBackAssignJoystickButtonsClick ()
	{
		panelJoystick.SetActive (false);
	}
}
