/*
 * Drives the online-game screen: showing and hiding its panels, a create-room form, and filtering
 * of server room lists. Awake turns the panel on, and half a second later InitializeSizeElements
 * places the clipped room list, fills the time-of-day popup and turns the panel off again.
 * EnableOnlineGame and DisableOnlineGame then switch the screen on and off, and the latter resets
 * most filter controls and clears ListOfRooms. The create-room form keeps curIndexOfTime and
 * curIndexOfGoal as cursors into GameData lists, which the up/down handlers step with wrap-around.
 * ReplaceMapsList rebuilds the map popup from the chosen mode and player count. FilterListOfRooms
 * keeps only the ServerInstance entries that pass every active test in CheckConformityRoom.
 */
using uLink;
using uLobby;
using Jboy;
using System;
using System.Collections.Generic;
using UnityEngine;

public class OnlineGame : UnityEngine.MonoBehaviour
{
    public UIToggle chkAutoTeamBalance;
    public UIToggle chkPassword;
    public UIToggle chkAviation;
    public UILabel lblCountPlayers;
    public UILabel lblRoomName;
    public UIInput inputPassword;
    public UIPopupList lstMaps;
    public UIPopupList lstTypes;
    public UILabel lblRoundTime;
    public UILabel lblRoundGoal;
    public UISprite imgRoundGoal;
    public UILabel lblTankLevelDontMatch;
    public UIButton btnJoinRoom;
    public UIPopupList lstTimeOfDay;

    public GameObject clippedPanelRooms;
    public GameObject panelOnlineGame;
    public GameObject panelRoomInfo;
    public GameObject panelCreatingRoom;
    public GameObject backgroundPanelRooms;
    public UISprite backgroundListOfRooms;
    public GameObject panelCloseRoom;
    public GameObject btnCloseRoom;

    public UILabel lblInfoMapName;
    public GameObject objBonus;
    public GameObject objBonusExp;
    public GameObject objBonusSilver;
    public UILabel lblBonusExp;
    public UILabel lblBonusSilver;

    public UISprite scemeMap;

    public TweenPosition panelFilter;

    Garage _Garage;
    ListOfRooms _ListOfRooms;

    public UIPopupList lstFilterTypeGame;
    public UIPopupList lstFilterPlayers;
    public UIPopupList lstFilterMap;
    public UIToggle filterPassword;
    public UIToggle filterFullRoom;
    public UIToggle filterAvailableRoom;
    public UIToggle filterAviation;
    public UIInput filterRoomName;
    public GameObject btnClearRoomName;

    /// <summary>
    /// Maps each localized time-of-day label to its position in GameData.TimeOfDay. LoadTimeOfDays
    /// fills it, and Dictionary.Add throws if two keys localize to the same text.
    /// </summary>
    public Dictionary<string, byte> dTimeOfDay = new Dictionary<string, byte>();

    /// <summary>
    /// Cursors into GameData.RoundDurations and into the goal list of the selected mode.
    /// OnShowCreateRoomClick resets both to 2, and OnTypeGameChanged resets only the goal cursor.
    /// </summary>
    int curIndexOfTime = 2;
    int curIndexOfGoal = 2;

    void Awake()
    {
        panelOnlineGame.SetActive(true);

        // The panel is switched on here and switched off again by InitializeSizeElements after the
        // 0.5 second delay.
        Invoke("InitializeSizeElements", 0.5f);

        _ListOfRooms = GetComponent<ListOfRooms>();

        _Garage = GetComponent<Garage>();
    }

    void InitializeSizeElements()
    {
        // Moves the panel up 207 and shifts its clip offset down 207, so the clip window stays in
        // place over the list content. DisableOnlineGame's SpringPanel target uses the same y.
        clippedPanelRooms.transform.localPosition = new Vector3(0.0f, 207.0f, 0.0f);
        clippedPanelRooms.GetComponent<UIPanel>().clipOffset = new Vector2(0.0f, -207.0f);

        LoadTimeOfDays();

        panelOnlineGame.SetActive(false);
    }

    public void EnableOnlineGame()
    {
        panelOnlineGame.SetActive(true);
        panelRoomInfo.SetActive(false);
        panelCreatingRoom.SetActive(false);
        backgroundPanelRooms.SetActive(false);

        _Garage.panelPassword.SetActive(false);

        // Tanks flagged tankPlunging get the "plunging" mode list, and all other tanks get "all
        // types". LoadTypeGames then selects the first mode in the list.
        LoadTypeGames(_Garage.tankPlunging ? "plunging" : "all types");
    }

    void LoadTimeOfDays()
    {
        // Labels are localized before they are stored, so the dTimeOfDay keys are display text. i
        // counts positions, so the third key maps to 2, and the first item becomes the selected
        // value.
        lstTimeOfDay.items.Clear();

        byte i = 0;
        foreach (string key in GameData.TimeOfDay)
        {
            lstTimeOfDay.items.Add(Localization.Get(key));
            dTimeOfDay.Add(Localization.Get(key), i);
            i++;
        }

        lstTimeOfDay.value = lstTimeOfDay.items[0];
    }

    public void DisableOnlineGame()
    {
        // "-" is the value CheckConformityRoom treats as no filter. Full-room and available-room
        // are reset to true, so by default full rooms are shown and the tank-level test is
        // applied.
        lstFilterTypeGame.value = "-";
        lstFilterPlayers.value = "-";
        lstFilterMap.value = "-";
        filterPassword.value = false;
        filterFullRoom.value = true;
        filterAvailableRoom.value = true;
        filterRoomName.value = string.Empty;
        btnClearRoomName.SetActive(false);

        // If a SpringPanel is still scrolling the list, its target is set to the start position
        // before the component is removed.
        if (clippedPanelRooms.GetComponent<SpringPanel>() != null)
        {
            clippedPanelRooms.GetComponent<SpringPanel>().target = new Vector3(0.0f, 207.0f, 0.0f);
            GameObject.Destroy(clippedPanelRooms.GetComponent<SpringPanel>());
        }

        _ListOfRooms.ClearRoomsList();
        panelOnlineGame.SetActive(false);

        panelCloseRoom.SetActive(false);
    }

    public void OnShowCreateRoomClick()
    {
        // Plays the filter panel's tween in reverse when the panel sits left of x = -300.
        Vector3 filterPos = panelFilter.transform.localPosition;
        if (filterPos.x < -300.0f)
            panelFilter.Play(false);

        // Rebuilds the maps for the current mode and player count. A random map is then picked,
        // which overrides the map ReplaceMapsList kept.
        ReplaceMapsList(lstTypes.value, lblCountPlayers.text);

        lstMaps.value = lstMaps.items[UnityEngine.Random.Range(0, lstMaps.items.Count)];

        backgroundPanelRooms.SetActive(true);
        panelCreatingRoom.SetActive(true);

        panelRoomInfo.SetActive(false);

        // Removes the highlight from the selected room's list row and clears the selection, but
        // only when that room is still shown in the list.
        if (_ListOfRooms.selectedServerInstance != null &&
            _ListOfRooms.ShowingRooms.ContainsKey(_ListOfRooms.selectedServerInstance.instanceId))
        {
            _ListOfRooms.ShowingRooms[_ListOfRooms.selectedServerInstance.instanceId].
                GetComponent<UISprite>().spriteName = "listitem_background";

            _ListOfRooms.selectedServerInstance = null;
        }

        curIndexOfGoal = 2;
        curIndexOfTime = 2;

        lblRoundTime.text = GameData.RoundDurations[curIndexOfTime];

        // Deathmatch hides the team-balance and aviation checkboxes. The other modes do not show
        // them again here, because OnTypeGameChanged does that. A mode that matches no case leaves
        // the goal label as it was.
        switch (lstTypes.value)
        {
            case "deathmatch":
                chkAutoTeamBalance.gameObject.SetActive(false);
                chkAviation.gameObject.SetActive(false);
                lblRoundGoal.text = GameData.GoalsDM[curIndexOfGoal];
                break;
            case "team deathmatch":
                lblRoundGoal.text = GameData.GoalsTDM[curIndexOfGoal];
                break;
            case "capture the flag":
                lblRoundGoal.text = GameData.GoalsCTF[curIndexOfGoal];
                break;
        }

        // The maximum of the int overload of Random.Range is exclusive, so names run from "Room 1"
        // to "Room 999".
        lblRoomName.text = "Room " + UnityEngine.Random.Range(1, 1000).ToString();

        lblRoundTime.text = GameData.RoundDurations[curIndexOfTime];
    }

    public void OnTypeGameChanged()
    {
        // Each mode sets checkbox visibility, the goal icon and the goal label at index 2. The map
        // list is then rebuilt, and the current map is kept if the new list contains it.
        switch (lstTypes.value)
        {
            case "deathmatch":
                chkAutoTeamBalance.gameObject.SetActive(false);
                chkAviation.gameObject.SetActive(false);
                imgRoundGoal.spriteName = "frags";
                lblRoundGoal.text = GameData.GoalsDM[2];
                curIndexOfGoal = 2;
                break;
            case "team deathmatch":
                chkAutoTeamBalance.gameObject.SetActive(true);
                chkAviation.gameObject.SetActive(true);
                imgRoundGoal.spriteName = "frags";
                lblRoundGoal.text = GameData.GoalsTDM[2];
                curIndexOfGoal = 2;
                break;
            case "capture the flag":
                chkAutoTeamBalance.gameObject.SetActive(true);
                chkAviation.gameObject.SetActive(true);
                imgRoundGoal.spriteName = "type_flags";
                lblRoundGoal.text = GameData.GoalsCTF[2];
                curIndexOfGoal = 2;
                break;
        }

        ReplaceMapsList(lstTypes.value, lblCountPlayers.text);
    }

    public void OnPlayersCountChanged()
    {
        ReplaceMapsList(lstTypes.value, lblCountPlayers.text);
    }

    public void OnTimeDownClick()
    {
        curIndexOfTime--;
        // Wraps below zero to the last entry. With 5 durations, index 0 goes to -1 and then to 4.
        curIndexOfTime = curIndexOfTime < 0 ? GameData.RoundDurations.Count - 1 : curIndexOfTime;
        lblRoundTime.text = GameData.RoundDurations[curIndexOfTime];
    }

    public void OnTimeUpClick()
    {
        curIndexOfTime++;
        curIndexOfTime = curIndexOfTime > GameData.RoundDurations.Count - 1 ? 0 : curIndexOfTime;
        lblRoundTime.text = GameData.RoundDurations[curIndexOfTime];
    }

    public void OnGoalDownClick()
    {
        // The decrement happens before the mode is known. In each case the index wraps using that
        // mode's own list, so with a 5-item GoalsTDM, index 0 becomes 4.
        curIndexOfGoal--;

        switch (lstTypes.value)
        {
            case "deathmatch":
                curIndexOfGoal = curIndexOfGoal < 0 ? GameData.GoalsDM.Count - 1 : curIndexOfGoal;
                lblRoundGoal.text = GameData.GoalsDM[curIndexOfGoal];
                break;
            case "team deathmatch":
                curIndexOfGoal = curIndexOfGoal < 0 ? GameData.GoalsTDM.Count - 1 : curIndexOfGoal;
                lblRoundGoal.text = GameData.GoalsTDM[curIndexOfGoal];
                break;
            case "capture the flag":
                curIndexOfGoal = curIndexOfGoal < 0 ? GameData.GoalsCTF.Count - 1 : curIndexOfGoal;
                lblRoundGoal.text = GameData.GoalsCTF[curIndexOfGoal];
                break;
        }
    }

    public void OnGoalUpClick()
    {
        // An index past the end of the mode's list wraps to 0. With 5 goals, index 4 goes to 5 and
        // then to 0.
        curIndexOfGoal++;

        switch (lstTypes.value)
        {
            case "deathmatch":
                curIndexOfGoal = curIndexOfGoal > GameData.GoalsDM.Count - 1 ? 0 : curIndexOfGoal;
                lblRoundGoal.text = GameData.GoalsDM[curIndexOfGoal];
                break;
            case "team deathmatch":
                curIndexOfGoal = curIndexOfGoal > GameData.GoalsTDM.Count - 1 ? 0 : curIndexOfGoal;
                lblRoundGoal.text = GameData.GoalsTDM[curIndexOfGoal];
                break;
            case "capture the flag":
                curIndexOfGoal = curIndexOfGoal > GameData.GoalsCTF.Count - 1 ? 0 : curIndexOfGoal;
                lblRoundGoal.text = GameData.GoalsCTF[curIndexOfGoal];
                break;
        }
    }

    void LoadTypeGames(string name)
    {
        lstTypes.items.Clear();

        // The first mode in the list is selected, so the list for name must not be empty.
        List<string> types = GameData.TypeGames[name];
        foreach (var key in types)
        {
            lstTypes.items.Add(key);
        }

        lstTypes.value = types[0];
    }

    void ReplaceMapsList(string type, string players)
    {
        string curMap = lstMaps.value;
        bool curMapListed = false;

        lstMaps.items.Clear();

        // The key is the mode text followed directly by the player-count label text. The old
        // selection is kept if the new list has it, and otherwise the first map is selected.
        List<string> maps = GameData.MapsList[type + players];
        foreach (var val in maps)
        {
            lstMaps.items.Add(val);
            if (val.Equals(curMap))
                curMapListed = true;
        }

        if (curMapListed)
        {
            lstMaps.value = curMap;
        }
        else
        {
            lstMaps.value = maps[0];
        }
    }

    public void OnPasswordEnable()
    {
        // The input follows the checkbox and is cleared either way, so a password typed before
        // unchecking is not kept.
        inputPassword.enabled = chkPassword.value;
        inputPassword.value = string.Empty;
    }

    public void OnCloseRoomClick()
    {
        panelCloseRoom.SetActive(true);
    }

    public void OnCloseRoomYesClick()
    {
        // Stops the server of the room selected in ListOfRooms, then closes the confirmation
        // panel.
        RoomsManager.StopServer(_ListOfRooms.selectedServerInstance.instanceId);

        panelCloseRoom.SetActive(false);
    }

    public void OnCloseRoomNoClick()
    {
        panelCloseRoom.SetActive(false);
    }

    public List<ServerInstance> FilterListOfRooms(List<ServerInstance> serverInstances)
    {
        // Hides the room info, create-room and password panels before filtering. The result is a
        // new list, and the passed list is not modified.
        backgroundPanelRooms.SetActive(false);
        panelRoomInfo.SetActive(false);
        panelCreatingRoom.SetActive(false);

        Garage.Instance.panelPassword.SetActive(false);

        List<ServerInstance> list = new List<ServerInstance>();

        foreach (ServerInstance serverInstance in serverInstances)
        {
            if (CheckConformityRoom(serverInstance))
                list.Add(serverInstance);
        }

        return list;
    }

    public bool CheckConformityRoom(ServerInstance serverInstance)
    {
        // The room-name filter is a case-insensitive substring match.
        if (filterRoomName.value != string.Empty)
        {
            if (!(serverInstance.roomName.ToLower().Contains(filterRoomName.value.ToLower())))
                return false;
        }

        if (lstFilterPlayers.value != "-")
        {
            // The player filter parses the popup text as a byte and compares it with maxPlayers.
            if (serverInstance.maxPlayers != Convert.ToByte(lstFilterPlayers.value))
                return false;
        }

        if (lstFilterMap.value != "-")
        {
            if (serverInstance.map.ToString() != lstFilterMap.value)
                return false;
        }

        // With the password filter on, only password rooms pass. With aviation off, aviation rooms
        // are hidden. With full-room off, rooms where numPlayers equals maxPlayers are hidden.
        if (filterPassword.value)
        {
            if (!serverInstance.password)
                return false;
        }

        if (!filterAviation.value)
        {
            if (serverInstance.aviation)
                return false;
        }

        if (!filterFullRoom.value)
        {
            if (serverInstance.maxPlayers == serverInstance.numPlayers)
                return false;
        }

        // A room fails when the filter names a mode that the room does not support. "-" or any
        // other value lets every room pass this test.
        if (
            (!serverInstance.gameModeIsDM && lstFilterTypeGame.value == "deathmatch")   ||
            (!serverInstance.gameModeIsTDM && lstFilterTypeGame.value == "team deathmatch") ||
            (!serverInstance.gameModeIsCTF && lstFilterTypeGame.value == "capture the flag")
           )
        {
            return false;
        }

        if (filterAvailableRoom.value)
        {
            // tankCEI must lie within minlevel..maxlevel inclusive. For example, a room with min 3
            // and max 5 rejects a tank at 6.
            if (serverInstance.minlevel > _Garage.tankCEI || serverInstance.maxlevel < _Garage.tankCEI)
                return false;
        }

        // While the available-room filter is on, plunging tanks do not see rooms that allow
        // deathmatch.
        if ((filterAvailableRoom.value) &&
            serverInstance.gameModeIsDM &&
            _Garage.tankPlunging)
            return false;

        return true;
    }

    public void OnSubmitFilterRoomName()
    {
        // The clear button is shown only while the name filter has text.
        if (filterRoomName.value != string.Empty)
            btnClearRoomName.SetActive(true);
        else
            btnClearRoomName.SetActive(false);
    }

    public void OnClearFilterRoomNameClick()
    {
        filterRoomName.value = string.Empty;
        btnClearRoomName.SetActive(false);
        // Re-applies the filters through Garage now that the name filter is empty.
        _Garage.OnFilterOkClick();
    }
}
