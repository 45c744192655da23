// The garage scene's Research and Workshop parts: the panels that hold the parameter bars the code finds by name,
// the lists' parents, and the list items that the code clones and finds by name.
using System;
using UnityEngine;

public static partial class Scenes
{
	static readonly string[] MainParameters = { "Health", "Armor", "Damage", "Speed", "Recharge", "TurretRotation" };

	static partial void GarageMain() {
		GameObject scripts = GameObject.Find("Scripts");
		Research research = scripts.GetComponent<Research>();
		research.panelResearch = SceneTable.Create("UI Root/Research", typeof(UIPanel));
		research.TreeParrent = SceneTable.Create("UI Root/Research/Tree");
		research.lblTanksName = Widget<UILabel>("UI Root/Research/Label - Name");
		// The prices sit on the buy buttons, which Research hides for an owned unit.
		research.btnResearchBuySilver = SceneTable.Create("UI Root/Research/Button - Buy Silver", typeof(UIButton));
		research.btnResearchBuyGold = SceneTable.Create("UI Root/Research/Button - Buy Gold", typeof(UIButton));
		EventDelegate.Add(research.btnResearchBuySilver.GetComponent<UIButton>().onClick, research.OnResearchBuySilverClick);
		EventDelegate.Add(research.btnResearchBuyGold.GetComponent<UIButton>().onClick, research.OnResearchBuyGoldClick);
		research.lblPriceSilver = Widget<UILabel>("UI Root/Research/Button - Buy Silver/Label - Price Silver");
		research.lblPriceGold = Widget<UILabel>("UI Root/Research/Button - Buy Gold/Label - Price Gold");
		research.TreeItem = MainItem("TreeItem", typeof(UIEventTrigger), "Label - Name", "CEI/Level", "Image - Lock", "Background Select");
		MainBars("UI Root/Research/Parameters/", "Research");
		// The tweens that slide the research panel and turn its arrow; the scene saved them stopped.
		SceneTable.Create("UI Root/Tween - Research", typeof(TweenPosition)).GetComponent<TweenPosition>().enabled = false;
		SceneTable.Create("UI Root/Tween - Arrow Research", typeof(TweenRotation)).GetComponent<TweenRotation>().enabled = false;

		Workshop workshop = scripts.GetComponent<Workshop>();
		workshop.panelWorkshop = SceneTable.Create("UI Root/Workshop", typeof(UIPanel));
		workshop.clippedBottomPanel = SceneTable.Create("UI Root/Workshop/Bottom Panel", typeof(UIPanel), typeof(UIScrollView));
		workshop.bottomPanelParent = SceneTable.Create("UI Root/Workshop/Bottom Panel/Items");
		MainBars("UI Root/Workshop/Parameters/", "Workshop");
		workshop.lblTanksName = Widget<UILabel>("UI Root/Workshop/Label - Name");
		// A module's description and prices, and a camouflage's prices, each on its panel.
		workshop.panelModuls = SceneTable.Create("UI Root/Workshop/Moduls");
		workshop.panelUpgradesParrent = SceneTable.Create("UI Root/Workshop/Moduls/Upgrades");
		workshop.lblSilverPriceModul = Widget<UILabel>("UI Root/Workshop/Moduls/Label - Price Silver");
		workshop.lblGoldPriceModul = Widget<UILabel>("UI Root/Workshop/Moduls/Label - Price Gold");
		workshop.panelCamouflages = SceneTable.Create("UI Root/Workshop/Camouflages");
		workshop.lblSilverPriceCamouflage = Widget<UILabel>("UI Root/Workshop/Camouflages/Label - Price Silver");
		workshop.lblGoldPriceCamouflage = Widget<UILabel>("UI Root/Workshop/Camouflages/Label - Price Gold");
		workshop.panelCamouflages.SetActive(false);
		workshop.TanksItem = MainItem("TanksItem", typeof(UIEventTrigger), "Label - Name", "CEI/Label - Level", "Background Select");
		PrefabTable.Create(workshop.TanksItem, "Button - Select", typeof(UIButton)).SetActive(false);
		workshop.ModulItem = MainItem("ModulItem", typeof(UIEventTrigger), "Label - Name", "Image - Modul", "Label - Level", "Image - Level", "Background Select");
		workshop.CamouflageItem = MainItem("CamouflageItem", typeof(UIButton), "Img Buy", "Background Select");
		workshop.LabelItem = PrefabTable.Create(null, "LabelItem", typeof(UILabel));
	}

	// A list item prefab: a sprite that is clicked, with its labels and sprites; a selection mark starts hidden.
	static GameObject MainItem(string name, Type click, params string[] parts) {
		GameObject item = PrefabTable.Create(null, name, typeof(UISprite), click);
		foreach (string part in parts) {
			string last = part.Substring(part.LastIndexOf('/') + 1);
			GameObject go = PrefabTable.Create(item, part, last.StartsWith("Label") || last == "Level" ? typeof(UILabel) : typeof(UISprite));
			if (part == "Background Select") go.GetComponent<UISprite>().enabled = false;
		}
		return item;
	}

	// The bars of each parameter (a base bar and a "Mid" bar over it) and their labels, found by name.
	static void MainBars(string path, string screen) {
		foreach (string p in MainParameters) {
			SceneTable.Create(path + "Progress Bar - " + screen + p, typeof(UISlider));
			SceneTable.Create(path + "Progress Bar - " + screen + p + "Mid", typeof(UISlider));
			SceneTable.Create(path + "Label - " + screen + p, typeof(UILabel));
		}
	}
}
