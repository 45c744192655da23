// Stand-in for the lobby server's inventory requests (units, camouflages, modifications): prices and ranks come from the client's own UnitDatabase and UpgradesInfo data.
using System;
using System.Collections.Generic;
using MongoDB.Bson;
using Tanktastic;
using uLobby;
using static GameData.Vehicles;

namespace Servers
{
	public partial class LobbyServer
	{
		void IVM_PurchaseUnit(Species species, Currency currency, Guid guid, LobbyPeer sender)
		{
			Profile profile = Session(sender);
			UnitDatabase db = ListUnitDatabase.GetUnitDatabase(species);
			if (profile == null || db == null) {
				Lobby.SendTo(sender, "IVM_Result", guid, InventoryManager.Operation.Result.Unknown);
				return;
			}
			if (UnitOf(profile, species) != null) {
				Lobby.SendTo(sender, "IVM_Result", guid, InventoryManager.Operation.Result.AlreadyHave);
				return;
			}
			int price = currency == Currency.Silver ? db.silverPrice : db.goldPrice;
			int rank = currency == Currency.Silver ? db.silverRank : db.goldRank;
			if (profile.rank < rank || !Charge(profile, currency, price)) {
				Lobby.SendTo(sender, "IVM_Result", guid, InventoryManager.Operation.Result.NotEnoughMoneyOrRank);
				return;
			}
			// The bought unit becomes the current one, as the client takes its parameters for the tank's.
			Unit unit = AddUnit(profile, species);
			Lobby.SendTo(sender, "AM_Sync", profile);
			Lobby.SendTo(sender, "IVM_SyncOne", unit, InventoryManager.SyncType.Append);
			Lobby.SendTo(sender, "IVM_Result", guid, InventoryManager.Operation.Result.Success);
		}

		void IVM_SelectUnit(ObjectId unitId, Guid guid, LobbyPeer sender)
		{
			Profile profile = Session(sender);
			Unit unit = UnitOf(profile, unitId);
			if (unit == null) {
				Lobby.SendTo(sender, "IVM_Result", guid, InventoryManager.Operation.Result.Unknown);
				return;
			}
			profile.currentUnit = unit.Id;
			Lobby.SendTo(sender, "AM_Sync", profile);
			Lobby.SendTo(sender, "IVM_SyncOne", unit, InventoryManager.SyncType.Replace);
			Lobby.SendTo(sender, "IVM_Result", guid, InventoryManager.Operation.Result.Success);
		}

		void IVM_PurchaseCamouflage(ObjectId unitId, byte camouflage, Currency currency, Guid guid, LobbyPeer sender)
		{
			Profile profile = Session(sender);
			Unit unit = UnitOf(profile, unitId);
			if (unit == null || camouflage >= Preferences.camouflagesMult.Length) {
				Lobby.SendTo(sender, "IVM_Result", guid, InventoryManager.Operation.Result.Unknown);
				return;
			}
			if (unit.camouflages.Contains(camouflage)) {
				Lobby.SendTo(sender, "IVM_Result", guid, InventoryManager.Operation.Result.AlreadyHave);
				return;
			}
			// The price the workshop shows: the unit's base camouflage price times the camouflage's factor.
			UnitDatabase db = ListUnitDatabase.GetUnitDatabase(unit.species);
			int price = Utils.Round2SignificantInt((currency == Currency.Silver ? db.silverCamoPrice : db.goldCamoPrice) * Preferences.camouflagesMult[camouflage]);
			if (!Charge(profile, currency, price)) {
				Lobby.SendTo(sender, "IVM_Result", guid, InventoryManager.Operation.Result.NotEnoughMoneyOrRank);
				return;
			}
			unit.camouflages.Add(camouflage);
			Lobby.SendTo(sender, "AM_Sync", profile);
			Lobby.SendTo(sender, "IVM_SyncOne", unit, InventoryManager.SyncType.Replace);
			Lobby.SendTo(sender, "IVM_Result", guid, InventoryManager.Operation.Result.Success);
		}

		void IVM_SelectCamouflage(ObjectId unitId, byte camouflage, Guid guid, LobbyPeer sender)
		{
			Unit unit = UnitOf(Session(sender), unitId);
			if (unit == null || !unit.camouflages.Contains(camouflage)) {
				Lobby.SendTo(sender, "IVM_Result", guid, InventoryManager.Operation.Result.Unknown);
				return;
			}
			unit.camouflage = camouflage;
			Lobby.SendTo(sender, "IVM_SyncOne", unit, InventoryManager.SyncType.Replace);
			Lobby.SendTo(sender, "IVM_Result", guid, InventoryManager.Operation.Result.Success);
		}

		// Buys the next level of an upgrade; a bought level is fitted at once.
		void IVM_PurchaseModification(ObjectId unitId, UpgradesInfo.UpgradeType type, Currency currency, Guid guid, LobbyPeer sender)
		{
			Profile profile = Session(sender);
			Unit unit = UnitOf(profile, unitId);
			if (unit == null || UpgradesInfo.GetLevelCount(unit.species, type) <= 0) {
				Lobby.SendTo(sender, "IVM_Result", guid, InventoryManager.Operation.Result.Unknown);
				return;
			}
			Unit.Modification owned = unit.availableModifications.Find(m => m.type == type);
			int level = owned == null ? 0 : owned.level;
			if (level >= UpgradesInfo.GetLevelCount(unit.species, type)) {
				Lobby.SendTo(sender, "IVM_Result", guid, InventoryManager.Operation.Result.AlreadyHave);
				return;
			}
			UpgradesInfo.Level next = UpgradesInfo.GetLevel(unit.species, type, level + 1);
			if (!Charge(profile, currency, currency == Currency.Silver ? next.priceSilver : next.priceGold)) {
				Lobby.SendTo(sender, "IVM_Result", guid, InventoryManager.Operation.Result.NotEnoughMoneyOrRank);
				return;
			}
			SetLevel(unit.availableModifications, type, level + 1);
			SetLevel(unit.installedModifications, type, level + 1);
			Lobby.SendTo(sender, "AM_Sync", profile);
			Lobby.SendTo(sender, "IVM_SyncOne", unit, InventoryManager.SyncType.Replace);
			Lobby.SendTo(sender, "IVM_Result", guid, InventoryManager.Operation.Result.Success);
		}

		// A new unit of that species for the account, which becomes its current one.
		Unit AddUnit(Profile profile, Species species)
		{
			Unit unit = new Unit(species);
			unit.Id = ObjectId.GenerateNewId();
			units.Add(unit.Id, unit);
			profile.units.Add(unit.Id);
			profile.currentUnit = unit.Id;
			return unit;
		}

		// The account's unit of that species, or with that id; null when it has none.
		Unit UnitOf(Profile profile, Species species)
		{
			foreach (ObjectId id in profile.units)
				if (units.ContainsKey(id) && units[id].species == species)
					return units[id];
			return null;
		}

		Unit UnitOf(Profile profile, ObjectId unitId)
		{
			return profile != null && profile.units.Contains(unitId) && units.ContainsKey(unitId) ? units[unitId] : null;
		}

		// Takes the price from the account; false when it has too little.
		static bool Charge(Profile profile, Currency currency, int price)
		{
			if ((currency == Currency.Silver ? profile.silver : profile.gold) < price)
				return false;
			if (currency == Currency.Silver)
				profile.silver -= (uint)price;
			else
				profile.gold -= (uint)price;
			return true;
		}

		static void SetLevel(List<Unit.Modification> list, UpgradesInfo.UpgradeType type, int level)
		{
			Unit.Modification m = list.Find(e => e.type == type);
			if (m == null)
				list.Add(new Unit.Modification(type, (byte)level));
			else
				m.level = (byte)level;
		}
	}
}
