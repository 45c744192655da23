// The scene table: each scene's root objects with their components, as the engine's scenes held them.
using System;
using System.Reflection;
using UnityEngine;

public static partial class Scenes
{
	public static void Register() {
		SceneTable.Register(0, "Login", Login);
		SceneTable.Register(1, "Garage", Garage);
		foreach (GameData.GameMap map in Enum.GetValues(typeof(GameData.GameMap)))
			SceneTable.Register(2 + (int)map, map.ToString(), Map);
		NpcPrefabs();
		Prefabs.Register();
		PrefabTable.Register("MinimapSideLineContainer", SideLine);
		SceneTable.Register(100, "Regions", Regions);
	}

	static void Login() {
		Login login = SceneTable.Create("Scripts", typeof(Login), typeof(MessageInfo)).GetComponent<Login>();
		login.panelExit = SceneTable.Create("UI Root/panelExit", typeof(UIPanel));
		login.panelExit.SetActive(false);
		SceneTable.Create("OnlineClient", typeof(OnlineClient));
		SceneTable.Create("InputManager", typeof(InputManager));
		Music();
	}

	static void Garage() {
		SceneTable.Create("Scripts", typeof(Garage), typeof(OnlineGame), typeof(ListOfRooms), typeof(Workshop), typeof(Research),
			typeof(TankParameters), typeof(Clans), typeof(MessageInfo));
		SceneTable.Create("Main Camera", typeof(Camera), typeof(GarageRotateCamera)).tag = "MainCamera";
		// The garage building (blank art) with its two textures; NewYear chooses one by the date and shows the snow in the holidays.
		NewYear newYear = SceneTable.Create("Garage Model", typeof(MeshRenderer), typeof(NewYear)).GetComponent<NewYear>();
		newYear.garage = newYear.GetComponent<MeshRenderer>();
		newYear.garage.sharedMaterial = new Material { name = "Garage" };
		newYear.defaultTexture = new Texture2D { name = "Garage Default" };
		newYear.snowTexture = new Texture2D { name = "Garage Snow" };
		newYear.snowGo = SceneTable.Create("Garage Model/Snow");
		newYear.snowGo.SetActive(false);
		Music();
		GarageStart();
		GarageMain();
		GarageMenus();
		GarageChat();
		GarageClans();
		GarageRooms();
	}

	// The garage's parts by screen, each in a file of its own.
	static partial void GarageStart();
	static partial void GarageMain();
	static partial void GarageMenus();
	static partial void GarageChat();
	static partial void GarageClans();
	static partial void GarageRooms();
	static partial void MapProps();

	// A battle map: the game scripts, the camera with its sight effects, the sky, and the HUD, whose shared
	// widgets are the same objects in every script that holds them.
	static void Map() {
		GameObject scripts = SceneTable.Create("Scripts", typeof(Game), typeof(SceneObjects), typeof(MessageInfo));
		GameObject camera = SceneTable.Create("Main Camera", typeof(Camera), typeof(TOD_Camera), typeof(Zoom), typeof(NightVision), typeof(ThermalVision));
		camera.tag = "MainCamera";
		camera.GetComponent<Zoom>().enabled = false;
		camera.GetComponent<NightVision>().enabled = false;
		camera.GetComponent<ThermalVision>().enabled = false;
		GameObject sky = SceneTable.Create("Sky", typeof(TOD_Sky), typeof(TOD_Time), typeof(TOD_Weather), typeof(CloudsSettings), typeof(ShadowsSettings));
		sky.GetComponent<CloudsSettings>().weather = sky.GetComponent<TOD_Weather>();
		sky.GetComponent<ShadowsSettings>().sky = sky.GetComponent<TOD_Sky>();
		SceneTable.Create("DestructionManager", typeof(DestructionManager));
		SceneTable.Create("SoundManager", typeof(SoundManager));

		SceneObjects objects = scripts.GetComponent<SceneObjects>();
		objects.game = scripts.GetComponent<Game>();
		SceneTable.Create("UI Root", typeof(UIRoot));
		UnitHUD hud = SceneTable.Create("UI Root/HUD", typeof(UnitHUD)).GetComponent<UnitHUD>();
		// The HUD starts with no target highlighted.
		PrefabTable.KeepNull(hud, "target");
		GameMenu menu = SceneTable.Create("UI Root/Game Menu", typeof(GameMenu)).GetComponent<GameMenu>();
		// The battle's chat, saved hidden; the game menu switches it on.
		menu._Chat = Widget<Chat>("UI Root/Game Menu/_Chat");
		menu._Chat.TabItem = ChatTabItem();
		menu._Chat.gameObject.SetActive(false);
		PlayersStatistics statistics = SceneTable.Create("UI Root/Players Statistics", typeof(PlayersStatistics)).GetComponent<PlayersStatistics>();
		objects.game.playersStatistics = objects.playersStatistics = statistics;
		menu.panelRoundResults = SceneTable.Create("UI Root/Round Results", typeof(RoundResults));
		// The statistics table is a panel of its own that the game shows and hides, with the team titles it finds by path.
		Share("UI Root/Players Statistics/Panel", "panelStatistics", statistics);
		for (int team = 1; team <= 2; team++) {
			SceneTable.Create("UI Root/Players Statistics/Panel/Center/Table - " + (team == 1 ? "One" : "Two") + "/Title/Image - Team " + team, typeof(UISprite));
			for (int i = 0; i < 8; i++)
				Row("UI Root/Players Statistics/Panel/Item" + team + i, "Image - Background", "Image - Unit", "Image - Rank", "Label - Nickname", "Label - Frags", "Label - Deaths");
		}
		for (int i = 0; i < 5; i++)
			Row("UI Root/Round Results/Winner " + i, "Label - Nickname", "Label - Prize", "Image - Rank");

		Share("UI Root/Game Panel", "gamePanel", menu, objects);
		Share("UI Root/Main Menu", "mainMenu", menu, objects);
		foreach (string field in new[] { "minimap", "minimapPanel", "joystick", "touchpad", "btFirePrimary", "btFireSecondary",
			"btChangeCameraMode", "btShootSmoke", "btNightVision", "btRadio", "imgNightVision" })
			Share("UI Root/Game Panel/" + field, field, hud, objects);
		// Each damaged module's indicator holds its repair timer, and both hide when the repair ends.
		foreach (string module in new[] { "Track", "Engine", "Turret", "Weapon", "Fire" }) {
			GameObject indicator = Share("UI Root/Game Panel/objModul" + module, "objModul" + module, objects);
			Share("UI Root/Game Panel/objModul" + module + "/lblModul" + module, "lblModul" + module, objects);
			indicator.SetActive(false);
		}
		Share("UI Root/Players Statistics/Button - Spawn", "btnSpawn", statistics, objects);
		Share("UI Root/Players Statistics/Button - Spawn Chat", "btnSpawnChat", statistics, objects);
		objects.btnSpawn.gameObject.AddComponent<Collider2D>();
		objects.btnSpawnChat.gameObject.AddComponent<Collider2D>();
		// The full map is an overlay that the player opens; it starts hidden.
		objects.fullMapPanel = SceneTable.Create("UI Root/Full Map Panel");
		objects.fullMap = SceneTable.Create("UI Root/Full Map");
		objects.fullMapPanel.SetActive(false);
		objects.fullMap.SetActive(false);
		MapProps();
	}

	// Rows of a table that the code finds by name, each with its labels and sprites.
	static void Row(string path, params string[] parts) {
		foreach (string part in parts) SceneTable.Create(path + "/" + part, part.StartsWith("Label") ? typeof(UILabel) : typeof(UISprite));
	}

	// One scene object held in a field of that name (in any case) by several scripts, as a GameObject, a
	// Transform or the component that the first holder's field names; the object is returned.
	static GameObject Share(string path, string field, params Component[] holders) {
		const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase;
		Type part = holders[0].GetType().GetField(field, flags).FieldType;
		GameObject go = part == typeof(GameObject) || part == typeof(Transform) ? SceneTable.Create(path) : SceneTable.Create(path, part);
		foreach (Component holder in holders) {
			FieldInfo f = holder.GetType().GetField(field, flags);
			f.SetValue(holder, f.FieldType == typeof(GameObject) ? go : f.FieldType == typeof(Transform) ? go.transform : (object)go.GetComponent(f.FieldType));
		}
		return go;
	}

	static void Music() {
		GameObject music = SceneTable.Create("LoginMusic", typeof(AudioSource), typeof(PlayMusic));
		music.GetComponent<PlayMusic>().music = music.GetComponent<AudioSource>();
	}
}
