// Stand-in for the game's game server, its CTF flags: a flag is taken at its base (or where it lies) by an enemy who comes
// near it, delivered at the carrier's own base while that team's flag is home, dropped where its carrier dies, and
// returned by a player of its team who comes near it.
using System.Linq;
using uLink;
using UnityEngine;

namespace Servers
{
	public partial class GameServer
	{
		// How near (in units) a player must come to a flag or a base.
		public const float flagReach = 8;

		public class FlagState
		{
			public Peer carrier;
			public bool atBase = true;
			public Vector3 position;
		}

		// Teams 1 and 2 (index 0 unused).
		public readonly FlagState[] flags = { null, new FlagState(), new FlagState() };

		public Vector3 BaseOf(int team)
		{
			return team == 1 ? map.firstBaseCoordinates : map.secondBaseCoordinates;
		}

		void Flags()
		{
			if (!room.gameModeIsCTF)
				return;
			for (byte team = 1; team <= 2; team++) {
				FlagState flag = flags[team];
				if (flag.atBase)
					flag.position = BaseOf(team);
				if (flag.carrier != null && !players.ContainsValue(flag.carrier))
					Drop(team, flag.carrier.position);
				if (flag.carrier != null) {
					flag.position = flag.carrier.position;
					byte home = flag.carrier.team;
					if (flags[home].atBase && Vector3.Distance(flag.carrier.position, BaseOf(home)) < flagReach) {
						teamFlags[home]++;
						FlagsDelivered(flag.carrier, 1);
						Home(team, UnitGameLogic.RPCs.FlagHoldingBaseReasonDelivered);
					}
					continue;
				}
				foreach (Peer peer in players.Values.Where(p => p.state == UnitGameLogic.UnitState.Alive && p.team != 0).ToArray()) {
					if (Vector3.Distance(peer.position, flag.position) >= flagReach)
						continue;
					if (peer.team != team) {
						flag.carrier = peer;
						flag.atBase = false;
						FlagStep(UnitGameLogic.RPCs.FlagHoldingEnemy, team, peer.player.id);
					} else if (!flag.atBase)
						Home(team, UnitGameLogic.RPCs.FlagHoldingBaseReasonReturned);
					break;
				}
			}
		}

		// A carrier who dies (or leaves) drops the flag where it is.
		void FlagCarrierDied(Peer peer)
		{
			for (byte team = 1; team <= 2; team++)
				if (room.gameModeIsCTF && flags[team].carrier == peer)
					Drop(team, peer.position);
		}

		void Drop(byte team, Vector3 position)
		{
			flags[team].carrier = null;
			flags[team].position = position;
			FlagStep(UnitGameLogic.RPCs.FlagDropped, team, position);
		}

		void Home(byte team, UnitGameLogic.RPCs step)
		{
			flags[team].carrier = null;
			flags[team].atBase = true;
			flags[team].position = BaseOf(team);
			FlagStep(step, team);
		}

		// Both flags at their bases when a round starts.
		void ResetFlags()
		{
			if (!room.gameModeIsCTF)
				return;
			for (byte team = 1; team <= 2; team++)
				Home(team, UnitGameLogic.RPCs.FlagHoldingBaseReasonRespawn);
		}

		// The step for every client (about its own unit, whose owner script moves the flags), then the flag score.
		void FlagStep(UnitGameLogic.RPCs step, params object[] args)
		{
			foreach (Peer to in players.Values) {
				RPC(to, to, step, args);
				RPC(to, to, UnitGameLogic.RPCs.UpdateFlags, teamFlags);
			}
		}

		// Flags a player delivered in this round (counted for the awards).
		readonly System.Collections.Generic.Dictionary<Peer, uint> delivered = new System.Collections.Generic.Dictionary<Peer, uint>();

		uint FlagsDelivered(Peer peer, uint add = 0)
		{
			uint n;
			delivered.TryGetValue(peer, out n);
			return delivered[peer] = n + add;
		}
	}
}
