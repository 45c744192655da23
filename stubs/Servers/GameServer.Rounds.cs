// Stand-in for the game's game server, its rounds: a round ends at the room's goal (frags, or flags in CTF) or its time
// limit, with awards computed from the round; after a wait the next one starts with a reset score.
using System;
using System.Collections.Generic;
using System.Linq;
using Tanktastic;
using uLink;
using UnityEngine;

namespace Servers
{
	public partial class GameServer
	{
		// Seconds between a round's end and the next round.
		public const float newRoundWait = 10;
		// Silver of a round: for taking part, a frag, a delivered flag; the winning team's is multiplied by its score.
		public const uint silverPerRound = 100, silverPerFrag = 50, silverPerFlag = 100;

		public bool roundRuns = true;
		float roundEnded;

		// Runs every frame (from Tick).
		void Step()
		{
			if (!roundRuns) {
				if (Time.time - roundEnded >= newRoundWait)
					StartRound();
				return;
			}
			Bonuses();
			Flags();
			if (Time.time - roundStart >= timeLimit || GoalReached())
				EndRound();
		}

		// Seconds left of the round, or (negative) of the wait for the next one, as a newcomer's unit data gives them.
		float RoundTimer()
		{
			return roundRuns ? Math.Max(0, timeLimit - (Time.time - roundStart)) : -Math.Max(1, newRoundWait - (Time.time - roundEnded));
		}

		public bool GoalReached()
		{
			if (room.goal == 0)
				return false;
			if (room.gameModeIsDM)
				return players.Values.Any(p => p.frags.Sum() >= room.goal);
			return (room.gameModeIsCTF ? teamFlags : teamFrags).Max() >= room.goal;
		}

		// RoundEnd(uint silver [, byte winning team, float its score], {string name, byte rank, [byte team], int silver}...)
		// to each player, the best five first; then the round's experience and silver go to the lobby.
		public void EndRound()
		{
			roundRuns = false;
			roundEnded = Time.time;
			ushort[] score = room.gameModeIsCTF ? teamFlags : teamFrags;
			byte winTeam = (byte)(room.gameModeIsDM || score[1] == score[2] ? 0 : score[1] > score[2] ? 1 : 2);
			float multiplier = winTeam == 0 ? 1 : 1 + 0.5f * (score[winTeam] - score[3 - winTeam]) / (score[1] + score[2]);
			Dictionary<Peer, uint> awards = new Dictionary<Peer, uint>();
			foreach (Peer peer in players.Values) {
				uint silver = silverPerRound + silverPerFrag * (uint)peer.frags.Sum() + silverPerFlag * FlagsDelivered(peer);
				awards[peer] = peer.team == winTeam && winTeam != 0 ? (uint)Mathf.RoundToInt(silver * multiplier) : silver;
			}
			Peer[] top = players.Values.OrderByDescending(p => p.frags.Sum()).ThenBy(p => p.deaths.Sum()).Take(5).ToArray();
			foreach (Peer to in players.Values) {
				List<object> args = new List<object> { awards[to] };
				if (room.gameModeIsNotDM) {
					args.Add(winTeam);
					args.Add(multiplier);
				}
				foreach (Peer peer in top) {
					args.Add(peer.profile.username);
					args.Add(peer.profile.rank);
					if (room.gameModeIsNotDM)
						args.Add(peer.team);
					args.Add((int)awards[peer]);
				}
				RPC(to, to, UnitGameLogic.RPCs.RoundEnd, args.ToArray());
			}
			foreach (Peer peer in players.Values) {
				peer.state = UnitGameLogic.UnitState.Break;
				Tally tally = TallyOf(peer);
				tally.silver += awards[peer];
				lobby.AM_UpdateProfile(peer.profile.Id, tally.experience, tally.silver);
			}
			tallies.Clear();
			delivered.Clear();
			ClearBonuses();
		}

		// RoundStart, the reset score of everyone (SetAllInfo), the flags at their bases, the players at their spawners.
		public void StartRound()
		{
			roundRuns = true;
			roundStart = Time.time;
			Array.Clear(teamFrags, 0, 3);
			Array.Clear(teamFlags, 0, 3);
			List<object> info = new List<object>();
			foreach (Peer peer in players.Values) {
				Array.Clear(peer.frags, 0, 3);
				Array.Clear(peer.deaths, 0, 3);
				info.Add(peer.player.id);
				info.Add(peer.team);
				info.AddRange(peer.frags.Concat(peer.deaths).Cast<object>());
			}
			foreach (Peer to in players.Values) {
				RPC(to, to, UnitGameLogic.RPCs.RoundStart);
				RPC(to, to, UnitGameLogic.RPCs.SetAllInfo, info.ToArray());
			}
			ResetFlags();
			foreach (Peer peer in players.Values.ToArray())
				Respawn(peer);
		}
	}
}
