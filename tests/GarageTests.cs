/*
 * Checks the garage's shop screens against the in-process lobby: the main header, the research
 * tree and its purchase, workshop modules, camouflages and tank selection, and purchases that are
 * refused. Credit writes money and rank straight onto the server profile and pushes AM_Sync so the
 * client follows. Click presses a named list item and gives the screen half a second. Result turns
 * a callback-style InventoryManager request into its result after one simulated second. Each
 * purchase is checked on both the server profile and InventoryManager's client state.
 */
using System;
using System.Linq;
using Servers;
using Tanktastic;
using UnityEngine;
using Xunit;
using static GameData.Vehicles;

public class GarageTests
{
	// The lobby credits the account and syncs it, as a reward would.
	static Profile Credit(uint silver, uint gold, byte rank = 0) {
		Profile profile = LobbyServer.Instance.Find("tanker");
		// The values are replaced, not added, so each call overwrites what an earlier call set.
		profile.silver = silver;
		profile.gold = gold;
		profile.rank = rank;
		uLobby.Lobby.SendToClient("AM_Sync", profile);
		// A tenth of a second lets the sync reach the client labels.
		Engine.Run(0.1f);
		return profile;
	}

	// Clicks a list item by its name.
	static void Click(string name) {
		// Relies on the name being unique in the scene, since only the found object is clicked.
		Start.Click(GameObject.Find(name));
		Engine.Run(0.5f);
	}

	static InventoryManager.Operation.Result Result(Action<Action<InventoryManager.Operation.Result>> request) {
		// A request that never calls back within the second keeps Unknown, which matches no real
		// result.
		InventoryManager.Operation.Result result = InventoryManager.Operation.Result.Unknown;
		request(r => result = r);
		Engine.Run(1);
		return result;
	}

	[Fact]
	public void MainScreenShowsTheAccountAndPreviewsTheCurrentUnit() {
		Garage garage = Start.Garage();
		Credit(1500, 25);
		Assert.Equal("0", garage.lblUserScore.text);
		Assert.Equal("25", garage.lblUserGoldCoins.text);
		Assert.Equal("1500", garage.lblUserSilverCoins.text);
		Assert.Equal("rank0", garage.imgRank.spriteName);
		Assert.Equal(0f, garage.slrUserScore.value);
		Assert.Equal("progressbar_foreground_4", garage.imgSliderPremium.spriteName);
		// The preview object is named after the current unit's species.
		Assert.Equal("Unit " + InventoryManager.currentUnit.species, garage.objCurrentUnit.name);
	}

	[Fact]
	public void ResearchShowsTheTreeAndBuysAUnitWithSilver() {
		Garage garage = Start.Garage();
		Profile profile = Credit(10000, 0);
		garage.timeRandomRoom = DateTime.MinValue;
		garage.OnResearchClick();
		Research research = garage.GetComponent<Research>();
		// Sorting the names makes the check independent of the order the tree builds its children.
		Assert.Equal(new[] { "centurion", "m26pershing", "m48" }, research.TreeParrent.transform.Cast<Transform>().Select(t => t.name).OrderBy(n => n));
		Click("centurion");
		// The detail panel shows the clicked unit's silver price and health.
		Assert.Equal("9000", research.lblPriceSilver.text);
		Assert.Equal("700", GameObject.Find("Label - ResearchHealth").GetComponent<UILabel>().text);
		research.OnResearchBuySilverClick();
		Engine.Run(1);
		Assert.Equal(Species.centurion, InventoryManager.currentUnit.species);
		// The starting unit plus the bought one; the bought unit also becomes current.
		Assert.Equal(2, InventoryManager.units.Count);
		// 10000 minus the 9000 price leaves 1000.
		Assert.Equal(1000u, profile.silver);
		Assert.Equal("1000", garage.lblUserSilverCoins.text);
		Assert.Equal("Unit centurion", garage.objCurrentUnit.name);
	}

	[Fact]
	public void WorkshopBuysAModuleLevelAndACamouflageAndSelectsATank() {
		Garage garage = Start.Garage();
		Profile profile = Credit(20000, 100);
		// is3 is bought first with silver. The 8000 left at the end, after the 3000 module, means
		// it cost 9000 out of 20000.
		Result(done => InventoryManager.PurchaseUnit(Species.is3, Currency.Silver, done));
		garage.timeRandomRoom = DateTime.MinValue;
		garage.OnWorkshopClick();
		Engine.Run(0.5f);
		Workshop workshop = garage.GetComponent<Workshop>();
		Assert.NotNull(GameObject.Find("is3"));

		workshop.OnUpgradesModulsClick();
		Engine.Run(0.5f);
		// Module list items are named by the upgrade type's byte value.
		Click(((byte)UpgradesInfo.UpgradeType.Defence).ToString());
		Assert.Equal("3000", workshop.lblSilverPriceModul.text);
		workshop.OnBuySilverModulClick();
		Engine.Run(1);
		Assert.Equal(1, InventoryManager.currentUnit.availableModifications.Single(m => m.type == UpgradesInfo.UpgradeType.Defence).level);
		// After level 1 the next level's price doubles from 3000 to 6000.
		Assert.Equal("6000", workshop.lblSilverPriceModul.text);
		Assert.Equal(8000u, profile.silver);

		workshop.OnCamouflagesClick();
		Engine.Run(0.5f);
		// Camouflage items are named by their index.
		Click("3");
		workshop.OnBuyGoldCamouflageClick();
		Engine.Run(1);
		// The bought camouflage has to be selected as well before it becomes the unit's current
		// camouflage.
		workshop.OnSelectCamouflageClick();
		Engine.Run(1);
		Assert.Equal(3, InventoryManager.currentUnit.camouflage);
		Assert.Contains((byte)3, InventoryManager.currentUnit.camouflages);
		// The gold price is 20 times the camouflage's multiplier, rounded by
		// Utils.Round2SignificantInt, and it comes out of the 100 credited.
		Assert.Equal(100u - (uint)Utils.Round2SignificantInt(20 * Preferences.camouflagesMult[3]), profile.gold);

		workshop.OnUpgradesTanksClick();
		workshop.OnWorkshopNATOClick();
		Engine.Run(0.5f);
		Click("m26pershing");
		// Clicking a tank only previews it; OnSelectTankClick is what changes the current unit.
		Assert.Equal("Unit m26pershing", garage.objCurrentUnit.name);
		workshop.OnSelectTankClick();
		Engine.Run(1);
		Assert.Equal(Species.m26pershing, InventoryManager.currentUnit.species);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void PurchasesAreRefusedWithoutMoneyOrRankAndWhenAlreadyOwned() {
		Garage garage = Start.Garage();
		Profile profile = Credit(100000, 50);
		MongoDB.Bson.ObjectId unit = InventoryManager.currentUnit.Id;
		// m48 needs rank 3 with silver and rank 1 (and 400) with gold.
		Assert.Equal(InventoryManager.Operation.Result.NotEnoughMoneyOrRank, Result(done => InventoryManager.PurchaseUnit(Species.m48, Currency.Silver, done)));
		Credit(100000, 50, 1);
		// At rank 1 the gold route needs 400, and only 50 is credited.
		Assert.Equal(InventoryManager.Operation.Result.NotEnoughMoneyOrRank, Result(done => InventoryManager.PurchaseUnit(Species.m48, Currency.Gold, done)));
		Assert.Equal(InventoryManager.Operation.Result.AlreadyHave, Result(done => InventoryManager.PurchaseUnit(InventoryManager.currentUnit.species, Currency.Silver, done)));
		// Camouflage 0 counts as already owned.
		Assert.Equal(InventoryManager.Operation.Result.AlreadyHave, Result(done => InventoryManager.PurchaseCamouflage(unit, 0, Currency.Silver, done)));
		// HE costs exactly the 50 gold held, leaving 0, so the Defence purchase two lines down
		// fails for lack of money.
		Assert.Equal(InventoryManager.Operation.Result.Success, Result(done => InventoryManager.PurchaseModification(unit, UpgradesInfo.UpgradeType.HE, Currency.Gold, done)));
		Assert.Equal(InventoryManager.Operation.Result.AlreadyHave, Result(done => InventoryManager.PurchaseModification(unit, UpgradesInfo.UpgradeType.HE, Currency.Gold, done)));
		Assert.Equal(InventoryManager.Operation.Result.NotEnoughMoneyOrRank, Result(done => InventoryManager.PurchaseModification(unit, UpgradesInfo.UpgradeType.Defence, Currency.Gold, done)));
		// Refused purchases take nothing: silver is untouched and the server still lists a single
		// unit.
		Assert.Equal(100000u, profile.silver);
		Assert.Equal(0u, profile.gold);
		Assert.Equal(1, LobbyServer.Instance.Find("tanker").units.Count);

		// The research screen: a rank too low disables the buy button, an owned unit hides it, too little money opens the coins.
		garage.OnResearchClick();
		Research research = garage.GetComponent<Research>();
		Click("m48");
		// At rank 1 the silver buy button stays visible but disabled, with the rank icon shown.
		Assert.False(research.btnResearchBuySilver.GetComponent<UIButton>().isEnabled);
		Assert.True(research.imgRankSilver.enabled);
		Click(InventoryManager.currentUnit.species.ToString());
		// For an owned unit the button is hidden entirely.
		Assert.False(research.btnResearchBuySilver.activeSelf);
		Click("centurion");
		garage.timeRandomRoom = DateTime.MinValue;
		// With no gold left, buying opens the coins panel, and no unit is added.
		research.OnResearchBuyGoldClick();
		Engine.Run(1);
		Assert.True(garage.panelCoins.activeSelf);
		Assert.Equal(1, InventoryManager.units.Count);
	}
}
