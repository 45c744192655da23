// Stand-in for uLink's NetworkView component, uLink.MonoBehaviour and the uLinkNetworkView() extension.
using System.Collections.Generic;
using UnityEngine;

namespace uLink
{
	public class NetworkView : UnityEngine.MonoBehaviour
	{
		static readonly Dictionary<int, NetworkView> views = new Dictionary<int, NetworkView>();

		NetworkViewID id;
		public NetworkPlayer owner;
		public BitStream initialData;
		public NetworkGroup group;

		public NetworkViewID viewID {
			get { return id; }
			set {
				if (views.ContainsKey(id.id) && views[id.id] == this)
					views.Remove(id.id);
				id = value;
				views[id.id] = this;
			}
		}

		public bool isMine {
			get { return owner == Network.player; }
		}

		public static NetworkView Find(NetworkViewID viewID)
		{
			NetworkView view;
			return views.TryGetValue(viewID.id, out view) && view != null ? view : null;
		}

		// Sent to the server (when connected); RPCMode.All also runs it here on a later frame.
		public void RPC(string name, RPCMode mode, params object[] args)
		{
			BitStream stream = Pack(args);
			if (mode == RPCMode.All) {
				NetworkPlayer sender = Network.player;
				Pump.Post(delegate { Deliver(this, name, stream.Clone(), sender); }, true);
			}
			if (Network.isClient)
				Network.server.OnRPC(Network.player, viewID, name, mode, stream.Clone());
		}

		internal static BitStream Pack(object[] args)
		{
			BitStream stream = new BitStream();
			foreach (object value in args)
				stream.Write(value);
			return stream;
		}

		internal static void Deliver(NetworkViewID viewID, string name, BitStream args, NetworkPlayer sender)
		{
			Deliver(Find(viewID), name, args, sender);
		}

		// To every script of the view's object that has a method of that name (see Dispatch.ReadArgs).
		static void Deliver(NetworkView view, string name, BitStream args, NetworkPlayer sender)
		{
			if (view == null)
				return;
			if (!Dispatch.InvokeOn(view.gameObject, name, args, new NetworkMessageInfo(sender, view)))
				Debug.LogError("uLink: no receiver for RPC " + name + " on " + view.gameObject.name);
		}

		internal static void Clear()
		{
			views.Clear();
		}

		internal static List<NetworkView> Owned(NetworkPlayer player)
		{
			List<NetworkView> owned = new List<NetworkView>();
			foreach (NetworkView view in views.Values)
				if (view != null && view.owner == player && view.gameObject.activeInHierarchy)
					owned.Add(view);
			return owned;
		}

		void OnDestroy()
		{
			if (views.ContainsKey(id.id) && views[id.id] == this)
				views.Remove(id.id);
		}
	}

	public class MonoBehaviour : UnityEngine.MonoBehaviour
	{
		public NetworkView networkView {
			get { return GetComponent<NetworkView>(); }
		}
	}

	public static class NetworkViewExtensions
	{
		public static NetworkView uLinkNetworkView(this Component component)
		{
			return component.GetComponent<NetworkView>();
		}

		public static NetworkView uLinkNetworkView(this GameObject gameObject)
		{
			return gameObject.GetComponent<NetworkView>();
		}
	}
}
