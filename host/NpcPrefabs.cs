// The NPC prefabs of the prefab table: the AI helicopter that a server instantiates (its guns' ammo is the units' Ammo/ folder, host/Prefabs.cs).
using RAIN.Core;
using RAIN.Minds;
using RAIN.Perception.Sensors;
using UnityEngine;

public static partial class Scenes
{
	static void NpcPrefabs() {
		VisualSensor.TeamOf = TeamOf;
		PrefabTable.Register("NPCs/", name => name == "Helicopter" ? Helicopter() : null);
	}

	// An NPC's team is its NPC.team; a player's unit is on its player's team.
	static int TeamOf(GameObject unit) {
		NPC npc = unit.GetComponent<NPC>();
		if (npc != null) return npc.team;
		UnitGameLogic logic = unit.GetComponent<UnitGameLogic>();
		return logic != null && logic.player != null ? logic.player.online.currentTeam : -1;
	}

	// NPCs/Helicopter: its behaviour tree fires the rockets and the cannon at what it detects until its working
	// memory says "dead"; then it falls.
	static GameObject Helicopter() {
		GameObject root = PrefabTable.Create(null, "Helicopter", typeof(NPC), typeof(AIRig), typeof(HelicopterController), typeof(Rigidbody), typeof(uLink.NetworkView));
		root.tag = "Unit";
		NPC npc = root.GetComponent<NPC>();
		npc.secondaryWeapon = Weapon(root, "Rockets", WeaponController.AmmoName.RocketHE01, 8);
		npc.tertiaryWeapon = Weapon(root, "Cannon", WeaponController.AmmoName.ShellAP01, 30);
		AI ai = root.GetComponent<AIRig>().AI;
		ai.Senses.Range = 400f;
		ai.Mind.Nodes.Add(new Mind.Node { Action = "Fall", Constraint = "dead" });
		ai.Mind.Nodes.Add(new Mind.Node { Action = "SecondaryFire", Constraint = "!dead", Wait = 2f });
		ai.Mind.Nodes.Add(new Mind.Node { Action = "TetriaryFire", Constraint = "!dead", Wait = 0.5f });
		return root;
	}

	static WeaponController Weapon(GameObject root, string name, WeaponController.AmmoName ammo, int clipSize) {
		WeaponController weapon = PrefabTable.Create(root, name, typeof(WeaponController)).GetComponent<WeaponController>();
		weapon.barrels = new[] { PrefabTable.Create(root, name + "/Barrel").transform };
		weapon.ammo = ammo;
		weapon.clipSize = clipSize;
		return weapon;
	}
}
