/*
 * Runs the garage workshop screen. A bottom scroll row lists one of three things, depending on the
 * current menu: the player's tanks of one region sorted by CEI, the camouflages, or the upgrade
 * types split into moduls and ammunition. An info panel above it is built from stacked labels.
 * Menu and region clicks set curWorkshopMenu or the region and start ClearBottomPanelForFilling,
 * which waits for any scroll spring to stop, destroys the row's children and refills it through
 * FillingBottomList. Item clicks turn the clicked object's name back into a species, upgrade type
 * or camouflage number, preview the choice on the Garage model, and buy or select buttons call
 * InventoryManager with callbacks that close the blocking message and refresh the row. Leaving the
 * screen or switching tabs puts the inventory's current unit and camouflage back on the preview.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MongoDB.Bson;
using Tanktastic;
using static GameData.Vehicles;
using Object = UnityEngine.Object;

public class Workshop : MonoBehaviour
{
	/// <summary>
	/// One entry of the tanks row: the rounded result of UpgradesInfo.GetCEIl and the region read
	/// from the unit database, cached per species in _dUnitsCEI.
	/// </summary>
	public struct SpeciesWithCEI
	{
		public Species species;
		public int cei;
		public RegionType region;
	}
	private Garage _Garage;
	private TankParameters _TankParameters;

	public GameObject clippedBottomPanel;
	public GameObject clippedPanelParameters;
	public GameObject clippedPanelUpgrades;
	public GameObject panelWorkshop;
	public GameObject panelInfo;
	public GameObject panelMainMenu;
	public GameObject btnShowPanel;
	public GameObject panelUpgradesTanks;
	public GameObject panelUpgradesModuls;
	public GameObject panelUpgradesOther;
	public GameObject panelCamouflages;
	public GameObject panelModuls;
	public UISprite backgroundBottomPanel;
	public UIWidget backgroundPanelUpgrades;
	public UISprite sprBtnWorkshopNATO;
	public UISprite sprBtnWorkshopUSSR;
	public UISprite sprBtnWorkshopOTHER;
	public UISprite imgBtnCamouflages;
	public UISprite imgBtnModuls;
	public UISprite imgBtnAmmunition;
	public GameObject TanksItem;
	public GameObject CamouflageItem;
	public GameObject ModulItem;
	public GameObject bottomPanelParent;
	public GameObject panelUpgradesParrent;
	public GameObject LabelItem;
	public UILabel lblTanksName;
	public GameObject objBtnSelectCamouflage;
	public GameObject objBtnBuySilverCamouflage;
	public GameObject objBtnBuyGoldCamouflage;
	public GameObject objBtnBuySilverModul;
	public GameObject objBtnBuyGoldModul;
	public UILabel lblGoldPriceModul;
	public UILabel lblSilverPriceModul;
	public UILabel lblGoldPriceCamouflage;
	public UILabel lblSilverPriceCamouflage;
	public UIButton btnBuySilverModul;
	public UIButton btnBuyGoldModul;
	public UIFont regularFont;
	public UIFont headFont;
	
	/// <summary>
	/// Region whose tanks are listed and whose button is drawn white.
	/// </summary>
	private RegionType currentRegion;
	/// <summary>
	/// Chooses what FillingBottomList builds, and lets each menu click return early when its row is
	/// already shown.
	/// </summary>
	private WorkshopMenus curWorkshopMenu;
	/// <summary>
	/// Species highlighted in the tanks row and shown on the preview; Species.Default when the
	/// current unit's card is not in the listed region.
	/// </summary>
	private Species _selectedSpecies;
	/// <summary>
	/// Camouflage number applied to the preview; when it differs from the unit's equipped
	/// camouflage, leaving the tab reapplies the equipped one.
	/// </summary>
	private byte selectedCamouflageName;
	private UpgradesInfo.UpgradeType selectedModulType;
	/// <summary>
	/// Level read from the card's label when the card was selected, not the stored modification
	/// level.
	/// </summary>
	private int selectedModulTypeLevel;
	/// <summary>
	/// Count of camouflage cards, numbered 0 to 37; each number also indexes
	/// Preferences.camouflagesMult and names the sprite "camouflageSmall_" plus the number.
	/// </summary>
	private int _camouflagesCount = 38;
	
	/// <summary>
	/// Filled by ShowTanks for every inventory unit; entries are updated on later visits and only
	/// DisableWorkshop empties it.
	/// </summary>
	public Dictionary<Species, SpeciesWithCEI> _dUnitsCEI = new Dictionary<Species, SpeciesWithCEI>();

	public Transform selectedUnit;
	public Transform selectedCamouflage;
	private Transform selectedModul;
	/// <summary>
	/// Base prices from the current unit's database, loaded in OnCamouflagesClick and multiplied
	/// per camouflage on each card click.
	/// </summary>
	private int basicSilverCamoPrice;
	private int basicGoldCamoPrice;

	/// <summary>
	/// True while a modification or camouflage purchase waits for its callback; card clicks in
	/// those rows return early until the callback clears it.
	/// </summary>
	public bool _nowBuying = false;
	
	/// <summary>
	/// The workshop and moduls panels are switched on so their scroll views are active when
	/// InitializeSizeElements resets them half a second later and hides them again.
	/// </summary>
	private void Awake()
	{
		_Garage = GetComponent<Garage>();
		_TankParameters = GetComponent<TankParameters>();
		panelWorkshop.SetActive(true);
		panelUpgradesModuls.SetActive(true);
		panelModuls.SetActive(true);
		Invoke("InitializeSizeElements", 0.5f);
	}

	// Установка начальных размеров объектов
	private void InitializeSizeElements()
	{
		clippedBottomPanel.GetComponent<UIScrollView>().ResetPosition();
		clippedPanelParameters.GetComponent<UIScrollView>().ResetPosition();
		clippedPanelUpgrades.GetComponent<UIScrollView>().ResetPosition();
		panelWorkshop.SetActive(false);
		panelUpgradesModuls.SetActive(false);
		panelModuls.SetActive(false);
	}

	/// <summary>
	/// Needs a current unit; the tanks menu is set before ShowTanks so the refill coroutine builds
	/// the tank row.
	/// </summary>
	public void EnableWorkshop()
	{
		if (InventoryManager.currentUnit == null) return;
		panelWorkshop.SetActive(true);
		curWorkshopMenu = WorkshopMenus.Tanks;
		_TankParameters.InitializeProgressBarsWorkshop();
		ShowTanks();
	}

	/// <summary>
	/// Puts the inventory's current unit and camouflage back on the preview if the workshop left
	/// another one showing, then hides the panels and destroys both generated lists.
	/// </summary>
	public void DisableWorkshop()
	{
		if (_selectedSpecies != InventoryManager.currentUnit.species)
		{
			_Garage.StartCoroutine(_Garage.AddTankToPreview(InventoryManager.currentUnit));
		}
		if (selectedCamouflageName != InventoryManager.currentUnit.camouflage)
		{
			_Garage.objCurrentUnit.GetComponent<UnitGameLogic>().StartCoroutine(_Garage.objCurrentUnit.GetComponent<UnitGameLogic>().SetCamouflage(InventoryManager.currentUnit.camouflage));
		}
		curWorkshopMenu = WorkshopMenus.Default;
		panelWorkshop.SetActive(false);
		panelModuls.SetActive(false);
		ClearUpgradeInfo();
		ClearBottomPanel();
		// With the cache emptied, the next ShowTanks adds every entry again, region lookup
		// included.
		_dUnitsCEI.Clear();
	}

	public void OnHidePanelClick()
	{
		EnablePanel(false);
	}

	public void OnShowPanelClick()
	{
		EnablePanel(true);
	}	
	
	/// <summary>
	/// The workshop, info and main menu panels switch together, and the show button is visible
	/// exactly when they are hidden.
	/// </summary>
	private void EnablePanel(bool enable)
	{
		panelWorkshop.SetActive(enable);
		panelInfo.SetActive(enable);
		panelMainMenu.SetActive(enable);
		btnShowPanel.SetActive(!enable);
	}

	public void OnUpgradesTanksClick()
	{
		// Returning early keeps an open tanks row from being rebuilt and losing its selection.
		if (curWorkshopMenu == WorkshopMenus.Tanks) return;
		curWorkshopMenu = WorkshopMenus.Tanks;
		if (selectedCamouflageName != InventoryManager.currentUnit.camouflage)
		{
			_Garage.objCurrentUnit.GetComponent<UnitGameLogic>().StartCoroutine(_Garage.objCurrentUnit.GetComponent<UnitGameLogic>().SetCamouflage(InventoryManager.currentUnit.camouflage));
		}
		ShowTanks();
	}

	/// <summary>
	/// Recomputes the CEI of every inventory unit from its current modifications, so purchases made
	/// since the last visit show up, then lists the current unit's region.
	/// </summary>
	private void ShowTanks()
	{
		panelUpgradesTanks.SetActive(true);
		panelUpgradesModuls.SetActive(false);
		panelUpgradesOther.SetActive(false);
		panelCamouflages.SetActive(false);
		panelModuls.SetActive(false);
		ClearUpgradeInfo();
		foreach (Unit unit in InventoryManager.units)
		{
			var list = UpgradesInfo.GetEffectsSummary(unit.species, unit.availableModifications);
			SpeciesWithCEI species;
			// A new species gets its region looked up once; a known species only gets its CEI
			// refreshed. SpeciesWithCEI is a struct, so the copy read from the dictionary has to
			// be written back for the new value to stay.
			if(!_dUnitsCEI.ContainsKey(unit.species))
			{
				species.species = unit.species;
				species.cei = Mathf.RoundToInt(UpgradesInfo.GetCEIl(unit.species, unit.availableModifications, list));
				UnitDatabase db = ListUnitDatabase.GetUnitDatabase(unit.species);
				species.region = db.speciesRegion;
				_dUnitsCEI.Add(unit.species, species);
			}
			else
			{
				species = _dUnitsCEI[unit.species];
				species.cei = Mathf.RoundToInt(UpgradesInfo.GetCEIl(unit.species, unit.availableModifications, list));
				_dUnitsCEI[unit.species] = species;
			}
		}
		UnitDatabase currentUnitDb = ListUnitDatabase.GetUnitDatabase(InventoryManager.currentUnit.species);
		// The region is passed in, so the fill does not read currentRegion. Without a SpringPanel
		// the row is built within this call; otherwise it is built in a later frame.
		StartCoroutine(ClearBottomPanelForFilling(currentUnitDb.speciesRegion));
		currentRegion = currentUnitDb.speciesRegion;
		sprBtnWorkshopNATO.color = currentRegion == RegionType.NATO ? Color.white : Color.gray;
		sprBtnWorkshopUSSR.color = currentRegion == RegionType.USSR ? Color.white : Color.gray;
		sprBtnWorkshopOTHER.color = currentRegion == RegionType.OTHER ? Color.white : Color.gray;
	}

	/// <summary>
	/// Sorts by CEI from high to low. With 120 and 95, species1 = 120 returns -1, so it comes
	/// first. Equal values return 0, and List.Sort gives such entries no guaranteed order.
	/// </summary>
	private int SpeciesComparison(SpeciesWithCEI species1, SpeciesWithCEI species2)
	{
		if (species1.cei > species2.cei)
		{
			return -1;
		}
		return species1.cei < species2.cei ? 1 : 0;
	}

	/// <summary>
	/// Takes the cached entries of one region, sorts them and lays them out with AddTankItem, then
	/// tries to highlight the current unit's card.
	/// </summary>
	private void FillingListOfTanks(RegionType region)
	{
		var listTanks = new List<SpeciesWithCEI>();
		foreach (KeyValuePair<Species, SpeciesWithCEI> speciesWithCei in _dUnitsCEI)
		{
			if (region == speciesWithCei.Value.region)
				listTanks.Add(speciesWithCei.Value);
		}
		if (listTanks.Count > 1)
			listTanks.Sort(SpeciesComparison);
		for (var i = 0; i < listTanks.Count; i++)
		{
			AddTankItem(listTanks[i], i);
		}
		clippedBottomPanel.GetComponent<UIScrollView>().ResetPosition();
		// The selection resets on every fill. In a region without the current unit nothing is
		// highlighted and _selectedSpecies stays Species.Default.
		selectedUnit = null;
		_selectedSpecies = Species.Default;
		UnitDatabase db = ListUnitDatabase.GetUnitDatabase(InventoryManager.currentUnit.species);
		if (region == db.speciesRegion)
		{
			// AddTankItem names each card after its species, so GameObject.Find locates the
			// current unit's card by that name among active scene objects.
			GameObject selUnit = GameObject.Find(InventoryManager.currentUnit.species.ToString());
			if (selUnit != null)
			{
				selectedUnit = selUnit.transform;
				_selectedSpecies = InventoryManager.currentUnit.species;
				selectedUnit.GetComponent<UISprite>().color = new Color(1f,1f, 1f);
				selectedUnit.Find("Background Select").GetComponent<UISprite>().enabled = true;
				var offset = selUnit.transform.localPosition.x;
				// Cards sit at x = 230 * index. With a background width of 1000 and the card at
				// 920 (index 4), 920 > 781, so the row moves left by 920 - 1000 + 230 = 150.
				if (offset > backgroundBottomPanel.width - 219)
				{
					var moveSizeX = offset - backgroundBottomPanel.width + 230;
					clippedBottomPanel.transform.localPosition = new Vector3(clippedBottomPanel.transform.localPosition.x -moveSizeX, 0);
				}
			}
		}
		// The name label and parameters always show the current unit, even when another region is
		// listed.
		lblTanksName.text = Localization.Get(InventoryManager.currentUnit.species.ToString());
		_TankParameters.StartParameters(InventoryManager.currentUnit);
	}

	/// <summary>
	/// Builds one tank card at x = 230 * position, drawn at 0.6 alpha until selected. The card's
	/// object name is the species name, which OnTankListClick maps back through SpeciesConformity.
	/// </summary>
	private void AddTankItem(SpeciesWithCEI unit, int position)
	{
		Transform item = NGUITools.AddChild(bottomPanelParent, TanksItem).transform;
		EventDelegate.Add(item.GetComponent<UIEventTrigger>().onClick, OnTankListClick);
		item.localPosition = new Vector3(230*position,0,0);
		item.Find("Label - Name").GetComponent<UILabel>().text = Localization.Get(unit.species.ToString());
		item.Find("CEI/Label - Level").GetComponent<UILabel>().text = unit.cei.ToString();
		item.GetComponent<UISprite>().spriteName = unit.species.ToString();
		item.GetComponent<UISprite>().color = new Color(1f,1f, 1f, 0.6f);
		// The select button is wired here but is shown only by OnTankListClick, for a species
		// other than the current unit.
		EventDelegate.Add(item.transform.Find("Button - Select").GetComponent<UIButton>().onClick, OnSelectTankClick);
		item.name = unit.species.ToString();
	}

	/// <summary>
	/// Clicking the species already selected does nothing. Otherwise the tank is previewed and its
	/// parameters shown, the previous card is dimmed and its select button hidden, and the clicked
	/// card is highlighted.
	/// </summary>
	private void OnTankListClick()
	{
		var species = SpeciesConformity[UICamera.selectedObject.name];
		if (_selectedSpecies == species) return;
		
		_selectedSpecies = species;
		// The preview is built from the inventory unit with this species; cards come from
		// _dUnitsCEI, which ShowTanks fills from InventoryManager.units.
		_Garage.StartCoroutine(_Garage.AddTankToPreview(InventoryManager.units.Find(e => e.species == _selectedSpecies)));
		_TankParameters.ShowUnitParameters(_selectedSpecies, true);
		
		if (selectedUnit != null)
		{
			selectedUnit.GetComponent<UISprite>().color = new Color(1f,1f, 1f, 0.6f);
			selectedUnit.Find("Background Select").GetComponent<UISprite>().enabled = false;
			selectedUnit.Find("Button - Select").gameObject.SetActive(false);
		}
		selectedUnit = UICamera.selectedObject.transform;
		lblTanksName.text = Localization.Get(_selectedSpecies.ToString());
		if (_selectedSpecies != InventoryManager.currentUnit.species)
		{
			selectedUnit.Find("Button - Select").gameObject.SetActive(true);
		}
		selectedUnit.GetComponent<UISprite>().color = new Color(1f,1f, 1f);
		selectedUnit.Find("Background Select").GetComponent<UISprite>().enabled = true;
	}

	public void OnSelectTankClick()
	{
		// Returns while Garage.timeRandomRoom is later than two seconds before now.
		if(_Garage.timeRandomRoom > DateTime.Now.AddSeconds(-2)) return;
		_Garage.showBlockMessage(Localization.Get("please-wait"));
		ObjectId id = InventoryManager.units.Find(e => e.species == _selectedSpecies).Id;
		InventoryManager.SelectUnit(id, result =>
		{
			GetComponent<MessageInfo>().CloseBlockMessage();
			switch (result)
			{
				case InventoryManager.Operation.Result.Success:
					// On success only the select button is hidden; the highlight stays, and
					// TankParameters.SetTank refreshes the displayed unit.
					selectedUnit.Find("Button - Select").gameObject.SetActive(false);
					_TankParameters.SetTank();
					break;
				default:
					_Garage.showWarningMessage(Localization.Get("error-try-again"), 3);
					break;
			}
			
		});
	}

	/// <summary>
	/// Clicking the region already listed does nothing; the USSR and OTHER handlers below work the
	/// same way.
	/// </summary>
	public void OnWorkshopNATOClick()
	{
		if (currentRegion != RegionType.NATO)
		{
			SelectRegion(RegionType.NATO);
		}
	}

	public void OnWorkshopUSSRClick()
	{
		if (currentRegion != RegionType.USSR)
		{
		
			SelectRegion(RegionType.USSR);
		}
	}

	public void OnWorshopOTHERClick()
	{
		if (currentRegion != RegionType.OTHER)
		{
		
			SelectRegion(RegionType.OTHER);
		}
	}
	
	/// <summary>
	/// If the preview shows a tank other than the current unit, the current unit is put back first,
	/// because the refill clears the selection. The gray of 0.5 matches Color.gray used in
	/// ShowTanks.
	/// </summary>
	private void SelectRegion(RegionType region)
	{
		if (_selectedSpecies != Species.Default && _selectedSpecies != InventoryManager.currentUnit.species)
		{
			_Garage.StartCoroutine(_Garage.AddTankToPreview(InventoryManager.currentUnit));
		}
		StartCoroutine(ClearBottomPanelForFilling(region));
		sprBtnWorkshopNATO.color = region == RegionType.NATO ? new Color(1f, 1f, 1f, 1f) : new Color(0.5f, 0.5f, 0.5f, 1f);
		sprBtnWorkshopUSSR.color = region == RegionType.USSR ? new Color(1f, 1f, 1f, 1f) : new Color(0.5f, 0.5f, 0.5f, 1f);
		sprBtnWorkshopOTHER.color = region == RegionType.OTHER ? new Color(1f, 1f, 1f, 1f) : new Color(0.5f, 0.5f, 0.5f, 1f);
		currentRegion = region;
	}

	/// <summary>
	/// Switches the upper panel to the upgrades view. If the tanks tab left another species
	/// selected, it resets to the current unit's name, parameters and preview, and it restores the
	/// equipped camouflage before opening the moduls row. Also called after a successful camouflage
	/// select.
	/// </summary>
	public void OnUpgradesModulsClick()
	{
		panelUpgradesTanks.SetActive(false);
		panelUpgradesModuls.SetActive(true);
		panelUpgradesOther.SetActive(false);
		panelCamouflages.SetActive(false);
		ClearUpgradeInfo();
		panelModuls.SetActive(false);
		if (_selectedSpecies != InventoryManager.currentUnit.species)
		{
			_selectedSpecies = InventoryManager.currentUnit.species;
			lblTanksName.text = Localization.Get(_selectedSpecies.ToString());
			GetComponent<TankParameters>().StartParameters(InventoryManager.currentUnit);
			_Garage.StartCoroutine(_Garage.AddTankToPreview(InventoryManager.currentUnit));
		}
		if (selectedCamouflageName != InventoryManager.currentUnit.camouflage)
		{
			_Garage.objCurrentUnit.GetComponent<UnitGameLogic>().StartCoroutine(_Garage.objCurrentUnit.GetComponent<UnitGameLogic>().SetCamouflage(InventoryManager.currentUnit.camouflage));
		}
		// If the moduls menu is already current, OnModulsClick returns and the row is not rebuilt.
		OnModulsClick();
	}

	/// <summary>
	/// Moduls and ammunition share the bottom row; FillinfListOfModifications builds either one
	/// from the same type list.
	/// </summary>
	public void OnModulsClick()
	{
		if (curWorkshopMenu == WorkshopMenus.Moduls)
		{
			return;
		}
		curWorkshopMenu = WorkshopMenus.Moduls;
		imgBtnCamouflages.color = new Color(0.5f, 0.5f, 0.5f, 1f);
		imgBtnModuls.color = new Color(1f, 1f, 1f, 1f);
		imgBtnAmmunition.color = new Color(0.5f, 0.5f, 0.5f, 1f);
		StartCoroutine(ClearBottomPanelForFilling());
	}
	
	public void OnAmmunitionClick()
	{
		if (curWorkshopMenu == WorkshopMenus.Ammunition)
		{
			return;
		}
		curWorkshopMenu = WorkshopMenus.Ammunition;
		imgBtnCamouflages.color = new Color(0.5f, 0.5f, 0.5f, 1f);
		imgBtnModuls.color = new Color(0.5f, 0.5f, 0.5f, 1f);
		imgBtnAmmunition.color = new Color(1f, 1f, 1f, 1f);
		StartCoroutine(ClearBottomPanelForFilling());
	}

	/// <summary>
	/// Keeps each permitted type that the current species has with at least one level. With moduls,
	/// types whose byte value is above 100 are skipped; otherwise types below 100 are skipped.
	/// </summary>
	private void FillinfListOfModifications(bool moduls)
	{
		var speciesUpgrades = UpgradesInfo.GetSpeciesUpgrades(InventoryManager.currentUnit.species);
		// Only listed types advance the index, so cards stay packed 239 apart without gaps.
		int index = 0;
		foreach (UpgradesInfo.UpgradeType type in UpgradesInfo.permittedUpgradeTypes)
		{
			if (!speciesUpgrades.Contains(type) || UpgradesInfo.GetLevelCount(InventoryManager.currentUnit.species, type) <= 0 || moduls && (byte)type > 100 || !moduls && (byte)type < 100)
			{
				continue;
			}
			AddModulItem(type, index);
			index++;
		}
		clippedBottomPanel.GetComponent<UIScrollView>().ResetPosition();
	}

	/// <summary>
	/// The level shown is the owned level capped at the species' level count: a stored level 5 with
	/// 3 levels shows 3. Without the modification the label shows 0 and the level image is hidden.
	/// The card is named with the type's byte value as text for SelectModulItem and
	/// AddModulToInventory.
	/// </summary>
	private void AddModulItem(UpgradesInfo.UpgradeType type, int number)
	{
		Transform item = NGUITools.AddChild(bottomPanelParent, ModulItem).transform;
		EventDelegate.Add(item.GetComponent<UIEventTrigger>().onClick, OnModulsListItemClick);
		item.localPosition = new Vector3(number * 239, 0f);
		item.Find("Label - Name").GetComponent<UILabel>().text = Localization.Get(type.ToString());
		item.Find("Image - Modul").GetComponent<UISprite>().spriteName = type.ToString();
		Unit.Modification modif = InventoryManager.currentUnit.availableModifications.Find(e => e.type == type);
		int lev = 0;
		if (modif != null)
		{
			var levelCount = UpgradesInfo.GetLevelCount(InventoryManager.currentUnit.species, type);
			lev = modif.level > levelCount ? levelCount : modif.level;
			item.Find("Label - Level").GetComponent<UILabel>().text = lev.ToString();
			item.Find("Image - Level").GetComponent<UISprite>().spriteName = "level" + lev;
			item.Find("Image - Level").GetComponent<UISprite>().enabled = true;
        }
		else
		{
			item.Find("Label - Level").GetComponent<UILabel>().text = "0";
			item.Find("Image - Level").GetComponent<UISprite>().enabled = false;
			item.Find("Image - Level").GetComponent<UISprite>().spriteName = "level1";
		}
		item.name = ((byte)type).ToString();
	}

	public void OnModulsListItemClick()
	{
		// Ignored during a purchase so selectedModulType cannot change before the callback uses
		// it.
		if (_nowBuying) return;
		
		SelectModulItem(UICamera.selectedObject.transform);
	}

	/// <summary>
	/// Highlights the card and reads its level from the label. Below the maximum, it shows the next
	/// level's info and parameters with the buy buttons: a label of 2 with 3 levels shows level 3.
	/// At the maximum it shows the done text, the unit's own parameters and no buy buttons.
	/// </summary>
	private void SelectModulItem(Transform modul)
	{
		if (!panelModuls.activeSelf)
		{
			panelModuls.SetActive(true);
			panelUpgradesModuls.SetActive(false);
		}
		ClearUpgradeInfo();

		if (selectedModul != null)
		{
			selectedModul.Find("Background Select").GetComponent<UISprite>().enabled = false;
		}

		selectedModul = modul;
		selectedModul.Find("Background Select").GetComponent<UISprite>().enabled = true;
		UpgradesInfo.UpgradeType type = (UpgradesInfo.UpgradeType) Convert.ToByte(selectedModul.name);
		selectedModulType = type;
		int maxLevel = UpgradesInfo.GetLevelCount(InventoryManager.currentUnit.species, type);
		selectedModulTypeLevel = Convert.ToInt32(selectedModul.Find("Label - Level").GetComponent<UILabel>().text);
		if (maxLevel > selectedModulTypeLevel)
		{
			UpgradesInfo.Level infoByLevel = UpgradesInfo.GetLevel(InventoryManager.currentUnit.species, type, selectedModulTypeLevel + 1);
			ShowUpgradeInfo(infoByLevel, type, maxLevel, selectedModulTypeLevel);
			clippedPanelUpgrades.GetComponent<UIScrollView>().ResetPosition();
			_TankParameters.ShowUpgradeParameters(type);
			objBtnBuyGoldModul.SetActive(true);
			objBtnBuySilverModul.SetActive(true);
        }
		else
		{
			ShowUpgradeInfoModulDone(type);
			_TankParameters.ShowUnitParameters(InventoryManager.currentUnit.species, true);
			objBtnBuyGoldModul.SetActive(false);
			objBtnBuySilverModul.SetActive(false);
		}
	}

	/// <summary>
	/// After a purchase, finds the card by its byte-value name, writes the new level and reselects
	/// it, which rebuilds the info for the following level or the done text. Returns if no active
	/// object has that name.
	/// </summary>
	public void AddModulToInventory(UpgradesInfo.UpgradeType type, int level)
	{
		Transform item = GameObject.Find(((byte)type).ToString())?.transform;
		if (item == null) return;

		item.Find("Label - Level").GetComponent<UILabel>().text = level.ToString();
		item.Find("Image - Level").GetComponent<UISprite>().enabled = true;
		item.Find("Image - Level").GetComponent<UISprite>().spriteName = "level" + level;
		SelectModulItem(item);
	}

	/// <summary>
	/// Stacks labels downward. Height starts at 0 and each AddLabelOnInfo returns its label's
	/// height, which is subtracted, so a 30-high title puts the next label at -30. Fixed gaps of
	/// 10, 15 and 10 separate the groups.
	/// </summary>
	private void ShowUpgradeInfo(UpgradesInfo.Level info, UpgradesInfo.UpgradeType type, int maxLevel, int curLevel)
	{
		var height = 0;
		height -= AddLabelOnInfo("Title", Localization.Get(type.ToString()), headFont, new Color32(253, 184, 19, 255), height, 28);
		if (maxLevel > 1)
		{
			height -= AddLabelOnInfo("Level", Localization.Get("level") + " " + (curLevel + 1), regularFont, new Color32(253, 184, 19, 255), height, 21);
		}
		height -= 10;
		height -= AddLabelOnInfo("Description", Localization.Get("description" + type), regularFont, new Color32(255, 255, 255, 255), height, 21);
		height -= 15;
		height -= AddLabelOnInfo("Effects", Localization.Get("upgrade-effects"), regularFont, new Color32(253, 184, 19, 255), height, 23);
		for (int i = 0; i < info.effects.Count; i++)
		{
			// Effects whose description entry is "value indifferent" show only their name. Other
			// effects skip zero values and show a sign: 5 becomes " +5" and -3 becomes " -3",
			// because the number carries its own minus, followed by the effect's suffix.
			if (UpgradesInfo.effectDescriptions[info.effects[i].type].Equals("value indifferent"))
			{
				height -= AddLabelOnInfo("Effect" + i, Localization.Get(info.effects[i].type.ToString()), regularFont, new Color32(255, 255, 255, 255), height, 21);
			}
			else
			{
				if(info.effects[i].value == 0f)
				{
					continue;
				}
				var sign = info.effects[i].value > 0f ? " +" : " ";
				height -= AddLabelOnInfo("Effect" + i, (Localization.Get(info.effects[i].type.ToString())) + sign + info.effects[i].value + UpgradesInfo.effectSuffixes[info.effects[i].type], regularFont, new Color32(255, 255, 255, 255), height, 21);
			}
		}
		height -= 10;
		int notMeetCount = 0;
		if (info.requirements.Count > 0)
		{
			for (int i = 0; i < info.requirements.Count; i++)
			{
				// A requirement is unmet when the unit has no modification of that type or has it
				// below the required level; the header is added before the first unmet one only.
				if (InventoryManager.currentUnit.availableModifications.All(e => e.type != info.requirements[i].type) || 
				    InventoryManager.currentUnit.availableModifications.Any(e => e.type == info.requirements[i].type && e.level < info.requirements[i].level))
				{
					if (notMeetCount == 0)
					{
						height -= AddLabelOnInfo("Requirements", Localization.Get("requirements"), regularFont, new Color32(253, 184, 19, 255), height, 23);
					}
					height -= AddLabelOnInfo("Requirement" + i, Localization.Get(info.requirements[i].type.ToString()) + " " + info.requirements[i].level, regularFont, new Color32(255, 255, 255, 255), height, 21);
					notMeetCount++;
				}
			}
		}
		// Any unmet requirement disables both buy buttons. The prices written here are parsed back
		// by the buy handlers as the amount to pay.
		btnBuyGoldModul.isEnabled = notMeetCount <= 0;
		btnBuySilverModul.isEnabled = notMeetCount <= 0;
		lblGoldPriceModul.text = info.priceGold.ToString();
		lblSilverPriceModul.text = info.priceSilver.ToString();
	}

	private void ShowUpgradeInfoModulDone(UpgradesInfo.UpgradeType type)
	{
		var height = 0;
		height -= AddLabelOnInfo("Title", Localization.Get(type.ToString()), headFont, new Color32(253, 184, 19, 255), height, 28);
		AddLabelOnInfo("Text", Localization.Get("all-upgrades-done"), regularFont, new Color32(255, 255, 255, 255), height, 23);
	}

	/// <summary>
	/// Adds a label under panelUpgradesParrent at y = position, 2 narrower than the background, and
	/// returns its height after text, width and font size are set, for the caller's running offset.
	/// </summary>
	private int AddLabelOnInfo(string name, string text, UIFont font, Color32 color, int position, int scale)
	{
		var item = NGUITools.AddChild(panelUpgradesParrent, LabelItem);
		var lblItem = item.GetComponent<UILabel>();
		lblItem.bitmapFont = font;
		lblItem.text = text;
		lblItem.color = color;
		lblItem.width = Mathf.RoundToInt(backgroundPanelUpgrades.width - 2);
		item.transform.localPosition = new Vector3(0, position);
		lblItem.fontSize = scale;
		item.name = "Label" + name;
		return lblItem.height;
	}

	/// <summary>
	/// Shares the two-second timeRandomRoom guard with tank selection; the price is the label text
	/// set by ShowUpgradeInfo.
	/// </summary>
	public void OnBuySilverModulClick()
	{
		if(_Garage.timeRandomRoom > DateTime.Now.AddSeconds(-2)) return;
		
		PurchaseModification(Convert.ToInt32(lblSilverPriceModul.text), Currency.Silver);
	}

	public void OnBuyGoldModulClick()
	{
		if(_Garage.timeRandomRoom > DateTime.Now.AddSeconds(-2)) return;
		
		PurchaseModification(Convert.ToInt32(lblGoldPriceModul.text), Currency.Gold);
	}

	/// <summary>
	/// If the balance in the chosen currency is below the price, the coins screen opens instead.
	/// Otherwise the screen is blocked, _nowBuying is set, and on success the tank data and the
	/// card are refreshed from the unit's new level.
	/// </summary>
	private void PurchaseModification(int price, Currency currency)
	{
		if (currency == Currency.Silver && AccountManager.loggedInAccount.silver < price ||
		    currency == Currency.Gold && AccountManager.loggedInAccount.gold < price)
		{
			_Garage.OnCoinsClick();
			return;
		}
		_Garage.showBlockMessage(Localization.Get("please-wait"));
		_nowBuying = true;
		InventoryManager.PurchaseModification(InventoryManager.currentUnit.Id, selectedModulType, currency, result =>
		{
			GetComponent<MessageInfo>().CloseBlockMessage();
			_nowBuying = false;
			switch (result)
			{
				case InventoryManager.Operation.Result.Success:
					_TankParameters.SetTank();
					AddModulToInventory(selectedModulType, InventoryManager.currentUnit.availableModifications.Find(e => e.type == selectedModulType).level);
					// Analytics event
					Analytics.PurchaseUpgrade(InventoryManager.currentUnit.species.ToString(), selectedModulType.ToString());
					break;
				default:
					_Garage.showWarningMessage(Localization.Get("error-try-again"), 3);
					break;
			}
            
		});
	}

	private void ClearUpgradeInfo()
	{
		// Destroys every label ShowUpgradeInfo or ShowUpgradeInfoModulDone added, then scrolls the
		// panel back.
		foreach (Transform destroyTransform in panelUpgradesParrent.transform)
		{
			Destroy(destroyTransform.gameObject);
		}
		clippedPanelUpgrades.GetComponent<UIScrollView>().ResetPosition();
	}

	/// <summary>
	/// Base prices are loaded before the refill so card clicks can compute each camouflage price.
	/// </summary>
	public void OnCamouflagesClick()
	{
		if (curWorkshopMenu == WorkshopMenus.Camouflages) return;
		curWorkshopMenu = WorkshopMenus.Camouflages;
		imgBtnCamouflages.color = new Color(1f, 1f, 1f, 1f);
		imgBtnModuls.color = new Color(0.5f, 0.5f, 0.5f, 1f);
		imgBtnAmmunition.color = new Color(0.5f, 0.5f, 0.5f, 1f);
		UnitDatabase db = ListUnitDatabase.GetUnitDatabase(InventoryManager.currentUnit.species);
		basicGoldCamoPrice = db.goldCamoPrice;
		basicSilverCamoPrice = db.silverCamoPrice;
		StartCoroutine(ClearBottomPanelForFilling());
	}

	private void FillingListOfCamouflages()
	{
		for (byte i = 0; i < _camouflagesCount; i++)
		{
			AddCamouflageItem(i);
		}
		clippedBottomPanel.GetComponent<UIScrollView>().ResetPosition();
		// AddCamouflageItem keeps the equipped camouflage's new item in selectedCamouflage. Items are
		// 143 apart, and the row is scrolled when that item lies within 140 of the right edge.
		var offset = selectedCamouflage.localPosition.x;
		// With a background width of 1000 and camouflage 7 equipped at 1001, 1001 > 860, so the
		// row moves left by 1001 - 1000 + 145 = 146.
		if (offset > backgroundBottomPanel.width - 140)
		{
			var moveSizeX = offset - backgroundBottomPanel.width + 145;
			clippedBottomPanel.transform.localPosition = new Vector3(clippedBottomPanel.transform.localPosition.x - moveSizeX, 0);
		}
	}

	/// <summary>
	/// Card at x = 143 * number. The "Img Buy" marker shows cameras the unit owns, and the name is
	/// the number as text for OnCamouflagesListItemClick.
	/// </summary>
	private void AddCamouflageItem(byte camouflage)
	{
		Transform item = NGUITools.AddChild(bottomPanelParent, CamouflageItem).transform;
		EventDelegate.Add(item.GetComponent<UIButton>().onClick, OnCamouflagesListItemClick);
		item.localPosition = new Vector3(camouflage * 143, 0f);
		item.Find("Img Buy").GetComponent<UISprite>().enabled = InventoryManager.currentUnit.camouflages.Contains(camouflage);
		if (InventoryManager.currentUnit.camouflage == camouflage)
		{
			selectedCamouflage = item;
			selectedCamouflageName = camouflage;
			selectedCamouflage.Find("Background Select").GetComponent<UISprite>().enabled = true;
		}
		item.GetComponent<UIButton>().normalSprite = "camouflageSmall_" + camouflage;
		item.GetComponent<UISprite>().spriteName = "camouflageSmall_" + camouflage;
		item.name = camouflage.ToString();
	}

	/// <summary>
	/// Applies the clicked camouflage to the preview at once. Each price is the base price times
	/// Preferences.camouflagesMult for that number, passed through Utils.Round2SignificantInt. An
	/// owned camouflage gets the select button; any other gets the two buy buttons.
	/// </summary>
	public void OnCamouflagesListItemClick()
	{
		if (_nowBuying) return;
		
		if (selectedCamouflage != null)
		{
			selectedCamouflage.Find("Background Select").GetComponent<UISprite>().enabled = false;
		}
		selectedCamouflage = UICamera.selectedObject.transform;
		selectedCamouflage.Find("Background Select").GetComponent<UISprite>().enabled = true;
		if (!panelCamouflages.activeSelf)
		{
			panelCamouflages.SetActive(true);
			panelUpgradesModuls.SetActive(false);
		}
		selectedCamouflageName = Convert.ToByte(selectedCamouflage.name);
		_Garage.objCurrentUnit.GetComponent<UnitGameLogic>().StartCoroutine(_Garage.objCurrentUnit.GetComponent<UnitGameLogic>().SetCamouflage(selectedCamouflageName));
		lblGoldPriceCamouflage.text = Utils.Round2SignificantInt(basicGoldCamoPrice * Preferences.camouflagesMult[selectedCamouflageName]).ToString();
		lblSilverPriceCamouflage.text = Utils.Round2SignificantInt(basicSilverCamoPrice * Preferences.camouflagesMult[selectedCamouflageName]).ToString();
		if(InventoryManager.currentUnit.camouflages.Contains(selectedCamouflageName))
		{
			objBtnBuyGoldCamouflage.SetActive(false);
			objBtnBuySilverCamouflage.SetActive(false);
			objBtnSelectCamouflage.SetActive(true);
		}
		else
		{
			objBtnBuyGoldCamouflage.SetActive(true);
			objBtnBuySilverCamouflage.SetActive(true);
			objBtnSelectCamouflage.SetActive(false);
        }
	}

	public void OnSelectCamouflageClick()
	{
		_Garage.showBlockMessage(Localization.Get("please-wait"));
		// On success OnUpgradesModulsClick returns to the moduls view; by then
		// selectedCamouflageName is what the server stored.
		InventoryManager.SelectCamouflage(InventoryManager.currentUnit.Id, selectedCamouflageName, result =>
		{
			GetComponent<MessageInfo>().CloseBlockMessage();
			switch (result)
			{
				case InventoryManager.Operation.Result.Success:
					OnUpgradesModulsClick();
					break;
				default:
					_Garage.showWarningMessage(Localization.Get("error-try-again"), 3);
					break;
			}

		});
	}

	public void OnBuyGoldCamouflageClick()
	{
		// Both camouflage buy handlers read their price back from the label set on the card click.
		PurchaseCamouflage(Convert.ToInt32(lblGoldPriceCamouflage.text), Currency.Gold, selectedCamouflageName);
	}

	public void OnBuySilverCamouflageClick()
	{
		PurchaseCamouflage(Convert.ToInt32(lblSilverPriceCamouflage.text), Currency.Silver, selectedCamouflageName);
	}

	/// <summary>
	/// Same balance check as PurchaseModification. The buy buttons are hidden before the request;
	/// on success the card gets its owned marker, and the select button appears only when the card
	/// is clicked again.
	/// </summary>
	private void PurchaseCamouflage(int price, Currency currency, byte camouflage)
	{
		if (currency == Currency.Silver && AccountManager.loggedInAccount.silver < price ||
		    currency == Currency.Gold && AccountManager.loggedInAccount.gold < price)
		{
			_Garage.OnCoinsClick();
			return;
		}
		_Garage.showBlockMessage(Localization.Get("please-wait"));
		_nowBuying = true;
		objBtnBuyGoldCamouflage.SetActive(false);
		objBtnBuySilverCamouflage.SetActive(false);
		InventoryManager.PurchaseCamouflage(InventoryManager.currentUnit.Id, camouflage, currency, result =>
		{
			GetComponent<MessageInfo>().CloseBlockMessage();
			_nowBuying = false;
			switch (result)
			{
				case InventoryManager.Operation.Result.Success:
					// _nowBuying blocked card clicks during the request, so selectedCamouflage is
					// still the purchased card.
					selectedCamouflage.Find("Img Buy").GetComponent<UISprite>().enabled = true;
					// Analytics event
					Analytics.PurchaseCamouflage(InventoryManager.currentUnit.species.ToString(), camouflage.ToString());
					break;
				default:
					_Garage.showWarningMessage(Localization.Get("error-try-again"), 3);
					break;
			}
			
		});
	}
	
	/// <summary>
	/// Only swaps panels; curWorkshopMenu and the bottom row stay as they were.
	/// </summary>
	public void OnUpgradesOtherClick()
	{
		panelUpgradesTanks.SetActive(false);
		panelUpgradesModuls.SetActive(false);
		panelUpgradesOther.SetActive(true);
	}
	
	/// <summary>
	/// A SpringPanel on the scroll view is checked before the row is rebuilt. If none exists, the
	/// row is cleared and refilled in the first step of StartCoroutine. Otherwise it waits frame by
	/// frame until the spring is disabled. The NATO default matters only to the tanks menu.
	/// </summary>
	IEnumerator ClearBottomPanelForFilling(RegionType region = RegionType.NATO)
	{
		if (clippedBottomPanel.GetComponent<SpringPanel>() == null)
		{
			ClearBottomPanel();
			FillingBottomList(region);
			yield return new WaitForEndOfFrame();
		}
		else
		{
			while (clippedBottomPanel.GetComponent<SpringPanel>().enabled)
			{
				yield return new WaitForEndOfFrame();
			}
			ClearBottomPanel();
			FillingBottomList(region);
		}
	}

	/// <summary>
	/// Default and Others build nothing, so the row stays empty.
	/// </summary>
	private void FillingBottomList(RegionType region)
	{
		switch (curWorkshopMenu)
		{
			case WorkshopMenus.Tanks:
				FillingListOfTanks(region);
				break;
			case WorkshopMenus.Camouflages:
				FillingListOfCamouflages();
				break;
			case WorkshopMenus.Moduls:
				FillinfListOfModifications(true);
				break;
			case WorkshopMenus.Ammunition:
				FillinfListOfModifications(false);
				break;
		}
	}

    /// <summary>
    /// Destroys every card under bottomPanelParent and scrolls the row back to its start.
    /// </summary>
    private void ClearBottomPanel()
	{
		foreach (Transform destroyTransform in bottomPanelParent.transform)
		{
			Destroy(destroyTransform.gameObject);
		}
		clippedBottomPanel.GetComponent<UIScrollView>().ResetPosition();
	}
	
	/// <summary>
	/// Default marks the workshop as closed and also lets the first menu click pass its
	/// early-return check.
	/// </summary>
	private enum WorkshopMenus : byte
	{
		Default,
		Tanks,
		Camouflages,
		Moduls,
		Ammunition,
		Others
	}
}
