// Stand-in for the game's lobby server, world map requests (WorldManager's WDM_*): the regions of the World data, owned by clans and paid from their treasury, kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MongoDB.Bson;
using Tanktastic;
using uLobby;
using UnityEngine;
using Region = WorldManager.Region;
using Result = WorldManager.Operation.Result;

namespace Servers
{
	public partial class LobbyServer
	{
		List<Region> worldRegions;
		public readonly HashSet<LobbyPeer> worldSubscribers = new HashSet<LobbyPeer>();
		// Attacks are recorded; no battle is fought (the client has no handler that receives one).
		public readonly List<WorldManager.Attack> attacks = new List<WorldManager.Attack>();

		// The regions of the World data, in index order, none owned at first.
		public List<Region> WorldRegions()
		{
			if (worldRegions == null) {
				worldRegions = new List<Region>();
				int count = Resources.Load<WorldDatabase>("World").regions.Count;
				for (int i = 0; i < count; i++)
					worldRegions.Add(new Region((ushort)i) { Id = ObjectId.GenerateNewId() });
			}
			return worldRegions;
		}

		// WorldManager's price table: [currency][structure][level now].
		static ushort StructurePrice(Currency currency, Region.Structure structure, int level)
		{
			ushort[][][] prices = (ushort[][][])typeof(WorldManager).GetField("STRUCTURES_PRICES", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			return prices[(int)currency][(int)structure][level];
		}

		static int MaximumLevel(Region.Structure structure)
		{
			switch (structure) {
				case Region.Structure.Fortification: return WorldManager.MAXIMUM_FORTIFICATION_LEVEL;
				case Region.Structure.Industry: return WorldManager.MAXIMUM_INDUSTRY_LEVEL;
				default: return WorldManager.MAXIMUM_INFRASTRUCTURE_LEVEL;
			}
		}

		// The region's level of that structure (industry is its production).
		static ushort Level(Region region, Region.Structure structure)
		{
			switch (structure) {
				case Region.Structure.Fortification: return region.fortification;
				case Region.Structure.Industry: return region.production;
				default: return region.infrastructure;
			}
		}

		static void Raise(Region region, Region.Structure structure)
		{
			switch (structure) {
				case Region.Structure.Fortification: region.fortification++; break;
				case Region.Structure.Industry: region.production++; break;
				default: region.infrastructure++; break;
			}
		}

		// The region at that index when the clan owns it, else null.
		Region Owned(Clan clan, ushort index)
		{
			return clan != null && index < WorldRegions().Count && WorldRegions()[index].owner == clan.Id ? WorldRegions()[index] : null;
		}

		static bool Neighbours(Region from, ushort to)
		{
			return from.neighbors != null && Array.IndexOf(from.neighbors, (int)to) >= 0;
		}

		// From the clan's treasury; false when it holds too little.
		bool Pay(Clan clan, Currency currency, long price)
		{
			uint held = currency == Currency.Gold ? clan.gold : clan.silver;
			if (held < price)
				return false;
			if (currency == Currency.Gold)
				clan.gold -= (uint)price;
			else
				clan.silver -= (uint)price;
			SyncClan(clan);
			return true;
		}

		void SyncRegion(Region region)
		{
			foreach (LobbyPeer peer in worldSubscribers)
				Lobby.SendTo(peer, "WDM_SyncRegion", region);
		}

		// A dismissed clan's regions are free again.
		void ReleaseRegions(Clan clan)
		{
			for (int i = 0; i < WorldRegions().Count; i++)
				if (worldRegions[i].owner == clan.Id) {
					worldRegions[i] = new Region((ushort)i) { Id = worldRegions[i].Id };
					SyncRegion(worldRegions[i]);
				}
		}

		void WorldAnswer(LobbyPeer peer, Guid guid, bool done)
		{
			Lobby.SendTo(peer, "WDM_Result", guid, done ? Result.Success : Result.Unknown);
		}

		void WDM_Subscribe(LobbyPeer sender)
		{
			if (Session(sender) == null)
				return;
			worldSubscribers.Add(sender);
			Lobby.SendTo(sender, "WDM_SyncRegions", WorldRegions().ToArray(), false);
		}

		void WDM_UnSubscribe(LobbyPeer sender)
		{
			worldSubscribers.Remove(sender);
		}

		// Unowned, and the clan holds fewer than the purchasable maximum; the first one is its capital.
		void WDM_PurchaseRegion(ushort index, Currency currency, Guid guid, LobbyPeer sender)
		{
			Clan clan = ClanOf(Session(sender));
			Region region = index < WorldRegions().Count ? worldRegions[index] : null;
			int owned = clan == null ? 0 : worldRegions.Count(r => r.owner == clan.Id);
			bool done = clan != null && region != null && region.owner == ObjectId.Empty && owned < WorldManager.MAXIMUM_PURCHASABLE_REGIONS
				&& Pay(clan, currency, (long)region.basePurchaseCost * WorldManager.REGION_PURCHASE_MOD);
			if (done) {
				region.owner = clan.Id;
				region.capital = owned == 0;
				SyncRegion(region);
			}
			WorldAnswer(sender, guid, done);
		}

		// From an own region to a neighbour that is not the clan's and not under protection, with forces it has.
		void WDM_AttackRegion(ushort from, ushort to, ushort forces, Guid guid, LobbyPeer sender)
		{
			Profile profile = Session(sender);
			Clan clan = ClanOf(profile);
			Region origin = Owned(clan, from);
			bool done = origin != null && Neighbours(origin, to) && to < worldRegions.Count && worldRegions[to].owner != clan.Id
				&& worldRegions[to].protection <= Now && forces > 0 && forces <= origin.forces;
			if (done) {
				origin.forces -= forces;
				attacks.Add(new WorldManager.Attack(from, to, profile.Id, forces, Now) { Id = ObjectId.GenerateNewId() });
				SyncRegion(origin);
			}
			WorldAnswer(sender, guid, done);
		}

		// In an own region, each force paid at WorldManager's price in that currency.
		void WDM_ProduceForces(ushort index, ushort amount, Currency currency, Guid guid, LobbyPeer sender)
		{
			Clan clan = ClanOf(Session(sender));
			Region region = Owned(clan, index);
			int price = currency == Currency.Gold ? WorldManager.FORCES_GOLD_PRICE : WorldManager.FORCES_SILVER_PRICE;
			bool done = region != null && amount > 0 && Pay(clan, currency, (long)amount * price);
			if (done) {
				region.forces += amount;
				SyncRegion(region);
			}
			WorldAnswer(sender, guid, done);
		}

		// Between own neighbouring regions.
		void WDM_MoveForces(ushort from, ushort to, ushort amount, Guid guid, LobbyPeer sender)
		{
			Clan clan = ClanOf(Session(sender));
			Region origin = Owned(clan, from), target = Owned(clan, to);
			bool done = origin != null && target != null && Neighbours(origin, to) && amount > 0 && amount <= origin.forces;
			if (done) {
				origin.forces -= amount;
				target.forces += amount;
				SyncRegion(origin);
				SyncRegion(target);
			}
			WorldAnswer(sender, guid, done);
		}

		// The next level of a structure in an own region, below its maximum, at the price table's price.
		void WDM_BuildStructure(ushort index, Region.Structure structure, Currency currency, Guid guid, LobbyPeer sender)
		{
			Clan clan = ClanOf(Session(sender));
			Region region = Owned(clan, index);
			bool done = region != null && Level(region, structure) < MaximumLevel(structure)
				&& Pay(clan, currency, StructurePrice(currency, structure, Level(region, structure)));
			if (done) {
				Raise(region, structure);
				SyncRegion(region);
			}
			WorldAnswer(sender, guid, done);
		}
	}
}
