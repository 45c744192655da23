/*
 * Runs whole battles through the engine loop. A room is made from the garage and the local unit
 * spawns on a map. Tests then drive the unit with simulated axes and keys while reading the
 * chassis, turret, HUD and the room's server state. Battle is the common entry point, and the room
 * and account helpers come from RoomTests. A second account joined as peer 100 shows what the
 * server relays and makes proxies and team balancing visible. Most tests end by asserting that the
 * engine logged no errors.
 */
using System.Collections.Generic;
using System.Linq;
using Servers;
using uLink;
using UnityEngine;
using Xunit;

public class BattleTests
{
	// In a new room of that mode, with the unit on the map.
	public static UnitGameLogic_owner Battle(string mode = "deathmatch", bool balance = false) {
		Garage garage = RoomTests.Rooms();
		// The auto-balance toggle is set before the room is created, so the new room uses it.
		garage.GetComponent<OnlineGame>().chkAutoTeamBalance.value = balance;
		RoomTests.Create(garage, mode, "Arena");
		// Two seconds let the scene load and the unit spawn. FindObjectOfType then returns the
		// owner unit, or null if none appeared.
		Engine.Run(2);
		return Object.FindObjectOfType<UnitGameLogic_owner>();
	}

	[Fact]
	public void UnitAppearsWithItsHudAndTheServerKeepsItsState() {
		UnitGameLogic_owner unit = Battle();
		Assert.Equal(UnitGameLogic.UnitState.Alive, unit.state);
		Assert.Equal(unit.totalHealth, unit.health);
		Assert.True(unit.totalHealth > 0);
		Assert.Equal("100%", UnitHUD.Instance.healthLabel3d.text);
		// After two seconds of play, the round timer shows 19 minutes and some seconds.
		Assert.StartsWith("19:", Game.Instance.lblTimeLeft.text);
		Assert.Equal("Arena", SceneObjects.Instance.UIRoomName.text);
		// Single fails unless exactly one peer is in the room. That peer's position and state must
		// match the owner unit.
		GameServer.Peer peer = LobbyServer.Instance.rooms[0].players.Values.Single();
		Assert.Equal(unit.transform.position, peer.position);
		Assert.Equal(UnitGameLogic.UnitState.Alive, peer.state);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void DrivingAimingAndFiringReachTheChassisTheTurretAndTheServer() {
		UnitGameLogic_owner unit = Battle();
		List<string> got = new List<string>();
		GameServer server = LobbyServer.Instance.rooms[0];
		// The other account joins as peer 100, and got records what the server sends it. Its unit
		// shows here as a proxy.
		RoomTests.Join(server, RoomTests.Account("other"), 100, got);
		Engine.Run(1);
		Assert.NotNull(Object.FindObjectOfType<UnitGameLogic_proxy>());

		Input.SetAxis("Vertical", 1);
		Engine.Run(1);
		GroundChassisController chassis = (GroundChassisController)unit.ChassisController;
		// Forward input drives every left wheel with positive torque.
		Assert.True(chassis.leftPhysicalWheels.All(w => w.motorTorque > 0));
		Input.SetAxis("Vertical", 0);
		Input.SetAxis("Horizontal", 1);
		Engine.Run(1);
		// Turning input gives the two sides torques of opposite sign, so their product is
		// negative.
		Assert.True(chassis.leftPhysicalWheels[0].motorTorque * chassis.rightPhysicalWheels[0].motorTorque < 0);
		Input.SetAxis("Horizontal", 0);

		Input.SetAxis("Right Horizontal", 1);
		Engine.Run(1);
		Assert.NotEqual(0, unit.turret.localRotation.eulerAngles.y);
		Input.SetAxis("Right Horizontal", 0);

		// After four more seconds the fire key is pressed. Right after the shot the clip is empty
		// and the reload label is off 100%, and five seconds later one charge is back.
		Engine.Run(4);
		Input.Press((KeyCode)Preferences.primaryWeapon);
		Engine.Run(1);
		Assert.Contains("R:Shoot", got);
		Assert.Equal(0, (int)unit.PrimaryWeapon.chargesInClip);
		Assert.NotEqual("100%", UnitHUD.Instance.reloadingLabel3d.text);
		Engine.Run(5);
		Assert.Equal(1, (int)unit.PrimaryWeapon.chargesInClip);

		// Disconnecting peer 100 removes its proxy unit from the scene.
		server.Disconnect(new NetworkPlayer(100));
		Engine.Run(1);
		Assert.Null(Object.FindObjectOfType<UnitGameLogic_proxy>());
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void WheelsSteerForwardBrakeWithoutDriveAndRegainGripUpright() {
		Battle();
		// Builds a car template with one wheel on each side and sideways stiffness 1, then
		// instantiates a copy. The asserts read the copy's right wheel.
		GameObject car = PrefabTable.Create(null, "Car", typeof(Rigidbody), typeof(ChassisAnimator), typeof(WheelChassisController));
		WheelChassisController chassis = car.GetComponent<WheelChassisController>();
		chassis.master = true;
		chassis.leftPhysicalWheels = new[] { PrefabTable.Create(car, "Left", typeof(WheelCollider)).GetComponent<WheelCollider>() };
		chassis.rightPhysicalWheels = new[] { PrefabTable.Create(car, "Right", typeof(WheelCollider)).GetComponent<WheelCollider>() };
		chassis.leftPhysicalWheels[0].sidewaysFriction.stiffness = chassis.rightPhysicalWheels[0].sidewaysFriction.stiffness = 1f;
		car = (GameObject)Object.Instantiate(car);
		WheelCollider wheel = car.GetComponent<WheelChassisController>().rightPhysicalWheels[0];
		// Turning input alone gives the right wheel positive drive torque.
		Input.SetAxis("Horizontal", 1);
		Engine.Step();
		Assert.True(wheel.motorTorque > 0);
		Input.SetAxis("Horizontal", 0);
		// With no input the drive torque drops to zero and the brake holds.
		Engine.Step();
		Assert.Equal(0f, wheel.motorTorque);
		Assert.True(wheel.brakeTorque > 0);
		Input.SetAxis("Vertical", 1);
		// Rolled 40 degrees, the wheel's sideways stiffness drops to 0.1. It returns to 1 once the
		// car is upright.
		car.transform.rotation = Quaternion.Euler(0f, 0f, 40f);
		Engine.Step();
		Assert.Equal(0.1f, wheel.sidewaysFriction.stiffness);
		car.transform.rotation = Quaternion.identity;
		Engine.Step();
		Assert.Equal(1f, wheel.sidewaysFriction.stiffness);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void TeamChoiceFollowsAutoBalanceAndRespawnPutsTheUnitAtItsTeamsSpawner() {
		UnitGameLogic_owner unit = Battle("team deathmatch", true);
		GameServer server = LobbyServer.Instance.rooms[0];
		List<string> got = new List<string>();
		RoomTests.Join(server, RoomTests.Account("other"), 100, got);
		// Peer 100 takes team 1 first, and the server replies with SelectTeam.
		server.SelectTeam(server.players[100], 1);
		Assert.Contains("R:SelectTeam", got);
		// The local player also asks for team 1 but is placed on team 2.
		Game.Instance.OnTeamOneClick();
		Engine.Run(1);
		Assert.Equal(2, unit.player.online.currentTeam);
		// Leaving the menu spawns the unit. Only x and z are compared with the second team's
		// spawners.
		Game.Instance.OnMenuClick();
		Engine.Run(1);
		Assert.Equal(UnitGameLogic.UnitState.Alive, unit.state);
		Assert.Contains(server.map.secondTeamSpawners, s => s.position.x == unit.transform.position.x && s.position.z == unit.transform.position.z);

		// Peer 100's move to team 2 is refused, and it stays on team 1.
		server.SelectTeam(server.players[100], 2);
		Assert.Equal(1, server.players[100].team);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void BattleEndsWithoutPingFor10SecondsAndAfter300IdleSeconds() {
		Battle();
		// Twenty seconds of normal play keep the game open.
		Engine.Run(20);
		Assert.NotNull(Game.Instance);
		// Stopping the message queue for 11 seconds exceeds the 10-second ping limit. Within 3
		// seconds of resuming, the client is back in the garage.
		Network.isMessageQueueRunning = false;
		Engine.Run(11);
		Network.isMessageQueueRunning = true;
		Engine.Run(3);
		Assert.Equal("Garage", Application.loadedLevelName);

		// Rejoins the same room from the lobby list and then idles. The player is still in the
		// game 285 seconds after joining and back in the garage by 310, and the server has dropped
		// the player.
		Garage.Instance.OnLobbyClick();
		Engine.Run(1);
		Garage.Instance.GetComponent<ListOfRooms>().selectedServerInstance = OnlineClient.serverInstance;
		Garage.Instance.OnJoinRoomClick();
		Engine.Run(5);
		Assert.NotNull(Game.Instance);
		Engine.Run(280);
		Assert.NotNull(Game.Instance);
		Engine.Run(25);
		Assert.Equal("Garage", Application.loadedLevelName);
		Assert.Empty(LobbyServer.Instance.rooms[0].players);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void SmokeWeaponCameraNightVisionMapsScoreboardAndMenuFollowTheirKeys() {
		Garage garage = RoomTests.Rooms();
		// Installs smoke launcher, night vision sight and HE modifications on the account's
		// current unit before a night room is created.
		Tanktastic.Unit mine = LobbyServer.Instance.units[LobbyServer.Instance.Find("tanker").currentUnit];
		foreach (UpgradesInfo.UpgradeType type in new[] { UpgradesInfo.UpgradeType.SmokeLauncher, UpgradesInfo.UpgradeType.NightVisionSight, UpgradesInfo.UpgradeType.HE })
			mine.installedModifications.Add(new Tanktastic.Unit.Modification(type, 1));
		garage.GetComponent<OnlineGame>().lstTimeOfDay.value = "night";
		RoomTests.Create(garage, "deathmatch", "Night");
		Engine.Run(2);
		UnitGameLogic_owner unit = Object.FindObjectOfType<UnitGameLogic_owner>();
		List<string> got = new List<string>();
		RoomTests.Join(LobbyServer.Instance.rooms[0], RoomTests.Account("other"), 100, got);

		// The turret turns for 2 seconds, then 3 more seconds pass before the smoke key is
		// pressed.
		Input.SetAxis("Right Horizontal", 1);
		Engine.Run(2);
		Input.SetAxis("Right Horizontal", 0);
		Engine.Run(3);
		Input.Press((KeyCode)Preferences.smoke);
		Engine.Step();
		Assert.Contains("R:ShootSmoke", got);
		// The smoke lands ahead of the turret, turned away from the hull.
		Engine.Run(0.1f);
		// Single fails unless exactly one object is named Smoke. Its offset from the turret must
		// be more than 1 unit long and lie within 2 degrees of the turret's forward in the ground
		// plane.
		Vector3 smoke = Object.FindObjectsOfType<Transform>().Single(t => t.name == "Smoke").position - unit.turret.position;
		Assert.True(Vector3.Angle(new Vector3(smoke.x, 0, smoke.z), new Vector3(unit.turret.forward.x, 0, unit.turret.forward.z)) < 2);
		Assert.True(smoke.magnitude > 1);
		WeaponController.AmmoName ammo = unit.PrimaryWeapon.ammo;
		// The change-weapon key switches the loaded ammo, and the camera key switches the view to
		// FPS.
		Input.Press((KeyCode)Preferences.changeWeapon);
		Engine.Step();
		Assert.NotEqual(ammo, unit.PrimaryWeapon.ammo);
		Input.Press((KeyCode)Preferences.camera);
		Engine.Step();
		Assert.Equal(GameData.Vehicles.CameraViewType.FPS, UnitHUD.CameraMode);
		UnitHUD.Instance.OnNightVisionClick();
		Assert.True(NightVision.Instance.enabled);
		// A key-up set through InputManager counts for one frame only.
		InputManager.SetKeyUp((KeyCode)Preferences.nightVision, true);
		Engine.Step();
		bool vision = NightVision.Instance.enabled;
		Engine.Step();
		Assert.Equal(vision, NightVision.Instance.enabled);
		// The map key opens the full map, whose labels read eight column letters and then row
		// numbers from 8 down to 1. A second press closes it.
		Input.Press((KeyCode)Preferences.map);
		Engine.Run(0.2f);
		Assert.True(Game.Instance.fullMapPanel.activeSelf);
		Assert.Equal("A B C D E F G H 8 7 6 5 4 3 2 1", string.Join(" ", Game.Instance.fullMapPanel.GetComponentsInChildren<UILabel>().Select(l => l.text)));
		Input.Press((KeyCode)Preferences.map);
		Engine.Step();
		Assert.False(Game.Instance.fullMapPanel.activeSelf);
		// The statistics button opens the scoreboard without waiting a frame.
		GameMenu.Instance.OnPlayersStatisticsClick();
		Assert.True(Game.Instance.playersStatistics.gameObject.activeSelf);
		Assert.Empty(Engine.errors);
	}
}
