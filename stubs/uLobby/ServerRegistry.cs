// Stand-in for uLobby's ServerRegistry and ServerInfo: the game servers that the lobby lists.
using System;
using System.Collections.Generic;
using uLink;

namespace uLobby
{
	public class ServerInfo
	{
		public string host;
		public int port;
		byte[] bytes;

		public ServerInfo(string host, int port, BitStream data)
		{
			this.host = host;
			this.port = port;
			this.data = data;
		}

		// The server's description; each read gets a fresh stream from its start.
		public BitStream data {
			get { return new BitStream(bytes); }
			set { bytes = value.ToArray(); }
		}
	}

	// The lobby server calls Add, Update and Remove; the client's list and events follow on a later frame.
	public static class ServerRegistry
	{
		static readonly List<ServerInfo> servers = new List<ServerInfo>();

		public static event Action<ServerInfo> OnServerAdded;
		public static event Action<ServerInfo> OnServerRemoved;
		public static event Action<ServerInfo> OnServerDataUpdated;

		internal static void Clear()
		{
			servers.Clear();
			OnServerAdded = null;
			OnServerRemoved = null;
			OnServerDataUpdated = null;
		}

		public static IEnumerable<ServerInfo> GetServers()
		{
			return servers.ToArray();
		}

		public static void Add(ServerInfo server)
		{
			Pump.Post(delegate {
				servers.Add(server);
				if (OnServerAdded != null)
					OnServerAdded(server);
			}, false);
		}

		// After the server's data was changed.
		public static void Update(ServerInfo server)
		{
			Pump.Post(delegate {
				if (OnServerDataUpdated != null)
					OnServerDataUpdated(server);
			}, false);
		}

		public static void Remove(ServerInfo server)
		{
			Pump.Post(delegate {
				servers.Remove(server);
				if (OnServerRemoved != null)
					OnServerRemoved(server);
			}, false);
		}
	}
}
