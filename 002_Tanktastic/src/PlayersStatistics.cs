/*
 * Builds the in-match scoreboard: it reads every player from Player.GetAll, sorts them by frags
 * and deaths, and writes them into two fixed tables of eight pre-built UI rows. Awake caches the
 * row widgets once, and Update then restarts the UpdateTable coroutine, so the tables refresh
 * about every two seconds after EnablePanelStatistics clears the running flag. In team modes the
 * refresh also enables or disables the team-join buttons so that neither side can get too far
 * ahead. Clicking a row opens either a friend-invite menu or, for staff set up by SetAdminType, a
 * moderation menu that sends chat commands about the selected player.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using MongoDB.Bson;
using Tanktastic;
using System.Linq;

public class PlayersStatistics : MonoBehaviour {
	public static PlayersStatistics Instance { get; private set; }
	/// <summary>
	/// Capacity of each table; both row arrays and all fill and clear loops are bounded by it.
	/// </summary>
	private int userInTeam = 8;
	/// <summary>
	/// A struct, but every field is a component reference, so a copy passed by value still edits
	/// the same on-screen widgets.
	/// </summary>
	protected struct tableItem {
		public UILabel Nickname;
		public UILabel Frags;
		public UILabel Deaths;
		public UISprite Background;
		public UISprite Unit;
		public UISprite Rank;
	}

	/// <summary>
	/// One scoreboard entry, rebuilt from scratch on every refresh.
	/// </summary>
	protected class CUserInfoItem {
		public string nickname = string.Empty;
		public int deaths;
		public int frags ;
		public uint score;
		public byte team;
		public string unit = string.Empty;
		public uint rank ;
	}

	protected List<CUserInfoItem> UsersTable = new List<CUserInfoItem>();

	public UIButton btnTeamOne;
	public UIButton btnTeamTwo;
	public UIButton btnSpawn;
	public UIButton btnSpawnChat;

	private int countPlayersOne;
	private int countPlayersTwo;
	private tableItem[] masFirstTeam;
	private tableItem[] masSecondTeam;

	private string nickname = string.Empty;

	public UILabel labelBtnSpawn;
	public UILabel labelBtnSpawnChat;


	private void Awake() {
		Instance = this;
		nickname = AccountManager.loggedInAccount.username;

		masFirstTeam = new tableItem[userInTeam];
		masSecondTeam = new tableItem[userInTeam];

		// Rows are looked up by name, "Item1" followed by the index (Item10 to Item17); a missing
		// row object makes the lookup below throw.
		for (int i = 0; i < userInTeam; i++) {
			GameObject go = GameObject.Find("Item1" + i);
			masFirstTeam[i].Background = go.transform.Find("Image - Background").GetComponent<UISprite>();
			masFirstTeam[i].Unit = go.transform.Find("Image - Unit").GetComponent<UISprite>();
			masFirstTeam[i].Rank = go.transform.Find("Image - Rank").GetComponent<UISprite>();
			masFirstTeam[i].Nickname = go.transform.Find("Label - Nickname").GetComponent<UILabel>();
			masFirstTeam[i].Frags = go.transform.Find("Label - Frags").GetComponent<UILabel>();
			masFirstTeam[i].Deaths = go.transform.Find("Label - Deaths").GetComponent<UILabel>();
		}
		for (int i = 0; i < userInTeam; i++) {
			GameObject go = GameObject.Find("Item2" + i);
			masSecondTeam[i].Background = go.transform.Find("Image - Background").GetComponent<UISprite>();
			masSecondTeam[i].Unit = go.transform.Find("Image - Unit").GetComponent<UISprite>();
			masSecondTeam[i].Rank = go.transform.Find("Image - Rank").GetComponent<UISprite>();
			masSecondTeam[i].Nickname = go.transform.Find("Label - Nickname").GetComponent<UILabel>();
			masSecondTeam[i].Frags = go.transform.Find("Label - Frags").GetComponent<UILabel>();
			masSecondTeam[i].Deaths = go.transform.Find("Label - Deaths").GetComponent<UILabel>();
		}

		
		// Deathmatch has no teams, so the team header images are hidden and the two tables simply
		// split one ranking.
		if(OnlineClient.serverInstanceNotNull) {
			if(OnlineClient.serverInstance.gameModeIsDM) {
				panelStatistics.transform.Find("Center/Table - One/Title/Image - Team 1").gameObject.SetActive(false);
				panelStatistics.transform.Find("Center/Table - Two/Title/Image - Team 2").gameObject.SetActive(false);
			}
		}
		ClearTable(masFirstTeam);
		ClearTable(masSecondTeam);
	}

	public bool firstShow;
	/// <summary>
	/// Calling this again while the panel is shown does nothing. Clearing _isUpdateTableRunning is
	/// what lets Update start refreshing, so when no server instance exists the panel opens but
	/// stays empty.
	/// </summary>
	public void EnablePanelStatistics() {
		if(panelStatistics.activeSelf)
			return;

		GameMenu.Instance.nowShowing = GameMenu.GameMenuItems.PlayersStatistics;
		panelStatistics.SetActive(true);
		Game._previousSelectedObject = Game.Instance.objBtnStatistics;
		if (OnlineClient.serverInstanceNull)
			return;

		_isUpdateTableRunning = false;

		if(OnlineClient.serverInstance.gameModeIsDM) {
			btnTeamOne.gameObject.SetActive(false);
			btnTeamTwo.gameObject.SetActive(false);
		} else {
			// In team modes the spawn buttons stay hidden until firstShow is set.
			if(!firstShow) {
				btnSpawn.gameObject.SetActive(false);
				btnSpawnChat.gameObject.SetActive(false);
			}
		}
	}

	public void DisablePanelStatistics() {
		// Drops the selection so that later moderation commands cannot target a player chosen
		// before the panel was closed.
		_selectedPlayerName = string.Empty;
		_selectedPlayerID = ObjectId.Empty;
		contexMenuPlayer.SetActive(false);
		contexMenuControl.SetActive(false);
		panelStatistics.SetActive(false);
	}

	private void ClearTable(tableItem[] table) {
		for (int i = 0; i < userInTeam; i++) {
			table[i].Nickname.text = string.Empty;
			table[i].Frags.text = string.Empty;
			table[i].Deaths.text = string.Empty;

			table[i].Background.enabled = false;
			table[i].Unit.enabled = false;
			table[i].Rank.enabled = false;
		}
	}

	/// <summary>
	/// The row comes from the caller's array element and the data from UsersTable at userNumber, so
	/// that list must already be filled and sorted.
	/// </summary>
	private void AddUserAtTable(tableItem item, int userNumber) {
		CUserInfoItem playerItem = this.UsersTable[userNumber];
		item.Nickname.text = playerItem.nickname.ToString();
		item.Frags.text = playerItem.frags.ToString();
		item.Deaths.text = playerItem.deaths.ToString();
		
		string usernameItem = playerItem.nickname.ToString();
		// Strips a 3- or 4-character clan prefix before comparing names: "[ABC] Name" has "] " at
		// index 4, so the substring starts at 6 and yields "Name". The local player's own row then
		// gets its highlight background.
		if(usernameItem.IndexOf("[") == 0) {
			if(usernameItem.IndexOf("] ") == 4 || usernameItem.IndexOf("] ") == 5) {
				usernameItem = usernameItem.Substring(usernameItem.IndexOf("] ") + 2);
			}
		}
		
		item.Background.enabled = nickname.Equals(usernameItem);
		item.Unit.enabled = true;
		item.Unit.spriteName = playerItem.unit;
		item.Rank.enabled = true;
		item.Rank.spriteName = "rank" + playerItem.rank;
	}

	Administrator.Type _adminType;
	/// <summary>
	/// Each higher role turns on one more menu section and pushes the menu background's bottom
	/// anchor further down to fit it. The role also picks the 11 mute or ban durations that the
	/// slider indexes; a non-staff user gets eleven zeros.
	/// </summary>
	public void SetAdminType(Administrator.Type type) {
		_adminType = type;

		if(_adminType == Administrator.Type.None) {
			backgroundContexMenu.bottomAnchor.absolute = -250;
			_muteTimeMas = new int[11];
			return;
		}

		if(_adminType == Administrator.Type.SubModerator) {
			contexMenuSubmoderator.SetActive(true);
			backgroundContexMenu.bottomAnchor.absolute = -420;
			_muteTimeMas = new[] {0, 15, 60, 100, 200, 400, 1000, 2000, 5000, 7500, 10000};
			return;
		}

		if(_adminType == Administrator.Type.Moderator) {
			contexMenuSubmoderator.SetActive(true);
			contexMenuModerator.SetActive(true);
			backgroundContexMenu.bottomAnchor.absolute = -535;
			_muteTimeMas = new[] {0, 15, 60, 180, 600, 1000, 2500, 5000, 10000, 20000, 65000};
			return;
		}
		if(_adminType == Administrator.Type.Administrator || _adminType == Administrator.Type.Developer) {
			contexMenuSubmoderator.SetActive(true);
			contexMenuModerator.SetActive(true);
			contexMenuAdministrator.SetActive(true);
			backgroundContexMenu.bottomAnchor.absolute = -615;
			_muteTimeMas = new[] {0, 15, 60, 180, 600, 1000, 2500, 5000, 10000, 20000, 65000};
		}
	}

	public GameObject panelStatistics;
	public GameObject contexMenuPlayer;
	public GameObject contexMenuControl;
	public GameObject contexMenuModerator;
	public GameObject contexMenuSubmoderator;
	public GameObject contexMenuAdministrator;
	public UISprite backgroundContexMenu;
	public UILabel lblUserID;
	public UILabel lblMute;
	public UISlider slrMute;

	ObjectId _selectedPlayerID = ObjectId.Empty;
	string _selectedPlayerName = string.Empty;

	public void OnPlayersClick() {
		// Relies on the click arriving from a row, whose children hold the background and the
		// nickname label.
		Transform row = UICamera.selectedObject.transform;
		int height = row.Find("Image - Background").GetComponent<UISprite>().height;
		string usernameItem = row.Find("Label - Nickname").GetComponent<UILabel>().text;
		// Clicks on empty rows are ignored.
		if(usernameItem.Length <= 0)
			return;

		if(usernameItem.IndexOf("[") == 0) {
			if(usernameItem.IndexOf("] ") == 4 || usernameItem.IndexOf("] ") == 5) {
				usernameItem = usernameItem.Substring(usernameItem.IndexOf("] ") + 2);
			}
		}

		// Clicking your own row closes both menus instead of opening one.
		if(nickname.Equals(usernameItem)) {
			contexMenuPlayer.SetActive(false);
			contexMenuControl.SetActive(false);
			_selectedPlayerName = string.Empty;
			_selectedPlayerID = ObjectId.Empty;
			return;
		}

		if(contexMenuPlayer.activeSelf) {
			contexMenuPlayer.SetActive(false);
		}
		// Clicking the already-selected player again works as a toggle and clears the selection.
		if(usernameItem.Equals(_selectedPlayerName)) {
			_selectedPlayerName = string.Empty;
			_selectedPlayerID = ObjectId.Empty;
			if(contexMenuControl.activeSelf) {
				contexMenuControl.SetActive(false);
			}
			return;
		}
		_selectedPlayerName = usernameItem;
		if(_adminType == Administrator.Type.None) {
			contexMenuPlayer.transform.position = new Vector3(row.position.x, row.position.y, row.position.z);
			// Places the menu at the clicked row in world space, then moves it down by half the
			// row height in local space.
			contexMenuPlayer.transform.localPosition = new Vector3(contexMenuPlayer.transform.localPosition.x, contexMenuPlayer.transform.localPosition.y - height / 2, contexMenuPlayer.transform.localPosition.z);
			contexMenuPlayer.SetActive(true);
		} else {
			// Staff see the second half of the player's ObjectId string (a 24-character hex
			// ObjectId gives its last 12) above the name.
			_selectedPlayerID = Player.GetPlayerID(_selectedPlayerName);
			contexMenuControl.SetActive(true);
			lblUserID.text = _selectedPlayerID.ToString().Substring(_selectedPlayerID.ToString().Length / 2) + "\n" + _selectedPlayerName;
		}
	}

	public void OnSendFriendInvitationClick() {
		if(AccountManager.loggedInAccount.username.Equals(_selectedPlayerName))
			return;
			
		// If the player is already a friend, no request is sent and an "already-friend" message is
		// shown instead.
		if(FriendManager.friends.Any(e => e.username == _selectedPlayerName)) {
			Debug.Log("Exists: " + _selectedPlayerName);
			GameObject.Find("Scripts").GetComponent<MessageInfo>().showMessage(Localization.Get("already-friend"), 5);
			_selectedPlayerName = string.Empty;
			contexMenuPlayer.SetActive(false);
			
			return;
		}
		FriendManager.AddFriend(_selectedPlayerName);
		GameObject.Find("Scripts").GetComponent<MessageInfo>().showMessage(Localization.Get("invitation-result-true"), 5);
		Debug.Log("invit=" + _selectedPlayerName);
		_selectedPlayerName = string.Empty;
		contexMenuPlayer.SetActive(false);
	}

	int[] _muteTimeMas;
	public void OnCommandMuteClick() {
		// The mute and ban commands take their duration from whatever lblMute currently shows,
		// which OnMuteTimeChange sets.
		SendCommandToLobby("//mute " + _selectedPlayerID + " " + lblMute.text);
	}
	public void OnCommandUnmuteClick() {
		SendCommandToLobby("//unmute " + _selectedPlayerID);
	}
	public void OnCommandKickClick() {
		SendCommandToLobby("//kick " + _selectedPlayerID);
	}
	public void OnCommandBanClick() {
		SendCommandToLobby("//ban " + _selectedPlayerID + " " + lblMute.text);
	}
	public void OnCommandBlockDeviceClick() {
		SendCommandToLobby("//blacklist " + _selectedPlayerID);
	}
	public void OnCloseContexMenuAdminClick() {
		contexMenuControl.SetActive(false);
		_selectedPlayerName = string.Empty;
		_selectedPlayerID = ObjectId.Empty;
	}
	public void OnMuteTimeChange() {
		// Maps the slider's 0 to 1 value onto the 11 entries. For example, 0.34 gives 3.4, which
		// rounds to index 3; for a Moderator that is 180. The array only exists after SetAdminType
		// has run.
		lblMute.text = _muteTimeMas[Mathf.Clamp(Mathf.RoundToInt(slrMute.value * 10), 0, 10)].ToString();
	}

	void SendCommandToLobby(string command) {
		Debug.LogWarning(command);
		// Commands go out as ordinary chat messages to a channel named "r" plus the room name.
		ChatManager.Message("r" + OnlineClient.serverInstance.roomName, command);
	}

	/// <summary>
	/// Starts as true so that nothing refreshes until EnablePanelStatistics clears it.
	/// </summary>
	private bool _isUpdateTableRunning = true;
	private IEnumerator UpdateTable() {
		_isUpdateTableRunning = true;
		InitializeTableOfPlayers();
		FillUsersTable();
		// Team balance rule: a side's button is disabled when that side has 8 players or leads the
		// other by more than one. With 5 against 3 the first button is off, and with 4 against 3
		// it stays on.
		if (!firstShow && OnlineClient.serverInstanceNotNull && OnlineClient.serverInstance.gameModeIsNotDM) {
			if (countPlayersOne == userInTeam || countPlayersOne - countPlayersTwo > 1) {
				btnTeamOne.isEnabled = false;
			} else if (!btnTeamOne.isEnabled) {
				btnTeamOne.isEnabled = true;
			}
			if (countPlayersTwo == userInTeam || countPlayersTwo - countPlayersOne > 1) {
				btnTeamTwo.isEnabled = false;
			} else if (!btnTeamTwo.isEnabled) {
				btnTeamTwo.isEnabled = true;
			}
		}
		// The flag stays set during this wait, so Update cannot start an overlapping refresh.
		yield return new WaitForSeconds(2);
		_isUpdateTableRunning = false;
	}

	private void Update() {
		if (!_isUpdateTableRunning) {
			StartCoroutine(UpdateTable());
		}
	}

	private void InitializeTableOfPlayers() {
		this.UsersTable.Clear();
		foreach (var player in Player.GetAll()) {
			// Players without a spawned unit are left off the scoreboard.
			if(player == null || (player.online.unitGameLogic == null))
				continue;

			CUserInfoItem userInfo = new CUserInfoItem() {
				frags = player.fragsSum,
				deaths = player.deathsSum,
				unit = player.online.unitGameLogic.species.ToString(),
				rank = player.profile.rank
			};
			// A clan tag is prefixed as "[code] ", which is the format the prefix-stripping code
			// elsewhere expects.
			if (player.clanCode != string.Empty) {
				userInfo.nickname = "[" + player.clanCode + "] ";
			}
			userInfo.nickname += player.profile.username;

			if(OnlineClient.serverInstanceNotNull) {
				// In deathmatch team stays at 0, and the team-mode fill below would skip every
				// entry with that value.
				if(OnlineClient.serverInstance.gameModeIsNotDM) {
					userInfo.team = player.online.currentTeam;
				}
			}
			
			this.UsersTable.Add(userInfo);
		}

		if (this.UsersTable.Count > 1) {
			this.UsersTable.Sort(PlayersComparison);
		}
	}

	private void FillUsersTable() {
		countPlayersOne = 0;
		countPlayersTwo = 0;

		if(OnlineClient.serverInstanceNotNull) {
			if(OnlineClient.serverInstance.gameModeIsDM) {
				// Deathmatch fills the first table with ranks 1 to 8 and the second table with
				// rank 9 onward.
				for (int i = 0; i < this.UsersTable.Count && i < userInTeam; i++) {
					AddUserAtTable(masFirstTeam[countPlayersOne++], i);
				}
				for (int i = userInTeam; i < this.UsersTable.Count; i++) {
					AddUserAtTable(masSecondTeam[countPlayersTwo++], i);
				}
			} else {
				// Team modes route each entry by team number; entries for any team other than 1 or
				// 2 are not shown.
				for (int i = 0; i < this.UsersTable.Count; i++) {
					if(this.UsersTable[i].team == 1) {
						AddUserAtTable(masFirstTeam[countPlayersOne++], i);
					} else if(this.UsersTable[i].team == 2) {
						AddUserAtTable(masSecondTeam[countPlayersTwo++], i);
					}
				}
			}
		}

		// Rows past the last filled one are blanked so that players who have left do not linger.
		for (int i = countPlayersOne; i < userInTeam; i++) {
			masFirstTeam[i].Nickname.text = string.Empty;
			masFirstTeam[i].Frags.text = string.Empty;
			masFirstTeam[i].Deaths.text = string.Empty;
			masFirstTeam[i].Background.enabled = false;
			masFirstTeam[i].Unit.enabled = false;
			masFirstTeam[i].Rank.enabled = false;
		}

		for (int i = countPlayersTwo; i < userInTeam; i++) {
			masSecondTeam[i].Nickname.text = string.Empty;
			masSecondTeam[i].Frags.text = string.Empty;
			masSecondTeam[i].Deaths.text = string.Empty;
			masSecondTeam[i].Background.enabled = false;
			masSecondTeam[i].Rank.enabled = false;
			masSecondTeam[i].Unit.enabled = false;
		}
	}

	/// <summary>
	/// More frags ranks higher, and on equal frags fewer deaths ranks higher. For example, 5 frags
	/// with 2 deaths sorts above 5 frags with 4 deaths. List.Sort is not stable, so fully tied
	/// players may swap places between refreshes.
	/// </summary>
	private int PlayersComparison(CUserInfoItem player1, CUserInfoItem player2) {
		if (player1.frags > player2.frags) {
			return -1;
		}
		if (player1.frags < player2.frags) {
			return 1;
		}
		if (player1.deaths < player2.deaths) {
			return -1;
		}

		if (player1.deaths > player2.deaths) {
			return 1;
		}
		return 0;
	}

	public void OnSpawnButtonClick() {
		Game.Instance.OnMenuClick();
	}
}
