// Vehicle catalogue entry: the asset Resources/UnitDatabase/<species> with a unit's prices and parameters.
using System;
using System.Collections.Generic;
using UnityEngine;
using static GameData.Vehicles;

public class UnitDatabase : ScriptableObject {
	[Serializable]
	public class Weapon {
		public float damage;
		// Seconds between shots, and to reload a clip.
		public float firingRate;
		public float reloadingTime;
		public float recoilForceFactor;
		public float barrelLength;
		public int calibre;
		public int clipSize = 1;
		public bool automatic;
	}

	public RegionType speciesRegion;
	// Price of the unit in each currency, and the rank needed to buy it so.
	public int silverPrice;
	public int goldPrice;
	public int silverRank;
	public int goldRank;
	// Base price of a camouflage, scaled by Preferences.camouflagesMult.
	public int silverCamoPrice;
	public int goldCamoPrice;

	public ChassisType chassisType;
	public CameraViewType[] cameraModes = { CameraViewType.D3, CameraViewType.FPS };
	public Vector3 fpsCameraPostion;

	public float health;
	public float aveDefence;
	public float maxSpeed;
	public float turretRotationSpeed;
	public float chassisRotationSpeed;
	public float mass;

	public float trackWidth;
	public float trackOffSetX;
	public float frontEdge;
	public float backEdge;
	public int nWheels = 4;
	public float wheelOffSet = 0.1f;
	public float wheelRadius = 0.5f;
	public float wheelPosY = 0.5f;

	public List<Module> modules = new List<Module>();

	public Weapon primaryWeapon = new Weapon();
	public bool hasSecondaryWeapon;
	// Never null, even for a unit without one.
	public Weapon secondaryWeapon = new Weapon();

	// Inputs of the combat-efficiency rating (UpgradesInfo.GetCEIg); height must be above 1.
	public float aveDamageRemaining = 1f;
	public List<float> defenceUpgradeDamRemFactors = new List<float>();
	public List<float> reactiveArmorUpgradeDamRemFactors = new List<float>();
	public float baseCEIMult = 1f;
	public float height = 2f;
	public float profileProjection;
	public float frontProjection;
}

// A damageable part of a unit.
[Serializable]
public class Module {
	public UnitIntegrity.ModuleType type;
	public UnitIntegrity.Dependency dependency;
}
