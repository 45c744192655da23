/*
 * Drives the game server's battle rules end to end. Each test builds a Battle: a room hosted by
 * this client plus a second player joined straight through the server. The host acts through
 * UnitGameLogic_owner.SendRPC, the second player through Battle.Send, which calls GameServer.OnRPC
 * directly. The engine is then run so the server's answers reach the client. What reaches the
 * second player is captured in Battle.got and checked as ordered RPC ids and payloads; the host
 * side is checked through Game.Instance, Player, the server's peers and UI labels. Draws makes
 * chance-based effects certain, and every test ends with no engine errors.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Servers;
using Tanktastic;
using uLink;
using UnityEngine;
using Xunit;
using RPCs = UnitGameLogic.RPCs;

public class BattleEventTests
{
	// A room of the given mode, created and joined from the garage as the host does, and a second player (id 100) who
	// joins it through the game server's endpoint; what the server sends that player is kept in got (RPC id, its data), about any unit.
	// In team modes the host's player takes team 1 and the other team 2; both are spawned.
	class Battle
	{
		public GameServer server;
		public GameServer.Peer me, other;
		public UnitGameLogic_owner unit;
		public readonly List<(RPCs id, BitStream data)> got = new List<(RPCs, BitStream)>();

		public Battle(string mode) {
			Garage garage = RoomTests.Rooms();
			RoomTests.Create(garage, mode, "Arena");
			server = LobbyServer.Instance.rooms.Last();
			unit = Object.FindObjectOfType<UnitGameLogic_owner>();
			// Taken before the second player joins, when the host is the only peer, so First is
			// the host.
			me = server.players.Values.First();
			Profile profile = RoomTests.Account("enemy");
			Assert.Equal(NetworkConnectionError.NoError, RoomTests.Join(server, profile, 100, new List<string>()));
			other = server.players[100];
			// Only "R" messages (unit RPCs) are kept. The first byte is read off as the RPC id, so
			// the stored stream starts at the RPC's arguments. Reading a payload consumes it, so a
			// second read of the same entry gets the next value.
			other.receive = (kind, view, data) => { if (kind == "R") got.Add(((RPCs)data.ReadByte(), data)); };
			// Teams are chosen before Respawn so each unit spawns for its team; deathmatch has no
			// teams.
			if (mode != "deathmatch") {
				unit.SelectTeam(1);
				server.SelectTeam(other, 2);
			}
			unit.Respawn();
			server.Respawn(other);
			// One second lets the spawn traffic arrive; clearing got afterwards leaves each test
			// only its own messages.
			Engine.Run(1);
			got.Clear();
		}

		// The second player sends a unit RPC, as its client's UnitGameLogic_owner.SendRPC would.
		public void Send(RPCs id, RPCMode mode, params object[] args) {
			BitStream stream = new BitStream();
			// Same layout as the client's unit RPC: the id byte, then each argument with
			// BitStream.Write, under the RPC name "R".
			stream.WriteByte((byte)id);
			foreach (object value in args)
				stream.Write(value);
			server.OnRPC(other.player, other.view, "R", mode, stream);
		}

		// An Impact on a unit: hull, triangle at the front, head-on unless an angle is given.
		public static object[] Hit(int target, WeaponController.AmmoName ammo, byte angle = 0) {
			// The argument order must match what the server reads for Impact; the hit point
			// appears twice, and angle 0 is head-on.
			return new object[] { target, false, new Vector3(0, 1, 3), 50f, angle, (byte)ammo, 3f, new Vector3(0, 1, 3) };
		}

		// The second player's unit is at a place, as its client's state says.
		public void MoveOther(Vector3 position) {
			BitStream state = new BitStream();
			// The layout the server reads as the unit's state: position, two Int32 fields sent as
			// 0, then the state byte. Resending the peer's own state means only the position
			// changes. The 0.1 s run lets the server act on it.
			state.WriteVector3(position);
			state.WriteInt32(0);
			state.WriteInt32(0);
			state.WriteByte((byte)other.state);
			server.OnSerialize(other.player, other.view, state);
			Engine.Run(0.1f);
		}

		public List<RPCs> Ids() {
			return got.Select(g => g.id).ToList();
		}
	}

	// Draws that always fall under any chance above 0, or never, as the test needs.
	class Draws : System.Random
	{
		readonly double value;
		public Draws(double value) { this.value = value; }
		public override double NextDouble() { return value; }
		/// <summary>
		/// Any pick by Next falls on the first choice.
		/// </summary>
		public override int Next(int max) { return 0; }
	}

	// The fire effect of a unit (a pooled particle object) is shown.
	static bool Burning() {
		// The flame object is pooled, so it counts only while active, not merely while it exists.
		return Object.FindObjectsOfType<Transform>().Any(t => t.name == "Fire01" && t.gameObject.activeInHierarchy);
	}

	[Fact]
	public void AHitIsDamageOnTheTargetWithModulesFireAndRamming() {
		Battle b = new Battle("deathmatch");
		// With Draws(1) no chance effect happens, so the other unit's only answers are the Impact
		// and the new health.
		b.server.random = new Draws(1);
		b.unit.SendRPC(RPCs.Impact, RPCMode.Server, Battle.Hit(100, WeaponController.AmmoName.ShellAP01));
		Assert.Equal(new[] { RPCs.Impact, RPCs.SetHealth }, b.Ids());
		// The first float of the Impact payload is the damage; for example, a damage of 120 on a
		// total of 1000 must leave the other at 880.
		float damage = b.got[0].data.ReadSingle();
		Assert.True(damage > 0);
		Assert.Equal(b.other.totalHealth - damage, b.other.health);
		Assert.Equal(b.other.health, b.got[1].data.ReadSingle());

		// With Draws(0) every chance succeeds, so the HE hit on the host also damages its engine
		// and sets it on fire.
		b.server.random = new Draws(0);
		b.Send(RPCs.Impact, RPCMode.Server, Battle.Hit(b.me.player.id, WeaponController.AmmoName.ShellHE01));
		Engine.Run(1);
		Assert.Equal(b.me.health, b.unit.health);
		Assert.True(b.unit.health < b.unit.totalHealth);
		Assert.True(UnitIntegrity.EngineDamaged);
		Assert.True(SceneObjects.Instance.objModulFire.activeSelf);
		Assert.True(Burning());
		// The flame goes out after its seconds, and the next fire lights a new one.
		Engine.Run(GameServer.fireSeconds + 1);
		Assert.False(Burning());
		b.Send(RPCs.Impact, RPCMode.Server, Battle.Hit(b.me.player.id, WeaponController.AmmoName.ShellHE01));
		Engine.Run(1);
		Assert.True(Burning());

		float before = b.me.health;
		b.got.Clear();
		// Ramming player 100 costs the rammer health as well, and the rammed side gets an Impact.
		b.unit.SendRPC(RPCs.Ram, RPCMode.Server, 40f, 100);
		Assert.True(b.me.health < before);
		Assert.Contains(RPCs.Impact, b.Ids());

		// An NPC that the server holds loses health by the hits on it, and is gone at 0.
		Network.RemoteInstantiate("NPCs/Helicopter", new NetworkViewID(900), NetworkPlayer.server, new Vector3(0, 30, 0), Quaternion.identity, new BitStream());
		b.server.npcs[900] = 500;
		Engine.Run(0.1f);
		NPC npc = uLink.NetworkView.Find(new NetworkViewID(900)).GetComponent<NPC>();
		// Stops as soon as the server drops the NPC, with 10 hits as the upper bound. The
		// following 0.1 s run delivers its destruction, after which the destroyed object compares
		// equal to null.
		for (int i = 0; i < 10 && b.server.npcs.ContainsKey(900); i++)
			npc.uLinkNetworkView().RPC("NPC_HitByPlayer", RPCMode.Server, b.me.player.id, WeaponController.AmmoName.ShellAP01);
		Assert.True(b.server.TallyOf(b.me).experience > 0);
		Engine.Run(0.1f);
		Assert.True(npc == null);
		Assert.Empty(Engine.errors);
	}

	// The target's own upgrades give it the protections: an effect of its species, for the test's span.
	static void WithEffect(GameData.Vehicles.Species species, UpgradesInfo.EffectType type, System.Action run) {
		// Instance is a non-public static property, read by reflection. The effect is removed in
		// finally so later tests see the unchanged upgrades even when run throws.
		UpgradesInfo info = (UpgradesInfo)typeof(UpgradesInfo).GetProperty("Instance", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		UpgradesInfo.Effect effect = new UpgradesInfo.Effect { type = type, value = 100 };
		List<UpgradesInfo.Effect> features = info.speciesFeatures.Find(f => f.species == species).features;
		features.Add(effect);
		try { run(); } finally { features.Remove(effect); }
	}

	[Fact]
	public void RicochetActiveProtectionAndSpacedArmourLeaveHealthAndSendTheirCodes() {
		Battle b = new Battle("deathmatch");
		b.server.random = new Draws(0.5);
		float[] codes = new float[3];
		int n = 0;
		// Each returned action fires one hit at the host and stores the first float of its Impact
		// payload in codes; n advances across the three shots.
		System.Action shoot(WeaponController.AmmoName ammo, byte angle = 0) {
			return () => {
				b.got.Clear();
				b.Send(RPCs.Impact, RPCMode.Server, Battle.Hit(b.me.player.id, ammo, angle));
				codes[n++] = b.got.Single(g => g.id == RPCs.Impact).data.ReadSingle();
			};
		}
		// Angle 80 instead of head-on gives the ricochet; together with the two effects this
		// yields the three codes in order, and none of them hurt.
		shoot(WeaponController.AmmoName.ShellAP01, 80)();
		WithEffect(b.me.unit.species, UpgradesInfo.EffectType.ActiveProtectionSystemChance, shoot(WeaponController.AmmoName.GuidedMissileHEAT01));
		WithEffect(b.me.unit.species, UpgradesInfo.EffectType.SpacedArmor, shoot(WeaponController.AmmoName.ShellHEAT01));
		Assert.Equal(new[] { -100000f, -100001f, -100002f }, codes);
		Assert.Equal(b.me.totalHealth, b.me.health);
		// Head-on, the same shells hurt; a hit on the rear armour more than one on the front.
		float front = b.server.Damage(b.other, b.me, false, new Vector3(0, 1, 3), 0, UpgradesInfo.GetAmmoTypeByName(WeaponController.AmmoName.ShellAP01), 3);
		float rear = b.server.Damage(b.other, b.me, false, new Vector3(0, 1, -3), 0, UpgradesInfo.GetAmmoTypeByName(WeaponController.AmmoName.ShellAP01), -3);
		Assert.True(0 < front && front < rear);
		// A front armour upgrade takes from the damage of a front hit.
		WithEffect(b.me.unit.species, UpgradesInfo.EffectType.DefenceFront, () => Assert.True(b.server.Damage(b.other, b.me, false, new Vector3(0, 1, 3), 0, UpgradesInfo.GetAmmoTypeByName(WeaponController.AmmoName.ShellAP01), 3) < front));
		Engine.Run(1);
		Assert.Equal(b.unit.totalHealth, b.unit.health);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void ARemoteShotLaunchesWithTheLastByteOfItsStream() {
		Battle b = new Battle("deathmatch");
		// 0x5A is only a marker: finding it in the shell's private random field shows that the
		// reader used the stream's last byte.
		b.Send(RPCs.Shoot, RPCMode.Others, (byte)0, new Vector3(0, 2, 0), Quaternion.identity, new Vector3(0, 2, 100), Vector3.up, (byte)Ammo.Hit.Ground, -1, false, (byte)WeaponController.AmmoName.ShellAP01, (byte)0x5A);
		Engine.Step();
		Shell shell = Object.FindObjectOfType<Shell>();
		Assert.Equal((byte)0x5A, typeof(Ammo).GetField("random", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(shell));
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void DeathSendsFragsAndTheFeedAndRespawnIsAtTheTeamsSpawner() {
		Battle b = new Battle("team deathmatch");
		// Hits go on until the server's health for the host reaches 0; the following run delivers
		// the death to this client.
		while (b.me.health > 0)
			b.Send(RPCs.Impact, RPCMode.Server, Battle.Hit(b.me.player.id, WeaponController.AmmoName.ShellAP01));
		Engine.Run(1);
		Assert.Equal(UnitGameLogic.UnitState.Dead, b.unit.state);
		// Counters are indexed by team: the host's death counts under team 1, and the kill under
		// team 2 for player 100, so teamsFrags is {0, 0, 1}.
		Assert.Equal(1, Player.GetLocal().deaths[1]);
		Assert.Equal(1, Player.Get(100).frags[2]);
		Assert.Equal(new ushort[] { 0, 0, 1 }, Game.Instance.teamsFrags);
		Assert.Contains("enemy[-] killed", SceneObjects.Instance.messageItemClient.TextList.textLabel.text);

		Engine.Run(8);
		b.unit.Respawn();
		Engine.Run(1);
		Assert.Equal(UnitGameLogic.UnitState.Alive, b.unit.state);
		Assert.Equal(b.unit.totalHealth, b.unit.health);
		Assert.Contains(b.server.map.firstTeamSpawners, s => s.position == b.me.position);

		b.got.Clear();
		while (b.other.state == UnitGameLogic.UnitState.Alive)
			b.unit.SendRPC(RPCs.Impact, RPCMode.Server, Battle.Hit(100, WeaponController.AmmoName.ShellAP01));
		// SkipWhile drops the Impact and health traffic before the death; the four RPCs after it
		// must come in this order.
		Assert.Equal(new[] { RPCs.ChangeState, RPCs.FragsUpdate, RPCs.DeathsUpdate, RPCs.UpdateFrags }, b.Ids().SkipWhile(id => id != RPCs.ChangeState));
		Engine.Run(1);
		// The score label shows the profile's stored experience plus what this round has tallied.
		uint experience = b.me.profile.experience + b.server.TallyOf(b.me).experience;
		Assert.True(experience > b.me.profile.experience);
		Assert.Equal(experience.ToString(), Game.Instance.GameScore.text);

		// Sinking kills the unit without any hit and counts as a second death for team 1.
		b.unit.Sink();
		Engine.Run(1);
		Assert.Equal(UnitGameLogic.UnitState.Dead, b.unit.state);
		Assert.Equal(2, Player.GetLocal().deaths[1]);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void BonusesAreCreatedWithUniqueIdsAndTakenOnce() {
		Battle b = new Battle("deathmatch");
		int spawners = b.server.map.bonusSpawners.Count;
		Assert.True(spawners > 0);
		// One bonus per spawner has reached this client.
		Assert.Equal(spawners, Game.Instance.bonuses.Count);
		ulong id = Game.Instance.bonuses.Keys.First();
		// Three claims, two from the other player and one from the host, give exactly one
		// BonusDestroyed.
		b.Send(RPCs.GetBonus, RPCMode.Server, id);
		b.Send(RPCs.GetBonus, RPCMode.Server, id);
		b.unit.ContactBonus(id);
		Engine.Run(1);
		Assert.False(Game.Instance.bonuses.ContainsKey(id));
		Assert.Single(b.got, g => g.id == RPCs.BonusDestroyed);

		// After bonusWait every spawner holds a bonus again, under a new id.
		Engine.Run(GameServer.bonusWait);
		List<ulong> ids = Game.Instance.bonuses.Keys.ToList();
		Assert.Equal(spawners, ids.Count);
		Assert.DoesNotContain(id, ids);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void AFlagIsTakenDeliveredDroppedAndReturned() {
		Battle b = new Battle("capture the flag");
		// Team 1's flag. The other player (team 2) takes it at base 1 and scores by carrying it to
		// base 2.
		Flag flag = Flag.GetFriendlyFlag(1);
		b.MoveOther(b.server.BaseOf(1));
		Engine.Run(1);
		Assert.Equal(Flag.State.Held, flag.state);
		Assert.Equal(100, flag.carrierId);
		b.MoveOther(b.server.BaseOf(2));
		Engine.Run(1);
		Assert.Equal(Flag.State.AtBase, flag.state);
		Assert.Equal(new ushort[] { 0, 0, 1 }, Game.Instance.teamsFlags);

		Vector3 field = new Vector3(30, 1, 0);
		b.MoveOther(b.server.BaseOf(1));
		b.MoveOther(field);
		// Killed away from the bases, the carrier drops the flag where it died; the host, on team
		// 1, then touches it and returns it to base 1.
		while (b.other.state == UnitGameLogic.UnitState.Alive)
			b.unit.SendRPC(RPCs.Impact, RPCMode.Server, Battle.Hit(100, WeaponController.AmmoName.ShellAP01));
		Engine.Run(1);
		Assert.Equal(Flag.State.Dropped, flag.state);
		Assert.Equal(field, flag.transform.position);
		b.unit.transform.position = field;
		Engine.Run(1);
		Assert.Equal(Flag.State.AtBase, flag.state);
		Assert.Equal(b.server.BaseOf(1), flag.transform.position);
		// The filter relies on the flag RPCs lying between FlagDefault and FlagDropped in the
		// enum.
		Assert.Equal(new[] { RPCs.FlagHoldingEnemy, RPCs.FlagHoldingBaseReasonDelivered, RPCs.FlagHoldingEnemy, RPCs.FlagDropped, RPCs.FlagHoldingBaseReasonReturned },
			b.Ids().Where(id => id >= RPCs.FlagDefault && id <= RPCs.FlagDropped));
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void TheGoalEndsTheRoundWithAwardsThatReachTheLobbyAndANewRoundStarts() {
		Battle b = new Battle("deathmatch");
		// A goal of 1 makes the first frag end the round.
		b.server.room.goal = 1;
		Profile profile = LobbyServer.Instance.Find("tanker");
		uint silver = profile.silver;
		// One point below the next rank, so any experience from this round raises the rank by
		// exactly one.
		profile.experience = (uint)Player.ranks[profile.rank + 1] - 1;
		byte rank = profile.rank;
		// A tree of the map, felled by the other player: the fall reaches this client, and the new round stands it up.
		SimpleTree tree = new GameObject("Tree", typeof(BoxCollider), typeof(SimpleTree)).GetComponent<SimpleTree>();
		tree.FallingCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 90));
		// Awake is run again so the manager picks up the tree made after the scene started.
		Object.FindObjectOfType<DestructionManager>().Awake();
		b.Send(RPCs.Destruction, RPCMode.All, (byte)DestructionManager.DestructionKind.Tree, 0, Vector3.forward);
		Engine.Run(0.1f);
		Assert.True(tree.destroyed);
		while (b.other.state == UnitGameLogic.UnitState.Alive)
			b.unit.SendRPC(RPCs.Impact, RPCMode.Server, Battle.Hit(100, WeaponController.AmmoName.ShellAP01));
		Engine.Run(1);
		Assert.False(Game.Instance.roundRuns);
		Assert.Equal((GameServer.silverPerRound + GameServer.silverPerFrag).ToString(), RoundResults.Instance.playerPrize.text);
		Assert.Equal("[00ff00]tanker[-]", GameObject.Find("Winner 0/Label - Nickname").GetComponent<UILabel>().text);
		// The award reaches the lobby's profile and comes back to the logged-in account of this
		// client.
		Assert.Equal(silver + GameServer.silverPerRound + GameServer.silverPerFrag, profile.silver);
		Assert.Equal(rank + 1, profile.rank);
		Assert.Equal(profile.silver, Tanktastic.AccountManager.loggedInAccount.silver);

		Engine.Run(GameServer.newRoundWait);
		Assert.True(Game.Instance.roundRuns);
		Assert.Equal(0, Player.GetLocal().frags[0]);
		Assert.Equal(UnitGameLogic.UnitState.Alive, b.unit.state);
		Assert.Equal(UnitGameLogic.UnitState.Alive, b.other.state);
		// The new round stands the felled tree up again.
		Assert.False(tree.destroyed);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void RoundsEndByTimeAndByGoalInEachMode() {
		foreach (string mode in new[] { "deathmatch", "team deathmatch", "capture the flag" }) {
			Battle b = new Battle(mode);
			// Moving the round's start back by the time limit makes time run out at the next
			// check.
			b.server.roundStart -= b.server.timeLimit;
			Engine.Run(1);
			Assert.False(Game.Instance.roundRuns);
			Assert.Equal("x 1", RoundResults.Instance.FirstTeamPrize.text);
			Engine.Run(GameServer.newRoundWait);
			Assert.True(Game.Instance.roundRuns);

			// The goal is reached by setting the counters directly. In deathmatch the other player
			// wins with frags[0], and the prize reads "x 1". In team modes team 1 wins, and the
			// prize reads "x 1.5".
			if (mode == "deathmatch")
				b.other.frags[0] = b.server.room.goal;
			else
				(mode == "team deathmatch" ? b.server.teamFrags : b.server.teamFlags)[1] = b.server.room.goal;
			Engine.Run(1);
			Assert.False(Game.Instance.roundRuns);
			Assert.Equal(mode == "deathmatch" ? "x 1" : "x 1.5", RoundResults.Instance.FirstTeamPrize.text);
			Assert.Equal(mode == "deathmatch" ? "[ff0000]enemy[-]" : "[00ff00]tanker[-]", GameObject.Find("Winner 0/Label - Nickname").GetComponent<UILabel>().text);
			Assert.Empty(Engine.errors);
		}
	}
}
