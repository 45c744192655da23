/*
 * Builds small helicopter fights from the NPC prefab and advances the engine one step at a time to
 * check what the AI detects and fires, and what it does once marked dead, then tests the VK
 * sign-in round trip. Each test begins with Start.Scene0.
 */
using System.Collections.Generic;
using RAIN.Action;
using RAIN.Core;
using UnityEngine;
using Xunit;

// The AI actions of the NPC helicopter prefab, run by the RAIN stand-in, and the VK sign-in through the Android plugin stand-in.
public class AiVkTests
{
	/// <summary>
	/// Team is set before the first Step, so detection already sees it; in these tests teams 1 and
	/// 2 are foes and equal teams are friends.
	/// </summary>
	static GameObject Npc(byte team, Vector3 position) {
		GameObject npc = (GameObject)Object.Instantiate(Resources.Load("NPCs/Helicopter"), position, Quaternion.identity);
		npc.GetComponent<NPC>().team = team;
		return npc;
	}

	[Fact]
	public void NpcFiresItsWeaponsAtTheDetectedUnit() {
		Start.Scene0();
		GameObject npc = Npc(1, Vector3.zero);
		GameObject enemy = Npc(2, new Vector3(100f, 0f, 50f));
		WeaponController rockets = npc.GetComponent<NPC>().secondaryWeapon, cannon = npc.GetComponent<NPC>().tertiaryWeapon;
		List<Vector3> shots = new List<Vector3>();
		// Only the rotation is kept: rot times forward is the direction the rocket leaves in.
		rockets.FireEvent += (pos, rot, end, normal, hit, target, plunging, ammo, rnd) => shots.Add(rot * Vector3.forward);
		Engine.Step();
		Assert.Same(enemy, npc.GetComponent<AIRig>().AI.WorkingMemory.GetItem<GameObject>("detected"));
		Assert.Single(shots);
		Assert.True(Vector3.Angle(shots[0], enemy.transform.position - rockets.barrels[0].position) < 3f);
		// An unfired clip holds 8 (see the next test), so 7 means exactly one rocket was spent in
		// this step.
		Assert.Equal(7, (int)rockets.chargesInClip);
		Assert.Equal(29, (int)cannon.chargesInClip);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void FireActionsFailWithNoEnemyUnitInRange() {
		Start.Scene0();
		GameObject npc = Npc(1, Vector3.zero);
		// A friend close by and a foe 500 units away: neither becomes the target, so "detected"
		// stays null.
		Npc(1, new Vector3(10f, 0f, 0f));
		Npc(2, new Vector3(500f, 0f, 0f));
		Engine.Step();
		AI ai = npc.GetComponent<AIRig>().AI;
		Assert.Null(ai.WorkingMemory.GetItem<GameObject>("detected"));
		// Both actions run by hand, outside the behaviour tree; without a detected unit each fails
		// and fires nothing.
		foreach (RAINAction action in new RAINAction[] { new SecondaryFire(), new TetriaryFire() }) {
			action.Start(ai);
			Assert.Equal(RAINAction.ActionResult.FAILURE, action.Execute(ai));
		}
		Assert.Equal(8, (int)npc.GetComponent<NPC>().secondaryWeapon.chargesInClip);
	}

	[Fact]
	public void FallBringsTheHelicopterDown() {
		Start.Scene0();
		GameObject npc = Npc(1, new Vector3(0f, 50f, 0f));
		HelicopterController helicopter = npc.GetComponent<HelicopterController>();
		Engine.Step();
		// Once "dead" is set in working memory, the fall cuts engine power from 90000 to 0 and
		// sets roll 1, pitch -1, yaw 1.
		Assert.Equal(90000f, helicopter.EnginePower);
		npc.GetComponent<AIRig>().AI.WorkingMemory.SetItem("dead", true);
		Engine.Step();
		Assert.Equal(0f, helicopter.EnginePower);
		Assert.Equal(new Vector3(1f, -1f, 1f), new Vector3(helicopter.RollInput, helicopter.PitchInput, helicopter.YawInput));
	}

	[Fact]
	public void VkSignInIsRefusedUntilATestGrantsItThenGivesTokenAndUserId() {
		Start.Scene0();
		string denied = null, received = null;
		VKManager.OnAccessDenied += error => denied = error;
		VKManager.OnReceiveNewToken += id => received = id;
		VKManager.Initialize("1234567");
		VKManager.Authorize("friends");
		Assert.Equal("access denied", denied);
		Assert.Null(received);

		// After Grant the same call succeeds: the manager stores the token and user id, and
		// OnReceiveNewToken gets the user id, not the token.
		galletix.libs.VkontaktePlugin.Grant("token-1", "42");
		VKManager.Authorize("friends");
		Assert.Equal("token-1", VKManager.accessToken);
		Assert.Equal("42", VKManager.userId);
		Assert.Equal("42", received);
	}
}
