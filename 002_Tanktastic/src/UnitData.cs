/*
 * Holds a unit's static description: references to its turret, gun, chassis and weapon
 * controllers, plus stats such as health, speeds, mass, and track and wheel geometry.
 * InitFromDatabase copies the shared stats from a UnitDatabase entry. InitPrimaryWeapon and
 * InitSecondaryWeapon push weapon settings into the WeaponController components referenced here,
 * so those references must be assigned before either call. Other components, such as
 * ChassisAnimator and UnitGameLogic, read these fields rather than the database.
 */
using System.Collections.Generic;
using static GameData.Vehicles;
using UnityEngine;

public class UnitData : MonoBehaviour
{
	public Species species;

	public ChassisType chassisType;

	public CameraViewType[] cameraModes;

	public Transform transform;

	public Transform turret;

	public Transform gun;

	public ChassisController ChassisController;

	public WeaponController PrimaryWeapon;

	public bool hasSecondaryWeapon;

	public WeaponController SecondaryWeapon;

	public Transform smokePoint1;

	public Transform smokePoint2;

	public Vector3 FPSCameraPositon = Vector3.zero;

	public float ChassisHealth;

	public float ChassisPoints;

	public float ChassisRotationSpeed;

	public float TurretRotationSpeed;

	public float TurretFiringRate;

	public float TurretDamage;

	public float mass;

	/// <summary>
	/// ChassisAnimator doubles this for the skidmark width, and subtracts trackOffSetX from it to
	/// place track contact points.
	/// </summary>
	public float trackWidth;

	public float trackOffSetX;

	public float frontEdge;

	public float backEdge;

	public List<Module> modules = new List<Module> { };

	public Vector3 CenterOfMass = new Vector3();

	public Bounds bonusClollisionBounds = new Bounds();

	public float firingRate = 1;

	public float secondaryDamage;

	public int nWheels = 4;

	public float wheelOffSet = 0.1f;

	public float wheelRadius = 0.5f;

	public float wheelPosY = 0.5f;

	public int primaryCalibre;

	public int secondaryCalibre;

	public void InitFromDatabase(UnitDatabase unitDatabase)
	{
		chassisType = unitDatabase.chassisType;
		ChassisHealth = unitDatabase.health;
		ChassisRotationSpeed = unitDatabase.chassisRotationSpeed;
		TurretRotationSpeed = unitDatabase.turretRotationSpeed;
		// TurretFiringRate takes the primary weapon's reloadingTime, not its firingRate.
		TurretFiringRate = unitDatabase.primaryWeapon.reloadingTime;
		TurretDamage = unitDatabase.primaryWeapon.damage;
		cameraModes = unitDatabase.cameraModes;
		FPSCameraPositon = unitDatabase.fpsCameraPostion;
		trackWidth = unitDatabase.trackWidth;
		trackOffSetX = unitDatabase.trackOffSetX;
		frontEdge = unitDatabase.frontEdge;
		backEdge = unitDatabase.backEdge;
		nWheels = unitDatabase.nWheels;
		wheelOffSet = unitDatabase.wheelOffSet;
		wheelRadius = unitDatabase.wheelRadius;
		wheelPosY = unitDatabase.wheelPosY;
		mass = unitDatabase.mass;
		modules = unitDatabase.modules;
		primaryCalibre = unitDatabase.primaryWeapon.calibre;
		// Calibres are copied for both weapons, while hasSecondaryWeapon keeps its value until
		// InitSecondaryWeapon runs.
		secondaryCalibre = unitDatabase.secondaryWeapon.calibre;
	}

	public void InitPrimaryWeapon(UnitDatabase unitDatabase)
	{
		PrimaryWeapon.automatic = unitDatabase.primaryWeapon.automatic;
		PrimaryWeapon.recoilingForce = unitDatabase.primaryWeapon.recoilForceFactor;
		PrimaryWeapon.calibre = unitDatabase.primaryWeapon.calibre;
		PrimaryWeapon.clipSize = unitDatabase.primaryWeapon.clipSize;
		// Each weapon init leaves the clip empty at 0 charges, whatever clipSize is.
		PrimaryWeapon.chargesInClip = 0;
		PrimaryWeapon.firingRate = unitDatabase.primaryWeapon.firingRate;
		PrimaryWeapon.reloadingTime = unitDatabase.primaryWeapon.reloadingTime;
		PrimaryWeapon.barrelLength = unitDatabase.primaryWeapon.barrelLength;
	}

	public void InitSecondaryWeapon(UnitDatabase unitDatabase)
	{
		// Only this method sets hasSecondaryWeapon, so calling it marks the unit as armed with a
		// second weapon.
		hasSecondaryWeapon = true;
		secondaryDamage = unitDatabase.secondaryWeapon.damage;
		SecondaryWeapon.automatic = unitDatabase.secondaryWeapon.automatic;
		SecondaryWeapon.recoilingForce = unitDatabase.secondaryWeapon.recoilForceFactor;
		SecondaryWeapon.calibre = unitDatabase.secondaryWeapon.calibre;
		SecondaryWeapon.clipSize = unitDatabase.secondaryWeapon.clipSize;
		SecondaryWeapon.chargesInClip = 0;
		SecondaryWeapon.firingRate = unitDatabase.secondaryWeapon.firingRate;
		SecondaryWeapon.reloadingTime = unitDatabase.secondaryWeapon.reloadingTime;
		SecondaryWeapon.barrelLength = unitDatabase.secondaryWeapon.barrelLength;
	}
}
