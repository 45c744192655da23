// The map's props, one of each kind where a map has them (terrain splats and chunks, LOD buildings, billboards,
// quality-gated and unit-quality objects, trees, destructibles, a pumpjack, a propeller), each with the materials or
// renderers that its graphics setting chooses from; the main menu's gamepad buttons with the NGUI camera; the full
// map's rulers with their cell prefab; the service messages; and the developer's test scene of world-map regions.
using UnityEngine;

public static partial class Scenes
{
	static partial void MapProps() {
		// Terrain splats in a row from the camera's start: the near ones keep the advanced material.
		TerrainSettings terrain = SceneTable.Create("Terrain", typeof(TerrainSettings)).GetComponent<TerrainSettings>();
		terrain.advancedMaterial = new Material { name = "Terrain Advanced" };
		terrain.basicMaterial = new Material { name = "Terrain Basic" };
		terrain.splats = new MeshRenderer[8];
		for (int i = 0; i < terrain.splats.Length; i++) {
			terrain.splats[i] = Part("Terrain/Splat" + i, new Vector3(60f * i, 0f, 0f));
			terrain.splats[i].sharedMaterial = terrain.advancedMaterial;
		}

		SimpleTerrain chunks = SceneTable.Create("Terrain Chunks", typeof(SimpleTerrain)).GetComponent<SimpleTerrain>();
		chunks.lod1Distance = 150f;
		chunks.lod2Distance = 300f;
		chunks.chunks = new SimpleTerrain.Chunk[2];
		for (int i = 0; i < chunks.chunks.Length; i++) {
			Vector3 at = new Vector3(0f, 0f, 400f * i);
			string path = "Terrain Chunks/Chunk" + i;
			chunks.chunks[i] = new SimpleTerrain.Chunk(new[] { Part(path + "/LOD0", at), Part(path + "/LOD1", at), Part(path + "/LOD2", at) },
				new Vector2(at.x, at.z), null);
		}

		SimpleLOD buildings = SceneTable.Create("Buildings", typeof(SimpleLOD)).GetComponent<SimpleLOD>();
		buildings.lods = new SimpleLOD.MyLOD[2];
		for (int i = 0; i < buildings.lods.Length; i++) {
			Vector3 at = new Vector3(-30f - 90f * i, 0f, 0f);
			string path = "Buildings/House" + i;
			buildings.lods[i] = new SimpleLOD.MyLOD {
				Lod0Renderers = new[] { Part(path + "/LOD0", at) },
				Lod1Renderers = new[] { Part(path + "/LOD1", at) },
				Lod2Renderers = new[] { Part(path + "/LOD2", at) }
			};
		}

		SimpleBillboard bushes = SceneTable.Create("Bushes", typeof(SimpleBillboard)).GetComponent<SimpleBillboard>();
		bushes.transforms = new[] { Part("Bushes/Bush0", new Vector3(20f, 0f, 0f)).transform,
			Part("Bushes/Bush1", new Vector3(0f, 0f, -20f)).transform, Part("Bushes/Bush2", new Vector3(-20f, 0f, 20f)).transform };

		GameObject lamps = SceneTable.Create("Street Lamps", typeof(SimpleQuality));
		lamps.GetComponent<SimpleQuality>().requiredLevel = SimpleQuality.QualityLevel.High;
		lamps.GetComponent<SimpleQuality>().requiredAction = SimpleQuality.Action.Deactivate;

		GameObject wreck = SceneTable.Create("Tank Wreck", typeof(MeshRenderer), typeof(UnitQualitySettings));
		UnitQualitySettings wreckQuality = wreck.GetComponent<UnitQualitySettings>();
		wreckQuality.rend = wreck.GetComponent<MeshRenderer>();
		wreckQuality.advancedMat = new Material { name = "Unit Advanced" };
		wreckQuality.basicMat = new Material { name = "Unit Basic" };

		GameObject tree = SceneTable.Create("Trees/Tree0", typeof(BoxCollider), typeof(SimpleTree));
		tree.transform.position = new Vector3(15f, 0f, 15f);
		tree.GetComponent<SimpleTree>().FallingCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1.5f, 90f));

		GameObject barrel = SceneTable.Create("Destructibles/Barrels0", typeof(BoxCollider), typeof(SimpleDestruction));
		barrel.transform.position = new Vector3(-15f, 0f, 15f);
		barrel.GetComponent<SimpleDestruction>().unharmedRenderer = Part("Destructibles/Barrels0/Unharmed", barrel.transform.position);
		barrel.GetComponent<SimpleDestruction>().destroyedRenderer = Part("Destructibles/Barrels0/Destroyed", barrel.transform.position);
		barrel.GetComponent<SimpleDestruction>().destroyedRenderer.enabled = false;

		SceneTable.Create("Oil Field/Pumpjack", typeof(Animation), typeof(Pumpjack));
		SceneTable.Create("Oil Field/Windmill/Rotor", typeof(Propeller));

		// The main menu's buttons, which a gamepad moves through (ButtonKeys) and the select key clicks (UICamera).
		SceneObjects objects = GameObject.Find("Scripts").GetComponent<SceneObjects>();
		GameMenu menu = GameObject.Find("UI Root/Game Menu").GetComponent<GameMenu>();
		objects.NGUICamera = SceneTable.Create("UI Root/Camera", typeof(Camera), typeof(UICamera)).GetComponent<UICamera>();
		ButtonKeys statistics = MenuButton("Button - Statistics", menu.OnPlayersStatisticsClick);
		ButtonKeys chat = MenuButton("Button - Chat", menu.OnChatClick);
		ButtonKeys friends = MenuButton("Button - Friends", menu.OnFriendsClick);
		statistics.startsSelected = true;
		statistics.primarySelectOnDown = chat;
		chat.primarySelectOnUp = statistics;
		chat.primarySelectOnDown = friends;
		friends.primarySelectOnUp = chat;
		objects.objBtnStatistics = statistics.gameObject;
		menu.objBtnChat = chat.gameObject;

		// The full map's side rulers (letters along the top, numbers down the left), laid out when the map first opens.
		ConstructFullMapSidePanel grid = objects.fullMapPanel.AddComponent<ConstructFullMapSidePanel>();
		SceneTable.Create("UI Root/Full Map Panel/Panel");
		grid.PanelTop = SceneTable.Create("UI Root/Full Map Panel/PanelTop", typeof(UIAnchor));
		grid.PanelLeft = SceneTable.Create("UI Root/Full Map Panel/PanelLeft", typeof(UIPanel), typeof(UIAnchor));
		SceneTable.Create("UI Root/Full Map Panel/PanelLeft/MainSideLine");
		grid.uiviewport = SceneTable.Create("UI Root/Full Map Panel/Viewport", typeof(UIAnchor));
		grid.uicamera = objects.NGUICamera.GetComponent<Camera>();
		grid.font = PrefabTable.Create(null, "Font", typeof(UIFont)).GetComponent<UIFont>();

		// The capture lines of the battle's objective.
		SceneTable.Create("UI Root/Service Messages", typeof(ServiceMessageClient)).GetComponent<ServiceMessageClient>().lblText =
			Widget<UILabel>("UI Root/Service Messages/Label");
	}

	// The full map's ruler cell (MinimapSideLineContainer): its sprite and its label, each placed by an anchor.
	static GameObject SideLine(string rest) {
		if (rest != "") return null;
		GameObject cell = PrefabTable.Create(null, "MinimapSideLineContainer", typeof(UIAnchor), typeof(UIPanel));
		PrefabTable.Create(cell, "MainSprite", typeof(UISprite), typeof(UIStretch));
		PrefabTable.Create(cell, "LabelContainer", typeof(UIAnchor));
		PrefabTable.Create(cell, "LabelContainer/Label", typeof(UILabel));
		return cell;
	}

	// A renderer of a prop at a place on the map.
	static MeshRenderer Part(string path, Vector3 position) {
		GameObject go = SceneTable.Create(path, typeof(MeshRenderer));
		go.transform.position = position;
		return go.GetComponent<MeshRenderer>();
	}

	// A button whose gamepad neighbours are itself until linked (the scene leaves no neighbour field blank).
	static ButtonKeys MenuButton(string name, EventDelegate.Callback onClick) {
		GameObject go = SceneTable.Create("UI Root/Main Menu/" + name, typeof(UIButton), typeof(ButtonKeys));
		go.GetComponent<UIButton>().onClick.Add(new EventDelegate(onClick));
		ButtonKeys keys = go.GetComponent<ButtonKeys>();
		foreach (System.Reflection.FieldInfo f in typeof(ButtonKeys).GetFields())
			if (f.FieldType == typeof(ButtonKeys)) f.SetValue(keys, keys);
		return keys;
	}

	// The developer's test scene of world-map regions (RegionsTest): an orthographic camera looking at a 2x2 grid of
	// region meshes with colliders, named as the region meshes are.
	static void Regions() {
		GameObject camera = SceneTable.Create("Main Camera", typeof(Camera));
		camera.tag = "MainCamera";
		camera.transform.position = new Vector3(0f, 0f, -10f);
		camera.GetComponent<Camera>().orthographic = true;
		camera.GetComponent<Camera>().orthographicSize = 512f;
		Mesh square = new Mesh { name = "Region", bounds = new Bounds(Vector3.zero, new Vector3(200f, 200f, 2f)) };
		string[] names = { "Region#10", "Region#9", "Region#2", "Region#1" };
		MeshRenderer[] regions = new MeshRenderer[names.Length];
		for (int i = 0; i < names.Length; i++) {
			GameObject region = SceneTable.Create("Regions/" + names[i], typeof(MeshFilter), typeof(MeshRenderer), typeof(MeshCollider));
			region.transform.position = new Vector3(i % 2 == 0 ? -100f : 100f, i < 2 ? 100f : -100f, 0f);
			region.GetComponent<MeshFilter>().sharedMesh = region.GetComponent<MeshCollider>().sharedMesh = square;
			regions[i] = region.GetComponent<MeshRenderer>();
		}
		GameObject.Find("Regions").AddComponent<RegionsTest>().regions = regions;
	}
}
