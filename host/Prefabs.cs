// The prefab table of units: Units/Proxy/<species>@Proxy and Units/Owner/<species>@Owner, composed from the
// unit's UnitDatabase data with the components and parts that the unit code reads, as the prefab assets held them.
using System;
using UnityEngine;
using static GameData.Vehicles;

public static class Prefabs
{
	public static void Register() {
		PrefabTable.Register("Units/Proxy/", rest => Unit(rest, "@Proxy", false));
		PrefabTable.Register("Units/Owner/", rest => Unit(rest, "@Owner", true));
		PrefabTable.Register("Ammo/", Ammo);
	}

	// The pooled projectile of each WeaponController.AmmoName: a shell, a rocket, or a guided missile with its beacon.
	static GameObject Ammo(string name) {
		// Returns null for a name that is not an AmmoName member, and for AmmoName.Default, so
		// nothing is built for either.
		if (!Enum.TryParse(name, out WeaponController.AmmoName ammo) || ammo == WeaponController.AmmoName.Default) return null;
		// The projectile type comes from the name's prefix, not the enum value: a name starting
		// "Rocket" gets a Rocket, one starting "Guided" gets a GuidedMissile, and any other, such
		// as ShellAP01, gets a Shell.
		if (name.StartsWith("Rocket")) return PrefabTable.Create(null, name, typeof(Rocket));
		if (!name.StartsWith("Guided")) return PrefabTable.Create(null, name, typeof(Shell));
		GameObject missile = PrefabTable.Create(null, name, typeof(GuidedMissile), typeof(SmoothLookAtConstraint));
		PrefabTable.Create(missile, "beacon");
		return missile;
	}

	// The owner variant drives (master chassis and weapons); the proxy shows another player's unit.
	static GameObject Unit(string name, string suffix, bool owner) {
		// The name must end in this variant's suffix, and the text before it must parse as a
		// Species. For a 9-character name ending in "@Proxy" (6 characters), the first 3
		// characters are parsed. An owner name given to the proxy prefix, or the reverse, returns
		// null.
		if (!name.EndsWith(suffix) || !Enum.TryParse(name.Substring(0, name.Length - suffix.Length), out Species species)) return null;
		UnitDatabase data = ListUnitDatabase.GetUnitDatabase(species);
		// A species with no database entry builds nothing.
		if (data == null) return null;
		// Wheels and Propeller chassis types each get their own controller, and any other chassis
		// type gets the track controller.
		Type chassis = data.chassisType == ChassisType.Wheels ? typeof(WheelChassisController)
			: data.chassisType == ChassisType.Propeller ? typeof(HelicopterChassisController) : typeof(TrackChassisController);
		GameObject root = PrefabTable.Create(null, species + suffix, typeof(Rigidbody), typeof(uLink.NetworkView), typeof(UnitData),
			typeof(LODGroup), typeof(SkinnedMeshRenderer), chassis, typeof(ChassisAnimator), owner ? typeof(UnitGameLogic_owner) : typeof(UnitGameLogic_proxy));
		// Only the owner variant is tagged "Player"; the proxy and the NPC helicopter are tagged
		// "Unit".
		root.tag = owner ? "Player" : "Unit";
		root.GetComponent<Rigidbody>().mass = data.mass;
		GameObject turret = PrefabTable.Create(root, "Turret", typeof(MeshCollider), typeof(SmoothLookAtConstraint));
		GameObject gun = PrefabTable.Create(root, "Turret/Gun", typeof(SmoothLookAtConstraint));
		for (int i = 1; i <= 3; i++) PrefabTable.Create(root, "LOD" + i, typeof(MeshRenderer));

		UnitData unit = root.GetComponent<UnitData>();
		unit.species = species;
		unit.InitFromDatabase(data);
		unit.transform = root.transform;
		unit.turret = turret.transform;
		unit.gun = gun.transform;
		unit.smokePoint1 = PrefabTable.Create(root, "Turret/Smoke 1").transform;
		unit.smokePoint2 = PrefabTable.Create(root, "Turret/Smoke 2").transform;
		unit.ChassisController = (ChassisController)root.GetComponent(chassis);
		unit.ChassisController.master = owner;
		// Only a GroundChassisController gets a top speed and wheel colliders. It gets nWheels
		// colliders per side, and 0 gives empty arrays.
		if (unit.ChassisController is GroundChassisController ground) {
			ground.maxSpeed = data.maxSpeed;
			ground.leftPhysicalWheels = Wheels(root, "Left", data.nWheels);
			ground.rightPhysicalWheels = Wheels(root, "Right", data.nWheels);
		}
		PrefabTable.Create(root, "Camera Mount Point");
		// The primary weapon hangs under the gun. Its align field is handed to
		// PrefabTable.KeepNull, while the secondary weapon's align points back at the primary.
		unit.PrimaryWeapon = Weapon(gun, "Primary", owner);
		PrefabTable.KeepNull(unit.PrimaryWeapon, "align");
		unit.InitPrimaryWeapon(data);
		// The secondary weapon sits on the turret, not the gun. Its align is set before
		// InitSecondaryWeapon runs; a unit without one has its SecondaryWeapon field handed to
		// KeepNull instead.
		if (data.hasSecondaryWeapon) {
			unit.SecondaryWeapon = Weapon(turret, "Secondary", owner);
			unit.SecondaryWeapon.align = unit.PrimaryWeapon;
			unit.InitSecondaryWeapon(data);
		} else PrefabTable.KeepNull(unit, "SecondaryWeapon");
		return root;
	}

	/// <summary>
	/// Wheel children are named "Wheels/Left 0" up to "Wheels/Left count-1", and likewise for
	/// Right.
	/// </summary>
	static WheelCollider[] Wheels(GameObject root, string side, int count) {
		WheelCollider[] wheels = new WheelCollider[count];
		for (int i = 0; i < count; i++) wheels[i] = PrefabTable.Create(root, "Wheels/" + side + " " + i, typeof(WheelCollider)).GetComponent<WheelCollider>();
		return wheels;
	}

	/// <summary>
	/// Each weapon gets one "Barrel" child, and master matches the owner flag of its unit.
	/// </summary>
	static WeaponController Weapon(GameObject parent, string name, bool owner) {
		GameObject weapon = PrefabTable.Create(parent, name, typeof(WeaponController));
		WeaponController controller = weapon.GetComponent<WeaponController>();
		controller.master = owner;
		controller.barrels = new[] { PrefabTable.Create(weapon, "Barrel").transform };
		return controller;
	}
}
