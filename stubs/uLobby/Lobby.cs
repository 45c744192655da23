// Stand-in for uLobby's client side (Lobby, LobbyPeer, LobbyMessageInfo and enums), talking to an in-process lobby server.
using System;
using System.Collections.Generic;
using UnityEngine;
using uLink;

namespace uLobby
{
	public enum LobbyConnectionStatus { Disconnected, Connecting, Connected }

	public enum LobbyPeerType { OutgoingConnection, MasterClient, GameClient, DatabaseMaster, DatabaseWorker, Game }

	public class LobbyPeer
	{
		public readonly int id;
		// Another peer than this client (a second player that a test connects) gets what the lobby sends it here.
		public Action<string, BitStream> receive;

		public LobbyPeer(int id)
		{
			this.id = id;
		}

		public override string ToString() { return "LobbyPeer " + id; }
	}

	public class LobbyMessageInfo
	{
		public readonly LobbyPeer sender;

		public LobbyMessageInfo(LobbyPeer sender)
		{
			this.sender = sender;
		}
	}

	// The far end: the in-process lobby server, set as Lobby.server. Lobby calls it on a later frame
	// than the client acted; it answers with Lobby.SendToClient. uLink.Dispatch.Invoke(this, name,
	// args, sender) calls its own method of that name, the LobbyPeer parameter getting the sender.
	public interface ILobbyServer
	{
		void OnConnected(LobbyPeer client);
		// Lobby.RPC of the client: args holds the RPC's arguments in order.
		void OnRPC(LobbyPeer sender, string name, BitStream args);
	}

	public static class Lobby
	{
		static readonly List<object> listeners = new List<object>();

		public static ILobbyServer server;
		// The lobby as this client sees it, and this client as the lobby sees it.
		public static readonly LobbyPeer lobby = new LobbyPeer(0);
		public static readonly LobbyPeer client = new LobbyPeer(1);

		public static event Action OnConnected;
		public static event Action OnDisconnected;

		public static LobbyConnectionStatus connectionStatus { get; private set; }
		public static bool isClient { get; private set; }

		public static bool isServer {
			get { return false; }
		}

		public static bool isConnected {
			get { return connectionStatus == LobbyConnectionStatus.Connected; }
		}

		// Back to the start (for a fresh engine run; see also uLink.Network.Reset).
		public static void Reset()
		{
			server = null;
			connectionStatus = LobbyConnectionStatus.Disconnected;
			isClient = false;
			listeners.Clear();
			OnConnected = null;
			OnDisconnected = null;
			ServerRegistry.Clear();
		}

		public static void AddListener(object listener)
		{
			if (!listeners.Contains(listener))
				listeners.Add(listener);
		}

		public static void RemoveListener(object listener)
		{
			listeners.Remove(listener);
		}

		// Connects on a later frame once Lobby.server is set; until then stays Connecting.
		public static void ConnectAsClient(string host, int port)
		{
			if (connectionStatus != LobbyConnectionStatus.Disconnected)
				return;
			connectionStatus = LobbyConnectionStatus.Connecting;
			isClient = true;
			Pump.Ensure();
		}

		internal static void Poll()
		{
			if (connectionStatus != LobbyConnectionStatus.Connecting || server == null)
				return;
			connectionStatus = LobbyConnectionStatus.Connected;
			if (OnConnected != null)
				OnConnected();
			Tell("uLobby_OnConnected");
			server.OnConnected(client);
		}

		// To the lobby server (the target is always the lobby); dropped when not connected.
		public static void RPC(string name, LobbyPeer target, params object[] args)
		{
			if (!isConnected)
				return;
			BitStream stream = Pack(args);
			Pump.Post(delegate {
				if (isConnected)
					server.OnRPC(client, name, stream);
			}, false);
		}

		static BitStream Pack(object[] args)
		{
			BitStream stream = new BitStream();
			foreach (object value in args)
				stream.Write(value);
			return stream;
		}

		static void Tell(string message)
		{
			foreach (object listener in listeners.ToArray())
				if (Dispatch.Alive(listener))
					Dispatch.Send(listener, message);
		}

		// What the lobby server sends to this client.

		// An RPC, its arguments written in order; on a later frame it reaches every live listener with
		// a method of that name (see uLink.Dispatch.ReadArgs; a LobbyMessageInfo parameter gets the info).
		public static void SendToClient(string name, params object[] args)
		{
			BitStream stream = Pack(args);
			Pump.Post(delegate {
				if (!isConnected)
					return;
				bool found = false;
				foreach (object listener in listeners.ToArray())
					if (Dispatch.Alive(listener))
						found |= Dispatch.Invoke(listener, name, stream, new LobbyMessageInfo(lobby));
				if (!found)
					Debug.LogError("uLobby: no listener for RPC " + name);
			}, false);
		}

		// To one peer: this client gets it as SendToClient, another peer through its receive hook.
		public static void SendTo(LobbyPeer peer, string name, params object[] args)
		{
			if (peer == client) {
				SendToClient(name, args);
				return;
			}
			BitStream stream = Pack(args);
			Pump.Post(delegate {
				if (peer.receive != null)
					peer.receive(name, stream);
			}, false);
		}

		// The lobby drops this client: OnDisconnected and uLobby_OnDisconnected on a later frame.
		public static void DropClient()
		{
			Pump.Post(delegate {
				if (connectionStatus == LobbyConnectionStatus.Disconnected)
					return;
				connectionStatus = LobbyConnectionStatus.Disconnected;
				if (OnDisconnected != null)
					OnDisconnected();
				Tell("uLobby_OnDisconnected");
			}, false);
		}
	}
}
