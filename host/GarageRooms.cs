// The garage's rooms screen: what OnlineGame and ListOfRooms reach by name or read as the scene held it.
using UnityEngine;

public static partial class Scenes
{
	static partial void GarageRooms() {
		OnlineGame rooms = GameObject.Find("Scripts").GetComponent<OnlineGame>();
		// The create-room form's player count, as the scene's label held it before a count is picked.
		rooms.lblCountPlayers = Widget<UILabel>("UI Root/Online Game/Create Room/Label - Players");
		rooms.lblCountPlayers.text = "8";
		// The create-room form's mode list runs OnlineGame's handler when its value changes.
		rooms.lstTypes = Widget<UIPopupList>("UI Root/Online Game/Create Room/Popup - Type");
		EventDelegate.Add(rooms.lstTypes.onChange, rooms.OnTypeGameChanged);
		// The filters start off ("-"), full and unavailable rooms hidden, as OnlineGame.DisableOnlineGame leaves them.
		rooms.lstFilterTypeGame = Widget<UIPopupList>("UI Root/Online Game/Filter/Popup - Type");
		rooms.lstFilterPlayers = Widget<UIPopupList>("UI Root/Online Game/Filter/Popup - Players");
		rooms.lstFilterMap = Widget<UIPopupList>("UI Root/Online Game/Filter/Popup - Map");
		rooms.lstFilterTypeGame.value = rooms.lstFilterPlayers.value = rooms.lstFilterMap.value = "-";
		rooms.filterFullRoom = Widget<UIToggle>("UI Root/Online Game/Filter/Toggle - Full");
		rooms.filterAvailableRoom = Widget<UIToggle>("UI Root/Online Game/Filter/Toggle - Available");
		rooms.filterFullRoom.value = rooms.filterAvailableRoom.value = true;
		// The scrolled list, whose rows Room0..Room9 ListOfRooms finds by name.
		ListOfRooms list = rooms.GetComponent<ListOfRooms>();
		rooms.clippedPanelRooms = SceneTable.Create("UI Root/Online Game/Rooms", typeof(UIPanel));
		list.clippedPanel = rooms.clippedPanelRooms.transform;
		list.RoomListParrent = SceneTable.Create("UI Root/Online Game/Rooms/List");
		list.ButtonItem = PrefabTable.Create(null, "Room", typeof(UISprite), typeof(UIEventTrigger));
		foreach (string label in new[] { "Label - Room Name", "Label - Players Count", "Label - Tanks Levels" })
			PrefabTable.Create(list.ButtonItem, label, typeof(UILabel));
		foreach (string image in new[] { "Image - Lock", "Image - Aviation", "Image - Time Of Day" })
			PrefabTable.Create(list.ButtonItem, image, typeof(UISprite));
		PrefabTable.Create(list.ButtonItem, "Image - Type", typeof(UISprite), typeof(UIStretch), typeof(UIAnchor));
		// The aviation filter starts checked: rooms with and without aviation are listed.
		rooms.filterAviation = Widget<UIToggle>("UI Root/Online Game/Filter/Toggle - Aviation");
		rooms.filterAviation.value = true;
	}

	static T Widget<T>(string path) where T : Component {
		return SceneTable.Create(path, typeof(T)).GetComponent<T>();
	}
}
