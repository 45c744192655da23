/*
 * Runs the local player's vehicle HUD and camera from a single MonoBehaviour singleton. Update and
 * LateUpdate do nothing until FindPlayer locates the owned unit, binds its weapon events and
 * parents the main camera to the unit. After that, Update reads input for the active CameraMode
 * (D3 chase view, FPS gun view or Plunging artillery view), rotates the mount, turret or gun,
 * casts the aiming rays, and places and sizes the crosshair from weapon deviation; LateUpdate then
 * positions the camera for that mode. ChangeHUDState switches modes and shows or hides each mode's
 * widgets according to the component's enabled flag. LockUpdate runs on a timer and drives a
 * NoTarget, Locking, Locked state machine, while reload, smoke, blood and glass effects run as
 * coroutines and LoadUnitWeapons builds the ammo selector whose selection state the click and key
 * handlers share.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using static GameData.Vehicles;
using UnityEngine;

public class UnitHUD : MonoBehaviour
{
    /// <summary>
    /// Static, so it outlives any one instance; OnDisable passes it back into ChangeHUDState to
    /// re-hide the widgets of the current mode without changing mode.
    /// </summary>
    public static CameraViewType CameraMode = CameraViewType.D3;
    /// <summary>
    /// Speed argument passed to every Trajectory call in Plunging mode, so the range, flight time
    /// and sampled arc all share one launch speed.
    /// </summary>
    private const float VELOCITY = 80;
    /// <summary>
    /// Number of trajectory samples stored in artPoints. It must be at least 2, because Update
    /// divides the flight time by PLUNGING_ACCURACY - 1; with 5, samples fall at 0, 1/4, 1/2, 3/4
    /// and all of the flight time.
    /// </summary>
    private const int PLUNGING_ACCURACY = 5;
    private const float PLATFORM_MULTIPLY = 1f;
    /// <summary>
    /// Seconds a target must stay in sight before Locking turns into Locked. LockUpdate runs every
    /// 0.2 s, so the change lands on the first tick after 2 s have passed, not exactly at 2 s.
    /// </summary>
    private const float LOCKING_DURATION = 2.0f;

    /// <summary>
    /// Set in Awake, so the most recently awakened HUD is the one other code reaches.
    /// </summary>
    public static UnitHUD Instance { get; private set; }

    private Transform _player;
    private Transform _cameraMount;
    private Transform _mainCameraTransform;
    private Camera _mainCamera;
    private Camera _uiCamera;
    private Transform _turret;
    /// <summary>
    /// Primary weapon, assigned in FindPlayer. ChangeHUDState, Update and the ammo handlers use it
    /// without null checks, so it has to exist before any of them get past the _player guard.
    /// </summary>
    public WeaponController _weaponController;
    private WeaponController _secondaryWeaponController;
    /// <summary>
    /// Local offset under the primary weapon's transform where the camera sits in FPS mode, read
    /// from UnitData.
    /// </summary>
    private Vector3 _fpsCameraPosition = Vector3.zero;
    /// <summary>
    /// Camera modes the vehicle allows, in UnitData order. Entry 0 is the default for FindPlayer
    /// and OnEnable, and SwitchHUDState cycles through this list.
    /// </summary>
    private List<CameraViewType> _hudModes;
    /// <summary>
    /// Start replaces these defaults with the real screen size. Update subtracts half of each from
    /// projected points to get offsets from the screen centre.
    /// </summary>
    private float _screenHeight = 480f;
    private float _screenWidth = 800f;
    /// <summary>
    /// NGUI pixel-size adjustment of the crosshair panel; it scales screen-pixel offsets into the
    /// panel's local units.
    /// </summary>
    private float _crosshairAdjustment = 1f;
    public Zoom zoom_script;
    public Transform target;
    public bool targetTeam;
    /// <summary>
    /// Plunging-mode gun elevation in degrees, positive upward, and the ballistic range computed
    /// from it.
    /// </summary>
    private float plungingDistance;
    private float plungingAngle;

    public Transform crosshairFps;
    public Transform crosshair3D;
    public Transform crosshairPlunging;
    public UISprite crosshair;
    public Transform crosshairPanel;
    private Transform _beaconTransform;
    public UILabel plungingAngleLabel1;
    public UILabel plungingAngleLabel2;
    public UILabel plungingDistanceLabel;
    public UILabel plungingDeviatuonLabel;
    public Transform plungingAnglePanel;
    public UISprite DeviationPanel;
    public Transform GradPanel;

    public UISlider reloadingProgressBar3d;
    public UILabel reloadingLabel3d;
    public UILabel clipLabel3d;
    public UISlider reloadingSecondaryProgressBar3d;
    public UILabel reloadingSecondaryLabel3d;
    public UISlider healthProgressBar3d;
    public UILabel healthLabel3d;

    public UISlider reloadingProgressBarFPS;
    public UILabel reloadingLabelFPS;
    public UILabel clipLabelFPS;
    public UISlider reloadingSecondaryProgressBarFPS;
    public UILabel reloadingSecondaryLabelFPS;
    public UISlider healthProgressBarFPS;
    public UILabel healthLabelFPS;

    public UISlider reloadingProgressBarPlunging;
    public UILabel reloadingLabelPlunging;
    public UILabel clipLabelPlunging;
    public UISlider reloadingSecondaryProgressBarPlunging;
    public UILabel reloadingSecondaryLabelPlunging;
    public UISlider healthProgressBarPluning;
    public UILabel healthLabelPlunging;

    public UILabel lockingLabel;
    public UILabel radioLabel;

    public UISprite reloadingSmokeImage;

    public VCButtonBase btRadio;
    public GameObject panelDamageModul;
    public Transform minimapPanel;

    /// <summary>
    /// Base crosshair diameter added to twice the projected spread radius; FPS mode adds only half
    /// of it.
    /// </summary>
    public float DeviationSize = 20f;
    /// <summary>
    /// Distance behind the camera mount at which LateUpdate places the D3 and Plunging cameras,
    /// before the tilt term is added.
    /// </summary>
    public float Camera_xpos = 12f;
    /// <summary>
    /// D3 camera height above the turret; LateUpdate changes it from vertical input only when
    /// ControlTurret is 0.
    /// </summary>
    private float cameraHeight = 4.5f;
    /// <summary>
    /// Turn-rate factor for FPS aiming that Update recomputes from the field of view each frame.
    /// </summary>
    private float sensivityZoom = 1f;

    /// <summary>
    /// Copies chargesInClip into all three clip labels, so the count is right whichever mode is on
    /// screen. It also runs after FindPlayer, after reloads and after every ammo change.
    /// </summary>
    public void _weaponController_FireEvent()
    {
        clipLabel3d.text = _weaponController.chargesInClip.ToString();
        clipLabelFPS.text = clipLabel3d.text;
        clipLabelPlunging.text = clipLabel3d.text;
    }
    /// <summary>
    /// Matches the FireEvent signature only to forward to the label refresh; all shot data is
    /// ignored.
    /// </summary>
    private void _weaponController_FireEvent(Vector3 pos, Quaternion rot, Vector3 endposition, Vector3 endnormal, Ammo.Hit hit, Transform target, bool plunging, WeaponController.AmmoName ammo, byte random)
    {
        _weaponController_FireEvent();
    }

	/// <summary>
	/// LockingStarted, LockingFailed and LockingSucceded are the three lock-label states that
	/// LockUpdate sets. LockingFailed both empties and hides the label, and the delayed clear
	/// coroutines reuse it.
	/// </summary>
	private void LockingStarted() {
		lockingLabel.enabled = true;
        lockingLabel.text = Localization.Get("locking");
	}

	private void LockingFailed() {
		lockingLabel.text = string.Empty;
		lockingLabel.enabled = false;
	}

	private void LockingSucceded() {
		lockingLabel.enabled = true;
		lockingLabel.text = Localization.Get("target-locked");
	}

	/// <summary>
	/// Raised by either weapon; shows the message, then schedules a check that clears it after 2 s.
	/// </summary>
	private void _weaponController_HaveNotTargetEvent ()
	{
		lockingLabel.enabled = true;
		lockingLabel.text = Localization.Get("target-required");
		StartCoroutine (ClearHaveNotTarget ());
	}

	/// <summary>
	/// Clears only if the label still shows this message, so a lock message written during the 2 s
	/// wait is left alone.
	/// </summary>
	private IEnumerator ClearHaveNotTarget() {
		yield return new WaitForSeconds(2.0f);
		if (lockingLabel.text == Localization.Get("target-required")) {
			LockingFailed();
		}
	}

	/// <summary>
	/// Same pattern as the missing-target message: show at once, clear after 2 s if unchanged.
	/// </summary>
	private void _weaponController_TooCloseEvent ()
	{
		lockingLabel.enabled = true;
		lockingLabel.text = Localization.Get("too-close");
		StartCoroutine (ClearTooClose ());
	}

	private IEnumerator ClearTooClose () {
		yield return new WaitForSeconds(2.0f);
		if (lockingLabel.text == Localization.Get("too-close")) {
			LockingFailed();
		}
	}

	/// <summary>
	/// Scales an axis value by aimingSensivity and multiplies values within ±1 by 30, while larger
	/// magnitudes pass unboosted. Example with sensitivity 0.15: axis 0.5 gives 0.5 × 0.15 × 30 =
	/// 2.25, and axis 4 gives 4 × 0.15 = 0.6. Zero input always gives zero.
	/// </summary>
	private float NormalizeTurretSpeed(float speed) {
		return speed * aimingSensivity * (Mathf.Abs(speed) <= 1.0f ? 30 : 1);
	}

    protected void Awake()
    {
        Instance = this;
        // Saved sensitivity (default 0.15) is clamped to 0.01–0.5 before NormalizeTurretSpeed uses
        // it. artPoints is sized here so Plunging mode can fill it without allocating.
        aimingSensivity = 1f * Mathf.Clamp(PlayerPrefs.GetFloat("aiming-sensivity", 0.15f), 0.01f, 0.5f);
        artPoints = new Vector3[PLUNGING_ACCURACY];
    }

    /// <summary>
    /// Caches the cameras and screen size, and creates a hidden beacon object. The
    /// SmoothLookAtConstraint components aim at the beacon, and Update moves it to the aim point.
    /// Also maps the virtual joystick and touchpad to the configured axes and starts the lock check
    /// at 0.5 s, repeating every 0.2 s.
    /// </summary>
    protected void Start ()
	{
        _uiCamera = UICamera.mainCamera;
	    _mainCamera = Camera.main;
        _mainCameraTransform = Camera.main.transform;
	    _screenHeight = Screen.height;
	    _screenWidth = Screen.width;
	    _crosshairAdjustment = UIRoot.GetPixelSizeAdjustment(crosshairPanel.gameObject);
	    _beaconTransform = new GameObject("Targeting Beacon").transform;
	    _beaconTransform.hideFlags = HideFlags.HideInHierarchy;
	    zoom_script = _mainCamera.GetComponent<Zoom>();
        joystick.xAxisName = Preferences.horizontalAxis;
        joystick.yAxisName = Preferences.verticalAxis;
	    touchpad.xAxisName = Preferences.rightHorizontalAxis;
	    touchpad.yAxisName = Preferences.rightVerticalAxis;
	    InvokeRepeating ("LockUpdate", 0.5f, 0.2f);
	}

	/// <summary>
	/// Before FindPlayer has run, _cameraMount and _hudModes are null and nothing happens.
	/// Afterwards, re-enabling resets the mount and returns to the first allowed mode.
	/// </summary>
	protected void OnEnable ()
	{
		if (_cameraMount != null) _cameraMount.localRotation = Quaternion.Euler(0, 0, 0);
		if (_hudModes != null && _hudModes.Count > 0) ChangeHUDState(_hudModes[0]);
	}

	/// <summary>
	/// With enabled now false, ChangeHUDState keeps the current mode but hides the controls,
	/// crosshairs and panels.
	/// </summary>
	protected void OnDisable ()
    {
        if (_hudModes != null && _hudModes.Count > 0) ChangeHUDState(CameraMode);
    }

    /// <summary>
    /// Returns false while no UnitGameLogic_owner exists, so Update and LateUpdate call it again
    /// every frame until the unit spawns. On success it subscribes to reload, fire, missing-target
    /// and too-close events on both weapons (reload, missing-target and too-close only on the
    /// secondary, if present). It then parents the camera to the mount and applies the first mode
    /// from UnitData, which therefore needs at least one camera mode.
    /// </summary>
    private bool FindPlayer()
    {
        ugl = (UnitGameLogic_owner)FindObjectOfType(typeof(UnitGameLogic_owner));
        if (ugl == null) return false;
        _player = ugl.transform;
        _cameraMount = _player.FindChild("Camera Mount Point");
        _turret = ugl.turret;
        _weaponController = ugl.PrimaryWeapon;
		// Reload events restart the primary progress bar with the reload time as its duration.
		_weaponController.ReloadEvent += (time) => SetPrimaryReloadProgressBar(time);
        _weaponController.FireEvent += _weaponController_FireEvent;
        _weaponController.HaveNotTargetEvent += _weaponController_HaveNotTargetEvent;
		_weaponController.TooCloseEvent += _weaponController_TooCloseEvent;
        // Fills the clip labels right away instead of waiting for the first shot.
        _weaponController_FireEvent();

        _secondaryWeaponController = ugl.SecondaryWeapon;
        if (_secondaryWeaponController != null)
        {
			_secondaryWeaponController.ReloadEvent += (time) => SetSecondaryReloadProgressBar(time);
			_secondaryWeaponController.HaveNotTargetEvent += _weaponController_HaveNotTargetEvent;
			_secondaryWeaponController.TooCloseEvent += _weaponController_TooCloseEvent;
		}
        
        // The camera starts at the mount's origin with no local rotation; ChangeHUDState and
        // LateUpdate then move it for the chosen mode.
        _mainCameraTransform.parent = _cameraMount;
        _mainCameraTransform.localPosition = Vector3.zero;
        _mainCameraTransform.localRotation = Quaternion.identity;

        _fpsCameraPosition = _player.GetComponent<UnitData>().FPSCameraPositon;
        _hudModes = _player.GetComponent<UnitData>().cameraModes.ToList();
        ChangeHUDState(_hudModes[0]);
        return true;
    }

    public Minimap minimap;
    public VCAnalogJoystickBase joystick;
    public VCAnalogJoystickBase touchpad;

    public VCButtonBase btFirePrimary;
    public VCButtonBase btFireSecondary;
    public VCButtonBase btChangeCameraMode;
    public VCButtonBase btShootSmoke;
    public VCButtonBase btNightVision;
    
    // Logic concerning HUD weapon list
    public GameObject weaponItem;
    public GameObject panelWeapons;
    public GameObject WeaponsParent;
    private UISprite _selectedWeapon;
    private bool _availableSecondaryWeapon;
    private bool _availableSmoke;
    private bool _availableNVS;
    private bool _availableTIS;
    // NVS image and collider
    public UISprite imgNightVision;
    public UISprite imgNightVisionPressed;
    public UISprite imgNightVisionBlock;

    /// <summary>
    /// Reset to 1 whenever FPS mode is entered.
    /// </summary>
    public float zoomValue = 1f;
    public float aimingSensivity = 1f;
    private UnitGameLogic_owner ugl;

    private readonly float[] _zoomValues = new float[]
    {
        60f,
        50f,
        40f,
        30f
    };

    /// <summary>
    /// Each tick first checks preconditions. If the unit is missing or not Alive, or if neither
    /// weapon carries GuidedMissileHEAT01 (the guidedMissiles flag stays true in that case), any
    /// lock in progress resets to NoTarget and the method returns.
    /// </summary>
    private void LockUpdate () 
	{
		bool unitDestroyed = ugl == null || ugl.state != UnitGameLogic.UnitState.Alive;
		bool guidedMissiles = true;

		if (_weaponController != null && _weaponController.ammo == WeaponController.AmmoName.GuidedMissileHEAT01) {
			guidedMissiles = false;
		}
		if (_secondaryWeaponController != null && _secondaryWeaponController.ammo == WeaponController.AmmoName.GuidedMissileHEAT01) {
			guidedMissiles = false;
		}

		if (unitDestroyed || guidedMissiles) {
			if (lockingState == LockingState.Locking || lockingState == LockingState.Locked) {
				lockingState = LockingState.NoTarget;
				lockingTarget = null;
				lockedTarget = null;
				LockingFailed();
			}
			return;
		}

		// Sphere of radius 4, starting 2 m above the turret, swept 400 along the current aim
		// direction; this collects every collider near the aim line.
		var contacts = Physics.SphereCastAll(_turret.position + new Vector3(0, 2f, 0), 4.0f, aimingRay.direction, 400, Preferences.raycastMaskWithoutLocalBonusWalls);

		// Reused list, emptied each tick so only this sweep's candidates remain.
		unitHits.Clear ();

		RaycastHit hit;
		bool contactsContainLockedTarget = false;

		foreach (var c in contacts) {
			var hitTransform = c.transform;
			if (hitTransform == null || !hitTransform.CompareTag("Unit")) continue;

            var unitGameLogic = hitTransform.root.GetComponent<UnitGameLogic>();
            // Skips units without a player and teammates (CompareTeams true), leaving only enemies
            // as candidates.
            if (unitGameLogic == null || unitGameLogic.player == null || ugl == null || ugl.player == null || Player.CompareTeams(unitGameLogic.player.online.currentTeam,ugl.player.online.currentTeam)) continue;
            
			// Line of sight from the camera is tried at the unit's centre, then 2 m to the
			// camera's right and left of it. A candidate is kept only if one of these three rays
			// first hits that very transform.
			bool isHit = Physics.Raycast(_mainCameraTransform.position, hitTransform.position - _mainCameraTransform.position, out hit, 400, Preferences.raycastMaskWithoutLocalBonusWalls);
			if (!isHit || hit.transform != hitTransform) isHit = Physics.Raycast(_mainCameraTransform.position, hitTransform.position + _mainCameraTransform.right * 2f - _mainCameraTransform.position, out hit, 400, Preferences.raycastMaskWithoutLocalBonusWalls);
            if (!isHit || hit.transform != hitTransform) isHit = Physics.Raycast(_mainCameraTransform.position, hitTransform.position - _mainCameraTransform.right * 2f - _mainCameraTransform.position, out hit, 400, Preferences.raycastMaskWithoutLocalBonusWalls);
			if (!isHit || hit.transform != hitTransform) continue;

			unitHits.Add(c);

			// Flags whether the target being locked, or already locked, is still among the visible
			// candidates.
			if ((lockingTarget != null && hitTransform == lockingTarget) || (lockedTarget != null && hitTransform == lockedTarget)) {
				contactsContainLockedTarget = true;
			}
		}

		// While Locking or Locked, no new target is chosen. Losing sight of the target resets to
		// NoTarget, and a Locking target promotes to Locked once LOCKING_DURATION has passed.
		// After a reset the promotion test fails, because the state is already NoTarget.
		if (lockingState == LockingState.Locking || lockingState == LockingState.Locked) {
			if (!contactsContainLockedTarget) {
				lockingState = LockingState.NoTarget;
				lockingTarget = null;
				lockedTarget = null;

				LockingFailed();
			}

			// Example: locking starts at 10.0 s; the tick at 12.0 s gives exactly 2.0, which is
			// not greater than 2, so the state becomes Locked at 12.2 s. The target then moves
			// from lockingTarget to lockedTarget.
			if (lockingState == LockingState.Locking && ((Time.time - lockingStartedTime) > LOCKING_DURATION)) {
				lockingState = LockingState.Locked;
				LockingSucceded();
				lockedTarget = lockingTarget;
				lockingTarget = null;
			}

			return;
		}

		// In NoTarget, the candidate with the smallest angle between the player-to-unit direction
		// and the aim direction is chosen. Example: candidates at 10° and 3° give the 3° unit;
		// ties keep the earlier hit.
		if (unitHits.Count == 0) return;

		var unitHit = unitHits[0];
		foreach (var u in unitHits) {
			if (Vector3.Angle(u.transform.position - _player.position, aimingRay.direction) < Vector3.Angle(unitHit.transform.position - _player.position, aimingRay.direction)) {
				unitHit = u;
			}
		}

		lockingState = LockingState.Locking;
		lockingStartedTime = Time.time;

		lockingTarget = unitHit.transform;
		LockingStarted();
	}
	
	/// <summary>
	/// Turns the zoom dial by 90/52.5 degrees for each degree of field of view. FOV 7.5 gives 90°
	/// and FOV 60 gives 90 + 52.5 × 90/52.5 = 180°.
	/// </summary>
	public void OnZoomValueChanged()
    {
	    var dialDegreesPerFov = 90 / 52.5f;
        GradPanel.localEulerAngles = new Vector3(0f, 0f, 90 + (_mainCamera.fieldOfView - 7.5f) * dialDegreesPerFov);
    }

    /// <summary>
    /// Moves to the mode after CameraMode, wrapping from the last entry to entry 0. If CameraMode
    /// is not in the list, IndexOf returns -1 and the result is entry 0.
    /// </summary>
    public void SwitchHUDState()
    {
        ChangeHUDState((_hudModes.IndexOf(CameraMode) == _hudModes.Count - 1) ? _hudModes[0] : _hudModes[(_hudModes.IndexOf(CameraMode) + 1)]);
    }

    /// <summary>
    /// Does nothing before FindPlayer. Every widget it touches is gated by the component's enabled
    /// flag, so OnDisable can use the same method to hide everything. Each case also sets the
    /// plunging flag on both weapons, which switches them between direct and artillery aiming.
    /// </summary>
    public void ChangeHUDState(CameraViewType mode)
    {
        if (_player == null) return;
        crosshairPanel.localPosition = new Vector3(0f, 0f, 0f);
        CameraMode = mode;
        switch (CameraMode)
        {
            // Aligns the mount's yaw with the turret so the chase camera starts behind the gun.
            // Every look-at constraint on the unit then follows the beacon, or nothing while the
            // HUD is disabled.
            case CameraViewType.D3:
                _mainCamera.fieldOfView = 60f;
                _mainCamera.nearClipPlane = 0.3f;
                _mainCamera.transform.parent = _cameraMount;
                _cameraMount.rotation = Quaternion.Euler(_cameraMount.rotation.eulerAngles.x, _turret.rotation.eulerAngles.y, _cameraMount.rotation.eulerAngles.z);
                foreach (SmoothLookAtConstraint c in _player.transform.GetComponentsInChildren<SmoothLookAtConstraint>()) c.target = enabled ? _beaconTransform : null;
                _weaponController.plunging = false;
                if (_secondaryWeaponController != null) _secondaryWeaponController.plunging = false;
                zoom_script.enabled = false;
                Zoom.zoomEnable = false;
                break;
            // The camera becomes a child of the primary weapon at the FPS offset, and the
            // constraints are cleared because Update rotates the turret and gun directly in this
            // mode. The field of view is not reset here, and Zoom runs only while the HUD is
            // enabled.
            case CameraViewType.FPS:
                zoomValue = 1f;
                _mainCamera.nearClipPlane = 0.01f;
                _mainCameraTransform.parent = _weaponController.transform;
                _mainCameraTransform.localPosition = _fpsCameraPosition;
                foreach (SmoothLookAtConstraint c in _player.transform.GetComponentsInChildren<SmoothLookAtConstraint>()) c.target = null;
                _weaponController.plunging = false;
                if (_secondaryWeaponController != null) _secondaryWeaponController.plunging = false;
                zoom_script.enabled = enabled;
                break;
            // The turret keeps following the beacon but the gun's constraint is cleared, since
            // Update sets the gun pitch from input in this mode.
            case CameraViewType.Plunging:
                _mainCamera.fieldOfView = 60f;
                _mainCamera.nearClipPlane = 0.3f;
                _mainCamera.transform.parent = _cameraMount;
                _cameraMount.rotation = Quaternion.Euler(_cameraMount.rotation.eulerAngles.x, _turret.rotation.eulerAngles.y, _cameraMount.rotation.eulerAngles.z);
                _turret.GetComponent<SmoothLookAtConstraint>().target = _beaconTransform;
                _weaponController.GetComponent<SmoothLookAtConstraint>().target = null;
                _weaponController.plunging = true;
                if (_secondaryWeaponController != null) _secondaryWeaponController.plunging = true;
                zoom_script.enabled = false;
                Zoom.zoomEnable = false;
                break;
        }

        _turret.root.GetComponent<LODGroup>().enabled = CameraMode != CameraViewType.FPS;
        fpsFrame.gameObject.SetActive((CameraMode == CameraViewType.FPS && enabled));
        crosshairFps.gameObject.SetActive((CameraMode == CameraViewType.FPS && enabled));
        crosshair3D.gameObject.SetActive((CameraMode == CameraViewType.D3 && enabled));
        crosshairPlunging.gameObject.SetActive((CameraMode == CameraViewType.Plunging && enabled));
        crosshairPanel.gameObject.SetActive(((CameraMode == CameraViewType.D3 || CameraMode == CameraViewType.FPS) && enabled));
        turretIconGO.gameObject.SetActive((CameraMode == CameraViewType.FPS && enabled));
        chassisIconGO.gameObject.SetActive((CameraMode == CameraViewType.FPS && enabled));

        touchpad.gameObject.SetActive(enabled);
        joystick.gameObject.SetActive(enabled);
        btFirePrimary.gameObject.SetActive(enabled);
        // The camera-switch button appears only when the vehicle has more than one mode.
        btChangeCameraMode.gameObject.SetActive(enabled && _hudModes.Count > 1);
        panelWeapons.SetActive(enabled);
        // Smoke and night-vision buttons are touched only when available, so an absent item's
        // button stays inactive.
        if (_availableSmoke) btShootSmoke.gameObject.SetActive(enabled);
        if (_availableNVS || _availableTIS) btNightVision.gameObject.SetActive(enabled);
        btFireSecondary.gameObject.SetActive(_availableSecondaryWeapon && enabled);
        reloadingSecondaryProgressBar3d.gameObject.SetActive(_availableSecondaryWeapon && CameraMode == CameraViewType.D3 && enabled);
        reloadingSecondaryProgressBarFPS.gameObject.SetActive(_availableSecondaryWeapon && CameraMode == CameraViewType.FPS && enabled);
        reloadingSecondaryProgressBarPlunging.gameObject.SetActive(_availableSecondaryWeapon && CameraMode == CameraViewType.Plunging && enabled);
        reloadingSecondaryLabel3d.enabled = _availableSecondaryWeapon && CameraMode == CameraViewType.D3 && enabled;
        reloadingSecondaryLabelFPS.enabled = _availableSecondaryWeapon && CameraMode == CameraViewType.FPS && enabled;
        reloadingSecondaryLabelPlunging.enabled = _availableSecondaryWeapon && CameraMode == CameraViewType.Plunging && enabled;
        // Clip counters are shown only for clips holding more than one round, and only in the
        // matching mode.
        clipLabel3d.enabled = CameraMode == CameraViewType.D3 && enabled && _weaponController.clipSize > 1;
        clipLabelFPS.enabled = CameraMode == CameraViewType.FPS && enabled && _weaponController.clipSize > 1;
        clipLabelPlunging.enabled = CameraMode == CameraViewType.Plunging && enabled && _weaponController.clipSize > 1;

        btRadio.gameObject.SetActive(enabled && _availableRadio);
        // Voice sending is turned off on every mode change; Update turns it back on while the
        // radio key is held.
        ULinkNetworkUSpeakSender.Switch(false);

        if (!minimap.gameObject.activeSelf && enabled) minimap.gameObject.SetActive(enabled);
        minimapPanel.gameObject.SetActive(enabled);

        // Disabling the HUD drops any highlighted target.
        if (!enabled && target != null) HighlightTarget(null, false);
        // Records the gun's current pitch, so FPS mode can hold that elevation while there is no
        // vertical input.
        if (_weaponController) lastGunX = _weaponController.transform.rotation.eulerAngles.x;
		panelDamageModul.SetActive (enabled);
    }

    /// <summary>
    /// Zeroes the mount's local rotation, so the D3 and Plunging cameras face the unit's forward
    /// direction again.
    /// </summary>
    public void ResetCamera()
    {
        _cameraMount.localRotation = Quaternion.Euler(0, 0, 0);
    }

	public void ModuleDamage(UnitIntegrity.ModuleType moduleType, float time)
	{
		Game.Instance.DamageModul(moduleType, time);
	}

    // Check to highlight an highlightable objective
    public void CheckHighlightingState(bool isHit, RaycastHit hit)
    {
        // Outcomes: highlight a live unit or NPC under the ray, swap the highlight to a different
        // live one, or clear it when the highlighted one is dead or nothing tagged Unit was hit.
        // Proxy units count as live when their state is Alive, and NPCs when health is above 0. A
        // Unit-tagged root with neither component leaves the target unchanged.
        if (isHit)
        {
            if (hit.transform.CompareTag("Unit"))
            {
                Transform unitRoot = hit.transform.transform.root;
                UnitGameLogic_proxy proxy = unitRoot.GetComponent<UnitGameLogic_proxy>();
                if (proxy != null)
                {
                    if (target == null && proxy.state == UnitGameLogic.UnitState.Alive)
                    {
                        HighlightTarget(unitRoot, true);
                        return;
                    }
                    if (target != null && target != unitRoot && proxy.state == UnitGameLogic.UnitState.Alive)
                    {
                        HighlightTarget(null, false);
                        HighlightTarget(unitRoot, true);
                        return;
                    }
                    if (target == unitRoot && proxy.state != UnitGameLogic.UnitState.Alive)
                    {
                        HighlightTarget(null, false);
                    }
                    return;
                }


                NPC npc = unitRoot.GetComponent<NPC>();
                if (npc != null)
                {
                    if (target == null && npc.health > 0)
                    {
                        HighlightTarget(unitRoot, true);
                        return;
                    }
                    if (target != null && target != unitRoot && npc.health > 0)
                    {
                        HighlightTarget(null, false);
                        HighlightTarget(unitRoot, true);
                        return;
                    }
                    if (target == unitRoot && npc.health <= 0)
                    {
                        HighlightTarget(null, false);
                        return;
                    }
                }
            }
            else
                if (target != null)
                    {
                        HighlightTarget(null, false);
                        return;
                    }
        }
        else
            if (target != null)
            {
                HighlightTarget(null, false);
                return;
            }
    }
    // Highlight or fade an target
    private void HighlightTarget(Transform newTarget, bool doHighligh)
    {
        // With doHighligh true, newTarget is stored. In both cases targetTeam is recomputed from
        // the stored target (from the UnitGameLogic player, otherwise from the NPC team), and with
        // false the target is then cleared. Calling (null, false) with no target returns early and
        // changes nothing.
        if (doHighligh)
        {
            target = newTarget;
        }

        if (target == null)
        {
            return;
        }

        var unit = target.GetComponent<UnitGameLogic>();
        if (unit != null) {
			targetTeam = Player.CompareTeams(unit.player);
		} else {
			var npc = target.GetComponent<NPC>();
			targetTeam = Player.CompareTeams(npc.team);
		}

        if (!doHighligh)
        {
            target = null;
        }
    }

    
    public Transform chassisIconGO;
    public Transform turretIconGO;
    private GameObject _panelBlood;
    /// <summary>
    /// Blood and broken-glass effects each use a ring of four sprites, a busy flag per slot and a
    /// rolling slot index.
    /// </summary>
    public UISprite[] brokenGlassSprites = new UISprite[4];
    private readonly bool[] _brokenGlassSpritesFlags = new bool[4];
    private byte _currentBrokenGlass = 0;
    public UISprite[] bloodSprites = new UISprite[4];
    private readonly bool[] _bloodSpritesFlags = new bool[4];
    private byte _currentBlood = 0;
    /// <summary>
    /// Camera yaw when blood was last placed or rotated; RotateBloodSprite turns active sprites by
    /// the yaw change since then.
    /// </summary>
    private float _lastAngleCamera = 00.0f;
    public Transform fpsFrame;
    ///////Broken glass, blood effect///////////
    public void showBrokenGlass()
    {
        if (_brokenGlassSpritesFlags[_currentBrokenGlass] == false) StartCoroutine(startBrokenGlass(_currentBrokenGlass)); 
        _currentBrokenGlass += 1;
        if (_currentBrokenGlass == 4) _currentBrokenGlass = 0;
    }

    /// <summary>
    /// Stores the yaw before starting, so the first RotatePanelBlood measures camera turning from
    /// this moment.
    /// </summary>
    public void showBlood(Vector3 shooterTurretForward)
    {
        _lastAngleCamera = Camera.main.transform.eulerAngles.y;
        if (_bloodSpritesFlags[_currentBlood] == false) StartCoroutine(startBlood(_currentBlood, GetBloodSide(shooterTurretForward)));
        _currentBlood += 1;
        if (_currentBlood == 4) _currentBlood = 0;
    }

	// Methods for unit actions
	public void OnSmokeClick() {
		if (!reloadingSmoke) {
			StartCoroutine(SetSmokeReloadProgressBar(Player.GetLocal().online.unitGameLogic.asOwner.ShootSmoke()));
		}
	}
	
	/// <summary>
	/// Toggles the block overlay, together with whichever of night vision or thermal vision
	/// LoadUnitInventory made available.
	/// </summary>
	public void OnNightVisionClick() {
		imgNightVisionBlock.enabled = !imgNightVisionBlock.enabled;
		if (_availableNVS) NightVision.Instance.enabled  = !NightVision.Instance.enabled;
		if (_availableTIS) ThermalVision.Instance.enabled = !ThermalVision.Instance.enabled;
	}
    
    // Calculate the angle between user target and the camera.
    public float GetBloodSide(Vector3 shooterTurretForward)
    {
        Vector3 v3CameraForward = Camera.main.transform.forward;
        Vector2 v2ShootForward = new Vector2(shooterTurretForward.x, shooterTurretForward.z);
        Vector2 v2CameraForward = new Vector2(v3CameraForward.x, v3CameraForward.z);

        // Works on the ground plane: alpha is the angle between camera and shooter directions, and
        // the sign of beta tells which side the shot comes from. Example: matching directions give
        // alpha 0 and a result of 180, which startBlood places at the bottom of its circle.
        // Opposite directions give 0 or 360, at the top.
        float alpha = Mathf.Acos(Vector2.Dot(v2CameraForward, v2ShootForward)); //alfa (rad) between forwardASH and forwardShooter
        Vector2 v2DirectionUp = new Vector2(-v2CameraForward.y, v2CameraForward.x); // vector 2D90(alfa) = direction up of camera
        
        float beta = Mathf.Asin(Vector2.Dot(v2DirectionUp, v2ShootForward)); // angle beta between v2DirectionUp and v2ShootForward

        if (beta < 0f) return (180f + (alpha * Mathf.Rad2Deg));
        return (180f - (alpha * Mathf.Rad2Deg));
    }
    
    // Display of 2D "damage" graphics, broken glass and blood
    private IEnumerator startBlood(byte num, float angle)
    {
        // Marks the slot busy and places the sprite on a circle of radius 200 at the given angle,
        // turned by 180 − angle. Alpha drops by 5 each frame from 255, so the fade lasts 51
        // frames; the sprite is then hidden and the slot freed.
        _bloodSpritesFlags[num] = true;
        var blood = bloodSprites[num];
        var radius = 200.0f;
        var _x = Mathf.Sin(angle * Mathf.Deg2Rad) * radius;
        var _y = Mathf.Cos(angle * Mathf.Deg2Rad) * radius;

        blood.gameObject.transform.localPosition = new Vector3(_x, _y, 0);
        blood.gameObject.transform.localRotation = Quaternion.Euler(0, 0, 180.0f - angle);
        blood.gameObject.SetActive(true);
        blood.color = new Color32(255, 255, 255, 255);

        byte color = 255;

        while (color > 0)
        {
            color -= 5;
            blood.color = new Color32(255, 255, 255, color);
            yield return null;
        }
        blood.gameObject.SetActive(false);
        _bloodSpritesFlags[num] = false;
    }
    
    private IEnumerator startBrokenGlass(byte num)
    {
        // Same fade as blood (51 frames from alpha 255 to 0) but without placement, since the
        // glass sprites keep their own positions.
        _brokenGlassSpritesFlags[num] = true;
        var brokenglass = brokenGlassSprites[num].GetComponent<UISprite>();
        brokenglass.gameObject.SetActive(true);
        brokenglass.color = new Color32(255, 255, 255, 255);
        byte color = 255;

        while (color > 0)
        {
            color -= 5;
            brokenglass.color = new Color32(255, 255, 255, color);
            yield return null;
        }
        brokenglass.gameObject.SetActive(false);
        _brokenGlassSpritesFlags[num] = false;
    }

    /// <summary>
    /// Stops both reload coroutines by name, which works because they were started by name. It then
    /// sets every reload bar and label to full and refreshes the clip count.
    /// </summary>
    public void StopReloadCoroutine()
    {
        StopCoroutine("SetPrimaryReloadProgressBarCoroutine");
        StopCoroutine("SetSecondaryReloadProgressBarCoroutine");
        _weaponController_FireEvent();
        reloadingProgressBar3d.value = 1.0f;
        reloadingProgressBarFPS.value = 1.0f;
        reloadingProgressBarPlunging.value = 1.0f;
        reloadingLabel3d.text = "100%";
        reloadingLabelFPS.text = "100%";
        reloadingLabelPlunging.text = "100%";
        reloadingSecondaryProgressBar3d.value = 1.0f;
        reloadingSecondaryProgressBarFPS.value = 1.0f;
        reloadingSecondaryProgressBarPlunging.value = 1.0f;
        reloadingSecondaryLabel3d.text = "100%";
        reloadingSecondaryLabelFPS.text = "100%";
        reloadingSecondaryLabelPlunging.text = "100%";
    }

    #region Reloading
    private void SetPrimaryReloadProgressBar(float time)
    {
        // Stops the running bar first, so a new reload restarts at 0 instead of two coroutines
        // writing the same bars.
        StopCoroutine("SetPrimaryReloadProgressBarCoroutine");
        StartCoroutine("SetPrimaryReloadProgressBarCoroutine", time);
    }

    private IEnumerator SetPrimaryReloadProgressBarCoroutine(float time)
    {
        var progress = 0.0f;

        while (progress < 1.0f)
        {
            // Each frame adds deltaTime / time. Example: a 4 s reload at 60 fps adds 1/240 per
            // frame and fills in 240 frames. A time of 0 makes the increment infinite, which
            // Clamp01 turns into a full bar in one frame.
            progress = Mathf.Clamp01(progress + 1.0f / (time) * Time.deltaTime);
            reloadingProgressBar3d.value = progress;
            reloadingProgressBarFPS.value = progress;
            reloadingProgressBarPlunging.value = progress;
            // Floor keeps the label below 100% until the bar is exactly full; 0.999 shows 99%.
            var percentages = Mathf.FloorToInt(progress * 100) + "%";
            reloadingLabel3d.text = percentages;
            reloadingLabelFPS.text = percentages;
            reloadingLabelPlunging.text = percentages;
            yield return new WaitForEndOfFrame();
        }
        // The clip labels are refreshed three frames after the bar reaches full.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        _weaponController_FireEvent();
    }

    private void SetSecondaryReloadProgressBar(float time)
    {
        StopCoroutine("SetSecondaryReloadProgressBarCoroutine");
        StartCoroutine("SetSecondaryReloadProgressBarCoroutine", time);
    }

    /// <summary>
    /// Same timing as the primary bar, but without the clip-label refresh at the end.
    /// </summary>
    private IEnumerator SetSecondaryReloadProgressBarCoroutine(float time)
    {
        var progress = 0.0f;

        while (progress < 1.0f)
        {
            progress = Mathf.Clamp01(progress + 1.0f / (time) * Time.deltaTime);
            reloadingSecondaryProgressBar3d.value = progress;
            reloadingSecondaryProgressBarFPS.value = progress;
            reloadingSecondaryProgressBarPlunging.value = progress;
            var percentages = Mathf.FloorToInt(progress * 100) + "%";
            reloadingSecondaryLabel3d.text = percentages;
            reloadingSecondaryLabelFPS.text = percentages;
            reloadingSecondaryLabelPlunging.text = percentages;
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// True while the smoke icon counts down; OnSmokeClick checks it to ignore repeat clicks.
    /// </summary>
    bool reloadingSmoke = false;

	/// <summary>
	/// Drains the icon fill from 1 to 0 over time seconds, the reverse of the reload bars.
	/// </summary>
	private IEnumerator SetSmokeReloadProgressBar (float time) {
		reloadingSmoke = true;

		var progress = 1.0f;
		while (progress > 0.0f) {
			progress = Mathf.Clamp01(progress - 1.0f / (time) * Time.deltaTime);
			reloadingSmokeImage.fillAmount = progress;
			yield return new WaitForEndOfFrame();
		}

		reloadingSmoke = false;
	}

    /// <summary>
    /// Takes health as a 0–1 fraction and writes it to all three bars with a floored percentage.
    /// Being an iterator, its body runs only when driven by StartCoroutine or another enumerator.
    /// </summary>
    public IEnumerator SetHealthBar(float health)
    {
        if (healthProgressBar3d != null || healthProgressBarFPS != null)
        {
			healthProgressBar3d.value = health;
			healthProgressBarFPS.value = health;
			healthProgressBarPluning.value = health;
			var percentages = Mathf.FloorToInt(health * 100) + "%";
			healthLabel3d.text = percentages;
			healthLabelFPS.text = percentages;
			healthLabelPlunging.text = percentages;
        }
        yield return new WaitForEndOfFrame();
    }
    #endregion

    /// <summary>
    /// Called in FPS mode only; it turns the chassis icon by the turret's local yaw.
    /// </summary>
    private void RotateUnitIcon()
    {
        chassisIconGO.transform.localRotation = Quaternion.Euler(0f, 0f, _turret.localEulerAngles.y);
    }

    /// <summary>
    /// Counter-rotates each blood sprite that is still fading, then stores the current yaw as the
    /// new reference.
    /// </summary>
    private void RotatePanelBlood()
    {
        for (byte i = 0; i < 4; i++)if (_bloodSpritesFlags[i])this.RotateBloodSprite(i);
        _lastAngleCamera = Camera.main.transform.eulerAngles.y;
    }

    /// <summary>
    /// Recovers the sprite's placement angle from its z rotation (180 − z) and subtracts the
    /// camera's yaw change. Example: a sprite placed at 90 has z = 90; if the camera turns from 0
    /// to 30, rotate = 180 − 90 + 0 − 30 = 60, so the sprite moves 30° back around the circle.
    /// </summary>
    private void RotateBloodSprite(byte num)
    {
        var sprite = bloodSprites[num];
        var spriteTransform = sprite.gameObject.transform;
        var rotate = 180f - spriteTransform.localRotation.eulerAngles.z + _lastAngleCamera - Camera.main.transform.eulerAngles.y;
        var radius = 200.0f;
        var _x = Mathf.Sin(rotate * Mathf.Deg2Rad) * radius;
        var _y = Mathf.Cos(rotate * Mathf.Deg2Rad) * radius;

        spriteTransform.localPosition = new Vector3(_x, _y, 0);
        spriteTransform.localRotation = Quaternion.Euler(0, 0, 180 - rotate);

    }

	/// <summary>
	/// "Background Select" children of the primary ammo items, in the order they were added.
	/// _indexCurWeapon indexes this list, and each entry's parent name holds the ammo as a byte
	/// number.
	/// </summary>
	List<Transform> _listWeapons = new List<Transform>();

    // Forming weapon inventory based on unit upgrade inventory
    public void LoadUnitWeapons(Dictionary<UpgradesInfo.EffectType, float> _dEffects)
    {
        // Unlocks are checked in a fixed order (AP, APDS, HEAT, HE, Rocket, ATM); the first one
        // found becomes the loaded and highlighted ammo. The ATM launcher becomes a secondary item
        // only when the unit has a secondary weapon.
        int itemCount = 0;
        bool selected = false;
        if (UpgradesInfo.GetSpecBool(UpgradesInfo.IndependentSpecs.APUnlocked, _dEffects))
        {
            Debug.Log("APUnlocked");
			AddPrimaryWeaponItem(UpgradesInfo.IndependentSpecs.APUnlocked, ref selected, ref itemCount);
        }
        if (UpgradesInfo.GetSpecBool(UpgradesInfo.IndependentSpecs.APDSUnlocked, _dEffects))
        {
            Debug.Log("APDSUnlocked");
            AddPrimaryWeaponItem(UpgradesInfo.IndependentSpecs.APDSUnlocked, ref selected, ref itemCount);
        }
        if (UpgradesInfo.GetSpecBool(UpgradesInfo.IndependentSpecs.HEATUnlocked, _dEffects))
        {
            Debug.Log("HEATUnlocked");
            AddPrimaryWeaponItem(UpgradesInfo.IndependentSpecs.HEATUnlocked, ref selected, ref itemCount);
        }
        if (UpgradesInfo.GetSpecBool(UpgradesInfo.IndependentSpecs.HEUnlocked, _dEffects))
        {
            Debug.Log("HEUnlocked");
            AddPrimaryWeaponItem(UpgradesInfo.IndependentSpecs.HEUnlocked, ref selected, ref itemCount);
        }
        if (UpgradesInfo.GetSpecBool(UpgradesInfo.IndependentSpecs.RocketUnlocked, _dEffects))
        {
            Debug.Log("RocketUnlocked");
            AddPrimaryWeaponItem(UpgradesInfo.IndependentSpecs.RocketUnlocked, ref selected, ref itemCount);
        }
        if (UpgradesInfo.GetSpecBool(UpgradesInfo.IndependentSpecs.ATMUnlocked, _dEffects))
        {
            Debug.Log("ATMUnlocked");
            AddPrimaryWeaponItem(UpgradesInfo.IndependentSpecs.ATMUnlocked, ref selected, ref itemCount);
        }
        if (UpgradesInfo.GetSpecBool(UpgradesInfo.IndependentSpecs.ATMLauncherInstalled, _dEffects))
        {
            Debug.Log("ATMLauncherInstalled");
            
            if (_secondaryWeaponController != null)
            {
                _secondaryWeaponController.LoadFirstAmmo(UpgradesInfo.GetAmmoNameByEffect(UpgradesInfo.IndependentSpecs.ATMLauncherInstalled, InventoryManager.currentUnit.species));
                _availableSecondaryWeapon = true;
                // Shows the secondary fire button and the D3 reload widgets at once, because
                // ChangeHUDState ran before _availableSecondaryWeapon was set.
                btFireSecondary.gameObject.SetActive(enabled);
                reloadingSecondaryProgressBar3d.gameObject.SetActive(CameraMode == CameraViewType.D3 && enabled);
                reloadingSecondaryLabel3d.enabled = CameraMode == CameraViewType.D3 && enabled;
                AddSecondaryWeaponItem(UpgradesInfo.IndependentSpecs.ATMLauncherInstalled);
            }
        }

        // Clip labels are refreshed after the first ammo load; smoke, night vision and radio are
        // set up afterwards.
        _weaponController_FireEvent();
        LoadUnitInventory(_dEffects);
    }

    private void AddPrimaryWeaponItem(UpgradesInfo.IndependentSpecs ammoSpecs, ref bool selected, ref int number)
    {
        // Items are spaced 130 units apart by their running count; the third item sits at x = 260.
        // The ref counter is advanced at the end, and the ref flag makes only the first call
        // select and load its ammo.
        var item = NGUITools.AddChild(WeaponsParent, weaponItem);
		EventDelegate.Add(item.GetComponent<UIEventTrigger>().onClick, OnSelectWeaponClick);
        item.transform.localPosition = new Vector3(number * 130, 0f, 0f);
        _listWeapons.Add(item.transform.Find("Background Select"));
    
        WeaponController.AmmoName ammoName = UpgradesInfo.GetAmmoNameByEffect(ammoSpecs, InventoryManager.currentUnit.species);

        if (selected == false)
        {
            _indexCurWeapon = number;
            selected = true;
            _selectedWeapon = item.transform.Find("Background Select").GetComponent<UISprite>();
            _selectedWeapon.enabled = true;
            // When the weapon is not yet bound, FindPlayer is run here before loading ammo.
            if (_weaponController == null) { FindPlayer(); Debug.LogError("WeaponController null in AddPrimaryWeapon()"); }
            _weaponController.LoadFirstAmmo(ammoName);
        }
        // ATM ammo on species other than fv102 and raketen2 gets a counter of 2 shells and a
        // visible count label on the item.
        if (UpgradesInfo.GetAmmoTypeByName(ammoName).isATM && (InventoryManager.currentUnit.species != Species.fv102) && (InventoryManager.currentUnit.species != Species.raketen2))
        {
			_weaponController._countATMshell = 2;
            _lblPrimaryCountShells= item.transform.Find("Label - Count").GetComponent<UILabel>();
            _lblPrimaryCountShells.text = _weaponController._countATMshell.ToString();
        }

        item.GetComponent<UISprite>().spriteName = ammoSpecs.ToString();
        number++;
        // The item's name is the ammo enum as a byte number; the selection handlers parse it back
        // with Convert.ToByte.
        item.name = ((byte)ammoName).ToString();
    }

    private void AddSecondaryWeaponItem(UpgradesInfo.IndependentSpecs ammoSpecs)
    {
        var item = NGUITools.AddChild(WeaponsParent, weaponItem);
        // The secondary item is placed at a fixed x of 540, always shown selected, and left out of
        // _listWeapons, so it cannot be cycled or clicked into.
        item.transform.localPosition = new Vector3(540f, 0f, 0f);
        string ammo = ((byte)UpgradesInfo.GetAmmoNameByEffect(ammoSpecs, InventoryManager.currentUnit.species)).ToString();

        item.transform.Find("Background Select").GetComponent<UISprite>().enabled = true;
        // Starting shell count is 2 for type82 and 5 for every other species; ReloadATMWeapon
        // restores the same values.
        _secondaryWeaponController._countATMshell = (InventoryManager.currentUnit.species == Species.type82) ? 2 : 5;
        _lblSecondaryCountShells = item.transform.Find("Label - Count").GetComponent<UILabel>();
        _lblSecondaryCountShells.text = _secondaryWeaponController._countATMshell.ToString();

        item.GetComponent<UISprite>().spriteName = ammoSpecs.ToString();
        item.name = ammo;
    }


    
    // Variables for logic concerning changing weapon
    private int _indexCurWeapon;
    private UILabel _lblPrimaryCountShells;
    private UILabel _lblSecondaryCountShells;

    /// <summary>
    /// Restores both ATM counters to their starting counts and removes the red colour and block
    /// overlay. Only items that have a count label are touched.
    /// </summary>
    public void ReloadATMWeapon()
    {
        if (_lblSecondaryCountShells != null)
        {
			_secondaryWeaponController._countATMshell = (InventoryManager.currentUnit.species == Species.type82) ? 2 : 5;
            _lblSecondaryCountShells.text = _secondaryWeaponController._countATMshell.ToString();
            _lblSecondaryCountShells.color = Color.white;
            _lblSecondaryCountShells.parent.transform.Find("Block").GetComponent<UISprite>().enabled = false;
        }
        if (_lblPrimaryCountShells != null)
        {
			_weaponController._countATMshell = 2;
            _lblPrimaryCountShells.text = _weaponController._countATMshell.ToString();
            _lblPrimaryCountShells.color = Color.white;
            _lblPrimaryCountShells.parent.transform.Find("Block").GetComponent<UISprite>().enabled = false;
        }
    }
    
    /// <summary>
    /// Name (ammo byte number) of the last non-ATM ammo that was selected; SetPreviousWeapon
    /// returns to it after an ATM shell is used.
    /// </summary>
    private string _previousAmmo = string.Empty;

    private void ChangeCurrentWeapon()
    {
	    // Advances with wraparound; with three items, index 2 goes to 0.
	    if (_indexCurWeapon < _listWeapons.Count - 1) _indexCurWeapon++; else _indexCurWeapon = 0;

        if (_selectedWeapon != null)
        {
            // Except on fv102 and raketen2, the ammo being left is stored as _previousAmmo when it
            // is not ATM. An ATM entry with no shells left is skipped by recursing, which advances
            // the index again.
            if ((InventoryManager.currentUnit.species != Species.fv102) && (InventoryManager.currentUnit.species != Species.raketen2))
            {
                WeaponController.AmmoType atype = UpgradesInfo.GetAmmoTypeByName((WeaponController.AmmoName)Convert.ToByte(_selectedWeapon.parent.name));
                if (atype.isATM == false)
                {
                    _previousAmmo = _selectedWeapon.parent.name;
                }

                WeaponController.AmmoType btype = UpgradesInfo.GetAmmoTypeByName((WeaponController.AmmoName)Convert.ToByte(_listWeapons[_indexCurWeapon].parent.name));
                if (btype.isATM && _weaponController._countATMshell <= 0)
                {
                    ChangeCurrentWeapon();
                }
            }
            _selectedWeapon.enabled = false;
        }
        _selectedWeapon = _listWeapons[_indexCurWeapon].GetComponent<UISprite>();
        _selectedWeapon.enabled = true;
        _weaponController.LoadAmmo((WeaponController.AmmoName)Convert.ToByte(_listWeapons[_indexCurWeapon].parent.name));
        _weaponController_FireEvent();
    }

	/// <summary>
	/// The clicked item is read from UICamera.selectedObject, whose name is the ammo byte. Except
	/// on fv102 and raketen2, an ATM item with no shells is refused before the highlight changes.
	/// Afterwards _indexCurWeapon is matched to the clicked item, so key cycling continues from it.
	/// </summary>
	public void OnSelectWeaponClick () {
		if (_selectedWeapon != null) {
		    if ((InventoryManager.currentUnit.species != Species.fv102) && (InventoryManager.currentUnit.species != Species.raketen2))
            {
			    WeaponController.AmmoType atype = UpgradesInfo.GetAmmoTypeByName((WeaponController.AmmoName)Convert.ToByte(_selectedWeapon.parent.name));
			    if (atype.isATM == false)
                {
				    _previousAmmo = _selectedWeapon.parent.name;
			    }

			    WeaponController.AmmoType ctype = UpgradesInfo.GetAmmoTypeByName((WeaponController.AmmoName)Convert.ToByte(UICamera.selectedObject.name));
			    if (ctype.isATM && _weaponController._countATMshell <= 0)
                {
				    return;
			    }
		    }
		    _selectedWeapon.enabled = false;
        }
		_selectedWeapon = UICamera.selectedObject.transform.Find("Background Select").GetComponent<UISprite>();
		_selectedWeapon.enabled = true;
		_weaponController.LoadAmmo((WeaponController.AmmoName)Convert.ToByte(UICamera.selectedObject.name));
		_weaponController_FireEvent();

		for (int i = 0; i < _listWeapons.Count; i++) {
			if (_listWeapons[i].Equals(UICamera.selectedObject.transform.Find("Background Select"))) {
				_indexCurWeapon = i;
			}
		}
	}

	/// <summary>
	/// Acts only for ATM ammo and not on fv102 or raketen2. A non-null align uses a secondary
	/// shell; otherwise a primary shell is used and the selector switches back to the entry named
	/// by _previousAmmo. A counter at 0 or below turns red and blocks its item.
	/// </summary>
	public void SetPreviousWeapon(WeaponController.AmmoName ammo, WeaponController align)
    {
		if ((InventoryManager.currentUnit.species == Species.fv102) || (InventoryManager.currentUnit.species == Species.raketen2)) return;
		if (UpgradesInfo.GetAmmoTypeByName(ammo).isATM == false) return;

        if (align != null)
        {
			_secondaryWeaponController._countATMshell--;
            _lblSecondaryCountShells.text = _secondaryWeaponController._countATMshell.ToString();

			if (_secondaryWeaponController._countATMshell <= 0) {
				_lblSecondaryCountShells.color = Color.red;
				_lblSecondaryCountShells.parent.transform.Find("Block").GetComponent<UISprite>().enabled = true;
			}
		} else {
			_weaponController._countATMshell--;
            _lblPrimaryCountShells.text = _weaponController._countATMshell.ToString();

			if (_weaponController._countATMshell <= 0) {
				_lblPrimaryCountShells.color = Color.red;
				_lblPrimaryCountShells.parent.transform.Find("Block").GetComponent<UISprite>().enabled = true;
			}

			// If no entry matches _previousAmmo, the index stays where it is and that entry is
			// reloaded.
			for (int i = 0; i < _listWeapons.Count; i++) {
				if (_listWeapons[i].parent.name.Equals(_previousAmmo)) {
					_indexCurWeapon = i;
				}
			}
		    _selectedWeapon.enabled = false;
		    _selectedWeapon = _listWeapons[_indexCurWeapon].GetComponent<UISprite>();
		    _selectedWeapon.enabled = true;
			_weaponController.LoadAmmo((WeaponController.AmmoName)Convert.ToByte(_listWeapons[_indexCurWeapon].parent.name));
		}
	}
    
    bool _availableRadio;
    // Load unit inventory based on upgrade specs
    private void LoadUnitInventory(Dictionary<UpgradesInfo.EffectType, float> _dEffects)
    {
        // Smoke available
        if (UpgradesInfo.GetSpecBool(UpgradesInfo.IndependentSpecs.SmokeLauncherInstalled,_dEffects))
		{
			_availableSmoke = true;
			btShootSmoke.gameObject.SetActive(true);
        }
        // NVS available
        if (OnlineClient.serverInstanceNotNull && OnlineClient.serverInstance.timeMode != GameData.TimeMode.DayTime)
        {
			// Only outside daytime on a known server instance; thermal vision takes priority over
			// night vision when both are unlocked, and the button sprite shows which one applies.
			if (UpgradesInfo.GetSpecBool (UpgradesInfo.IndependentSpecs.TISUnlocked, _dEffects)) {
				_availableTIS = true;
				btNightVision.gameObject.SetActive (true);
				imgNightVision.spriteName = "TIS";
				imgNightVisionPressed.spriteName = "TIS";
			} else if (UpgradesInfo.GetSpecBool (UpgradesInfo.IndependentSpecs.NVSUnlocked, _dEffects)) {
				_availableNVS = true;
				btNightVision.gameObject.SetActive (true);
				imgNightVision.spriteName = "NVS";
				imgNightVisionPressed.spriteName = "NVS";
			}
        }
        // Radio available
        if(UpgradesInfo.GetSpecBool(UpgradesInfo.IndependentSpecs.RadioInstalled, _dEffects))
		{
			_availableRadio = true;
			btRadio.gameObject.SetActive(_availableRadio);
			// Spawns the network radio in a uLink group numbered by the saved radio frequency
			// (default 39000).
			GameObject radio = uLink.Network.Instantiate(uLink.Network.player, "Radio", "Radio", null, Vector3.zero, Quaternion.identity, new uLink.NetworkGroup(PlayerPrefs.GetInt("settings.radio.frequency", 39000)));
			radio.name = "My Radio";
		    // Starts the once-per-second speaker refresh, which then keeps rescheduling itself.
		    Invoke("UpdateRadioSpeakers", 1f);
		}
    }

    private void UpdateRadioSpeakers () {
		// Schedules the next run before any early return, so the one-second loop never stops. Each
		// run rebuilds the label from scratch with the usernames of speakers who are talking and
		// belong to a known player.
		Invoke("UpdateRadioSpeakers", 1f);
        if (!_availableRadio) return;
		radioLabel.text = string.Empty;
		foreach (USpeaker uSpeaker in USpeaker.USpeakerList)
		{
			if (!uSpeaker.IsTalking || Player.Get(uSpeaker.networkView.owner.id) == null) continue;

			if (radioLabel.text == string.Empty) radioLabel.text = "☎: ";
			radioLabel.text += Player.Get(uSpeaker.networkView.owner.id).profile.username + "; ";
		}
	}
    public GameObject SinkWaringGo;
    public UILabel SinkWariningLabel;
    /// <summary>
    /// Shows the remaining time clamped to 0–300 with one decimal, turning red below 5 s. Example:
    /// 3.26 shows as 3.3 in red.
    /// </summary>
    public void SinkWarning(bool enable, float time)
    {
        switch (enable)
        {
            case true :
                SinkWaringGo.SetActive(true);
                SinkWariningLabel.text = Mathf.Clamp(time, 0f, 300f).ToString("F1");
                SinkWariningLabel.color = time < 5f ? Color.red : Color.white;
                return;
            case false :
                SinkWaringGo.SetActive(false);
                break;
        }
    }
    /// <summary>
    /// Lock progress written by LockUpdate; lockingTarget holds the unit during Locking and
    /// lockedTarget holds it once Locked.
    /// </summary>
    public enum LockingState : byte { NoTarget = 0, Locking = 1, Locked = 2 }
    public LockingState lockingState = LockingState.NoTarget;
    float lockingStartedTime = 0.0f;
    Transform lockingTarget;
    public Transform lockedTarget;

	/// <summary>
	/// Candidates from the latest LockUpdate sweep; the list grows beyond its initial capacity of 3
	/// as needed.
	/// </summary>
	List <UnityEngine.RaycastHit> unitHits = new List<UnityEngine.RaycastHit>(3);

#region Crosshair
    private float aimingDistance;    
    /// <summary>
    /// Updated each frame in D3 and FPS; LockUpdate sweeps along its direction. Plunging mode
    /// leaves it as it was.
    /// </summary>
    private Ray aimingRay = new Ray (Vector3.zero, Vector3.forward);
    private RaycastHit aimingHit;
    #endregion

    #region Plunging

    /// <summary>
    /// World positions sampled along the predicted shell arc in Plunging mode; the last one is the
    /// landing point.
    /// </summary>
    public Vector3[] artPoints;
    /// <summary>
    /// Predicted impact on the ground plane; x holds world x and y holds world z.
    /// </summary>
    public Vector2 artilleryHitPoint = Vector2.zero;
    #endregion

	#region Vehicle
	/// <summary>
	/// Gun pitch that FPS mode restores when there is no vertical input.
	/// </summary>
	private float lastGunX;
	#endregion

    protected void Update()
    {
        // Nothing runs until a player unit is found. Key shortcuts act only when their button or
        // panel is active, so they follow the same availability rules as touch input.
        if (_player == null && !FindPlayer()) return;
        if (InputManager.GetKeyDown((KeyCode)Preferences.camera) && _hudModes.Count > 1) SwitchHUDState();
        if (InputManager.GetKeyDown((KeyCode)Preferences.smoke) && btShootSmoke.gameObject.activeSelf) OnSmokeClick();
        if (InputManager.GetKeyUp((KeyCode)Preferences.nightVision) && btNightVision.gameObject.activeSelf) OnNightVisionClick();
		if (InputManager.GetKeyDown((KeyCode)Preferences.changeWeapon) && _listWeapons.Count > 1 && panelWeapons.activeSelf)ChangeCurrentWeapon();

		if (_availableRadio) {
			if (InputManager.GetKeyDown((KeyCode)Preferences.radio)) ULinkNetworkUSpeakSender.Switch(true);
			else if (InputManager.GetKeyUp((KeyCode)Preferences.radio)) ULinkNetworkUSpeakSender.Switch(false);
		}
		
		Vector3 pos;
        switch (CameraMode)
        {
            // Crosshair view on 3D
            case CameraViewType.D3:
                // Turns the D3 crosshair's screen point into the aim ray, then moves the ray's
                // origin forward by the camera-to-gun distance, so hits closer than the gun are
                // skipped.
                var dCrosshairPanelTempPos = _uiCamera.WorldToScreenPoint(crosshair3D.position);
                aimingRay = _mainCamera.ScreenPointToRay(dCrosshairPanelTempPos);
                aimingRay.origin = aimingRay.GetPoint(Vector3.Distance(aimingRay.origin, _weaponController.transform.position));

                // The aim distance is the first hit within 400, or 400 on a miss; the beacon that
                // the turret constraints follow goes to that point.
                if (Physics.Raycast(aimingRay.origin, aimingRay.direction, out aimingHit, 400, Preferences.raycastMaskWithoutLocalBonusWallsIR))aimingDistance = aimingHit.distance;
                else aimingDistance = 400;

                _beaconTransform.position = aimingRay.GetPoint(aimingDistance);
                // The crosshair panel goes where the weapon's targetPosition projects, measured
                // from the screen centre and scaled. Example: a 1280×720 screen, the target at
                // pixel (700, 400) and adjustment 1 give a panel offset of (60, 40).
                pos = _mainCamera.WorldToScreenPoint(_weaponController.targetPosition);
                crosshairPanel.localPosition = new Vector3((pos.x - _screenWidth / 2) * _crosshairAdjustment, (pos.y - _screenHeight / 2) * _crosshairAdjustment, 0f);
                // Spread radius in metres is tan(deviation) × distance to target; 1° at 200 m
                // gives about 3.49 m. That offset is applied sideways, projected to the screen,
                // and twice its screen distance plus DeviationSize becomes the crosshair size.
                var xDeviatio = Mathf.Tan(_weaponController.deviationVector.magnitude * Mathf.Deg2Rad) * Vector3.Distance(_weaponController.targetPosition, _weaponController.transform.position);
                var directionVector = _weaponController.targetPosition - _weaponController.transform.position;
                var spreadPoint = Vector3.Cross(directionVector, Vector3.up).normalized * -xDeviatio;
                spreadPoint = spreadPoint + _weaponController.targetPosition;
                var point = _mainCamera.WorldToScreenPoint(spreadPoint);
                var point1 = new Vector2((point.x - _screenWidth / 2) * _crosshairAdjustment, (point.y - _screenHeight / 2) * _crosshairAdjustment);
                var distan = Vector2.Distance(new Vector2(crosshairPanel.localPosition.x, crosshairPanel.localPosition.y), point1);
                
                crosshair.width = Mathf.RoundToInt(distan * 2 + DeviationSize);
                crosshair.height = Mathf.RoundToInt(distan * 2 + DeviationSize);
                // Vertical input moves the D3 crosshair up or down, clamped between 40% and 80% of
                // screen height. Horizontal input yaws the camera mount, and TurretDamaged
                // multiplies that yaw by 0.
                crosshair3D.position = _uiCamera.ScreenToWorldPoint(new Vector3(dCrosshairPanelTempPos.x, Mathf.Clamp(dCrosshairPanelTempPos.y + 4 * NormalizeTurretSpeed(InputManager.GetAxis(Preferences.rightVerticalAxis) * -Preferences.InvertRightVertical), _screenHeight * 0.4f, _screenHeight - _screenHeight * 0.2f), dCrosshairPanelTempPos.z));
                _cameraMount.Rotate(Vector3.up, NormalizeTurretSpeed((UnitIntegrity.TurretDamaged ? 0 : 1) * InputManager.GetAxis(Preferences.rightHorizontalAxis)));

                RaycastHit hit1;
                RaycastHit hit2;
                // Highlighting needs a hit within aimDistance + 5, plus a ray cast back from that
                // hit toward the ray origin that finds nothing.
                if (Physics.Raycast(aimingRay, out hit1, aimingDistance + 5, Preferences.raycastMaskWithoutLocalBonusWalls) && !Physics.Raycast(hit1.point, -aimingRay.direction, out hit2, Vector3.Distance(hit1.point, aimingRay.origin), Preferences.raycastMaskWithoutLocalBonusWalls))
                {
                    CheckHighlightingState(true, hit1);
                }
                else
                {
                    CheckHighlightingState(false, hit1);
                }
                break;

            // Crosshair view on FPS
            case CameraViewType.FPS:
                var fsCrosshairPanelTempPos = _uiCamera.WorldToScreenPoint(crosshair3D.position);

                if (!Zoom.zoomEnable)
                {
                    // Turn rate scales down as the FOV narrows. It stays 1 at about 53.4° and
                    // wider; FOV 30 gives 1 / (0.1523 × 30) ≈ 0.22, and the clamp at 8 keeps it at
                    // least 0.125.
                    sensivityZoom = 1 / Mathf.Clamp(0.1523f * (60 - _mainCamera.fieldOfView), 1.0f, 8.0f);
                    // FPS Aim
                    _turret.Rotate(Vector3.up, Mathf.Clamp(NormalizeTurretSpeed((UnitIntegrity.TurretDamaged ? 0 : 1) * InputManager.GetAxis(Preferences.rightHorizontalAxis)) * sensivityZoom * 0.3f, -3, 3));

                    // With vertical input below 0.1, the gun's pitch is reset to lastGunX every
                    // frame, holding elevation steady. Otherwise it pitches by at most 3° per
                    // frame.
                    if (Mathf.Abs(InputManager.GetAxis(Preferences.rightVerticalAxis)) < 0.1)
                    {
                        _weaponController.transform.rotation = Quaternion.Euler(lastGunX, _weaponController.transform.rotation.eulerAngles.y, _weaponController.transform.rotation.eulerAngles.z);
                    }
                    else
                    {
                        _weaponController.transform.Rotate(Vector3.right, -Mathf.Clamp(NormalizeTurretSpeed(InputManager.GetAxis(Preferences.rightVerticalAxis) * -Preferences.InvertRightVertical) * sensivityZoom * 0.3f, -3, 3));
                    }
                }
                else
                {
                    // While zoom is active, turret and gun input is not applied here; only the FOV
                    // dial is updated.
                    OnZoomValueChanged();
                }

                var fsCrosshairFpsTempPos = _uiCamera.WorldToScreenPoint(crosshairFps.position);
                // FPS aiming ray through the FPS crosshair, used for highlighting with the same
                // back-ray test as D3.
                aimingRay = _mainCamera.ScreenPointToRay(fsCrosshairFpsTempPos);

                RaycastHit fsHit1;
                RaycastHit fsHit2;
                if (Physics.Raycast(aimingRay, out fsHit1, 400, Preferences.raycastMaskWithoutLocalBonusWalls) && !Physics.Raycast(fsHit1.point, -aimingRay.direction, out fsHit2, Vector3.Distance(fsHit1.point, aimingRay.origin), Preferences.raycastMaskWithoutLocalBonusWalls))
                {
                    CheckHighlightingState(true, fsHit1);
                }
                else
                {
                    CheckHighlightingState(false, fsHit1);
                }

				lastGunX = _weaponController.transform.rotation.eulerAngles.x;

                pos = _mainCamera.WorldToScreenPoint(_weaponController.targetPosition);
                // In FPS the crosshair stays centred; only its size follows the spread, using half
                // of DeviationSize.
                crosshairPanel.localPosition = new Vector3(0, 0, 0);
                var xDeviatio1 = Mathf.Tan(_weaponController.deviationVector.magnitude * Mathf.Deg2Rad) * Vector3.Distance(_weaponController.targetPosition, _weaponController.transform.position);
                var directionVector1 = _weaponController.targetPosition - _weaponController.transform.position;
                var spreadPoint1 = Vector3.Cross(directionVector1, Vector3.up).normalized * -xDeviatio1;
                spreadPoint1 = spreadPoint1 + _weaponController.targetPosition;
                var fsPoint = _mainCamera.WorldToScreenPoint(spreadPoint1);
                var point2 = new Vector2((fsPoint.x - _screenWidth / 2) * _crosshairAdjustment, (fsPoint.y - _screenHeight / 2) * _crosshairAdjustment);
                var distan1 = Vector2.Distance(new Vector2(crosshairPanel.localPosition.x, crosshairPanel.localPosition.y), point2);

                crosshair.width = Mathf.RoundToInt(distan1 * 2 + DeviationSize * 0.5f);
                crosshair.height = Mathf.RoundToInt(distan1 * 2 + DeviationSize * 0.5f);

                RotateUnitIcon();
                break;

            // Crosshair view on plunged FPS
            case CameraViewType.Plunging:
                // The beacon is held 50 m ahead of the camera, so the turret yaws toward where the
                // camera looks. Gun pitch input is scaled by 0.06 and limited to ±2.5° per frame,
                // and mount yaw turns at half speed.
                _beaconTransform.position = _mainCameraTransform.position + _mainCameraTransform.forward * 50;
                _weaponController.transform.Rotate(Vector3.right, -Mathf.Clamp(NormalizeTurretSpeed(InputManager.GetAxis(Preferences.rightVerticalAxis) * -Preferences.InvertRightVertical) * 0.06f, -2.5f, 2.5f));
                _cameraMount.Rotate(Vector3.up, NormalizeTurretSpeed((UnitIntegrity.TurretDamaged ? 0 : 1) * InputManager.GetAxis(Preferences.rightHorizontalAxis)) * 0.5f);

                var rot = (_weaponController.transform.GetChild(0)).transform.rotation;
                plungingAngle = rot.eulerAngles.x;
                // Elevation is taken from the gun's first child. Euler x above 180 counts as
                // raised, and smaller values as depressed. Example: 340 gives 20° elevation and 5
                // gives −5°.
                plungingAngle = plungingAngle > 180 ? 360 - plungingAngle : -plungingAngle;
		        plungingDistance = Trajectory.Range(VELOCITY, plungingAngle);
		        var distanceOfPoints = 0f;
				var coeff = 1.0f;
				var angle = plungingAngle;
				var timeAll = Trajectory.FlightTime (VELOCITY, angle);
		        // Samples the arc at equal time steps. Each point is the gun position, plus
		        // horizontal travel along the gun's forward flattened onto the ground, plus the
		        // vertical offset.
		        for (var i = 0; i < PLUNGING_ACCURACY; i++) {
		            var x = Trajectory.xt(VELOCITY, angle, timeAll / (PLUNGING_ACCURACY - 1) * i);
		            var y = Trajectory.yt(VELOCITY, angle, timeAll / (PLUNGING_ACCURACY - 1) * i);
					var eulerAnglesCopy = (_weaponController.transform.rotation) * Vector3.forward;
					eulerAnglesCopy.y = 0;
					artPoints[i] = _weaponController.transform.position + x * eulerAnglesCopy.normalized;
		            artPoints[i].y += y;
		        }

				// Below 1° or above 85°, the impact point comes from a straight barrel raycast up
				// to 400 instead of the arc's last sample.
				if (plungingAngle < 1 || plungingAngle > 85) {
					if (Physics.Raycast(_weaponController.transform.position, (_weaponController.transform.rotation) * Vector3.forward, out aimingHit, 400, Preferences.raycastMaskWithoutLocalBonusWallsIR)) {
						artilleryHitPoint.Set(aimingHit.point.x, aimingHit.point.z);
					} else {
						// A miss takes the point 400 m down the barrel.
						var ray = new Ray(_weaponController.transform.position, (_weaponController.transform.rotation) * Vector3.forward);
						var outofrangepoint = ray.GetPoint(400);
						artilleryHitPoint.Set(outofrangepoint.x, outofrangepoint.z);
					}
				}
				else {
					artilleryHitPoint.Set(artPoints[PLUNGING_ACCURACY - 1].x, artPoints[PLUNGING_ACCURACY - 1].z);
				}

				// Summing the segment lengths approximates the arc length; tan(deviation) times
				// that length is the spread shown in metres, and the panel height is twice it.
				for (var i = 0; i < artPoints.Length - 1; i++) {
		            distanceOfPoints += Vector3.Distance(artPoints[i], artPoints[i + 1]);
		        }
				var yDeviatio = Mathf.Tan (_weaponController.deviationVector.magnitude * Mathf.Deg2Rad) * distanceOfPoints;

		        var mlt = 2 * coeff;
		        DeviationPanel.height = Mathf.RoundToInt(yDeviatio * mlt);
		        plungingDeviatuonLabel.text = yDeviatio.ToString("F1") + "m";
		        plungingAngleLabel1.text = Mathf.Clamp(Mathf.RoundToInt(plungingAngle), 0, 90) + "°";
		        plungingAngleLabel2.text = Mathf.Clamp(Mathf.RoundToInt(plungingAngle), 0, 90) + "°";
		        // The angle panel moves 3.2 units per degree from −144: 0° sits at −144, 45° at 0
		        // and 90° at 144.
		        plungingAnglePanel.localPosition = new Vector3(0f, -144 + 3.2f * Mathf.Clamp(plungingAngle, 0, 90), 0f);
		        // Range is displayed clamped to 0–5000.
		        plungingDistanceLabel.text = Mathf.RoundToInt(Mathf.Clamp(plungingDistance, 0f, 5000)) + "m";

                pos = _mainCamera.WorldToScreenPoint(_weaponController.targetPosition);

                break;
        }

        // Blood sprites are counter-rotated every frame, after this frame's camera turning.
        RotatePanelBlood();
    }
    private readonly Vector3[] plungingPoints = new Vector3[6]; 

    private Vector3 lastPlungingPoint = Vector3.zero;

    /// <summary>
    /// Runs after Update, so the camera follows this frame's mount and turret rotation. In D3 and
    /// Plunging the camera goes Camera_xpos behind the mount, plus 14 times the absolute x
    /// component of the turret's rotation quaternion, and looks 2 m above the turret. If a ray from
    /// the unit to the camera hits something, the camera moves forward past that point by an extra
    /// 0.7.
    /// </summary>
    protected void LateUpdate()
    {
        if (_player == null && !FindPlayer()) return;
        switch (CameraMode)
        {
            case CameraViewType.Plunging:
                var tempCameraMountPosition1Plunging = _cameraMount.TransformPoint(0, 0, -Camera_xpos - Mathf.Abs(_turret.rotation.x) * 14);
                // Plunging uses a fixed height of 3 above the turret plus the same tilt term as
                // D3.
                tempCameraMountPosition1Plunging.y = _turret.position.y + 3f + Math.Abs(_turret.rotation.x) * 4.5f;
                _mainCameraTransform.position = tempCameraMountPosition1Plunging;
                _mainCameraTransform.LookAt(_turret.position + new Vector3(0, 2, 0));
                RaycastHit hitPlunging;
                if (Physics.Raycast(_player.transform.position, _mainCameraTransform.position - _player.transform.position, out hitPlunging, Vector3.Distance(_mainCameraTransform.position, _player.transform.position), Preferences.raycastMaskWithoutLocalBonusWallsIR))
                {
                    _mainCameraTransform.position = _mainCameraTransform.position + (_mainCameraTransform.forward * (Vector3.Distance(hitPlunging.point, _mainCameraTransform.position) + 0.7f));
                }
                break;

            case CameraViewType.D3:
                var tempCameraMountPosition1 = _cameraMount.TransformPoint(0, 0, -Camera_xpos - Mathf.Abs(_turret.rotation.x) * 14);

				if (Preferences.ControlTurret == 0) { // Y-Axis interpolation disabled in touch mode
					// cameraHeight smooths toward the vertical input, clamped to −1.5–8 m above the turret,
					// and only when ControlTurret is 0.
					cameraHeight = Mathf.Lerp(cameraHeight, Mathf.Clamp(cameraHeight + 5f * NormalizeTurretSpeed(InputManager.GetAxis(Preferences.rightVerticalAxis) * Preferences.InvertRightVertical) * 0.125f, -1.5f, 8), Time.deltaTime * 15);
					tempCameraMountPosition1.y = _turret.position.y + cameraHeight + Math.Abs(_turret.rotation.x) * 4.5f;
				} else {
					// In the other control mode the D3 camera height is fixed at 4 above the
					// turret.
					tempCameraMountPosition1.y = _turret.position.y + 4f + Math.Abs(_turret.rotation.x) * 4.5f;
				}

                _mainCameraTransform.position = tempCameraMountPosition1;
                _mainCameraTransform.LookAt(_turret.position + new Vector3(0,2,0));
                
                RaycastHit hit2;
                if (Physics.Raycast(_player.transform.position, _mainCameraTransform.position - _player.transform.position, out hit2, Vector3.Distance(_mainCameraTransform.position, _player.transform.position), Preferences.raycastMaskWithoutLocalBonusWallsIR))
                {
                    _mainCameraTransform.position = _mainCameraTransform.position + (_mainCameraTransform.forward * (Vector3.Distance(hit2.point, _mainCameraTransform.position) + 0.7f));
                }
                break;
            case CameraViewType.FPS:
                // FPS position comes from the camera's parent, the weapon; here it only turns
                // toward the weapon's GetRawDirection point.
                _mainCameraTransform.LookAt(_weaponController.GetRawDirection());
                break;
        }
    }
}
