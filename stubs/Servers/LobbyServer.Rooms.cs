// Stand-in for the game's lobby server, rooms part: starts and stops the game servers of rooms and keeps the registry.
using System;
using System.Collections.Generic;
using MongoDB.Bson;
using Tanktastic;
using uLobby;
using static GameData;

namespace Servers
{
	public partial class LobbyServer
	{
		// A room admits units whose rating is within this many points of its creator's unit.
		public const int roomLevelSpread = 10;

		public readonly List<GameServer> rooms = new List<GameServer>();

		void RM_StartServer(string roomName, byte gameMode, byte maxPlayers, byte map, bool autoteambalance, string password, ushort timeLimit, ushort goal, byte creatorCEI, byte timeMode, bool aviation, string creatorId, Guid guid, LobbyPeer sender)
		{
			if (Session(sender) == null || rooms.Exists(r => string.Equals(r.room.roomName, roomName, StringComparison.OrdinalIgnoreCase))) {
				Lobby.SendTo(sender, "RM_Result", guid, RoomsManager.Operation.Result.Unknown);
				return;
			}
			ServerInstance room = new ServerInstance {
				roomId = ObjectId.GenerateNewId(),
				roomName = roomName,
				map = (GameMap)map,
				gameMode = (GameMode)gameMode,
				timeMode = (TimeMode)timeMode,
				maxPlayers = maxPlayers,
				minlevel = (byte)Math.Max(0, creatorCEI - roomLevelSpread),
				maxlevel = (byte)Math.Min(255, creatorCEI + roomLevelSpread),
				password = !string.IsNullOrEmpty(password),
				aviation = aviation,
				goal = goal
			};
			GameServer server = new GameServer(this, room, password, autoteambalance, timeLimit);
			rooms.Add(server);
			ServerRegistry.Add(server.info);
			Lobby.SendTo(sender, "RM_Result", guid, RoomsManager.Operation.Result.Success);
		}

		// Staff only (Moderator, Developer, Administrator): the room's players are dropped and it leaves the registry.
		void RM_StopServer(string instanceId, LobbyPeer sender)
		{
			Profile profile = Session(sender);
			GameServer server = rooms.Find(r => r.room.instanceId == instanceId);
			if (server == null || profile == null || StaffType(profile.Id) < Administrator.Type.Moderator)
				return;
			rooms.Remove(server);
			server.Close();
			ServerRegistry.Remove(server.info);
		}

		// From a game server: the room the player is in (Empty when none), so that a friend can join it.
		public void AM_UpdatePlayersRoom(ObjectId id, ObjectId room)
		{
			Profile profile = AccountOf(id);
			if (profile != null)
				profile.lastmatch = room;
		}

		// A game server's players changed: its registry entry follows.
		public void RoomChanged(GameServer server)
		{
			server.info.data = server.room.ToData();
			ServerRegistry.Update(server.info);
		}
	}
}
