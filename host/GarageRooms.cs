// The garage's rooms screen: what OnlineGame and ListOfRooms reach by name or read as the scene held it.
using UnityEngine;

public static partial class Scenes
{
	static partial void GarageRooms() {
		OnlineGame rooms = GameObject.Find("Scripts").GetComponent<OnlineGame>();
		// The create-room form's player count, as the scene's label held it before a count is picked.
		rooms.lblCountPlayers = Widget<UILabel>("UI Root/Online Game/Create Room/Label - Players");
		rooms.lblCountPlayers.text = "8";
		// The filters start off ("-"), full and unavailable rooms hidden, as OnlineGame.DisableOnlineGame leaves them.
		rooms.lstFilterTypeGame = Widget<UIPopupList>("UI Root/Online Game/Filter/Popup - Type");
		rooms.lstFilterPlayers = Widget<UIPopupList>("UI Root/Online Game/Filter/Popup - Players");
		rooms.lstFilterMap = Widget<UIPopupList>("UI Root/Online Game/Filter/Popup - Map");
		rooms.lstFilterTypeGame.value = rooms.lstFilterPlayers.value = rooms.lstFilterMap.value = "-";
		rooms.filterFullRoom = Widget<UIToggle>("UI Root/Online Game/Filter/Toggle - Full");
		rooms.filterAvailableRoom = Widget<UIToggle>("UI Root/Online Game/Filter/Toggle - Available");
		rooms.filterFullRoom.value = rooms.filterAvailableRoom.value = true;
	}

	static T Widget<T>(string path) where T : Component {
		return SceneTable.Create(path, typeof(T)).GetComponent<T>();
	}
}
