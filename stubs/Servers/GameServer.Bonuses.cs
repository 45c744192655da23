// Stand-in for the game's game server, its bonus crates: one at each of the map's bonus spawners, ids unique in the room;
// a crate taken is applied to its player and gone for all, and its spawner gets a new one later.
using System.Collections.Generic;
using System.Linq;
using uLink;
using UnityEngine;

namespace Servers
{
	public partial class GameServer
	{
		// Seconds until a spawner whose crate was taken gets a new one; silver of a silver crate; health share of a repair crate.
		public const float bonusWait = 30;
		public const uint bonusSilver = 50;
		public const float bonusHealth = 0.3f;

		public class Crate
		{
			public int spawner;
			public Bonus.Type type;
			public Vector3 position;
		}

		public readonly Dictionary<ulong, Crate> crates = new Dictionary<ulong, Crate>();
		ulong lastBonusId;
		readonly Dictionary<int, float> bonusDue = new Dictionary<int, float>();
		// The players whose clients were sent the crates there are.
		readonly HashSet<Peer> bonusesKnown = new HashSet<Peer>();

		// Due spawners get crates (the kinds in turn), and a newcomer gets those there are.
		void Bonuses()
		{
			for (int i = 0; i < map.bonusSpawners.Count; i++) {
				float due;
				if (crates.Values.Any(c => c.spawner == i) || bonusDue.TryGetValue(i, out due) && Time.time < due)
					continue;
				ulong id = ++lastBonusId;
				Crate crate = crates[id] = new Crate { spawner = i, type = (Bonus.Type)(id % 3), position = map.bonusSpawners[i] };
				foreach (Peer to in bonusesKnown)
					RPC(to, to, UnitGameLogic.RPCs.BonusCreated, id, crate.position, crate.type);
			}
			foreach (Peer to in players.Values.Where(p => !bonusesKnown.Contains(p)).ToArray()) {
				bonusesKnown.Add(to);
				foreach (KeyValuePair<ulong, Crate> crate in crates)
					RPC(to, to, UnitGameLogic.RPCs.BonusCreated, crate.Key, crate.Value.position, crate.Value.type);
			}
			bonusesKnown.RemoveWhere(p => !players.ContainsValue(p));
		}

		// GetBonus(ulong): the first to touch a crate gets it (health or silver; ammo is the client's), then it is gone.
		void GetBonus(Peer peer, ulong id)
		{
			Crate crate;
			if (peer.state != UnitGameLogic.UnitState.Alive || !crates.TryGetValue(id, out crate))
				return;
			crates.Remove(id);
			bonusDue[crate.spawner] = Time.time + bonusWait;
			if (crate.type == Bonus.Type.Health) {
				peer.health = Mathf.Min(peer.totalHealth, peer.health + peer.totalHealth * bonusHealth);
				RPC(peer, peer, UnitGameLogic.RPCs.SetHealth, peer.health);
			}
			if (crate.type == Bonus.Type.Silver)
				TallyOf(peer).silver += bonusSilver;
			foreach (Peer to in bonusesKnown)
				RPC(to, to, UnitGameLogic.RPCs.BonusDestroyed, id);
		}

		// At a round's end the crates go; the next round places new ones at once.
		void ClearBonuses()
		{
			foreach (ulong id in crates.Keys)
				foreach (Peer to in bonusesKnown)
					RPC(to, to, UnitGameLogic.RPCs.BonusDestroyed, id);
			crates.Clear();
			bonusDue.Clear();
		}
	}
}
