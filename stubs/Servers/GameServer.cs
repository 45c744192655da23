// Stand-in for the game's game server (one room, started by the lobby's RM_StartServer): the real server is
// not rebuilt; this plain in-process one approves players, instantiates their units and relays what they send.
using System;
using System.Collections.Generic;
using System.Linq;
using MongoDB.Bson;
using Tanktastic;
using uLink;
using uLobby;
using UnityEngine;
using static GameData;

namespace Servers
{
	// Partial: what the server computes from the players' events (hits, deaths, rounds) may live in files of its own.
	public partial class GameServer : IServerEndpoint
	{
		static int lastPort = 7100;
		static int lastViewID;

		// Seconds between two pings; the client leaves after 10 s without one.
		public const float pingPeriod = 2;

		public readonly LobbyServer lobby;
		// The room as the lobby's registry lists it (roomName, map, mode, players, levels, goal).
		public readonly ServerInstance room;
		public readonly ServerInfo info;
		public readonly string password;
		public readonly bool autoTeamBalance;
		// Seconds of a round.
		public readonly ushort timeLimit;
		public readonly MapDatabase map;
		public readonly DateTime started;
		public float roundStart;
		// The round's score of teams 1 and 2 (index 0 unused), as UpdateFrags and UpdateFlags send it.
		public readonly ushort[] teamFrags = new ushort[3];
		public readonly ushort[] teamFlags = new ushort[3];
		// The players by their NetworkPlayer id.
		public readonly Dictionary<int, Peer> players = new Dictionary<int, Peer>();
		// A player that is not this host's client (a second player in a test) gets what the server sends
		// it here, by its NetworkPlayer id: (kind, view, data) with kind Instantiate, R, Serialize, Destroy or Disconnect.
		public readonly Dictionary<int, Action<string, NetworkViewID, BitStream>> remotes = new Dictionary<int, Action<string, NetworkViewID, BitStream>>();
		int spawnCount;
		float lastPing;
		GameObject ticker;

		// One player of the room and what the server keeps of it.
		public class Peer
		{
			public NetworkPlayer player;
			public Profile profile;
			public Unit unit;
			public byte cei;
			public Preferences.Devices device;
			public NetworkViewID view;
			public byte team;
			public Vector3 position;
			public Quaternion rotation = Quaternion.identity;
			public UnitGameLogic.UnitState state = UnitGameLogic.UnitState.Sleep;
			public float totalHealth;
			public float health;
			public int[] frags = new int[3];
			public int[] deaths = new int[3];
			public Action<string, NetworkViewID, BitStream> receive;
		}

		public GameServer(LobbyServer lobby, ServerInstance room, string password, bool autoTeamBalance, ushort timeLimit)
		{
			this.lobby = lobby;
			this.room = room;
			this.password = password ?? string.Empty;
			this.autoTeamBalance = autoTeamBalance;
			this.timeLimit = timeLimit;
			room.host = "localhost";
			room.port = ++lastPort;
			room.instanceId = room.host + room.port;
			map = (MapDatabase)Resources.Load("Server/Maps/" + room.map, typeof(MapDatabase));
			started = lobby.Now;
			roundStart = Time.time;
			info = new ServerInfo(room.host, room.port, room.ToData());
			Network.AddServer(room.host, room.port, this);
			ticker = new GameObject("Game server " + room.instanceId);
			UnityEngine.Object.DontDestroyOnLoad(ticker);
			ticker.AddComponent<Ticker>().server = this;
		}

		// The server's process: runs once a frame.
		class Ticker : UnityEngine.MonoBehaviour
		{
			public GameServer server;

			void Update()
			{
				server.Tick();
			}
		}

		void Tick()
		{
			Step();
			if (Time.time - lastPing < pingPeriod)
				return;
			lastPing = Time.time;
			foreach (Peer peer in players.Values.ToArray())
				RPC(peer, peer, UnitGameLogic.RPCs.Ping);
		}

		public NetworkConnectionError Connect(NetworkPlayer client, string uLinkPassword, BitStream loginData, BitStream approvalData)
		{
			string roomPassword = loginData.ReadString();
			Peer peer = new Peer { player = client, cei = loginData.ReadByte() };
			ObjectId id = ObjectId.Parse(loginData.ReadString());
			loginData.ReadString();
			peer.device = (Preferences.Devices)loginData.ReadByte();
			// The client sends the room password with a trailing "q".
			if (roomPassword != password + "q")
				return NetworkConnectionError.InvalidPassword;
			if (players.Count >= room.maxPlayers)
				return NetworkConnectionError.TooManyConnectedPlayers;
			peer.profile = lobby.accounts.Find(p => p.Id == id);
			if (peer.profile == null || !lobby.units.TryGetValue(peer.profile.currentUnit, out peer.unit))
				return NetworkConnectionError.ConnectionFailed;
			remotes.TryGetValue(client.id, out peer.receive);

			approvalData.WriteByte((byte)room.map);
			approvalData.WriteByte((byte)room.gameMode);
			approvalData.WriteByte((byte)room.timeMode);
			approvalData.WriteSingle(TimeShift());

			UnitDatabase data = ListUnitDatabase.GetUnitDatabase(peer.unit.species);
			Dictionary<UpgradesInfo.EffectType, float> effects = UpgradesInfo.GetEffectsSummary(peer.unit.species, peer.unit.installedModifications);
			peer.totalHealth = peer.health = UpgradesInfo.ModificateSpecFloat(UpgradesInfo.DependentSpecs.Health, data.health, effects);
			peer.view = new NetworkViewID(++lastViewID);
			Spawner spawner = NextSpawner(peer.team);
			peer.position = spawner.position;
			peer.rotation = spawner.rotation;

			// The others first, then the newcomer's own unit (held by the client until its map is loaded).
			foreach (Peer other in players.Values) {
				Instantiate(peer, other);
				Instantiate(other, peer);
			}
			players.Add(client.id, peer);
			Instantiate(peer, peer);
			RPC(peer, peer, UnitGameLogic.RPCs.SetTotalHealth, peer.totalHealth);
			RPC(peer, peer, UnitGameLogic.RPCs.SetHealth, peer.health);
			RPC(peer, peer, UnitGameLogic.RPCs.Ping);
			PlayersChanged(peer.profile.Id, room.roomId);
			return NetworkConnectionError.NoError;
		}

		// Hours that the sky of a dynamic-time room has moved on since it started: one an hour of real time a minute.
		float TimeShift()
		{
			return room.timeMode == TimeMode.DynamicTime ? (float)(lobby.Now - started).TotalMinutes % 24f : 0f;
		}

		// A DM spawner, or one of the team's (team 0 has not chosen: it waits at the map's view), in turn.
		public Spawner NextSpawner(byte team)
		{
			List<Spawner> list = room.gameModeIsDM ? map.deathmatchSpawners : team == 1 ? map.firstTeamSpawners : team == 2 ? map.secondTeamSpawners : null;
			if (list == null || list.Count == 0)
				return map.beautifulView;
			return list[spawnCount++ % list.Count];
		}

		public void Disconnect(NetworkPlayer client)
		{
			Peer peer;
			if (!players.TryGetValue(client.id, out peer))
				return;
			players.Remove(client.id);
			foreach (Peer other in players.Values)
				Send(other, "Destroy", peer.view, null);
			PlayersChanged(peer.profile.Id, ObjectId.Empty);
		}

		// The room closes: every player is dropped, and the server is gone from uLink.
		public void Close()
		{
			foreach (Peer peer in players.Values.ToArray()) {
				players.Remove(peer.player.id);
				Send(peer, "Disconnect", peer.view, null);
				lobby.AM_UpdatePlayersRoom(peer.profile.Id, ObjectId.Empty);
			}
			Network.RemoveServer(room.host, room.port);
			UnityEngine.Object.Destroy(ticker);
		}

		void PlayersChanged(ObjectId account, ObjectId roomId)
		{
			room.numPlayers = (byte)players.Count;
			lobby.AM_UpdatePlayersRoom(account, roomId);
			lobby.RoomChanged(this);
		}

		public void OnRPC(NetworkPlayer sender, NetworkViewID view, string name, RPCMode mode, BitStream args)
		{
			Peer peer;
			if (name == "NPC_HitByPlayer" && players.TryGetValue(sender.id, out peer))
				NpcHit(peer, view, args);
			if (name != "R" || !players.TryGetValue(sender.id, out peer))
				return;
			BitStream rest = args.Clone();
			UnitGameLogic.RPCs id = (UnitGameLogic.RPCs)args.ReadByte();
			switch (id) {
				case UnitGameLogic.RPCs.SelectTeam:
					SelectTeam(peer, args.ReadByte());
					break;
				case UnitGameLogic.RPCs.Respawn:
					Respawn(peer);
					break;
				default:
					Event(peer, id, args);
					break;
			}
			// Shoot goes to the others, ShootSmoke and Destruction to all (the sender ran it itself).
			if (mode != RPCMode.Server)
				foreach (Peer other in players.Values)
					if (other != peer)
						Send(other, "R", peer.view, rest);
		}

		// What the players' events compute (hits, ramming, sinking, bonuses): GameServer.Events.cs.
		partial void Event(Peer peer, UnitGameLogic.RPCs id, BitStream args);

		// Teams 1 and 2; with auto team balance a player asking for the larger team gets the other one.
		public void SelectTeam(Peer peer, byte team)
		{
			if (room.gameModeIsDM || (team != 1 && team != 2))
				return;
			if (autoTeamBalance) {
				byte other = (byte)(3 - team);
				int asked = players.Values.Count(p => p != peer && p.team == team);
				int others = players.Values.Count(p => p != peer && p.team == other);
				if (asked > others)
					team = other;
			}
			peer.team = team;
			foreach (Peer to in players.Values)
				RPC(to, peer, UnitGameLogic.RPCs.SelectTeam, team);
		}

		// At a spawner of the player's team, with full health.
		public void Respawn(Peer peer)
		{
			if (room.gameModeIsNotDM && peer.team == 0)
				return;
			Spawner spawner = NextSpawner(peer.team);
			peer.position = spawner.position;
			peer.rotation = spawner.rotation;
			peer.health = peer.totalHealth;
			peer.state = UnitGameLogic.UnitState.Alive;
			RPC(peer, peer, UnitGameLogic.RPCs.InRespawn, true);
			RPC(peer, peer, UnitGameLogic.RPCs.Move, spawner.position, spawner.rotation);
			RPC(peer, peer, UnitGameLogic.RPCs.ChangeState, (byte)UnitGameLogic.UnitState.JustSpawned);
			RPC(peer, peer, UnitGameLogic.RPCs.SetHealth, peer.health);
			RPC(peer, peer, UnitGameLogic.RPCs.ChangeState, (byte)UnitGameLogic.UnitState.Alive);
			RPC(peer, peer, UnitGameLogic.RPCs.InRespawn, false);
		}

		// The owner's state: position, packed rotation, packed turret/gun/rpm and the state byte.
		public void OnSerialize(NetworkPlayer sender, NetworkViewID view, BitStream state)
		{
			Peer peer;
			if (!players.TryGetValue(sender.id, out peer))
				return;
			BitStream read = state.Clone();
			peer.position = read.ReadVector3();
			int rot = read.ReadInt32();
			peer.rotation = Quaternion.Euler(((rot >> 21) & 2047) * 360f / 2048, ((rot >> 10) & 2047) * 360f / 2048, (rot & 1023) * 360f / 1024);
			read.ReadInt32();
			peer.state = (UnitGameLogic.UnitState)read.ReadByte();
			foreach (Peer other in players.Values)
				if (other != peer)
					Send(other, "Serialize", view, state);
		}

		public void OnInstantiate(NetworkPlayer owner, string proxyPrefab, NetworkViewID view, Vector3 position, Quaternion rotation, NetworkGroup group, BitStream initialData)
		{
		}

		// The unit of owner on the client of to: the owner variant on its own client, the proxy on the others.
		void Instantiate(Peer owner, Peer to)
		{
			BitStream data = new BitStream();
			data.WriteString(owner.profile.username);
			data.WriteString(owner.profile.Id.ToString());
			data.WriteByte((byte)owner.device);
			data.WriteString(string.Empty);
			data.WriteByte(owner.team);
			data.WriteByte(owner.profile.rank);
			foreach (int n in owner.frags)
				data.WriteInt32(n);
			foreach (int n in owner.deaths)
				data.WriteInt32(n);
			data.WriteByte(owner.unit.camouflage);
			string prefab = "Units/Proxy/" + owner.unit.species + "@Proxy";
			if (owner == to) {
				prefab = "Units/Owner/" + owner.unit.species + "@Owner";
				data.WriteUInt32(owner.profile.experience);
				data.WriteUInt32(owner.profile.silver);
				data.WriteUInt32(owner.profile.gold);
				data.WriteInt32(Mathf.RoundToInt(owner.health));
				data.WriteUInt16(timeLimit);
				data.WriteUInt16(0);
				data.WriteSingle(RoundTimer());
				data.WriteInt32(TeamScore());
				BitStream upgrades = new BitStream();
				foreach (Unit.Modification modification in owner.unit.installedModifications) {
					upgrades.WriteByte((byte)modification.type);
					upgrades.WriteByte(modification.level);
				}
				data.WriteBitStream(upgrades);
			}
			if (to.receive != null)
				to.receive("Instantiate", owner.view, data);
			else
				Network.RemoteInstantiate(prefab, owner.view, owner.player, owner.position, owner.rotation, data);
		}

		// Team 1's frags (flags in CTF) in the high 16 bits, team 2's in the low.
		public int TeamScore()
		{
			ushort[] score = room.gameModeIsCTF ? teamFlags : teamFrags;
			return score[1] << 16 | score[2];
		}

		// A unit RPC ("R" with its id) to the unit of about on the client of to.
		public void RPC(Peer to, Peer about, UnitGameLogic.RPCs id, params object[] args)
		{
			BitStream stream = new BitStream();
			stream.WriteByte((byte)id);
			foreach (object value in args)
				stream.Write(value);
			Send(to, "R", about.view, stream);
		}

		void Send(Peer to, string kind, NetworkViewID view, BitStream data)
		{
			if (to.receive != null) {
				to.receive(kind, view, data == null ? null : data.Clone());
				return;
			}
			switch (kind) {
				case "R": Network.RemoteRPCStream(view, "R", data.Clone()); break;
				case "Serialize": Network.RemoteSerialize(view, data.Clone()); break;
				case "Destroy": Network.RemoteDestroy(view); break;
				case "Disconnect": Network.RemoteDisconnect(NetworkDisconnection.Disconnected); break;
			}
		}
	}
}
