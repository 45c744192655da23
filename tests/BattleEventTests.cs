using System.Collections.Generic;
using System.Linq;
using Servers;
using Tanktastic;
using uLink;
using UnityEngine;
using Xunit;
using RPCs = UnitGameLogic.RPCs;

public class BattleEventTests
{
	// A room of the given mode, created and joined from the garage as the host does, and a second player (id 100) who
	// joins it through the game server's endpoint; what the server sends that player is kept in got (RPC id, its data).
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
			me = server.players.Values.First();
			Profile profile = RoomTests.Account("enemy");
			Assert.Equal(NetworkConnectionError.NoError, RoomTests.Join(server, profile, 100, new List<string>()));
			other = server.players[100];
			other.receive = (kind, view, data) => { if (kind == "R" && view.id == other.view.id) got.Add(((RPCs)data.ReadByte(), data)); };
			if (mode != "deathmatch") {
				unit.SelectTeam(1);
				server.SelectTeam(other, 2);
			}
			unit.Respawn();
			server.Respawn(other);
			Engine.Run(1);
			got.Clear();
		}

		// The second player sends a unit RPC, as its client's UnitGameLogic_owner.SendRPC would.
		public void Send(RPCs id, RPCMode mode, params object[] args) {
			BitStream stream = new BitStream();
			stream.WriteByte((byte)id);
			foreach (object value in args)
				stream.Write(value);
			server.OnRPC(other.player, other.view, "R", mode, stream);
		}

		// An Impact on a unit: hull, triangle at the front, head-on unless an angle is given.
		public static object[] Hit(int target, WeaponController.AmmoName ammo, byte angle = 0) {
			return new object[] { target, false, new Vector3(0, 1, 3), 50f, angle, (byte)ammo, 3f, new Vector3(0, 1, 3) };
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
		public override int Next(int max) { return 0; }
	}

	// The fire effect of a unit (a pooled particle object) is shown.
	static bool Burning() {
		return Object.FindObjectsOfType<Transform>().Any(t => t.name == "Fire01" && t.gameObject.activeInHierarchy);
	}

	[Fact]
	public void AHitIsDamageOnTheTargetWithModulesFireAndRamming() {
		Battle b = new Battle("deathmatch");
		b.server.random = new Draws(1);
		b.unit.SendRPC(RPCs.Impact, RPCMode.Server, Battle.Hit(100, WeaponController.AmmoName.ShellAP01));
		Assert.Equal(new[] { RPCs.Impact, RPCs.SetHealth }, b.Ids());
		float damage = b.got[0].data.ReadSingle();
		Assert.True(damage > 0);
		Assert.Equal(b.other.totalHealth - damage, b.other.health);
		Assert.Equal(b.other.health, b.got[1].data.ReadSingle());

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
		b.unit.SendRPC(RPCs.Ram, RPCMode.Server, 40f, 100);
		Assert.True(b.me.health < before);
		Assert.Contains(RPCs.Impact, b.Ids());
		Assert.Empty(Engine.errors);
	}
}
