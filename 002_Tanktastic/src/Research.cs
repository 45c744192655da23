/*
 * Shows a per-region tree of vehicles that the player can inspect and buy, and runs the purchase.
 * EnableResearch or a region button calls SelectRegion, which clears the tree and has
 * ChangeRegionUnits add one item for each species in that region that has a grid slot in
 * _TreeItemPosition. Clicking an item runs OnResearchUnitClick, which stores the species in
 * treeViewingSpecies, highlights the item and fills in the buy buttons' prices and rank locks. The
 * buy handlers pass that species to PurchaseUnit, which reads the price back from the labels and
 * calls InventoryManager asynchronously.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Tanktastic;
using System;
public class Research : MonoBehaviour
{
	public GameObject clippedPanelParameters;
	public GameObject clippedPanelTree;
	public GameObject panelResearch;
	public UISprite backgroundParameters;
	public UISprite backgroundTree;
	public UISprite sprBtnResearchNATO;
	public UISprite sprBtnResearchUSSR;
	public UISprite sprBtnResearchOTHER;
	public GameObject btnResearchBuySilver;
	public GameObject btnResearchBuyGold;
	public UILabel lblTanksName;
	public UILabel lblPriceSilver;
	public UISprite imgRankSilver;
	public UILabel lblPriceGold;
	public UISprite imgRankGold;
	/// <summary>
	/// Species whose parameters are shown and which both buy buttons purchase; Default means
	/// nothing has been picked from the tree.
	/// </summary>
	GameData.Vehicles.Species treeViewingSpecies = GameData.Vehicles.Species.Default;
	/// <summary>
	/// Tree item currently highlighted, or null; both callers of ClearTree set it to null before
	/// the items are destroyed.
	/// </summary>
	public Transform selectedUnit;
	Garage _Garage;
	TankParameters _TankParameters;
	public GameObject TreeItem;
	public GameObject TreeParrent;
	/// <summary>
	/// Grid slot (column, row) of each species in the tree, keyed by the species enum name. The
	/// three regions reuse the same slots because only one region is built at a time. Species
	/// without a key are left out of the tree, and a repeated key would make this initializer throw
	/// when the component is created. AddTreeItem turns a slot into pixels, so leopard1 at (3,3)
	/// lands at (540, -330).
	/// </summary>
	readonly Dictionary<string, Vector2> _TreeItemPosition = new Dictionary<string, Vector2>() {
		{"m26pershing", new Vector2 (0,0)},
		{"m48", new Vector2 (0,1)},
		{"t95medium", new Vector2 (0,2)},	
		{"m60", new Vector2 (0,3)},
		{"mbt70", new Vector2 (0,4)},
		{"abrams", new Vector2 (0,5)},
		
		{"m551", new Vector2 (1,0)},
		{"m8", new Vector2 (1,1)},
		{"stingray", new Vector2 (1,2)},
		
		{"m42duster", new Vector2 (2,0)},
		{"m50", new Vector2 (2,1)},
		{"m109", new Vector2 (2,2)},
		{"m270", new Vector2 (2,3)},
		
		{"spahpanzer", new Vector2 (3,0)},
		{"kanonen", new Vector2 (3,1)},
		{"raketen2", new Vector2 (3,2)},
		{"marder1", new Vector2 (3,4)},
		{"leopard1", new Vector2 (3,3)},
		{"leopard2", new Vector2 (3,5)},
		
		{"fv101", new Vector2 (4,0)},
		{"fv102", new Vector2 (4,1)},
		
		{"centurion", new Vector2 (5,0)},
		{"chieftain", new Vector2 (5,1)},
		{"challenger1", new Vector2 (5,2)},
		{"challenger2", new Vector2 (5,3)},
		
		{"conqueror", new Vector2 (6,0)},
		
		{"amx13", new Vector2 (7,0)},
		{"amx30", new Vector2 (7,1)},
		{"amx32", new Vector2 (7,2)},
		{"amx40", new Vector2 (7,3)},
		{"amx56", new Vector2 (7,4)},
		
		{"arl44", new Vector2 (8,0)},
		
		{"c1", new Vector2 (9,0)},
		
		{"strv74", new Vector2 (10,0)},
		{"ikv91", new Vector2 (10,1)},
		//USSR
		{"pt76", new Vector2 (0,0)},
		{"brm1k", new Vector2 (0,1)},
		{"bmp3", new Vector2 (0,2)},
		{"bmpt", new Vector2 (0,3)},
		
		{"asu85", new Vector2 (1,0)},
		{"su152taran", new Vector2 (1,1)},
		{"sprutsd", new Vector2 (1,2)},
		
		{"zsu23", new Vector2 (2,0)},
		{"tos1a", new Vector2 (2,1)},
		{"mstas", new Vector2 (2,2)},
		
		{"t54", new Vector2 (3,0)},
		{"t62", new Vector2 (3,1)},
		{"t64", new Vector2 (3,2)},
		{"t72", new Vector2 (3,3)},
		{"t80", new Vector2 (3,4)},
		{"t90", new Vector2 (3,5)},
		{"blackeagle", new Vector2(3,6)},
		
		{"is3", new Vector2 (4,0)},
		{"is4", new Vector2 (4,1)},
		{"t10", new Vector2 (4,2)},
		{"object279", new Vector2 (4,3)},
		
		{"kpz3485m", new Vector2 (5,0)},
		
		{"oplot", new Vector2 (6,0)},
		
		{"tr85", new Vector2 (7,0)},
		//OTHER
		{"type59", new Vector2 (0,0)},
		{"type69ii", new Vector2 (0,1)},
		{"type79", new Vector2 (0,2)},
		{"type85", new Vector2 (0,3)},
		{"jaguar", new Vector2 (0,4)},
		{"type99", new Vector2 (0,5)},
		
		{"ptz89", new Vector2 (1,0)},
		
		{"type60", new Vector2 (2,0)},
		{"type61", new Vector2 (2,1)},
		{"type74", new Vector2 (2,2)},
		{"type89ifv", new Vector2 (2,3)},
		{"type90", new Vector2 (2,4)},
		{"type10", new Vector2(2,5)},
		
		{"supersherman", new Vector2 (3,0)},
		{"magach", new Vector2 (3,1)},
		{"merkava4", new Vector2 (3,2)},
		
		{"k1", new Vector2 (4,0)},
		{"k9thunder", new Vector2 (4,1)},
		{"k2", new Vector2 (4,2)},
		
		{"type82", new Vector2 (5,0)},
		
		{"arjun", new Vector2 (6,0)},
		
		{"zulfiqar", new Vector2 (7,0)},
	};
	
	void Awake ()
	{
		_Garage = GetComponent<Garage>();
		_TankParameters = GetComponent <TankParameters>();
		
		// The panel is switched on here and hidden again by InitializeSizeElements half a second
		// later, so the parameters scroll view is reset while the panel is active.
		panelResearch.SetActive(true);	
		Invoke("InitializeSizeElements", 0.5f);
	}
	
	void InitializeSizeElements ()
	{
		clippedPanelParameters.GetComponent <UIScrollView>().ResetPosition();
		panelResearch.SetActive (false);
	}
	
	public void EnableResearch ()
	{
		panelResearch.SetActive(true);
		// Buy buttons stay hidden until a tree item is clicked, because nothing is selected yet.
		btnResearchBuySilver.SetActive (false);
		btnResearchBuyGold.SetActive (false);
		_TankParameters.InitializeProgressBarsResearch ();
		// The current unit's parameters and name are shown only when a unit exists and is not
		// Default; otherwise the labels keep what they last held.
		if (InventoryManager.currentUnit != null && InventoryManager.currentUnit.species != GameData.Vehicles.Species.Default)
		{
			_TankParameters.StartParameters (InventoryManager.currentUnit);
			lblTanksName.text = Localization.Get (InventoryManager.currentUnit.species.ToString());
		}
		
		SelectRegion(GameData.Vehicles.RegionType.NATO);
	}
	public void DisableResearch() {
		treeViewingSpecies = GameData.Vehicles.Species.Default;
		selectedUnit = null;
		ClearTree ();
		
		// Both tweens are looked up by name on each call; if either object is missing,
		// GetComponent is called on null and throws.
		GameObject.Find("Tween - Research").GetComponent<TweenPosition>().Play(false);
		GameObject.Find("Tween - Arrow Research").GetComponent<TweenRotation>().Play(false);
		panelResearch.SetActive(false);
	}
	void OnResearchUnitClick ()
	{
		// The clicked object's name is the species name that AddTreeItem gave it, so
		// SpeciesConformity must hold an entry for every species in the tree.
		treeViewingSpecies = GameData.Vehicles.SpeciesConformity[UICamera.selectedObject.name];
		_TankParameters.ShowUnitParameters(treeViewingSpecies, false);
		lblTanksName.text = UICamera.selectedObject.transform.Find ("Label - Name").GetComponent <UILabel>().text;
		
		// The previous item loses its highlight and, if the player does not own it, goes back to
		// half opacity to match how AddTreeItem draws unowned units.
		if (selectedUnit != null) {
			selectedUnit.Find("Background Select").GetComponent<UISprite>().enabled = false;
			if (InventoryManager.units.All(e => e.species != GameData.Vehicles.SpeciesConformity[selectedUnit.name])) {
				selectedUnit.GetComponent <UISprite>().color = new Color(1,1,1,0.5f);;
			}
		}
		
		selectedUnit = UICamera.selectedObject.transform;
		selectedUnit.Find ("Background Select").GetComponent <UISprite>().enabled = true;
		selectedUnit.GetComponent <UISprite>().color = new Color(1,1,1);
		
		// Comprobacion de logo Comprado/Bloqueado
		if (InventoryManager.units.Any(e => e.species == treeViewingSpecies)) {
			btnResearchBuySilver.SetActive (false);
			btnResearchBuyGold.SetActive (false);
		}
		else {
			// For an unowned unit each currency shows its price. The rank icon appears and the
			// button is disabled when the required rank is above the account's: silverRank 5 with
			// account rank 3 shows "rank5" and a disabled silver button.
			btnResearchBuySilver.SetActive (true);
			btnResearchBuyGold.SetActive (true);
			var unitDatabase = ListUnitDatabase.GetUnitDatabase(treeViewingSpecies);
			lblPriceSilver.text = unitDatabase.silverPrice.ToString();
			imgRankSilver.enabled = (unitDatabase.silverRank > AccountManager.loggedInAccount.rank);
			imgRankSilver.spriteName = "rank" + unitDatabase.silverRank;
			btnResearchBuySilver.GetComponent <UIButton>().isEnabled = unitDatabase.silverRank <= AccountManager.loggedInAccount.rank;
			
			lblPriceGold.text = unitDatabase.goldPrice.ToString();
			imgRankGold.enabled = (unitDatabase.goldRank > AccountManager.loggedInAccount.rank);;
			imgRankGold.spriteName = "rank" + unitDatabase.goldRank;
			btnResearchBuyGold.GetComponent <UIButton>().isEnabled = unitDatabase.goldRank <= AccountManager.loggedInAccount.rank;
		}
	}
	void ChangeRegionUnits (GameData.Vehicles.RegionType region)
	{
		// Walks every Species value rather than the dictionary, so a species appears only if it is
		// not Default, has a database entry, belongs to the region and has a slot.
		GameData.Vehicles.Species[] allSpecies = (GameData.Vehicles.Species[])System.Enum.GetValues(typeof(GameData.Vehicles.Species));
		foreach (GameData.Vehicles.Species curSpecies in allSpecies) {
			if (curSpecies == GameData.Vehicles.Species.Default) continue;
			var unitDatabase = ListUnitDatabase.GetUnitDatabase(curSpecies);
			// An item counts as unlocked when the account meets the gold rank; the silver rank is
			// not checked here.
			if (unitDatabase != null && region == unitDatabase.speciesRegion)
				if (_TreeItemPosition.ContainsKey (curSpecies.ToString ()))
					AddTreeItem (curSpecies, unitDatabase.goldRank <= AccountManager.loggedInAccount.rank, InventoryManager.units.Any (e => e.species == curSpecies));
		}
		
	}
	
	void AddTreeItem (GameData.Vehicles.Species species, bool unlock, bool bought)
	{
		Transform item = NGUITools.AddChild (TreeParrent, TreeItem).transform;
		// Every item reports clicks to OnResearchUnitClick, which finds the item again through
		// UICamera.selectedObject.
		EventDelegate.Add (item.GetComponent < UIEventTrigger>().onClick, OnResearchUnitClick);
		// x is the column times 180 and y is the row times -110, so rows run downward: m60 at
		// (0,3) sits at (0, -330).
		item.localPosition = new Vector3(180f * _TreeItemPosition[species.ToString()].x, -110 * _TreeItemPosition [species.ToString()].y, 0);
		
		// Seteo de los parametros
		item.Find ("Label - Name").GetComponent <UILabel> ().text = Localization.Get (species.ToString());
		item.GetComponent <UISprite>().spriteName = species.ToString ();
		item.Find ("CEI/Level").GetComponent <UILabel> ().text = Mathf.RoundToInt (UpgradesInfo.GetCEIl (species, null, null)).ToString ();
		// Owned units are drawn at full opacity and the rest at half; the lock icon shows only
		// when the unit is neither unlocked nor owned.
		item.GetComponent <UISprite>().color = bought ? new Color(1,1,1,1) : new Color(1,1,1,0.5f);
		item.Find("Image - Lock").GetComponent <UISprite> ().enabled = !(unlock || bought);
		// This name is what OnResearchUnitClick and its deselect step look up in
		// SpeciesConformity.
		item.name = species.ToString();
	}
	
	public void OnResearchBuySilverClick ()
	{
		// A click is ignored while _Garage.timeRandomRoom is less than two seconds in the past or
		// lies in the future.
		if (_Garage.timeRandomRoom > DateTime.Now.AddSeconds(-2)) {
			return;
		}
		
		// The buttons are shown only by OnResearchUnitClick, which also sets treeViewingSpecies to
		// the clicked item.
		PurchaseUnit (treeViewingSpecies, Currency.Silver);
	}
	
	public void OnResearchBuyGoldClick ()
	{
		if (_Garage.timeRandomRoom > DateTime.Now.AddSeconds(-2)) {
			return;
		}
		
		PurchaseUnit (treeViewingSpecies, Currency.Gold);
	}

	void PurchaseUnit (GameData.Vehicles.Species species, Currency currency)
	{
		// Units that are already owned are skipped without a message.
		if (InventoryManager.units.Any(e => e.species == species)) {
			return;
		}
		
		// && binds tighter than ||, so each currency is compared only with its own balance. Prices
		// come from the label text written by OnResearchUnitClick, so Convert.ToInt32 throws if a
		// label does not hold a whole number. When funds are short, control passes to
		// _Garage.OnCoinsClick and nothing is bought.
		if (currency == Currency.Silver && AccountManager.loggedInAccount.silver < Convert.ToInt32 (lblPriceSilver.text) || currency == Currency.Gold && AccountManager.loggedInAccount.gold < Convert.ToInt32 (lblPriceGold.text)) {
			_Garage.OnCoinsClick ();
			return;
		}
		
		// The blocking message and the hidden buttons stop a second purchase from being started
		// while the request is pending.
		_Garage.showBlockMessage (Localization.Get ("please-wait"));
		btnResearchBuySilver.SetActive (false);
		btnResearchBuyGold.SetActive (false);
		// The callback runs when the inventory request finishes. The block message is closed on
		// every result; success refreshes the tank view and records the purchase, and any other
		// result shows the retry warning.
		InventoryManager.PurchaseUnit (species, currency, result => {
			GetComponent <MessageInfo>().CloseBlockMessage ();
			switch (result) {
				case InventoryManager.Operation.Result.Success:
					_TankParameters.SetTank ();
					Analytics.PurchaseUnit(species.ToString());
					break;
				default:
					_Garage.showWarningMessage (Localization.Get ("error-try-again"), 3);
					break;
			}
		});
	}
	
	public void OnResearchNATOClick ()
	{
		SelectRegion (GameData.Vehicles.RegionType.NATO);
	}

	public void OnResearchUSSRClick ()
	{
		SelectRegion (GameData.Vehicles.RegionType.USSR);
	}

	public void OnResearchOTHERClick ()
	{
		SelectRegion (GameData.Vehicles.RegionType.OTHER);
	}
	
	void SelectRegion (GameData.Vehicles.RegionType region)
	{
		// The chosen region's button is drawn white and the other two grey.
		sprBtnResearchNATO.color = (region == GameData.Vehicles.RegionType.NATO) ? new Color (1,1,1,1) : new Color (0.5f,0.5f,0.5f,1);
		sprBtnResearchUSSR.color = (region == GameData.Vehicles.RegionType.USSR) ? new Color (1,1,1,1) : new Color (0.5f,0.5f,0.5f,1);
		sprBtnResearchOTHER.color = (region == GameData.Vehicles.RegionType.OTHER) ? new Color (1,1,1,1) : new Color (0.5f,0.5f,0.5f,1);
		
		selectedUnit = null;
		// Destroy takes effect at the end of the frame, so the old items are still children of
		// TreeParrent while the new ones are added.
		ClearTree ();
		// The scroll view is reset both before and after the tree is filled, so the last reset
		// sees the new items.
		clippedPanelTree.GetComponent <UIScrollView>().ResetPosition();
		ChangeRegionUnits (region);
		clippedPanelTree.GetComponent <UIScrollView>().ResetPosition();
	}
	
	void ClearTree () {
		foreach (Transform child in TreeParrent.transform)
			Destroy (child.gameObject);
	}
}
