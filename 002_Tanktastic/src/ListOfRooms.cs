using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The list reuses at most 10 row objects named Room0..Room9 for every room. Scrolling moves one
/// row from one end to the other and refills it with another room's data.
/// </summary>
public class ListOfRooms : MonoBehaviour {
	
	public GameObject 	ButtonItem;			// Ссылка на префаб: элемент списка комнат
	public GameObject	RoomListParrent;	// Ссылка на список комнат (чтобы сделать родителем)
	
	public Dictionary<string, GameObject>	ShowingRooms = new Dictionary<string, GameObject>(); // Хеш-таблица для отображаемых игр
	private Dictionary<string, ServerInstance>	_ServerInstances = new Dictionary<string, ServerInstance>(); // Хеш-таблица для всех игр
	private List<string>						_ServerInstancesList = new List<string>(); // Список идентификаторов комнат
	
	/// <summary>
	/// numFirstRoom and numLastRoom are row numbers in 0..9 that wrap around as rows are recycled.
	/// </summary>
	private int numFirstRoom = 0;		//  Комната, которая сейчас будет перемещена с верха на низ
	private int numLastRoom = 9;		//  Комната, которая сейчас будет перемещена с низа  на верх
	/// <summary>
	/// This is the index in _ServerInstancesList one past the last room shown, so rooms
	/// [_indexBottomRoom-10, _indexBottomRoom) are on screen.
	/// </summary>
	private int _indexBottomRoom;		// Индекс последний игры
	private float prevPanelPosition = 207;
	private int _countRoomPrefabs;		// Какое количество префабов, отображается в игре
	private int _iRoom;
	
	public ServerInstance selectedServerInstance;
	
	// Ссылка на компонент общего вида с комнатами
	public Transform clippedPanel;

	private OnlineGame _OnlineGame;
	private Garage _Garage;
	
	private void Start() {
		_OnlineGame = GetComponent<OnlineGame>();
		_Garage = GetComponent<Garage>();
	}
	
	private void Update() {
		if (_Garage.nowShowing != Garage.MenuItem.OnlineGame) {
			return;
		}
		// Each row is 73 units tall. After the panel scrolls a full row past the last threshold,
		// one row is recycled, and the threshold then moves 73 in that direction.
		if (clippedPanel.localPosition.y > prevPanelPosition + 73 && _indexBottomRoom < _ServerInstancesList.Count) {
			ChangePosition(numFirstRoom, true);
		} // С верха на низ
		if (clippedPanel.localPosition.y < prevPanelPosition && _indexBottomRoom - 10 > 0) {
			ChangePosition(numLastRoom, false);
		} // С низа на верх
	}
	
	private void ChangePosition(int number, bool TopToBottom) {
		// The row is looked up by name, so row names must stay unique and stay within
		// Room0..Room9.
		GameObject room = GameObject.Find("Room" + number); // Кого менять?
		string idTempRoom = room.GetComponent<RoomItem>().serverInstance.instanceId;
		if (ShowingRooms.ContainsKey(idTempRoom)) {
			ShowingRooms.Remove(idTempRoom); // Удаляем из хеш-таблицы
		}
		int direction = 1; // Направление : (+)Top->Bottom, (-)Bottom->Top  
		int offset = 0; // На сколько элементов новый элемент должен быть выше или ниже по списку
		// When scrolling up, the new row takes the room 11 places above the bottom index, which is
		// the one just above the current top. For example, with bottom index 15 that is room 4.
		if (TopToBottom == false) {
			offset = 11;
			direction = -1;
		}	
		// Add throws if that room id is already a key, so the row's old id has to be removed
		// above.
		ShowingRooms.Add(_ServerInstancesList[_indexBottomRoom - offset], room); // Добавляем обновленные данные
		ReplaceRoomInfo(_ServerInstances[_ServerInstancesList[_indexBottomRoom - offset]], room); // Заменяем информацию у элемента
		room.transform.localPosition = new Vector3(0, -73 * (_iRoom - offset)); // Размещаем
		_indexBottomRoom += direction;
		_iRoom += direction;
		prevPanelPosition += direction * 73; // Фиксируем расстояние, насколько скроллим
		numFirstRoom += direction;
					
		if (numFirstRoom < 0) {
			numFirstRoom = 9;
		}
		if (numFirstRoom > 9) {
			numFirstRoom = 0;
		}
					
		numLastRoom += direction;
		if (numLastRoom < 0) {
			numLastRoom = 9;
		}
		if (numLastRoom > 9) {
			numLastRoom = 0;
		}
	}
	
	/// <summary>
	/// Изменяет информацию о комнате
	/// </summary>
	/// <param name="game">объект, какая комната берется за основу</param>
	/// <param name="room">объект, кого корректируем</param>
	private void ReplaceRoomInfo(ServerInstance game, GameObject room) {
		(room.transform.Find("Label - Room Name")).GetComponent<UILabel>().text = game.roomName;
		// Recycled rows have to restore the highlight themselves, because the selection follows
		// the room and not the row object.
		if (selectedServerInstance != null && selectedServerInstance.instanceId == game.instanceId) {
			room.GetComponent<UISprite>().spriteName = "listitem_select";
		} else {
			room.GetComponent<UISprite>().spriteName = "listitem_background";
		}
		(room.transform.Find("Image - Lock")).GetComponent<UISprite>().enabled = game.password;
		(room.transform.Find("Image - Aviation")).GetComponent<UISprite>().enabled = game.aviation;
		(room.transform.Find("Image - Time Of Day")).GetComponent<UISprite>().spriteName = game.timeMode.ToString().ToLower();

		var gameModeImg = room.transform.Find("Image - Type");
		switch (game.gameMode.ToString()) { // GameMode = DM | TDM | CTF
			case "DM":
				gameModeImg.GetComponent<UISprite>().spriteName = "image_DM";
				gameModeImg.GetComponent<UIStretch>().relativeSize = new Vector2(0.6f, 0.32f);
				gameModeImg.GetComponent<UIAnchor>().relativeOffset.x = 0.03f;
				break;
			case "TDM":
				gameModeImg.GetComponent<UISprite>().spriteName = "image_TDM";
				gameModeImg.GetComponent<UIStretch>().relativeSize = new Vector2(0.6f, 0.32f);
				gameModeImg.GetComponent<UIAnchor>().relativeOffset.x = 0.03f;
				break;
			case "CTF":
				gameModeImg.GetComponent<UISprite>().spriteName = "image_flag";
				gameModeImg.GetComponent<UIStretch>().relativeSize = new Vector2(0.3f, 0.35f);
				// The CTF offset is set here but not in AddRoomItem, so a recycled row can hold an
				// offset left from a DM or TDM row.
				gameModeImg.GetComponent<UIAnchor>().relativeOffset.x = 0.07f;
				break;
			default: break;
		}
		(room.transform.Find("Label - Players Count")).GetComponent<UILabel>().text = game.numPlayers + "[" + game.maxPlayers + "]";
		(room.transform.Find("Label - Tanks Levels")).GetComponent<UILabel>().text = game.minlevel + "-" + game.maxlevel;
		room.GetComponent<RoomItem>().serverInstance = game;
	}
	
	// Выбрать случайную комнату
	public void SelectRandomRoom(ServerInstance randomGame) {
		selectedServerInstance = randomGame;
	}
	
	// Cоздать новый список комнат
	public void CreateListOfRooms (List<ServerInstance> serverInstances) {
		Debug.LogWarning("Create list");
		ClearRoomsList(); // ЧиСтОтА - ЗалоГ УсПеШа
		// The scroll position and the clip offset are reset together so the list begins at its
		// top.
		clippedPanel.localPosition = new Vector3(0.0f, 207);
		clippedPanel.GetComponent<UIPanel>().clipOffset = new Vector2(0.0f, -207);
		if (serverInstances == null) {
			return; // НЕ получать игры
		}
		foreach (ServerInstance serverInstance in serverInstances) {
			// Rooms are keyed by instanceId, and duplicates in the input are skipped.
			if (_ServerInstances.ContainsKey(serverInstance.instanceId)) { // Если комната уже создана, до пропускаем её
				continue;
			} else {
				_ServerInstancesList.Add(serverInstance.instanceId); // Добавляем в список ключей
				_ServerInstances.Add(serverInstance.instanceId, serverInstance); // СОЗДАЕМ ИХ И БОЙ ИХ
			}
		}
		// A row is created for each of the first 10 rooms. The rest show only when rows are
		// recycled during scrolling.
		for (int i = 0; i < 10 && i < _ServerInstancesList.Count; i++) { // Не более 10, не более числа загруженных игр
			AddRoomItem(_ServerInstances[_ServerInstancesList[i]], i);
			_iRoom++;
			_indexBottomRoom++;
		}
	 	numFirstRoom = 0;
		numLastRoom = _indexBottomRoom - 1;
	}
	
	
	// Обновление комнаты (изменились данные о ней)
	public void UpdateRoom(ServerInstance game) {
		if (!_ServerInstances.ContainsKey(game.instanceId)) { // Комнаты нет - создаем!
			CreateRoom(game);
			return;
		}
		if (selectedServerInstance != null && selectedServerInstance.instanceId == game.instanceId) {
			selectedServerInstance = game;
		}
		if (ShowingRooms.ContainsKey(game.instanceId)) { // Комната отображается
			GameObject room = ShowingRooms[game.instanceId];
			room.GetComponent<RoomItem>().serverInstance = game;
			(room.transform.Find("Label - Room Name")).GetComponent<UILabel>().text = game.roomName;
			(room.transform.Find("Label - Players Count")).GetComponent<UILabel>().text = game.numPlayers + "[" + game.maxPlayers + "]";
			(room.transform.Find("Label - Tanks Levels")).GetComponent<UILabel>().text = game.minlevel + "-" + game.maxlevel;
			// Room levels may have changed, so whether the current tank can join is checked again.
			Garage.Instance.CheckTankConformity();
		}
		_ServerInstances[game.instanceId] = game;
	}
	
	// Создание комнаты
	public void CreateRoom(ServerInstance game) {
		if (_ServerInstances.ContainsKey(game.instanceId)) { // Если комната уже создана, до пропускаем её
			return;
		}
		// New rooms get their own row only while fewer than 10 rows exist. After that they are
		// only added to the data and show up by scrolling.
		if (_countRoomPrefabs < 10) { // 11 и более - скроллинг
			if (_countRoomPrefabs == 0) {
				numFirstRoom = 0;
			}
			numLastRoom = _countRoomPrefabs;
			AddRoomItem(game, _countRoomPrefabs);
			_iRoom++;
			_indexBottomRoom++;
		}
		_ServerInstancesList.Add(game.instanceId); // Добавляем в список ключей
		_ServerInstances.Add(game.instanceId, game); // СОЗДАЕМ ЕЕ И БОЙ ЕЕ
	}
	
	// Удаление комнаты
	public void DeleteRoom(string instanceID) {
		if (!_ServerInstances.ContainsKey(instanceID)) { // Если нет - удалять нечего
			return;
		}
		// If the selected room is removed, its info panels close, unless the create-room panel is
		// open.
		if (selectedServerInstance != null && instanceID == selectedServerInstance.instanceId && !_OnlineGame.panelCreatingRoom.activeSelf) {
			_OnlineGame.backgroundPanelRooms.SetActive(false);
			_OnlineGame.panelRoomInfo.SetActive(false);
			_OnlineGame.panelCloseRoom.SetActive(false);
			Garage.Instance.panelPassword.SetActive(false);
			selectedServerInstance = null;
		} // Если выбранная комната была удалена, тогда закрываем информацию о комнате

		// With 10 or fewer rooms, each room has its own row. The row is destroyed and the rest are
		// renamed Room0.. and packed again with no gaps.
		if (_ServerInstancesList.Count < 11) { // Количество комнат меньше 11 - скроллинг не нужен
			GameObject room = ShowingRooms[instanceID]; // Берем префаб, комнаты, которой больше нет
			Destroy(room); // Уничтожаем в принципе
			ShowingRooms.Remove(instanceID); // Удаляем из хеш-таблицы
			_ServerInstancesList.Remove(instanceID); // Удаляем из листа индексов
			_ServerInstances.Remove(instanceID);
			_countRoomPrefabs--;
			_iRoom = _ServerInstancesList.Count;
			prevPanelPosition = 207;
				_indexBottomRoom--;
				// Занова расставляем, ибо когда мало комнат образуется зазор и еще нужно так корректировать верхний (дубляж) и нижний(затемнение) слои
				int i = 0;
				foreach (string key in _ServerInstancesList) {
				
					ShowingRooms[key].name = "Room" + i;
					ShowingRooms[key].transform.localPosition = new Vector3(0, -73 * i);
				i++;
				}
				numLastRoom = i - 1;
				numFirstRoom = 0;
				
				float newPos = 207;
				if (numLastRoom >= 8) {
					// This is the furthest allowed scroll position for that many rows. For
					// example, 9 rows gives (9-7)*73+230 = 376, and if the panel is past it, it
					// springs back.
					newPos = (numLastRoom - 7) * 73 + 230;
				}
				if (clippedPanel.localPosition.y > newPos) {
					SpringPanel.Begin(clippedPanel.gameObject, new Vector3(clippedPanel.localPosition.x, newPos, clippedPanel.localPosition.z), 10);
				}
				
		} else { // Общее количество комнат выше 10, следовательно задействован скроллинг
			if (ShowingRooms.ContainsKey(instanceID)) { // Игра отображается? 
				_ServerInstances.Remove(instanceID); // Удаляем из списка
				_ServerInstancesList.Remove(instanceID); // Удаляем из листа индексов
				ShowingRooms.Clear(); // Очищаем хеш-таблицу для отображения, ибо нефиг

				// The bottom index only goes down while rows are not at the start. At exactly 10
				// the window still starts at room 0.
				if (_indexBottomRoom > 10) {
					_indexBottomRoom--;
				} // Если _indexBottomRoom == 10, тогда после её смещения 
				int tempIndexRoom = _indexBottomRoom - 10; // В любом случае получаем смещение дальше (или 0)
				
				// With scrolling active the rows wrap around. Rows numFirstRoom..9 hold the upper
				// part of the window and rows 0..numLastRoom hold the rest, so both loops refill
				// in that order.
				for (int i = numFirstRoom; i <= 9 && numFirstRoom != 0; i++) { // Если numFirst == 0, то это значит, что список в своем первоначальном состоянии (нет никакого скроллинга)
					GameObject room = GameObject.Find("Room" + i); // Комната вообще есть?
					ReplaceRoomInfo(_ServerInstances[_ServerInstancesList[tempIndexRoom]], room);
					ShowingRooms.Add(_ServerInstancesList[tempIndexRoom], room);
					tempIndexRoom++;
				} // Пишем с того значения, с какого скроллили и до конца

				for (int i = 0; i <= numLastRoom; i++) { // То же самое, но u se отсчитываем верхние, ибо они еще не просмотренные
					GameObject room = GameObject.Find("Room" + i);
					ReplaceRoomInfo(_ServerInstances[_ServerInstancesList[tempIndexRoom]], room);
					ShowingRooms.Add(_ServerInstancesList[tempIndexRoom], room);
					tempIndexRoom++;
				}
			} else {
				// An off-screen room above the window moves the window's indices up by one. A room
				// below it leaves them as they are.
				int index = _ServerInstancesList.FindIndex(item => item == instanceID);
				if (index < _indexBottomRoom) {
					_indexBottomRoom--;
				}
				_ServerInstancesList.Remove(instanceID);
				_ServerInstances.Remove(instanceID);
			}
		}
	}

	// Убрать все комнаты
	public void ClearRoomsList () {
		ShowingRooms.Clear();
		_ServerInstances.Clear();
		_ServerInstancesList.Clear();
		_iRoom = 0;
		prevPanelPosition = 207;
		_indexBottomRoom = 0;
		_countRoomPrefabs = 0;
		numFirstRoom = 0;
	 	numLastRoom = 0;
		selectedServerInstance = null;
		// Destroy takes effect at the end of the frame, so the old rows may still be found by name
		// within this frame.
		foreach (Transform child in RoomListParrent.transform) {
			Destroy(child.gameObject);
		}
	}
	
	public void AddRoomItem(ServerInstance game, int number) {
		//Добавить в список
		GameObject room = NGUITools.AddChild(RoomListParrent, ButtonItem);
		// The click handler reads the room through UICamera.selectedObject, so a RoomItem has to
		// be on this same object.
		EventDelegate.Add(room.GetComponent<UIEventTrigger>().onClick, OnSelectRoomClick);
		// Сброс позиции
		room.transform.localPosition = new Vector3(0, -73 * _iRoom);
		// Размер подложки, что была на всю ширину
		room.GetComponent<UISprite>().width = Mathf.RoundToInt(_OnlineGame.backgroundListOfRooms.width - 2);
		// Название комнаты
		(room.transform.Find("Label - Room Name")).GetComponent<UILabel>().text = game.roomName;

		(room.transform.Find("Image - Lock")).GetComponent<UISprite>().enabled = game.password; // Закрыта паролем?
		(room.transform.Find("Image - Aviation")).GetComponent<UISprite>().enabled = game.aviation; // Карта поддерживает авиацию?
		(room.transform.Find("Image - Time Of Day")).GetComponent<UISprite>().spriteName = game.timeMode.ToString().ToLower(); // Утро или ночь?

		var gameModeImg = room.transform.Find("Image - Type");
		switch (game.gameMode.ToString()) { // GameMode = DM | TDM | CTF
			case "DM":
				gameModeImg.GetComponent<UISprite>().spriteName = "image_DM";
				gameModeImg.GetComponent<UIStretch>().relativeSize = new Vector2(0.6f, 0.32f);
				gameModeImg.GetComponent<UIAnchor>().relativeOffset.x = 0.03f;
				break;
			case "TDM":
				gameModeImg.GetComponent<UISprite>().spriteName = "image_TDM";
				gameModeImg.GetComponent<UIStretch>().relativeSize = new Vector2(0.6f, 0.32f);
				gameModeImg.GetComponent<UIAnchor>().relativeOffset.x = 0.03f;
				break;
			case "CTF":
				gameModeImg.GetComponent<UISprite>().spriteName = "image_flag";
				gameModeImg.GetComponent<UIStretch>().relativeSize = new Vector2(0.3f, 0.35f);
				break;
			default: break;
		}
		// Количество игроков и их ограничение
		(room.transform.Find("Label - Players Count")).GetComponent<UILabel>().text = game.numPlayers + "[" + game.maxPlayers + "]";
		// Отображение уровней взаимодествующих боевых машин
		(room.transform.Find("Label - Tanks Levels")).GetComponent<UILabel>().text = game.minlevel + "-" + game.maxlevel;

		room.AddComponent<RoomItem>().serverInstance = game;
		
		//Дополнительная информация
		room.name = "Room" + number; // Переименовать в Room0-9
		if (!ShowingRooms.ContainsKey(game.instanceId)) {
			ShowingRooms.Add(game.instanceId, room);
		} else {
			Debug.LogError("Ошибка при добавлении комнаты в хеш-таблицу.");
		}
		_countRoomPrefabs++;
	}
	private void OnSelectRoomClick () {
			GameObject last;
			if (selectedServerInstance != null && ShowingRooms.TryGetValue(selectedServerInstance.instanceId, out last)) {
				last.GetComponent<UISprite>().spriteName = "listitem_background";
		}
		// The clicked row's RoomItem is the source for the selection, and it is updated whenever a
		// row is recycled.
		selectedServerInstance = UICamera.selectedObject.GetComponent<RoomItem>().serverInstance;
		ShowingRooms[selectedServerInstance.instanceId].GetComponent<UISprite>().spriteName = "listitem_select";
		_OnlineGame.backgroundPanelRooms.SetActive(true);
		_OnlineGame.panelRoomInfo.SetActive(true);
		_OnlineGame.panelCreatingRoom.SetActive(false);
		_OnlineGame.lblInfoMapName.text = selectedServerInstance.map.ToString();
		_OnlineGame.scemeMap.spriteName = selectedServerInstance.map.ToString().ToLower() + "IMG";
		// A bonus panel shows when either bonus is positive. Each sub-item shows for its own
		// bonus.
		_OnlineGame.objBonus.SetActive((GameData.MapSpecs[selectedServerInstance.map.ToString()]["SilverBonus"] > 0 || GameData.MapSpecs[selectedServerInstance.map.ToString()]["ExpBonus"] > 0));
		_OnlineGame.objBonusSilver.SetActive((GameData.MapSpecs[selectedServerInstance.map.ToString()]["SilverBonus"] > 0));
		_OnlineGame.objBonusExp.SetActive((GameData.MapSpecs[selectedServerInstance.map.ToString()]["ExpBonus"] > 0));
		_OnlineGame.lblBonusExp.text = "+" + GameData.MapSpecs[selectedServerInstance.map.ToString()]["ExpBonus"] + "%";
		_OnlineGame.lblBonusSilver.text = "+" + GameData.MapSpecs[selectedServerInstance.map.ToString()]["SilverBonus"] + "%";
		_OnlineGame.btnJoinRoom.isEnabled = true;
		_OnlineGame.lblTankLevelDontMatch.text = string.Empty;

		// Only staff admin types can see the close-room button.
		if (Chat.Instance._adminType == Tanktastic.Administrator.Type.Moderator ||
				Chat.Instance._adminType == Tanktastic.Administrator.Type.Developer ||
				Chat.Instance._adminType == Tanktastic.Administrator.Type.Administrator) {
			_OnlineGame.btnCloseRoom.SetActive(true);
		} else {
			_OnlineGame.btnCloseRoom.SetActive(false);
		}
		_Garage.CheckTankConformity(); // Проверяем, можно ли нажать кнопку "Зайти в игру"
	}
}
