/*
 * Checks battle rules that need no room or network: the shell trajectory and its inverse formulas,
 * module damage timers, ricochet and normalized angles per ammo kind, and team comparison under
 * each game mode. The tests share static game state. Most of them begin with Start.Scene0, and the
 * team test restores every static it changes in a finally block.
 */
using uLink;
using UnityEngine;
using Xunit;
using static GameData;
using static WeaponController;

public class BattleRulesTests
{
	[Fact]
	public void PlungingShotLandsAtTheRangeTheHudShows() {
		Start.Scene0();
		Vector3 end = Vector3.zero, normal = Vector3.zero;
		Ammo.Hit hit = Ammo.Hit.Miss;
		// The callback copies the end point, surface normal and hit kind into locals, so the
		// asserts read what the latest CalculateTrajectory call reported.
		Ammo.OnFire fired = (e, n, h, t) => { end = e; normal = n; hit = h; };
		Vector3 muzzle = new Vector3(10, 5, 0);
		// A pitch of -30 about x tilts the muzzle 30 degrees up. With the plunging flag set, the
		// shot must come back down at the muzzle's height 5 and x 10, on ground with an upward
		// normal. It lands at the distance that Range gives for speed 80 and angle 30.
		Ammo.CalculateTrajectory(muzzle, Quaternion.Euler(-30, 0, 0), true, fired);
		Assert.Equal(5, end.y, 2);
		Assert.Equal(10, end.x, 2);
		Assert.Equal(Trajectory.Range(80, 30), end.z, 1);
		Assert.Equal(Vector3.up, normal);
		Assert.Equal(Ammo.Hit.Ground, hit);
		// A level shot without the flag flies straight and stops 400 units ahead with no hit.
		Ammo.CalculateTrajectory(muzzle, Quaternion.identity, false, fired);
		Assert.Equal(new Vector3(10, 5, 400), end);
		Assert.Equal(Ammo.Hit.None, hit);

		float range = Trajectory.Range(80, 30);
		// Two angles reach the same range at the same speed and add up to 90, so the low solution
		// returns 30 and the high one returns 60.
		Assert.Equal(30, Trajectory.LaunchAngle(range, 80), 2);
		Assert.Equal(60, Trajectory.HighLaunchAngle(range, 80), 2);
		Assert.Equal(80, Trajectory.LaunchVelocity(range, 30), 2);
		// The peak height is reached at half the flight time.
		Assert.Equal(Trajectory.peak(80, 30), Trajectory.yt(80, 30, Trajectory.FlightTime(80, 30) / 2), 2);
		// A range one unit past the 45-degree maximum is out of reach, so the low solution returns
		// -1 and the high one returns 91.
		Assert.Equal(-1, Trajectory.LaunchAngle(Trajectory.Range(80, 45) + 1, 80));
		Assert.Equal(91, Trajectory.HighLaunchAngle(Trajectory.Range(80, 45) + 1, 80));
	}

	[Fact]
	public void DamagedModuleHealsWhenItsLatestTimerRunsOut() {
		Start.Scene0();
		UnitIntegrity.Reset();
		// The engine gets 2 seconds and the left track 1. A zero time leaves the turret whole, and
		// Default sets none of the five module flags.
		UnitIntegrity.Damage(UnitIntegrity.ModuleType.Engine, 2);
		UnitIntegrity.Damage(UnitIntegrity.ModuleType.LeftTrack, 1);
		UnitIntegrity.Damage(UnitIntegrity.ModuleType.Turret, 0);
		UnitIntegrity.Damage(UnitIntegrity.ModuleType.Default, 5);
		Assert.True(UnitIntegrity.EngineDamaged);
		Assert.True(UnitIntegrity.LeftTrackDamaged);
		Assert.False(UnitIntegrity.RightTrackDamaged);
		Assert.False(UnitIntegrity.TurretDamaged);
		Assert.False(UnitIntegrity.WeaponDamaged);
		// After 1.05 seconds only the 1-second timer has run out.
		Engine.Run(1.05f);
		Assert.False(UnitIntegrity.LeftTrackDamaged);
		Assert.True(UnitIntegrity.EngineDamaged);
		// A new 0.5-second timer replaces the engine's remaining 0.95 seconds, so 0.55 more
		// seconds heal it.
		UnitIntegrity.Damage(UnitIntegrity.ModuleType.Engine, 0.5f);
		Engine.Run(0.55f);
		Assert.False(UnitIntegrity.EngineDamaged);
		UnitIntegrity.Damage(UnitIntegrity.ModuleType.Weapon, 10);
		Assert.True(UnitIntegrity.WeaponDamaged);
		// Reset clears damage at once, without waiting for a timer.
		UnitIntegrity.Reset();
		Assert.False(UnitIntegrity.WeaponDamaged);
	}

	[Fact]
	public void RicochetAngleDependsOnAmmoKind() {
		System.Func<AmmoName, float, float> ricochet = (ammo, angle) => UpgradesInfo.GetAmmoTypeByName(ammo).GetRicochetAngle(angle);
		System.Func<AmmoName, float, float> normalized = (ammo, angle) => UpgradesInfo.GetAmmoTypeByName(ammo).GetNormalizedAngle(angle);
		// ShellAP02 at 40 degrees gives 50 and ShellAPDS03 gives 55. The 0 and 95 inputs show that
		// results stay within 1 to 89, and the four explosive kinds give 89 at 40.
		Assert.Equal(50, ricochet(AmmoName.ShellAP02, 40), 3);
		Assert.Equal(55, ricochet(AmmoName.ShellAPDS03, 40), 3);
		Assert.Equal(89, ricochet(AmmoName.ShellAP01, 0), 3);
		Assert.Equal(1, ricochet(AmmoName.ShellAP01, 95), 3);
		foreach (AmmoName ammo in new[] { AmmoName.ShellHE04, AmmoName.ShellHEAT01, AmmoName.RocketHE01, AmmoName.GuidedMissileHEAT01 })
			Assert.Equal(89, ricochet(ammo, 40), 3);

		// Normalizing lowers 50 to 42.5 for ShellAP03 and to 45 for ShellAPDS01. It leaves HE and
		// HEAT at 50, caps RocketHE01's 95 at 89, and gives 1 for the guided missile and the
		// default type.
		Assert.Equal(42.5, normalized(AmmoName.ShellAP03, 50), 3);
		Assert.Equal(45, normalized(AmmoName.ShellAPDS01, 50), 3);
		Assert.Equal(50, normalized(AmmoName.ShellHE02, 50), 3);
		Assert.Equal(50, normalized(AmmoName.ShellHEAT02, 50), 3);
		Assert.Equal(89, normalized(AmmoName.RocketHE01, 95), 3);
		Assert.Equal(1, normalized(AmmoName.GuidedMissileHEAT01, 50), 3);
		Assert.Equal(1, new AmmoType(AmmoType.Default).GetNormalizedAngle(50), 3);
	}

	/// <summary>
	/// Adds a player with this network id and team to the static player list; Player.Remove takes
	/// it out again by id.
	/// </summary>
	static Player Join(int id, byte team, bool local = false) {
		Player player = new Player { local = local };
		player.online.networkPlayer = new NetworkPlayer(id);
		player.online.currentTeam = team;
		Player.Add(player);
		return player;
	}

	[Fact]
	public void TeamsAreComparedOutsideDeathmatchOnly() {
		Start.Scene0();
		Join(1, 1, true);
		Player mate = Join(2, 1), foe = Join(3, 2);
		// Players and server flags are statics seen by other tests, so the finally block resets
		// them even when an assert fails.
		try {
			Assert.True(Player.CompareTeams(mate));
			Assert.False(Player.CompareTeams(foe));
			// In team deathmatch the int overloads take network ids and the byte overloads take
			// team numbers. A single argument is compared with the local player's team 1.
			OnlineClient.serverInstance = new ServerInstance { gameMode = GameMode.TDM };
			Assert.True(Player.CompareTeams(mate));
			Assert.True(Player.CompareTeams(2, 1));
			Assert.False(Player.CompareTeams(3));
			Assert.True(Player.CompareTeams((byte)1));
			Assert.False(Player.CompareTeams((byte)1, (byte)2));
			// Deathmatch has no teammates, so even equal teams compare false.
			OnlineClient.serverInstance = new ServerInstance { gameMode = GameMode.DM };
			Assert.False(Player.CompareTeams(mate));
			Assert.False(Player.CompareTeams(2, 1));
			Assert.False(Player.CompareTeams((byte)1));
			Assert.False(Player.CompareTeams((byte)2, (byte)2));

			// On the server side, Server.gameModeIsDM decides the outcome instead of the client's
			// server instance.
			TanktasticAssembly.DefineServer();
			Server.gameModeIsDM = false;
			Assert.True(Player.CompareTeams(mate));
			Server.gameModeIsDM = true;
			Assert.False(Player.CompareTeams(mate, mate));
			Assert.False(Player.CompareTeams((byte)1, (byte)1));
		} finally {
			TanktasticAssembly.DefineClient();
			Server.gameModeIsDM = false;
			OnlineClient.serverInstance = null;
			for (int id = 1; id <= 3; id++)
				Player.Remove(id);
		}
	}
}
