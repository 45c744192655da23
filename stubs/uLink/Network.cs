// Stand-in for uLink's Network class and its small value types: a client connection to an in-process game server.
using System;
using System.Collections.Generic;
using System.Net;
using UnityEngine;

namespace uLink
{
	public enum RPCMode { Server, Others, All }

	public enum NetworkConnectionError { NoError, ConnectionFailed, InvalidPassword, TooManyConnectedPlayers, EmptyConnectTarget }

	public enum NetworkDisconnection { Disconnected, LostConnection }

	[Flags]
	public enum NetworkFlags { Normal = 0, TypeUnsafe = 16 }

	public struct NetworkPlayer
	{
		public readonly int id;

		public NetworkPlayer(int id)
		{
			this.id = id;
		}

		public static readonly NetworkPlayer server = new NetworkPlayer(0);

		public string externalIP {
			get { return "127.0.0.1"; }
		}

		public static bool operator ==(NetworkPlayer a, NetworkPlayer b) { return a.id == b.id; }
		public static bool operator !=(NetworkPlayer a, NetworkPlayer b) { return a.id != b.id; }
		public override bool Equals(object other) { return other is NetworkPlayer && ((NetworkPlayer)other).id == id; }
		public override int GetHashCode() { return id; }
		public override string ToString() { return id.ToString(); }
	}

	public struct NetworkViewID
	{
		public readonly int id;

		public NetworkViewID(int id)
		{
			this.id = id;
		}

		public override string ToString() { return "ViewID " + id; }
	}

	public struct NetworkGroup
	{
		public readonly int id;

		public NetworkGroup(int id)
		{
			this.id = id;
		}
	}

	public class NetworkMessageInfo
	{
		public readonly NetworkPlayer sender;
		public readonly double timestamp;
		public readonly NetworkView networkView;

		public NetworkMessageInfo(NetworkPlayer sender, NetworkView networkView)
		{
			this.sender = sender;
			this.networkView = networkView;
			timestamp = Time.time;
		}
	}

	// The far end of a connection: an in-process game server, made reachable with Network.AddServer.
	// Network calls it at once when the client acts (on the frame's own stack); what it sends back
	// with Network.Remote* reaches the client on a later frame.
	public interface IServerEndpoint
	{
		// A client asks to join. loginData holds Connect's loginData values in order; the server writes
		// what the client reads as Network.approvalData into approvalData. NoError approves.
		NetworkConnectionError Connect(NetworkPlayer client, string password, BitStream loginData, BitStream approvalData);
		// The client left (Network.Disconnect).
		void Disconnect(NetworkPlayer client);
		// NetworkView.RPC of the client: args holds the RPC's arguments in order. Relaying to other
		// players (RPCMode.Others/All) is the server's business.
		void OnRPC(NetworkPlayer sender, NetworkViewID view, string name, RPCMode mode, BitStream args);
		// The state that the owner's uLink_OnSerializeNetworkView wrote, once a frame per owned view.
		void OnSerialize(NetworkPlayer sender, NetworkViewID view, BitStream state);
		// The client instantiated an object of its own (Network.Instantiate).
		void OnInstantiate(NetworkPlayer owner, string proxyPrefab, NetworkViewID view, Vector3 position, Quaternion rotation, NetworkGroup group, BitStream initialData);
	}

	public static class Network
	{
		static readonly Dictionary<string, IServerEndpoint> servers = new Dictionary<string, IServerEndpoint>();
		static int lastPlayerID;
		static int lastViewID = 1000000;

		public static bool isMessageQueueRunning = true;
		public static NetworkFlags defaultRPCFlags = NetworkFlags.Normal;

		// The server this client is connected (or connecting) to; null when there is none.
		public static IServerEndpoint server { get; private set; }
		public static bool isClient { get; private set; }
		public static BitStream approvalData { get; private set; }
		public static NetworkPlayer player { get; private set; }

		// Back to the start (for a fresh engine run): no servers, no connection, nothing queued.
		public static void Reset()
		{
			servers.Clear();
			server = null;
			isClient = false;
			approvalData = null;
			player = new NetworkPlayer(0);
			lastPlayerID = 0;
			lastViewID = 1000000;
			isMessageQueueRunning = true;
			Pump.Clear();
			NetworkView.Clear();
		}

		public static void AddServer(string host, int port, IServerEndpoint endpoint)
		{
			servers[host + ":" + port] = endpoint;
		}

		public static void RemoveServer(string host, int port)
		{
			servers.Remove(host + ":" + port);
		}

		// The answer comes on a later frame: uLink_OnConnectedToServer(IPEndPoint) or
		// uLink_OnFailedToConnect(NetworkConnectionError), sent to every MonoBehaviour.
		public static NetworkConnectionError Connect(string host, int port, string password, params object[] loginData)
		{
			if (string.IsNullOrEmpty(host))
				return NetworkConnectionError.EmptyConnectTarget;
			Disconnect();
			IServerEndpoint endpoint;
			servers.TryGetValue(host + ":" + port, out endpoint);
			server = endpoint;
			NetworkPlayer client = player = new NetworkPlayer(++lastPlayerID);
			BitStream login = new BitStream();
			foreach (object value in loginData)
				login.Write(value);
			Pump.Post(delegate {
				if (server != endpoint || player != client)
					return;
				BitStream approval = new BitStream();
				NetworkConnectionError error = endpoint == null ? NetworkConnectionError.ConnectionFailed : endpoint.Connect(client, password, login, approval);
				if (error != NetworkConnectionError.NoError) {
					server = null;
					Engine.SendToAll("uLink_OnFailedToConnect", error);
					return;
				}
				approvalData = approval;
				isClient = true;
				Engine.SendToAll("uLink_OnConnectedToServer", new IPEndPoint(IPAddress.Loopback, port));
			}, false);
			return NetworkConnectionError.NoError;
		}

		// Tells the server, drops undelivered messages and sends uLink_OnDisconnectedFromServer at once.
		public static void Disconnect()
		{
			if (server == null)
				return;
			IServerEndpoint endpoint = server;
			bool wasConnected = isClient;
			server = null;
			isClient = false;
			Pump.ClearMessages();
			if (!wasConnected)
				return;
			endpoint.Disconnect(player);
			Engine.SendToAll("uLink_OnDisconnectedFromServer", NetworkDisconnection.Disconnected);
		}

		// Client-side instantiation: the owner prefab here (the proxy prefab for another owner),
		// then uLink_OnNetworkInstantiate on it; the server is told with the proxy prefab's name.
		public static GameObject Instantiate(NetworkPlayer owner, string proxyPrefab, string ownerPrefab, string serverPrefab, Vector3 position, Quaternion rotation, NetworkGroup group, params object[] initialData)
		{
			BitStream data = new BitStream();
			foreach (object value in initialData)
				data.Write(value);
			NetworkViewID viewID = new NetworkViewID(++lastViewID);
			NetworkView view = Create(owner == player ? ownerPrefab : proxyPrefab, viewID, owner, position, rotation, data.Clone());
			view.group = group;
			if (isClient)
				server.OnInstantiate(owner, proxyPrefab, viewID, position, rotation, group, data);
			return view.gameObject;
		}

		static NetworkView Create(string prefab, NetworkViewID viewID, NetworkPlayer owner, Vector3 position, Quaternion rotation, BitStream initialData)
		{
			GameObject gameObject = (GameObject)UnityEngine.Object.Instantiate(Resources.Load(prefab, typeof(GameObject)), position, rotation);
			NetworkView view = gameObject.GetComponent<NetworkView>();
			if (view == null)
				view = gameObject.AddComponent<NetworkView>();
			view.owner = owner;
			view.initialData = initialData;
			view.viewID = viewID;
			Dispatch.SendTo(gameObject, "uLink_OnNetworkInstantiate", new NetworkMessageInfo(NetworkPlayer.server, view));
			return view;
		}

		// What the server sends to this client. View ids below 1000000 are the server's to give.

		// Instantiates the prefab (Resources path; the server picks the owner or proxy variant) with
		// its view; its scripts read initialData in uLink_OnNetworkInstantiate.
		public static void RemoteInstantiate(string prefab, NetworkViewID viewID, NetworkPlayer owner, Vector3 position, Quaternion rotation, BitStream initialData)
		{
			Pump.Post(delegate { Create(prefab, viewID, owner, position, rotation, initialData); }, true);
		}

		// An RPC to the scripts of a view, its arguments written in order (as NetworkView.RPC does).
		public static void RemoteRPC(NetworkViewID viewID, string name, params object[] args)
		{
			RemoteRPCStream(viewID, name, NetworkView.Pack(args));
		}

		// The same with the arguments already written, e.g. an RPC relayed from another player.
		public static void RemoteRPCStream(NetworkViewID viewID, string name, BitStream args)
		{
			Pump.Post(delegate { NetworkView.Deliver(viewID, name, args, NetworkPlayer.server); }, true);
		}

		// State for uLink_OnSerializeNetworkView(BitStream, NetworkMessageInfo) of a view's scripts.
		public static void RemoteSerialize(NetworkViewID viewID, BitStream state)
		{
			Pump.Post(delegate {
				NetworkView view = NetworkView.Find(viewID);
				if (view != null)
					Dispatch.SendTo(view.gameObject, "uLink_OnSerializeNetworkView", state.Clone(), new NetworkMessageInfo(NetworkPlayer.server, view));
			}, true);
		}

		public static void RemoteDestroy(NetworkViewID viewID)
		{
			Pump.Post(delegate {
				NetworkView view = NetworkView.Find(viewID);
				if (view != null)
					UnityEngine.Object.Destroy(view.gameObject);
			}, true);
		}

		// The server drops this client: uLink_OnDisconnectedFromServer on a later frame.
		public static void RemoteDisconnect(NetworkDisconnection reason)
		{
			Pump.Post(delegate {
				if (!isClient)
					return;
				server = null;
				isClient = false;
				Pump.ClearMessages();
				Engine.SendToAll("uLink_OnDisconnectedFromServer", reason);
			}, false);
		}

		internal static void SendStates()
		{
			if (!isClient || !isMessageQueueRunning)
				return;
			foreach (NetworkView view in NetworkView.Owned(player)) {
				BitStream state = new BitStream();
				Dispatch.SendTo(view.gameObject, "uLink_OnSerializeNetworkView", state, new NetworkMessageInfo(player, view));
				if (!state.isEOF && server != null)
					server.OnSerialize(player, view.viewID, state);
			}
		}
	}
}
