// The garage scene's clan part: the world map that the clan screen holds, a flat mesh per region of the World data.
using UnityEngine;

public static partial class Scenes
{
	static partial void GarageClans() {
		Clans clans = GameObject.Find("Scripts").GetComponent<Clans>();
		// The control panel and the member profile hold their labels, which hide with them when the player leaves.
		foreach (string[] panel in new[] { new[] { "panelClanControl", "lblControlClan" }, new[] { "panelMemberProfile", "lblMembers" } }) {
			typeof(Clans).GetField(panel[0]).SetValue(clans, SceneTable.Create("Scripts/" + panel[0]));
			foreach (System.Reflection.FieldInfo field in typeof(Clans).GetFields())
				if (field.Name.StartsWith(panel[1]) && field.FieldType == typeof(UILabel))
					field.SetValue(clans, SceneTable.Create("Scripts/" + panel[0] + "/" + field.Name, typeof(UILabel)).GetComponent<UILabel>());
		}
		// The invest panel's currency list runs Clans' handler when its value changes.
		clans.listCurrency = Widget<UIPopupList>("Scripts/Popup - Currency");
		clans.listCurrency.items.AddRange(new[] { "gold", "silver" });
		EventDelegate.Add(clans.listCurrency.onChange, clans.OnChangeCurrency);
		clans.panelWorldWar = SceneTable.Create("World War");
		clans.WorldMap = SceneTable.Create("World War/WorldMap", typeof(WorldMap));
		WorldMap map = clans.WorldMap.GetComponent<WorldMap>();
		map.WorldCamera = SceneTable.Create("World War/World Camera", typeof(Camera), typeof(UIViewport)).GetComponent<Camera>();
		// The regions lie in a grid of unit squares, six a row; WorldMap keys each by the number in its name. A tap's
		// ray from the world camera, which looks at the whole grid, hits a region's collider.
		map.WorldCamera.orthographic = true;
		map.WorldCamera.orthographicSize = 2.5f;
		map.WorldCamera.transform.position = new Vector3(3, -1, -10);
		map.lblRegionName = Widget<UILabel>("World War/Label - Region Name");
		map.lblRegionIndex = Widget<UILabel>("World War/Label - Region Index");
		int count = Resources.Load<WorldDatabase>("World").regions.Count;
		map.Regions = new MeshFilter[count];
		for (int i = 0; i < count; i++) {
			GameObject region = SceneTable.Create("World War/WorldMap/Region" + i, typeof(MeshFilter), typeof(MeshRenderer), typeof(MeshCollider));
			region.transform.localPosition = new Vector3(i % 6, -(i / 6), 0);
			map.Regions[i] = region.GetComponent<MeshFilter>();
			region.GetComponent<MeshCollider>().sharedMesh = map.Regions[i].mesh = new Mesh {
				vertices = new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(1, 1, 0), new Vector3(0, 1, 0) },
				triangles = new[] { 0, 1, 2, 0, 2, 3 },
				bounds = new Bounds(new Vector3(0.5f, 0.5f, 0), new Vector3(1, 1, 0.1f))
			};
		}
	}
}
