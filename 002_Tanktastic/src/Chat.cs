/*
 * Runs an NGUI chat window. InitializeSizeElements runs half a second after Awake: it makes one
 * tab per subscribed ChatManager channel, hooks OnReceivedMessage and sets moderator panels by the
 * user's administrator type. The three dictionaries link each tab's display name to its channel,
 * and selectedTabName picks which channel fills the message list. Incoming messages are appended,
 * shown as a battle popup, or flash their tab. Clicking a line opens an info panel whose buttons
 * write commands into the input, and OnSubmit sends input after a flood check.
 */
using MongoDB.Bson;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Tanktastic;
using UnityEngine;

public class Chat : MonoBehaviour
{
    public UIScrollView clippedPanelTabs;
    public UIWidget backgroundTabs;
    public UIInput messageInput;

    public GameObject TabItem;

    public GameObject TabsParrent;
    private int tabsCount;
    private UISprite selectedTab;
    private string selectedTabName;

    public UIScrollView clippedPanelMessages;
    public UISprite backgroundMessages;
    public GameObject MessageItem;
    public GameObject MessagesParrent;

    public UIAtlas atlas;

    public GameObject panelInfo;
    public UISprite backgroundPanelInfo;
    public UILabel lblUserID;
    public UILabel lblMute;
    public UISlider slrMute;
    public GameObject panelCommandSubmoderator;
    public GameObject panelCommandModerator;
    public GameObject panelCommandAdministrator;
    /// <summary>
    /// Stays false until two seconds after initialization; OnReceivedMessage drops everything
    /// before then.
    /// </summary>
    private bool _canReciveMessage = false;
    /// <summary>
    /// Local y for the next message line; it only decreases as lines are added and returns to 0
    /// when the list is cleared.
    /// </summary>
    private float _lastMessagePositionY = 0;
	
	public Administrator.Type _adminType;
    /// <summary>
    /// Eleven mute values indexed by the slider position (0..10); all zeros for users without a
    /// moderator role.
    /// </summary>
    private int[] _muteTimeMas;

    /// <summary>
    /// Display name to tab object; display names are also the text of each tab's label, which the
    /// click handlers read back as keys.
    /// </summary>
    private Dictionary<string, GameObject> dTabs = new Dictionary<string, GameObject>();
    private Dictionary<string, string> dTabChannels = new Dictionary<string, string>();
    /// <summary>
    /// Reverse of dTabChannels: channel to display name, used to route incoming messages to their
    /// tab.
    /// </summary>
    private Dictionary<string, string> dChannels = new Dictionary<string, string>();
    /// <summary>
    /// Message line transforms from oldest to newest, capped at 40 by AddMessageItem.
    /// </summary>
    private List<Transform> _listMessages = new List<Transform>();
    /// <summary>
    /// Sender of the clicked line that the info panel and command buttons act on; Empty when none
    /// is selected.
    /// </summary>
    private ObjectId _currentUserID = ObjectId.Empty;

    /// <summary>
    /// Clan code whose tab is open, or empty; RemoveClanTab uses it rather than the current clan.
    /// </summary>
    private string _playersClan = string.Empty;

    public static Chat Instance { get; private set; }
	
    void Awake()
    {
        Instance = this;
		_adminType = Administrator.Type.None;
		// Delayed so that localization, clan and account data read during setup are in place.
		this.Invoke("InitializeSizeElements", 0.5f);
    }

    void OnDestroy()
    {
        // Pairs with the subscription made in InitializeSizeElements.
        ChatManager.OnMessage -= OnReceivedMessage;
    }

    public void InitializeSizeElements()
    {
        // Channel names use prefixes: "lobby", "lobby_" plus language, "c" plus clan code and "r"
        // plus room name; DeterminingColor and OnReceivedMessage test the first character.
        AddTabItem(Localization.Get("lobby"), "lobby");
        ChatManager.SubscribeChannel("lobby");
        AddTabItem(Localization.Get("localchat"), "lobby_" + Localization.language);
        ChatManager.SubscribeChannel("lobby_" + Localization.language);
        if (ClanManager.clan != null)
        {
            AddTabItem(Localization.Get("clan") + " [" + ClanManager.clan.code + "]", "c" + ClanManager.clan.code);
            ChatManager.SubscribeChannel("c" + ClanManager.clan.code);
            _playersClan = ClanManager.clan.code;
        }
        if (OnlineClient.activeScene == OnlineClient.ActiveScene.Battle && OnlineClient.serverInstanceNotNull)
        {
            AddTabItem(OnlineClient.serverInstance.roomName, "r" + OnlineClient.serverInstance.roomName);
            ChatManager.SubscribeChannel("r" + OnlineClient.serverInstance.roomName);
        }
        ChatManager.OnMessage += OnReceivedMessage;

        // Requires a logged-in account. A missing entry and an entry of type None both leave
        // _adminType as None.
        Administrator admin = ChatManager.Administrators.Find(e => e.Id == AccountManager.loggedInAccount.Id);
        if (admin == null || admin.type == Administrator.Type.None)
        {
            // The info panel's background grows downward by the height of each enabled command
            // panel: 160, 280 or 340 units on top of the base 150.
            backgroundPanelInfo.bottomAnchor.absolute = -150;
            // A zero-filled array keeps OnMuteTimeChange in range even though no mute controls are
            // shown.
            _muteTimeMas = new int[11];
            if (PlayersStatistics.Instance != null)
            {
                PlayersStatistics.Instance.SetAdminType(_adminType);
            }
        }
        else
        {
            if (admin.type == Administrator.Type.SubModerator)
            {
                panelCommandSubmoderator.SetActive(true);

                backgroundPanelInfo.bottomAnchor.absolute = -150 - 160;
                _muteTimeMas = new int[] { 0, 15, 60, 100, 200, 400, 1000, 2000, 5000, 7500, 10000 };
            }
            if (admin.type == Administrator.Type.Moderator)
            {
                panelCommandSubmoderator.SetActive(true);
                panelCommandModerator.SetActive(true);
                
                backgroundPanelInfo.bottomAnchor.absolute = -150 - 280;
                _muteTimeMas = new int[] { 0, 15, 60, 180, 600, 1000, 2500, 5000, 10000, 20000, 65000 };
            }
            if (admin.type == Administrator.Type.Administrator || admin.type == Administrator.Type.Developer)
            {
                panelCommandSubmoderator.SetActive(true);
                panelCommandModerator.SetActive(true);
                panelCommandAdministrator.SetActive(true);
                
                backgroundPanelInfo.bottomAnchor.absolute = -150 - 340;
                _muteTimeMas = new int[] { 0, 15, 60, 180, 600, 1000, 2500, 5000, 10000, 20000, 65000 };
            }
            _adminType = admin.type;
            if (PlayersStatistics.Instance != null)
            {
                PlayersStatistics.Instance.SetAdminType(_adminType);
            }
        }

        Invoke("CanReciveMessage", 2f);

        clippedPanelTabs.ResetPosition();
        // The window starts hidden; EnableChat shows it and picks a tab.
        gameObject.SetActive(false);
    }

    private void CanReciveMessage()
    {
        _canReciveMessage = true;
    }

    public void EnableChat()
    {
        gameObject.SetActive(true);
        if (OnlineClient.activeScene == OnlineClient.ActiveScene.Battle && OnlineClient.serverInstanceNotNull)
        {
            // The room tab's display name equals the room name, so it can be selected directly by
            // that string.
            SelectTab(OnlineClient.serverInstance.roomName);
        }
        else
        {
            // SelectTab ignores a name with no tab, leaving nothing selected.
            SelectTab(Localization.Get("localchat"));
        }
    }

    public void DisableChat()
    {
        // Also closes the info panel and clears the selected user, so a stale user id isn't reused
        // on the next open.
        ClearMessagesList();
        gameObject.SetActive(false);
        panelInfo.SetActive(false);
        _currentUserID = ObjectId.Empty;
    }

    void WaiteForReposition()
    {
        // Run through Invoke because Destroy takes effect at the end of the frame; repositioning
        // later lets the grid close the gap.
        TabsParrent.GetComponent<UIGrid>().Reposition();
    }

    private void LoadChannelMessages(string channel)
    {
        ClearMessagesList();
        // Resets to the top first, so an unknown channel shows an empty list scrolled to the top.
        clippedPanelMessages.contentPivot = UIWidget.Pivot.TopLeft;
        clippedPanelMessages.ResetPosition();

        if (!ChatManager.Channels.ContainsKey(channel))
        {
            return;
        }
        ChatManager.Channel chatChannel = ChatManager.Channels[channel];

        foreach (Message message in chatChannel.messages)
        {
            string color = DeterminingColor(message.sender, ChatManager.Administrators.Any(e => e.Id == message.sender && (e.type == Administrator.Type.Administrator || e.type == Administrator.Type.Developer)), message.channel);
            // The capacity is only a size hint for the builder. Lines look like "[color][HH:mm]
            // name:[-] [ffc600]text[-]", using NGUI colour tags.
            StringBuilder displayText = new StringBuilder("[", 29 + message.time.ToString("HH:mm").Length + message.username.Length + message.text.Length);
            displayText.Append(color).Append("][").Append(message.time.ToLocalTime().ToString("HH:mm] ")).Append(message.username).Append(":[-] [ffc600]").Append(message.text).Append("[-]");
            AddMessageItem(displayText.ToString(), message.sender, message.username);
        }

        // Past 13 lines the list overflows the view, so pivoting to the bottom shows the newest
        // messages.
        if (chatChannel.messages.Count > 13)
        {
            clippedPanelMessages.contentPivot = UIWidget.Pivot.BottomLeft;
        }
        clippedPanelMessages.ResetPosition();
    }
    private void ClearMessagesList()
    {
        foreach (Transform child in MessagesParrent.transform)
        {
            Destroy(child.gameObject);
        }
        _listMessages.Clear();
        _lastMessagePositionY = 0;
    }
    private float AddMessageItem(string text, ObjectId id, string username)
    {
        GameObject tmpMessageItem;
        // Up to 40 label objects are created. After that the oldest one is recycled: it moves from
        // the front of the list to the end, with a new text and position.
        if (_listMessages.Count < 40)
        {
            tmpMessageItem = NGUITools.AddChild(MessagesParrent, MessageItem);
            tmpMessageItem.GetComponent<UILabel>().width = backgroundMessages.width - 5;
            tmpMessageItem.name = "Message " + _listMessages.Count;
            EventDelegate.Add(tmpMessageItem.GetComponent<UIButton>().onClick, OnMessageItemClick);
        }
        else
        {
            tmpMessageItem = _listMessages[0].gameObject;
            _listMessages.RemoveAt(0);
        }
        tmpMessageItem.GetComponent<ChatMessageItem>().userID = id;
        tmpMessageItem.GetComponent<ChatMessageItem>().username = username;
        tmpMessageItem.transform.localPosition = new Vector3(-backgroundMessages.width / 2 + 5, _lastMessagePositionY);
        tmpMessageItem.GetComponent<UILabel>().text = text;
        _lastMessagePositionY -= tmpMessageItem.GetComponent<UILabel>().height + 2;
        // The collider is resized after the text is set, so the click area matches the new label
        // size.
        tmpMessageItem.GetComponent<UILabel>().ResizeCollider();
        _listMessages.Add(tmpMessageItem.transform);
        // Returns the label height so OnReceivedMessage can scroll by it.
        return tmpMessageItem.GetComponent<UILabel>().height;
    }

    public void OnMessageItemClick()
    {
        // Reads the id stored by AddMessageItem on the clicked line. Clicks on your own lines or
        // on lines without a sender close the panel instead.
        _currentUserID = UICamera.selectedObject.GetComponent<ChatMessageItem>().userID;
        if (_currentUserID == ObjectId.Empty || _currentUserID == AccountManager.loggedInAccount.Id)
        {
            panelInfo.SetActive(false);
            _currentUserID = ObjectId.Empty;
            return;
        }
        panelInfo.SetActive(true);
        if (_adminType == Administrator.Type.None)
        {
            lblUserID.text = UICamera.selectedObject.GetComponent<ChatMessageItem>().username;
        }
        else
        {
            // For administrators, shows the second half of the id string plus the username; for a
            // 24-character ObjectId hex string that is the last 12 characters.
            lblUserID.text = _currentUserID.ToString().Substring(_currentUserID.ToString().Length / 2) + "\n" + UICamera.selectedObject.GetComponent<ChatMessageItem>().username;
        }
    }
    public void OnSendFriendInvitationClick()
    {
        if (FriendManager.friends.Any(e => e.Id == _currentUserID))
        {
            GameObject.Find("Scripts").GetComponent<MessageInfo>().showMessage(Localization.Get("already-friend"), 5);
        }
        else
        {
            // Only sends the request when the selected user isn't already in the friends list; the
            // panel then closes.
            FriendManager.AddFriend(_currentUserID);
            panelInfo.SetActive(false);
            GameObject.Find("Scripts").GetComponent<MessageInfo>().showMessage(Localization.Get("invitation-result-true"), 5);

            Debug.LogWarning("OnSendFriendInvitationClick");
        }
    }
    public void OnCommandMuteClick()
    {
        // The command buttons only fill the input box; nothing is sent until OnSubmit. Mute and
        // ban append the value shown by the mute slider.
        messageInput.value = "//mute " + _currentUserID + " " + lblMute.text;
    }
    public void OnCommandUnmuteClick()
    {
        messageInput.value = "//unmute " + _currentUserID;
    }
    public void OnCommandKickClick()
    {
        messageInput.value = "//kick " + _currentUserID;
    }
    public void OnCommandBanClick()
    {
        messageInput.value = "//ban " + _currentUserID + " " + lblMute.text;
    }
    public void OnCommandBlockDeviceClick()
    {
        messageInput.value = "//blacklist " + _currentUserID;
    }
    public void OnClosePanelInfoClick()
    {
        panelInfo.SetActive(false);
        _currentUserID = ObjectId.Empty;
    }
    public void OnMuteTimeChange()
    {
        // Maps the slider's 0..1 range to indices 0..10. For example, 0.34 gives index 3, which is
        // 180 for a moderator.
        lblMute.text = _muteTimeMas[Mathf.Clamp(Mathf.RoundToInt(slrMute.value * 10), 0, 10)].ToString();
    }

    public void AddTabItem(string tab, string channel)
    {
        // A repeated display name is ignored, so calling again for an existing tab does nothing.
        if (dTabChannels.ContainsKey(tab))
        {
            return;
        }

        GameObject tmpTabItem = NGUITools.AddChild(TabsParrent, TabItem);
        TweenScale tweenScale = tmpTabItem.GetComponent<TweenScale>();
        // When the tab's scale tween finishes, OnCloseTabClick is called, so tab removal runs at
        // the end of the close animation.
        tweenScale.eventReceiver = gameObject;
        tweenScale.callWhenFinished = "OnCloseTabClick";
        tmpTabItem.transform.Find("Button - Close").GetComponent<UISprite>().atlas = atlas;
        tmpTabItem.transform.Find("Button - Close").GetComponent<UISprite>().spriteName = "button_close";
        EventDelegate.Add(tmpTabItem.GetComponent<UIEventTrigger>().onClick, OnSelectTabClick);
        tmpTabItem.GetComponent<UISprite>().atlas = atlas;
        tmpTabItem.GetComponent<UISprite>().spriteName = "tab_background_2";
        tmpTabItem.GetComponent<UISprite>().height = backgroundTabs.height - 5;
        // Tabs are laid out 240 units apart by creation order; the grid repositions them after a
        // removal.
        tmpTabItem.transform.localPosition = new Vector3(240 * tabsCount, 0f);
        tmpTabItem.transform.FindChild("Button - Close").GetComponent<UISprite>().height = Mathf.RoundToInt(backgroundTabs.height * 0.75f);
        tmpTabItem.transform.FindChild("Button - Close").GetComponent<UISprite>().width = Mathf.RoundToInt(backgroundTabs.height * 0.75f);

        tmpTabItem.transform.Find("Label - Tabname").GetComponent<UILabel>().text = tab;

        tmpTabItem.name = "TabItem " + tab;

        try
        {
            // If the channel already belongs to another tab, the third Add throws after the first
            // two succeeded. The error is only logged and tabsCount still grows.
            dTabs.Add(tab, tmpTabItem);
            dTabChannels.Add(tab, channel);
            dChannels.Add(channel, tab);
        }
        catch
        {
            Debug.LogError("Error with adding tabs in chat.");
        }
        tabsCount++;
    }

    public void OnSelectTabClick()
    {
        SelectTab(UICamera.selectedObject.transform.Find("Label - Tabname").GetComponent<UILabel>().text);
    }

    public void AddClanTab()
    {
        // Uses ClanManager.clan directly, so it must be non-null; nothing happens if a clan tab is
        // already tracked or its channel already has a tab.
        if (_playersClan != string.Empty || dChannels.ContainsKey("c" + ClanManager.clan.code))
        {
            return;
        }
        AddTabItem(Localization.Get("clan") + " [" + ClanManager.clan.code + "]", "c" + ClanManager.clan.code);
        ChatManager.SubscribeChannel("c" + ClanManager.clan.code);
        _playersClan = ClanManager.clan.code;
    }
    public void RemoveClanTab()
    {
        if (_playersClan == string.Empty || !dChannels.ContainsKey("c" + _playersClan))
        {
            return;
        }
        // Looks up the tab's display name through its channel, since the label text includes the
        // clan code from when it was added.
        RemoveTab(dChannels["c" + _playersClan]);
        ChatManager.UnsubscribeChannel("c" + _playersClan);
        _playersClan = string.Empty;
    }

    private void SelectTab(string tab)
    {
        GameObject tmpTabGameObject;
        if (dTabs.TryGetValue(tab, out tmpTabGameObject))
        {
            // The old tab gets its normal sprite back. Stopping the new tab's colour tween and
            // resetting its colour to white clears any unread flash set by OnReceivedMessage.
            if (selectedTab != null)
            {
                selectedTab.spriteName = "tab_background_2";
            }
            selectedTabName = tab;
            tmpTabGameObject.GetComponent<TweenColor>().enabled = false;
            selectedTab = tmpTabGameObject.GetComponent<UISprite>();
            selectedTab.spriteName = "tab_background_select";
            selectedTab.color = new Color(1, 1, 1, 1);
            LoadChannelMessages(dTabChannels[tab]);
        }
    }
    private void RemoveTab(string tab)
    {
        GameObject tmpTab;
        if (dTabs.TryGetValue(tab, out tmpTab))
        {
            // The label text matches the key, and all three maps are cleaned up before the object
            // is destroyed.
            string tabName = tmpTab.transform.Find("Label - Tabname").GetComponent<UILabel>().text;
            dTabs.Remove(tabName);
            dChannels.Remove(dTabChannels[tabName]);
            dTabChannels.Remove(tabName);
            Destroy(tmpTab.gameObject);
            tabsCount--;
            Invoke("WaiteForReposition", 0.01f);
            // Closing the selected tab falls back to the lobby tab, or to the first tab left when the
            // lobby tab is the one closed.
            if (tabName == selectedTabName && dTabs.Count > 0)
            {
                SelectTab(dTabs.ContainsKey(Localization.Get("lobby")) ? Localization.Get("lobby") : dTabs.Keys.First());
            }
            // With fewer than six tabs the strip is reset to its start position.
            if (tabsCount < 6)
            {
                clippedPanelTabs.GetComponent<UIScrollView>().ResetPosition();
            }
        }
    }
    private void OnCloseTabClick()
    {
        // The clicked close button sits two levels below the tab root, where the name label lives.
        RemoveTab(UICamera.selectedObject.transform.parent.parent.Find("Label - Tabname").GetComponent<UILabel>().text);
    }

    /// <summary>
    /// Returns a hex colour for the sender's name: green for yourself, magenta for administrators
    /// and developers, yellow for lobby and clan channels or outside a battle. In battle room
    /// channels, deathmatch senders are red and team players are blue if on your team, otherwise
    /// red. A player not found or without a team gets yellow. The channel must be non-empty.
    /// </summary>
    private string DeterminingColor(ObjectId id, bool isAdmin, string channel)
    {
        if (AccountManager.loggedInAccount.Id.Equals(id))
        {
            return "00ff00";
        }
        else if (isAdmin)
        {
            return "ff00ff";
        }
        else if (channel[0] == 'l' || channel[0] == 'c' || OnlineClient.activeScene != OnlineClient.ActiveScene.Battle || OnlineClient.serverInstanceNull)
        {
            return "ffff00";
        }
        else if (OnlineClient.serverInstance.gameModeIsDM)
        {
            return "ff0000";
        }
        else
        {
            foreach (Player player in Player.GetAllExceptLocal())
            {
                if (player.profile.Id.Equals(id))
                {
                    if (player.online.currentTeam == Tanktastic.LobbyGames.GameTeam.None || Player.GetLocal().online.currentTeam == Tanktastic.LobbyGames.GameTeam.None)
                    {
                        return "ffff00";
                    }
                    else if (player.online.currentTeam == Player.GetLocal().online.currentTeam)
                    {
                        return "0064ff";
                    }
                    else
                    {
                        return "ff0000";
                    }
                }
            }
            return "ffff00";
        }
    }

    public void OnReceivedMessage(Message message)
    {
        // Only channels that have a tab are handled, and only after the startup delay.
        if (_canReciveMessage && dChannels.ContainsKey(message.channel))
        {
            string color = DeterminingColor(message.sender, ChatManager.Administrators.Any(e => e.Id == message.sender && (e.type == Administrator.Type.Administrator || e.type == Administrator.Type.Developer)), message.channel);
            // With the window hidden during a battle, room messages go to the in-game popup
            // without a timestamp, cut to 100 characters plus "...".
            if (!gameObject.activeSelf && OnlineClient.activeScene == OnlineClient.ActiveScene.Battle && message.channel[0] == 'r')
            {
                StringBuilder displayText = new StringBuilder("[", 15 + message.username.Length + message.text.Length);
                displayText.Append(color).Append("]").Append(message.username).Append(":[-] ").Append(message.text);
                Game.Instance.showchatMessage(displayText.ToString().Length < 100 ? displayText.ToString() : displayText.ToString().Substring(0, 100) + "...", 5);
            }
            else
            {
                // Any other message that is not for the visible tab, including all messages while
                // the window is hidden, flashes its tab's colour tween instead.
                if (gameObject.activeSelf && dTabChannels[selectedTabName].Equals(message.channel))
                {
                    StringBuilder displayText = new StringBuilder("[", 29 + message.time.ToString("HH:mm").Length + message.username.Length + message.text.Length);
                    displayText.Append(color).Append("][").Append(message.time.ToLocalTime().ToString("HH:mm] ")).Append(message.username).Append(":[-] [ffc600]").Append(message.text).Append("[-]");
                    float offsetY = 0;

                    // offsetY is how far the second line lies beyond the panel's current offset.
                    // Measured before the add, it is the space a recycled top line frees.
                    if (_listMessages.Count >= 2)
                    {
                        if (Math.Abs(_listMessages[1].localPosition.y) > clippedPanelMessages.transform.localPosition.y)
                        {
                            offsetY = Math.Abs(_listMessages[1].localPosition.y) - clippedPanelMessages.transform.localPosition.y;
                        }
                    }
                    float height = AddMessageItem(displayText.ToString(), message.sender, message.username);

                    // Once the list fills the view the panel moves up by the larger of offsetY and
                    // the new line's height, each plus the 2-unit gap, keeping the newest line in
                    // view; shorter lists reset to the top.
                    if (_listMessages.Count >= 13)
                    {
                        clippedPanelMessages.transform.localPosition = new Vector3(0f, clippedPanelMessages.transform.localPosition.y + Math.Max(offsetY + 2, height + 2));
                    }
                    else
                    {
                        clippedPanelMessages.contentPivot = UIWidget.Pivot.TopLeft;
                        clippedPanelMessages.ResetPosition();
                    }
                }
                else
                {
                    TweenColor tween = dTabs[dChannels[message.channel]].GetComponent<TweenColor>();
                    tween.enabled = true;
                }
            }
        }
    }

    /// <summary>
    /// Send times of up to the last ten submits, oldest first.
    /// </summary>
    private List<float> sendTimes = new List<float>(10);

    public void OnSubmit()
    {
        if (!messageInput.value.Equals(string.Empty))
        {
            string channel = dTabChannels[selectedTabName];

            // Keeps at most ten times; the newest is recorded before the check, so blocked
            // attempts count too.
            if (sendTimes.Count >= 10)
            {
                sendTimes.RemoveAt(0);
            }
            sendTimes.Add(Time.realtimeSinceStartup);

            byte tmpSendCount = (byte)sendTimes.Count;
            // Compares the newest send with each earlier one. For example, with three times, index
            // 0 of FloodPeriods limits the gap to the previous send and index 1 the gap to the one
            // before it. Ten stored times need at least nine periods.
            for (int i = tmpSendCount-2; i >= 0; i--)
            {
                byte tmpMaxTime = Preferences.FloodPeriods[tmpSendCount - i-2];
                float tmpElapsed = sendTimes[tmpSendCount - 1] - sendTimes[i];
                if (tmpElapsed <= tmpMaxTime)
                {
                    // A flood is not sent; instead a self-mute command goes to the current channel
                    // and the input is cleared.
                    ChatManager.Message(channel, "//mutemyself 15");
                    messageInput.value = string.Empty;
                    return;
                }
            }

            if (_adminType == Administrator.Type.Developer)
            {
                ChatManager.Message(channel, messageInput.value);
            }
            else
            {
                // For everyone but developers, brackets become braces so typed text can't open or
                // close NGUI colour tags, and newlines become spaces.
                ChatManager.Message(channel, messageInput.value.Replace("\n", " ").Replace("[", "{").Replace("]", "}").Trim());
            }
            messageInput.value = string.Empty;
        }

        // Any submit in battle, even an empty one, updates the activity time.
        if (OnlineClient.activeScene == OnlineClient.ActiveScene.Battle)
        {
            Game.Instance.lastActivity = Time.time;
        }
    }
}
