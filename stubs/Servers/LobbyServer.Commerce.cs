// Stand-in for the lobby's commerce requests (CommerceManager): the store's billing is not rebuilt, so an order stays unpaid unless a test pays it; the share bonus is credited once per network.
using System;
using System.Collections.Generic;
using Tanktastic;
using uLobby;

namespace Servers
{
	public partial class LobbyServer
	{
		// The store's billing: every order answers unpaid unless a test sets this.
		public bool billingPays;
		// The store's products: days of premium or gold of a coin pack, by sku (the client names the skus only).
		public readonly Dictionary<string, TimeSpan> premiumProducts = new Dictionary<string, TimeSpan> {
			{ "premium.one", TimeSpan.FromDays(7) }, { "premium.two", TimeSpan.FromDays(30) }, { "premium.three", TimeSpan.FromDays(90) }
		};
		public readonly Dictionary<string, uint> coinProducts = new Dictionary<string, uint> {
			{ "coinpack.one", 100 }, { "coinpack.two", 350 }, { "coinpack.three", 900 }, { "coinpack.four", 1600 },
			{ "coinpack.five", 2800 }, { "coinpack.six", 5000 }, { "coinpack.seven", 9000 }, { "coinpack.eight", 16000 }
		};
		public readonly List<Order> orders = new List<Order>();

		void CMM_Purchase(Order order, Guid guid, LobbyPeer sender)
		{
			Profile profile = Session(sender);
			if (profile == null || !(premiumProducts.ContainsKey(order.sku) || coinProducts.ContainsKey(order.sku))) {
				Lobby.SendTo(sender, "CMM_Result", guid, CommerceManager.Operation.Result.Unknown);
				return;
			}
			order.Id = MongoDB.Bson.ObjectId.GenerateNewId();
			order.created = Now;
			order.state = billingPays ? Order.State.Paid : Order.State.Unpaid;
			orders.Add(order);
			if (order.state != Order.State.Paid) {
				Lobby.SendTo(sender, "CMM_Result", guid, CommerceManager.Operation.Result.NotPaid);
				return;
			}
			TimeSpan days;
			if (premiumProducts.TryGetValue(order.sku, out days))
				profile.premium = (profile.premium > Now ? profile.premium : Now) + days;
			else
				profile.gold += coinProducts[order.sku];
			Lobby.SendTo(sender, "AM_Sync", profile);
			Lobby.SendTo(sender, "CMM_Result", guid, CommerceManager.Operation.Result.Success);
		}

		void CMM_FreeCoins(CommerceManager.SocialNetwork network, Guid guid, LobbyPeer sender)
		{
			Profile profile = Session(sender);
			if (profile == null) {
				Lobby.SendTo(sender, "CMM_Result", guid, CommerceManager.Operation.Result.Unknown);
				return;
			}
			bool used = network == CommerceManager.SocialNetwork.Twitter ? profile.usedTwitterSharing : profile.usedFacebookSharing;
			if (used) {
				Lobby.SendTo(sender, "CMM_Result", guid, CommerceManager.Operation.Result.AlreadyUsed);
				return;
			}
			if (network == CommerceManager.SocialNetwork.Twitter)
				profile.usedTwitterSharing = true;
			else
				profile.usedFacebookSharing = true;
			profile.gold += (uint)shareBonus;
			Lobby.SendTo(sender, "AM_Sync", profile);
			Lobby.SendTo(sender, "CMM_Result", guid, CommerceManager.Operation.Result.Success);
		}
	}
}
