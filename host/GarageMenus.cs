// The garage's menus in the scene table: the profile panel, the settings with their sub-screens, and the shop's product buttons.
using UnityEngine;

public static partial class Scenes
{
	static partial void GarageMenus() {
		GameObject scripts = GameObject.Find("Scripts");
		Garage garage = scripts.GetComponent<Garage>();
		garage.panelProfile = SceneTable.Create("Profile", typeof(UIPanel), typeof(PlayerProfile));

		// Settings, on the Garage's object: its panel, the four sub-screens and the graphics lists.
		Settings settings = scripts.AddComponent<Settings>();
		settings.panelSettings = SceneTable.Create("Settings", typeof(UIPanel));
		settings.panelControls = SceneTable.Create("Settings/Controls", typeof(UIPanel));
		settings.panelGraphics = SceneTable.Create("Settings/Graphics", typeof(UIPanel));
		settings.panelOther = SceneTable.Create("Settings/Other", typeof(UIPanel));
		settings.panelJoystick = SceneTable.Create("Settings/Joystick", typeof(UIPanel), typeof(SettingsJoystick));
		foreach (string field in new[] { "lstGraphicsQualityTerrain", "lstGraphicsQualitySkys", "lstGraphicsQualityUnits", "lstGraphicsQualityTextures", "lstGraphicsQualityShadows" }) {
			UIPopupList list = SceneTable.Create("Settings/Graphics/" + field, typeof(UIPopupList)).GetComponent<UIPopupList>();
			// The textures' index is stored as 2 - index; the others are read as 0 low, 1 the advanced default.
			list.items.AddRange(field == "lstGraphicsQualityTextures" ? new[] { "low", "medium", "high" } : new[] { "low", "high" });
			typeof(Settings).GetField(field).SetValue(settings, list);
		}

		// Control positions: each control is found by its name when clicked, pressed and released. The scene lays them
		// out as the defaults put them (x, y, size; the chat window is half as high, night vision 1.244 times lower).
		GameObject positions = SceneTable.Create("Settings/ControlsPosition", typeof(UIPanel), typeof(SettingsControlsPosition));
		SettingsControlsPosition position = positions.GetComponent<SettingsControlsPosition>();
		settings._SettingsControlsPosition = position;
		string[] names = { "firePrimary", "fireSecondary", "cameraMode", "minimap", "leftJoystick", "chat", "chatWindow", "smoke", "nightVision", "radio" };
		Vector3[] layout = { new Vector3(-200, 150, 135), new Vector3(-90, 290, 135), new Vector3(-63, 410, 115), new Vector3(0, 0, 250), new Vector3(150, 150, 250),
			new Vector3(0, 0, 59), new Vector3(10, 0, 400), new Vector3(-180, 378, 100), new Vector3(56, -20, 112), new Vector3(45, 70, 80) };
		for (int i = 0; i < names.Length; i++) {
			string name = names[i];
			GameObject control = SceneTable.Create("Settings/ControlsPosition/" + name, typeof(UISprite), typeof(UIEventTrigger));
			control.transform.localPosition = new Vector3(layout[i].x, layout[i].y);
			UISprite sprite = control.GetComponent<UISprite>();
			sprite.width = (int)layout[i].z;
			sprite.height = Mathf.RoundToInt(layout[i].z / (name == "chatWindow" ? 2 : name == "nightVision" ? 1.244f : 1));
			SceneTable.Create("Settings/ControlsPosition/" + name + "/Selected", typeof(UISprite)).GetComponent<UISprite>().enabled = false;
			UIEventTrigger trigger = control.GetComponent<UIEventTrigger>();
			EventDelegate.Add(trigger.onClick, position.OnControlButtonClick);
			EventDelegate.Add(trigger.onPress, position.OnControlButtonPress);
			EventDelegate.Add(trigger.onRelease, position.OnControlButtonRelease);
			typeof(SettingsControlsPosition).GetField(name).SetValue(position, control.transform);
		}
		positions.SetActive(false);

		// Joystick buttons: a row's first child is its label, named after the binding; axis rows say "Axis".
		SettingsJoystick joystick = settings.panelJoystick.GetComponent<SettingsJoystick>();
		string[] bindings = { "primaryWeapon", "secondaryWeapon", "changeWeapon", "nightVision", "map", "camera", "select", "menu", "smoke", "radio",
			"tankForwardBack", "tankLeftRight", "turretUpDown", "turretLeftRight", "menuUpDown", "menuLeftRight" };
		for (int i = 0; i < bindings.Length; i++) {
			string name = bindings[i], row = "Settings/Joystick/" + name + (i < 10 ? "Button" : "Axis");
			EventDelegate.Add(SceneTable.Create(row, typeof(UIButton)).GetComponent<UIButton>().onClick, joystick.OnAssignJoystickButtonClick);
			UILabel label = SceneTable.Create(row + "/" + name, typeof(UILabel)).GetComponent<UILabel>();
			typeof(SettingsJoystick).GetField("lbl" + char.ToUpper(name[0]) + name.Substring(1)).SetValue(joystick, label);
		}

		// The shop: premium and coin products are buttons whose price label picks the product.
		garage.panelShop = SceneTable.Create("Shop", typeof(UIPanel));
		garage.panelPremiumAccount = SceneTable.Create("Shop/Premium", typeof(UIPanel));
		garage.panelCoins = SceneTable.Create("Shop/Coins", typeof(UIPanel));
		garage.panelPremiumConfirmation = SceneTable.Create("Shop/PremiumConfirmation", typeof(UIPanel));
		Products("Shop/Premium/Premium", garage.OnBuyPremiumAccountClick, "2.99$", "8.99$", "17.99$");
		Products("Shop/Coins/Coins", garage.OnBuyCoinsClick, "Free", "Share on twitter", "Share on facebook",
			"0.99$", "2.99$", "6.99$", "11.99$", "19.99$", "34.99$", "59.99$", "99.99$");
	}

	// Buttons path0, path1, ... each with its "Label - Price" and the handler that reads it.
	static void Products(string path, EventDelegate.Callback handler, params string[] prices) {
		for (int i = 0; i < prices.Length; i++) {
			EventDelegate.Add(SceneTable.Create(path + i, typeof(UIButton)).GetComponent<UIButton>().onClick, handler);
			SceneTable.Create(path + i + "/Label - Price", typeof(UILabel)).GetComponent<UILabel>().text = prices[i];
		}
	}
}
