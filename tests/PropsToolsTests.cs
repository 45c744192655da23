// Map props and the garage's graphics settings in a battle, its service messages, gamepad menus, and the developer tools
// started in a scene.
using System;
using UnityEngine;
using Xunit;

public class PropsToolsTests
{
	// The garage's player enters a battle on a map, as the room the lobby listed sends it there.
	static void Enter(GameData.GameMap map = GameData.GameMap.Forest) {
		// serverInstance is set before the level loads so the battle scene can read the room's map
		// and mode; one second lets the scene start.
		OnlineClient.serverInstance = new ServerInstance { map = map, roomName = "Room", gameMode = GameData.GameMode.TDM };
		Application.LoadLevel(2 + (int)map);
		Engine.Run(1);
	}

	[Fact]
	public void MapPropsTakeTheGarageGraphicsSettings() {
		Garage garage = Start.Garage();
		garage.OnSettingsClick();
		Settings settings = garage.GetComponent<Settings>();
		// Only the unit and shadow settings are lowered; the others keep their defaults.
		settings.lstGraphicsQualityUnits.value = "low";
		settings.lstGraphicsQualityShadows.value = "low";
		settings.OnApplySettingsClick();
		Enter();
		// Splat0 keeps the advanced terrain material while Splat7 takes the basic one.
		Assert.Equal("Terrain Advanced", GameObject.Find("Terrain/Splat0").GetComponent<MeshRenderer>().sharedMaterial.name);
		Assert.Equal("Terrain Basic", GameObject.Find("Terrain/Splat7").GetComponent<MeshRenderer>().sharedMaterial.name);
		Assert.Equal("Unit Basic", GameObject.Find("Tank Wreck").GetComponent<MeshRenderer>().sharedMaterial.name);
		// Low shadows set the sky's shadow strength to 0.
		Assert.Equal(0f, UnityEngine.Object.FindObjectOfType<TOD_Sky>().Day.ShadowStrength);
		UnityEngine.Object.FindObjectOfType<DestructionManager>().FallTree(0, Vector3.forward);
		UnityEngine.Object.FindObjectOfType<DestructionManager>().DestructObject(0);
		// Three seconds let the tree fall, the barrels swap to their destroyed mesh and the
		// pumpjack animate.
		Engine.Run(3);
		Assert.NotEqual(Quaternion.identity, GameObject.Find("Trees/Tree0").transform.rotation);
		Assert.True(GameObject.Find("Destructibles/Barrels0/Destroyed").GetComponent<MeshRenderer>().enabled);
		Assert.True(GameObject.Find("Oil Field/Pumpjack").GetComponent<Animation>().isPlaying);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void LowGraphicsSettingsChooseTheBasicMaterials() {
		Start.Garage();
		// Writing the keys straight into PlayerPrefs before entering has the same effect as the
		// settings screen.
		PlayerPrefs.SetInt("settings.graphics.terrain", 0);
		PlayerPrefs.SetInt("settings.graphics.skys", 0);
		Enter();
		// With terrain at 0, no TerrainSettings component exists and every splat uses the basic
		// material.
		Assert.Null(UnityEngine.Object.FindObjectOfType<TerrainSettings>());
		foreach (MeshRenderer splat in GameObject.Find("Terrain").GetComponentsInChildren<MeshRenderer>())
			Assert.Equal("Terrain Basic", splat.sharedMaterial.name);
		Assert.Equal(TOD_Weather.CloudType.None, UnityEngine.Object.FindObjectOfType<TOD_Weather>().Clouds);
		// The wreck follows the unit setting (advanced by default), not the sky setting.
		Assert.Equal("Unit Advanced", GameObject.Find("Tank Wreck").GetComponent<MeshRenderer>().sharedMaterial.name);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void GamepadMovesThroughTheBattleMenuAndChooses() {
		BattleTests.Battle();
		// The menu key opens the battle's main menu in the next frame.
		Input.Press((KeyCode)Preferences.menu);
		Engine.Step();
		Assert.True(GameObject.Find("UI Root/Main Menu").activeInHierarchy);
		Input.SetAxis("Joy Vertical", -1f);
		Engine.Step();
		// The axis goes back to 0 after a single frame, so the selection moves one item, to Chat.
		Input.SetAxis("Joy Vertical", 0f);
		Engine.Run(0.5f);
		Assert.Equal("Button - Chat", UICamera.selectedObject.name);
		Input.Press((KeyCode)Preferences.select);
		Engine.Step();
		Assert.Equal(GameMenu.GameMenuItems.Chat, GameMenu.Instance.nowShowing);
	}

	// A unit without a secondary weapon, whose sheet a developer edits after the tool sent it.
	[Fact]
	public void RemoteTuningForNewSendsTheUnitAndAppliesTheSheet() {
		// Each tuning test installs the sheets before its tool starts.
		TuningSheet.Install();
		UnitData unit = BattleTests.Battle().unitData;
		unit.SecondaryWeapon = null;
		SceneTable.Create("Tuning").AddComponent<RemoteTuningForNew>();
		// In its first frame the tool writes the unit's values into the sheet: mass in p1, track
		// width in p18.
		Engine.Step();
		Assert.Equal(unit.GetComponent<Rigidbody>().mass, TuningSheet.New["p1"]);
		Assert.Equal(unit.trackWidth, TuningSheet.New["p18"]);
		TuningSheet.New["p19"] = 0.5f;
		TuningSheet.New["p24"] = 9f;
		TuningSheet.New["p22z"] = 0.4f;
		// Within 0.2 seconds the tool reads the edited sheet back: p19 sets the track offset and
		// p22z sets the suspension distance of right wheel 3, while track width keeps the value
		// the tool sent.
		Engine.Run(0.2f);
		Assert.Equal(TuningSheet.New["p18"], unit.trackWidth);
		Assert.Equal(0.5f, unit.trackOffSetX);
		Assert.Equal(0.4f, unit.GetComponent<GroundChassisController>().rightPhysicalWheels[3].suspensionDistance);
	}

	[Fact]
	public void RemoteTuningForOldSendsTheUnitThenPollsTheSheet() {
		TuningSheet.Install();
		UnitData unit = BattleTests.Battle().unitData;
		SceneTable.Create("Tuning").AddComponent<RemoteTuningForOld>();
		Engine.Step();
		// The old tool's columns differ: the track offset sits in p16 here.
		Assert.Equal(unit.GetComponent<Rigidbody>().mass, TuningSheet.Old["p1"]);
		Assert.Equal(unit.trackOffSetX, TuningSheet.Old["p16"]);
		TuningSheet.Old["p16"] = 0.5f;
		// The edit is picked up by polling within 0.2 seconds.
		Engine.Run(0.2f);
		Assert.Equal(0.5f, unit.trackOffSetX);
	}

	// Each column of each tool's sheet reaches the value that the tool reads from it.
	[Fact]
	public void EachTuningToolReadsTheSheetInItsOrder() {
		TuningSheet.Install();
		UnitData unit = BattleTests.Battle().unitData;
		unit.hasSecondaryWeapon = true;
		// A secondary weapon is added so the last column has something to set.
		unit.SecondaryWeapon = unit.PrimaryWeapon.gameObject.AddComponent<WeaponController>();
		GroundChassisController chassis = unit.GetComponent<GroundChassisController>();
		foreach (TuningSheet sheet in new[] { TuningSheet.New, TuningSheet.Old }) {
			GameObject tool = SceneTable.Create("Tuning");
			if (sheet == TuningSheet.New) tool.AddComponent<RemoteTuningForNew>(); else tool.AddComponent<RemoteTuningForOld>();
			Engine.Step();
			// After p1 the old sheet's columns are three lower than the new one's: new p16 to p19
			// are old p13 to p16.
			string[] columns = { "p1", sheet == TuningSheet.New ? "p16" : "p13", sheet == TuningSheet.New ? "p17" : "p14",
				sheet == TuningSheet.New ? "p18" : "p15", sheet == TuningSheet.New ? "p19" : "p16" };
			// Each column gets a distinct value, 100 plus its position, so two swapped columns
			// would show up in the assert.
			for (int i = 0; i < columns.Length; i++) sheet[columns[i]] = 100f + i;
			// The wheel and gear group starts at p20 in the new sheet and at p17 in the old one;
			// the recoil columns follow it.
			int group = sheet == TuningSheet.New ? 20 : 17;
			sheet["p" + group + "z"] = 20f;
			sheet["p" + (group + 1) + "y"] = 21f;
			sheet["p" + (group + 2) + "x"] = 22f;
			sheet[sheet == TuningSheet.New ? "p23" : "p20"] = 23f;
			sheet[sheet == TuningSheet.New ? "p24" : "p21"] = 24f;
			Engine.Run(0.2f);
			// The tool is destroyed before the next sheet so only one tool writes to the unit at a
			// time.
			UnityEngine.Object.Destroy(tool);
			Assert.Equal(new[] { 100f, 101f, 102f, 103f, 104f }, new[] { unit.GetComponent<Rigidbody>().mass, unit.GetComponent<ChassisAnimator>().wheelSize,
				chassis.leftPhysicalWheels[0].suspensionSpring.damper, unit.trackWidth, unit.trackOffSetX });
			Assert.Equal(new[] { 20f, 21f, 22f, 23f, 24f }, new[] { chassis.gearbox[3], chassis.rightPhysicalWheels[2].suspensionSpring.spring,
				chassis.leftPhysicalWheels[1].suspensionDistance, unit.PrimaryWeapon.recoilingForce, unit.SecondaryWeapon.recoilingForce });
		}
	}

	[Fact]
	public void UnitIntegrityPanelDamagesAndSetsFireOnTheLocalUnit() {
		BattleTests.Battle();
		SceneTable.Create("Debug").AddComponent<UnitIntegrity>();
		// Setting GUI.pressed presses the named button of the panel during the next frame.
		GUI.pressed = "Damage Engine";
		Engine.Step();
		Assert.True(UnitIntegrity.EngineDamaged);
		GUI.pressed = "Fire";
		Engine.Step();
		// The fire button, one frame later, shows the fire indicator while the engine module
		// indicator stays on.
		Assert.True(SceneObjects.Instance.objModulEngine.activeSelf);
		Assert.True(SceneObjects.Instance.objModulFire.activeSelf);
	}

	[Fact]
	public void ServiceMessageReplacesTheLastAndGoesAfterItsTime() {
		Start.Scene0();
		Enter();
		ServiceMessageClient messages = ServiceMessageClient.Instance;
		messages.MessageTakeoverTarget();
		// Each message replaces the last rather than adding to it, and ends with a newline.
		Assert.Equal("TakeoverTarget\n", messages.lblText.text);
		messages.MessageTargetLost();
		Assert.Equal("TargetLost\n", messages.lblText.text);
		Engine.Run(3);
		// Three seconds clear the label.
		Assert.Equal("", messages.lblText.text);
	}

	[Fact]
	public void MeshDeformatorFindsPosesAndMergesTheCube() {
		Start.Scene0();
		GameObject tool = SceneTable.Create("Deformator");
		MeshDeformator deformator = tool.AddComponent<MeshDeformator>();
		deformator.tank = SceneTable.Create("Tank").AddComponent<SkinnedMeshRenderer>();
		// The tank mesh has 3 vertices, one triangle and two bind poses; the cube below has 4
		// vertices and two triangles.
		deformator.tank.sharedMesh = new Mesh { vertices = new Vector3[3], triangles = new[] { 0, 1, 2 }, uv = new Vector2[3], uv1 = new Vector2[3], uv2 = new Vector2[3],
			boneWeights = new BoneWeight[3], bindposes = new[] { Matrix4x4.identity, Matrix4x4.identity } };
		deformator.cube = SceneTable.Create("Cube").AddComponent<MeshFilter>();
		deformator.cube.mesh = new Mesh { vertices = new Vector3[4], triangles = new[] { 0, 1, 2, 0, 2, 3 }, uv = new Vector2[4], uv1 = new Vector2[4], uv2 = new Vector2[4] };
		GUI.pressed = "Find Poses";
		Engine.Step();
		GUI.pressed = "Deform";
		Engine.Step();
		// The merge adds the cube's 4 vertices to the tank's 3.
		Assert.Equal(7, deformator.tank.sharedMesh.vertices.Length);
		// The cube's triangles are shifted by the tank's 3 vertices: 0,1,2 becomes 3,4,5 and 0,2,3
		// becomes 3,5,6.
		Assert.Equal(new[] { 0, 1, 2, 3, 4, 5, 3, 5, 6 }, deformator.tank.sharedMesh.triangles);
		// Merged vertices are weighted to bone 1.
		Assert.Equal(1, deformator.tank.sharedMesh.boneWeights[6].boneIndex0);
		// The cube's object is removed after the merge.
		Assert.Null(GameObject.Find("Cube"));
	}

	// The developer's Get Chunks command on 36 terrain tiles with their LOD1 and LOD2 meshes, then play.
	[Fact]
	public void SimpleTerrainGetChunksShowsEachTileAtItsLevel() {
		Start.Scene0();
		SimpleTerrain terrain = SceneTable.Create("Chunks", typeof(SimpleTerrain)).GetComponent<SimpleTerrain>();
		terrain.lod1Distance = 150f;
		terrain.lod2Distance = 300f;
		// Each of the three levels gets 36 tiles along x, 100 apart, so tile i sits 100i from the
		// camera at the origin.
		for (int lod = 0; lod < 3; lod++)
			for (int i = 0; i < 36; i++)
				SceneTable.Create("Chunks/LOD" + lod + "/Tile" + i, typeof(MeshRenderer)).transform.position = new Vector3(100f * i, 0f, 0f);
		// GetChunks is not public, so it is called through reflection.
		typeof(SimpleTerrain).GetMethod("GetChunks", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(terrain, null);
		TOD_Camera.cameraPos2D = Vector2.zero;
		Engine.Step();
		Assert.Empty(Engine.errors);
		// Chunk 0 at distance 0 is inside 150 and shows LOD0.
		Assert.Equal(new[] { true, false, false }, Array.ConvertAll(terrain.chunks[0].renderers, r => r.enabled));
		// Chunk 2 at 200 lies between 150 and 300 and shows LOD1.
		Assert.Equal(new[] { false, true, false }, Array.ConvertAll(terrain.chunks[2].renderers, r => r.enabled));
		// Chunk 5 at 500 lies past 300 and shows LOD2.
		Assert.Equal(new[] { false, false, true }, Array.ConvertAll(terrain.chunks[5].renderers, r => r.enabled));
	}

	[Fact]
	public void HelicopterControlDrivesTheControllerOnItsAxes() {
		Start.Scene0();
		GameObject helicopter = SceneTable.Create("Helicopter", typeof(Rigidbody), typeof(HelicopterController));
		helicopter.AddComponent<HelicopterControl>();
		Input.SetAxis("Vertical", 0.5f);
		Input.SetAxis("Horizontal", 0.25f);
		Input.SetAxis("Right Vertical", -0.75f);
		Input.SetAxis("Right Horizontal", -1f);
		Engine.Step();
		HelicopterController controller = helicopter.GetComponent<HelicopterController>();
		// Horizontal goes to roll as is and right horizontal to yaw as is, while vertical and
		// right vertical arrive negated as pitch and throttle.
		Assert.Equal(new[] { 0.25f, -0.5f, -1f, 0.75f }, new[] { controller.RollInput, controller.PitchInput, controller.YawInput, controller.ThrottleInput });
		helicopter.GetComponent<HelicopterControl>().enabled = false;
		Engine.Step();
		// After the component is disabled, pitch keeps its value for one frame and is 0 by the
		// next.
		Assert.Equal(-0.5f, controller.PitchInput);
		Engine.Step();
		Assert.Equal(0f, controller.PitchInput);
	}

	[Fact]
	public void RegionsTestSelectsTheClickedRegionAndSortsTheRegions() {
		Start.Scene0();
		Application.LoadLevel("Regions");
		Engine.Step();
		RegionsTest test = UnityEngine.Object.FindObjectOfType<RegionsTest>();
		// Each click presses the mouse at a screen position and waits a tenth of a second.
		foreach (Vector3 click in new[] { new Vector3(570f, 430f), new Vector3(710f, 290f) }) {
			Input.mousePosition = click;
			Input.Press(KeyCode.Mouse0);
			Engine.Run(0.1f);
		}
		Assert.Equal("Region#1", test.selectedRegion.name);
		Assert.Equal(Color.green, test.selectedRegion.material.color);
		// After both clicks, Region#1 is selected and green while Region#10 is red.
		Assert.Equal(Color.red, GameObject.Find("Regions/Region#10").GetComponent<MeshRenderer>().material.color);
		foreach (string command in new[] { "DoSomething", "Sort" })
			typeof(RegionsTest).GetMethod(command, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(test, null);
		// Names are sorted as numbers: string order would put 10 before 2.
		Assert.Equal(new[] { "1", "2", "9", "10" }, Array.ConvertAll(test.regions, r => r.name));
	}
}
