/*
 * Drives the garage's clan screens: browsing and searching clans, creating or joining one, and,
 * once in a clan, the control panel with members, applicants, capacity upgrades, investments,
 * dismissal and rating tables. Each action calls an asynchronous ClanManager operation behind a
 * blocking "please wait" message, and its callback closes the message and passes the result to
 * ShowOperationResult for a warning. The screen is rebuilt from server state in OnClanSync, which
 * switches between the clan list and the control panel depending on whether ClanManager.clan is
 * set. Member and applicant rows are tracked in two dictionaries keyed by the account id string,
 * which is also written into each row's hidden "Key" label so click handlers can find the account
 * again.
 */
using System.Collections.Generic;
using UnityEngine;
using Tanktastic;
using DateTime = System.DateTime;
using MongoDB.Bson;
using Jboy;
using System;

public class Clans : MonoBehaviour
{
	/// <summary>
	/// Assigned in Awake, so it points to the most recently woken instance.
	/// </summary>
	public static Clans Instance { get; private set; }	
	
	// Links
	public GameObject panelClanCreation;
	public GameObject panelClanControl;
	public GameObject panelClanJoining;
	public GameObject panelListOfClans;
	public GameObject panelMemberProfile;
	public GameObject panelLeaveClan;
	public GameObject panelRemoveClan;
	public GameObject panelWorldWar;
	public GameObject WorldMap;
	
	public UISprite backgroundListOfClans;
	public UIScrollView clippedPanelListOfClans;
	public GameObject MembersListParent;
	public GameObject ClansListParent;
	public GameObject InvitationListItem;
	public GameObject MemberListItem;
	public GameObject ClanItem;
	public UIScrollView clippedPanelMemberss;
	public UISprite backgroundMembersList;
	public UIInput clanName;
	public UIInput clanShortName;
	public GameObject btnLeaveClan;
	public GameObject btnClearSearch;
	public GameObject btnRemoveClan;
	
	// Panel List
	private UISprite _selectedListItem;
	private UISprite imgSelectedClan;
	/// <summary>
	/// Accounts currently shown as member or applicant rows, keyed by account id string; kept in
	/// step with dPlayerObj.
	/// </summary>
	private Dictionary<string, Account> dPlayerAccounts = new Dictionary<string, Account>();
	private Dictionary<string, GameObject> dPlayerObj = new Dictionary<string, GameObject>();
	/// <summary>
	/// Clan list rows keyed by clan code; the search result row is kept in _findingClan instead.
	/// </summary>
	private Dictionary<string, GameObject> dClansObj = new Dictionary<string, GameObject>();
	/// <summary>
	/// Id of the clan row last clicked in the list, used by OnSendJoinClanRequestClick and reset to
	/// ObjectId.Empty when the join panel closes.
	/// </summary>
	private ObjectId _selectedClanId;
	/// <summary>
	/// Reused buffer of ids to drop, filled before removal because a dictionary cannot be changed
	/// while it is being enumerated.
	/// </summary>
	private List<string> _deletingMembers = new List<string>();
	
	// join clan
	private Profile approvedApplicant;
	/// <summary>
	/// Set only when ShowClanControl opens the control panel; decides which rows, buttons and
	/// capacity text are shown.
	/// </summary>
	private bool clanLeader;
	public GameObject clanJoinRank;
	public UILabel lblJoinRank;
	public UISprite imgJoinRank;
	
	// create clan
	public GameObject clanCreateRank;
	public UILabel lblCreateRank;
	public UIButton btnCreateClan;
	
	public UIButton btnJoinClan;	
	
	// search clan
	public UIInput searchClanName;
	
	// profile
	public UILabel lblMembersName;
	public UILabel lblMembersId;
	public UISprite imgMembersRank;
	public UILabel lblMembersScore;
	public UISlider slrMembersScore;
	public UILabel lblMembersLastVisit;
	public GameObject objBtnExclude;
	
	// Clan Finder
	private GameObject _findingClan;
	
	private Garage _Garage;
	
	// Control Panel
	public UILabel lblControlClanName;
	public UILabel lblControlClanLeader;
	public UILabel lblControlClanGold;
	public UILabel lblControlClanSilver;
	public UILabel lblControlClanCapacity;
	public UILabel lblControlClanRatingDay;
	public UILabel lblControlClanRatingWeek;
	public UILabel lblControlClanRatingMonth;
	
	public UISprite imgControlClanInfo;
	public UISprite imgControlClanMembers;
	
	public GameObject btnCapacity;
	public GameObject panelClanControlInfo;
	public GameObject panelClanControlMembers;
	
	// Investition
	public GameObject panelClanUpgrade;
	public GameObject panelClanInvest;	
	public UISprite imgCurrency;
	public UIInput inputInvest;
	public UIPopupList listCurrency;
	public UIButton btnUpgradeClan;
	public UIButton btnShowUpgradeClan;
	public UILabel lblUpgradeClanPrice;
	
	private Currency _currencyInvest;
	
	// ClanRating
	public GameObject panelClansRating;
	public GameObject parrentClansRating;
	public GameObject clanRatingItem;
	public UISprite backgroundClanRating;
	
	public UISprite imgRatingDay;
	public UISprite imgRatingWeek;
	public UISprite imgRatingMonth;
	public UILabel lblYourRating;
	
	public UIScrollView clippedPanelClansRating;
	/// <summary>
	/// Per-period rating lists; once one is filled, switching back to its tab reuses it instead of
	/// loading again.
	/// </summary>
	private List<Clan> _DayliClansRatingList = new List<Clan>();
	private List<Clan> _WeekClansRatingList = new List<Clan>();
	private List<Clan> _MonthClansRatingList = new List<Clan>();
	/// <summary>
	/// Pool of rating row transforms, one per shown clan, grown and shrunk by
	/// UpdateClansRaitingList.
	/// </summary>
	private List<Transform> _ListObj = new List<Transform>();
	
	/// <summary>
	/// Switches on the panels whose scroll views are reset later, then InitializeSizeElements hides
	/// them again 0.2 s afterwards.
	/// </summary>
	void Awake()
	{
		Instance = this;
		_Garage = GetComponent<Garage>();
		panelClanControl.SetActive(true);
		panelListOfClans.SetActive(true);
		panelClanControlMembers.SetActive(true);
		Invoke("InitializeSizeElements", 0.2f);
	}
	
	void OnDestroy()
	{
		// Matches the subscription made in InitializeSizeElements so no sync is delivered to a
		// destroyed object.
		ClanManager.OnClanSync -= OnClanSync;
	}

    /// <summary>
    /// Runs once, delayed from Awake: resets the two scroll views while their panels are still
    /// active, hides the panels, and only then starts listening to clan syncs.
    /// </summary>
    private void InitializeSizeElements()
    {
		clippedPanelMemberss.ResetPosition();
		clippedPanelListOfClans.ResetPosition();
		panelClanControl.SetActive(false);
		panelListOfClans.SetActive(false);
		panelClanControlMembers.SetActive(false);
		ClanManager.OnClanSync += OnClanSync;
    }
	
	/// <summary>
	/// Chooses the entry view: the clan list for a player without a clan, otherwise the control
	/// panel opened on its info tab.
	/// </summary>
	public void EnableClans()
	{
		Debug.LogWarning("show clan");
		
		if (ClanManager.clan == null)
			ShowAllClans();
		else
		{
			ShowClanControl();
			OnClanInfoClick();
		}
	}
	
	/// <summary>
	/// Setting nowShowing back to MainMenu also makes OnClanSync stop rebuilding this screen; the
	/// search field and both row lists are cleared so the next visit starts empty.
	/// </summary>
	public void DisableClans()
	{
		_Garage.nowShowing = Garage.MenuItem.MainMenu;
		_findingClan = null;
		btnClearSearch.SetActive(false);
		searchClanName.value = string.Empty;

		ClearListOfClans();
		ClearListOfMembers();
		
		panelListOfClans.SetActive(false);
		panelClanControl.SetActive(false);
		panelLeaveClan.SetActive(false);
		panelMemberProfile.SetActive(false);
		
		CloseAllPanel();
	}
	
	#region List panel

    /// <summary>
    /// Clears existing rows, then loads the first 50 clans sorted by date and lays them out in the
    /// order returned, one row per index.
    /// </summary>
    private void ShowAllClans()
    {
		panelListOfClans.SetActive(true);
		ClearListOfClans();
		_Garage.showBlockMessage(Localization.Get("please-wait"));
		ClanManager.Load(0, 50, Sort.Date, (result, clans) =>
		{
			GetComponent<MessageInfo>().CloseBlockMessage();
			ShowOperationResult("ShowAllClans", result);
			if (result == ClanManager.Operation.Result.Success)
			{
				for (int i = 0; i < clans.Count; ++i)
					AddClanItemToPosition(clans[i], i);
				
				clippedPanelListOfClans.ResetPosition();
			}
		});
    }
	
	/// <summary>
	/// Clans whose code already has a row are skipped, so the same code never gets two rows.
	/// </summary>
	private void AddClanItemToPosition(Clan clan, int i)
	{
		if (dClansObj.ContainsKey(clan.code))
			return;
		
		dClansObj.Add(clan.code, AddClanItem(clan, i));
	}
	
	/// <summary>
	/// Places the search result at row position 0, the same slot the first listed clan uses;
	/// OnFindClanClick hides the other rows first.
	/// </summary>
	private void AddClanItemToBegin(Clan clan)
	{
		_findingClan = AddClanItem(clan, 0);
	}
	
	/// <summary>
	/// Builds one list row under ClansListParent, 72 units below the previous one per index; the
	/// count label holds members plus applicants over capacity, which OnClansItemClick later parses
	/// back.
	/// </summary>
	private GameObject AddClanItem(Clan clan, int i)
	{
		GameObject item = NGUITools.AddChild(ClansListParent, ClanItem);
		EventDelegate.Add(item.transform.Find("Background").GetComponent<UIEventTrigger>().onClick, OnClansItemClick);		
		item.transform.Find("Background").GetComponent<UISprite>().width = backgroundListOfClans.width - 2;
		item.transform.Find("Background").GetComponent<ClansId>().Id = clan.Id;		
		item.transform.Find("Label - Clan Name").GetComponent<UILabel>().text = "[" + clan.code + "] " + clan.name;
		item.transform.Find("Label - Count Players").GetComponent<UILabel>().text = clan.members.Count + clan.applicants.Count + "/" + clan.capacity;
		item.transform.Find("Label - Date").GetComponent<UILabel>().text = string.Format("{0:dd.MM.yyyy}", clan.created);
		item.name = clan.code;
		item.transform.localPosition = new Vector3 (0, i * -72);	
		return item;
	}
	
	/// <summary>
	/// Highlights the clicked row, restoring the previous highlight, and opens the join panel for
	/// it.
	/// </summary>
	public void OnClansItemClick()
	{
		if (imgSelectedClan != null)
			imgSelectedClan.spriteName = "friendslist_item_background";		
		imgSelectedClan = UICamera.selectedObject.GetComponent<UISprite>();
		imgSelectedClan.spriteName = "friendslist_item_select";
		_selectedClanId = UICamera.selectedObject.GetComponent<ClansId>().Id;
		
		// The count text has the form "current/max"; for "12/16" current is 12, max is 16 and the
		// clan counts as having room.
		string sCount = UICamera.selectedObject.transform.parent.Find("Label - Count Players").GetComponent<UILabel>().text;
		int current = Convert.ToInt32(sCount.Substring(0, sCount.IndexOf('/')));
		int max	= Convert.ToInt32(sCount.Substring(sCount.IndexOf('/') + 1, sCount.Length - sCount.IndexOf('/') - 1));
		
		// The clicked object is the row's Background, so the name and count labels are looked up
		// on its parent.
		ShowPanelClanJoining(UICamera.selectedObject.transform.parent.Find("Label - Clan Name").GetComponent<UILabel>().text, current < max);
	}

	/// <summary>
	/// Destroys every row under the list parent, including any search result, and forgets the
	/// highlight and the code index.
	/// </summary>
	private void ClearListOfClans()
	{
		foreach (Transform child in ClansListParent.transform) {
			GameObject.Destroy(child.gameObject);
		}	
		imgSelectedClan = null;
		dClansObj.Clear();		
	}
	
	/// <summary>
	/// Called on input change: any text starts a search and shows the clear button, an emptied
	/// field restores the full list.
	/// </summary>
	public void OnInputClanNameForSearch()
	{
		if (searchClanName.value.Length > 0)
		{
			btnClearSearch.SetActive(true);
			OnFindClanClick();
		}
		else
			OnClearSearchClick();
	}
	
	/// <summary>
	/// Search requires at least 3 characters that pass the short-name check, and looks the clan up
	/// by its upper-cased code.
	/// </summary>
	private void OnFindClanClick()
	{
		if (searchClanName.value.Length < 3) 
		{
			_Garage.showWarningMessage(Localization.Get("clan-error-2"), 4);
			return;
		}
		
		if (!Utils.IsClanShortNameValid(searchClanName.value))
		{
			_Garage.showWarningMessage(Localization.Get("clan-error-4"), 4);
			return;
		}
		
		panelClanJoining.SetActive(false);
		panelClanCreation.SetActive(false);
		
		if (_findingClan != null)
			Destroy(_findingClan);
		
		// On success every listed row is hidden and only the found clan is shown; on failure the
		// list is left as it was.
		ClanManager.FindOne(searchClanName.value.ToUpper(), (result, clan) =>
		{
			if (result == ClanManager.Operation.Result.Success)
			{		
				foreach (KeyValuePair<string, GameObject> item in dClansObj)
					item.Value.SetActive(false);
				
				AddClanItemToBegin(clan);
				clippedPanelListOfClans.ResetPosition();
			}
			else
				_Garage.showWarningMessage(Localization.Get("clan-dont-find"), 4);
		});
	}
	
	/// <summary>
	/// Unity's Destroy takes effect after the current update, so the hidden rows are shown again
	/// slightly later in WaitWhileDestroy, once the search row is gone.
	/// </summary>
	public void OnClearSearchClick()
	{
		if (_findingClan != null)
			Destroy(_findingClan);
		btnClearSearch.SetActive(false);
		searchClanName.value = string.Empty;
		Invoke("WaitWhileDestroy", 0.01f);
	}
	
	private void WaitWhileDestroy()
	{
		foreach (KeyValuePair<string, GameObject> item in dClansObj)
			item.Value.SetActive(true);
		
		clippedPanelListOfClans.ResetPosition();
		panelClanJoining.SetActive(false);
	}
	#endregion Listpanel
	
	#region Creation panel
	/// <summary>
	/// Creation needs rank 15; below it the create button is disabled and the required rank is
	/// shown.
	/// </summary>
	public void OnShowClanCreationClick()
	{
		panelClanJoining.SetActive(false);
		panelClanCreation.SetActive(true);
		if (AccountManager.loggedInAccount.rank < 15)
		{
			clanCreateRank.SetActive(true);
			btnCreateClan.isEnabled = false;
			lblCreateRank.text = Localization.Get("rank-required") + " 15";
		}
		else
		{
			btnCreateClan.isEnabled = true;
			clanCreateRank.SetActive(false);	
		}
	}
	
	/// <summary>
	/// Checks run in order: name present, name valid, short name at least 3 characters, short name
	/// valid, and at least 200 gold; the first failure shows its warning and stops.
	/// </summary>
	public void OnCreateClanClick()
	{	
		float gold = 200f;
		
		if (string.IsNullOrEmpty(clanName.value))
		{
			_Garage.showWarningMessage(Localization.Get("clan-error-1"), 4);
			return;
		}
		
		if (!Utils.IsClanNameValid(clanName.value))
		{
			_Garage.showWarningMessage(Localization.Get("clan-error-3"), 4);
			return;
		}
		
		if (clanShortName.value.Length < 3) 
		{
			_Garage.showWarningMessage(Localization.Get("clan-error-2"), 4);
			return;
		}
		
		if (!Utils.IsClanShortNameValid(clanShortName.value))
		{
			_Garage.showWarningMessage(Localization.Get("clan-error-4"), 4);
			return;
		}

		// Too little gold opens the coin purchase screen instead of a warning.
		if (AccountManager.loggedInAccount.gold < gold)
		{
			_Garage.OnCoinsClick();
			return;
		}
			
		panelClanCreation.SetActive(false);
		
		_Garage.showBlockMessage(Localization.Get("please-wait"));
		// Every clan is created with the ACADEMY perk; the UI update after success comes through
		// OnClanSync, not this callback.
		ClanManager.Create(clanShortName.value, clanName.value, Clan.Perk.ACADEMY, (result) =>
		{
			GetComponent<MessageInfo>().CloseBlockMessage();
			ShowOperationResult("OnCreateClanClick", result);
		});
	}
	
	public void OnCloseCreationClanClick()
	{
		panelClanCreation.SetActive(false);
	}	
	#endregion CreatingClan
	
	#region Joining panel
	
	/// <summary>
	/// Three states: below rank 9 the join button is off with the rank requirement shown; otherwise
	/// it is on only if the clan has room, else the full-clan message is shown without the rank
	/// icon.
	/// </summary>
	private void ShowPanelClanJoining(string clan, bool free)
	{
		CloseAllPanel();
		panelClanJoining.SetActive(true);
		panelClanJoining.transform.Find("Label - Clan name").GetComponent<UILabel>().text = clan;
		if (AccountManager.loggedInAccount.rank < 9)
		{
			clanJoinRank.SetActive(true);
			btnJoinClan.isEnabled = false;
			lblJoinRank.text = Localization.Get("rank-required") + " 9";
			imgJoinRank.enabled = true;
		}
		else if (free)
		{
			btnJoinClan.isEnabled = true;
			clanJoinRank.SetActive(false);
		}
		else
		{
			btnJoinClan.isEnabled = false;
			clanJoinRank.SetActive(true);
			lblJoinRank.text = Localization.Get("ClanIsFull");
			imgJoinRank.enabled = false;
		}
	}
	
	/// <summary>
	/// Sends the request for the clan stored by OnClansItemClick.
	/// </summary>
	public void OnSendJoinClanRequestClick()
	{
		panelClanJoining.SetActive(false);
		
		_Garage.showBlockMessage(Localization.Get("please-wait"));
		ClanManager.Join(_selectedClanId, (result) => 
		{
			GetComponent<MessageInfo>().CloseBlockMessage();
			ShowOperationResult("OnSendJoinClanRequestClick", result);
		});
	}
	
	public void OnClosePanelClanJoiningClick()
	{
		panelClanJoining.SetActive(false);
		_selectedClanId = ObjectId.Empty;
	}
	
	#endregion JoiningPanel
	
	#region Control panel
	
	/// <summary>
	/// The header, leader flag and leader-only buttons are set only when the panel is being opened;
	/// later calls while it is open refresh just the numbers and the member rows.
	/// </summary>
	private void ShowClanControl()
	{
		if (!panelClanControl.activeSelf)
		{
			panelClanControl.SetActive(true);
			
			lblControlClanName.text = "[" + ClanManager.clan.code + "] " + ClanManager.clan.name;
			lblControlClanLeader.text = ClanManager.clan.leader.username;
			if (ClanManager.clan.leader.Id == AccountManager.loggedInAccount.Id)
			{
				clanLeader = true;
		
				btnCapacity.SetActive(true);
				btnLeaveClan.SetActive(false);
				btnRemoveClan.SetActive(true);
				// The capacity label is anchored further from the right edge when the leader's
				// capacity button is shown.
				lblControlClanCapacity.rightAnchor.absolute = -50;
			}
			else
			{
				clanLeader = false;
				btnCapacity.SetActive(false);
				btnLeaveClan.SetActive(true);
				btnRemoveClan.SetActive(false);
				lblControlClanCapacity.rightAnchor.absolute = -15;
			}
		}
		
		// The upgrade button is disabled once capacity reaches Clan.MAX_CAPACITY.
		btnShowUpgradeClan.isEnabled = ClanManager.clan.capacity < Clan.MAX_CAPACITY;
		lblControlClanGold.text = ClanManager.clan.gold.ToString();
		lblControlClanSilver.text = ClanManager.clan.silver.ToString();

		lblControlClanRatingDay.text = ClanManager.clan.dailyrating.ToString();
		lblControlClanRatingWeek.text = ClanManager.clan.weeklyrating.ToString();
		lblControlClanRatingMonth.text = ClanManager.clan.monthlyrating.ToString();
			
		// remove old members
		_deletingMembers.Clear();
		// Any shown account no longer among the clan's applicants or members has its row destroyed
		// and both dictionary entries removed.
		foreach(KeyValuePair<string, Account> item in dPlayerAccounts)
		{
			if (!ClanManager.clan.applicants.Contains(item.Value) &&
				!ClanManager.clan.members.Contains(item.Value))				
				_deletingMembers.Add(item.Value.Id.ToString());
		}
		foreach (string id in _deletingMembers)
		{
			Destroy(dPlayerObj[id]);
			dPlayerObj.Remove(id);
			dPlayerAccounts.Remove(id);
		}
		
		// Leaders see members plus applicants against capacity and get applicant rows; other
		// players see only members.
		if (clanLeader)
		{
			lblControlClanCapacity.text = ClanManager.clan.members.Count + ClanManager.clan.applicants.Count + "/" + ClanManager.clan.capacity;
	
			if (ClanManager.clan.applicants.Count > 0)
				LoadClanApplicants();
			
			if (ClanManager.clan.members.Count > 0)
				LoadClanMembers();
		}
		else
		{
			lblControlClanCapacity.text = ClanManager.clan.members.Count + "/" + ClanManager.clan.capacity;
			
			if (ClanManager.clan.members.Count > 0)
				LoadClanMembers();
		}
		#region reposition
		// The grid is laid out again shortly afterwards, after rows destroyed above have gone.
		Invoke("WaitForReposition", 0.02f);
		#endregion
	}
	
	/// <summary>
	/// Adds a row for each member except the logged-in player; accounts already shown are skipped
	/// by AddMembersListItem, so repeated syncs only add new ones.
	/// </summary>
	private void LoadClanMembers()
	{
		Debug.Log("LoadClanMembers");
		foreach (Account account in ClanManager.clan.members) {
			if (account.Id != AccountManager.loggedInAccount.Id)
				AddMembersListItem(account);
		}
		#region reposition
		MembersListParent.GetComponent<UIGrid>().Reposition();
		clippedPanelMemberss.ResetPosition();
		#endregion
	}
	
	private void LoadClanApplicants()
	{
		Debug.Log("LoadClanApplicants");
		foreach (Account account in ClanManager.clan.applicants) {
			AddApplicantsListItem(account);
		}
		#region reposition
		MembersListParent.GetComponent<UIGrid>().Reposition();
		clippedPanelMemberss.ResetPosition();
		#endregion
	}
	
	/// <summary>
	/// Moves the highlight to the clicked row and opens the profile of the account whose id is
	/// stored in the row's Key label.
	/// </summary>
	private void OnMembersItemClick()
	{
		if (_selectedListItem != null)
			_selectedListItem.spriteName = "friendslist_item_background";
		
		GameObject item = UICamera.selectedObject;
		_selectedListItem = item.GetComponent<UISprite>();
		_selectedListItem.spriteName = "friendslist_item_select";

		Account account;
 		if (dPlayerAccounts.TryGetValue(item.transform.Find("Key").GetComponent<UILabel>().text, out account))
			ShowMemberProfile(account);	
	}
	
	/// <summary>
	/// Destroys every member and applicant row and empties the dictionaries so later loads rebuild
	/// them from scratch.
	/// </summary>
	private void ClearListOfMembers()
	{
		Debug.LogWarning("ClearListOfMembers");
		foreach (Transform child in MembersListParent.transform) {
			GameObject.Destroy(child.gameObject);
		}
		dPlayerAccounts.Clear();
		dPlayerObj.Clear();
		_deletingMembers.Clear();
	}
	
	private void WaitForReposition()
	{
		MembersListParent.GetComponent<UIGrid>().Reposition();
		clippedPanelMemberss.ResetPosition();
	}
	
	/// <summary>
	/// Tabs are switched by swapping the two tab sprites and their depths so the active one is
	/// drawn on top.
	/// </summary>
	public void OnClanInfoClick()
	{
		panelClanControlInfo.SetActive(true);
		panelClanControlMembers.SetActive(false);
		panelMemberProfile.SetActive(false);
		imgControlClanInfo.depth = 0;
		imgControlClanMembers.depth = -1;
		imgControlClanInfo.spriteName = "clan_vklad_1";
		imgControlClanMembers.spriteName = "clan_vklad_2";
	}

	/// <summary>
	/// Lays the member grid out at once, since it has just been activated.
	/// </summary>
	public void OnClanMembersClick()
	{
		CloseAllPanel();
		panelClanControlInfo.SetActive(false);
		panelClanControlMembers.SetActive(true);
		#region reposition
		WaitForReposition();
		#endregion
		imgControlClanInfo.depth = -1;
		imgControlClanMembers.depth = 0;
		imgControlClanInfo.spriteName = "clan_vklad_2";
		imgControlClanMembers.spriteName = "clan_vklad_1";
	}
	#endregion Control panel
	
	#region Upgrade of capacity
	
	/// <summary>
	/// Upgrade prices, indexed by current capacity divided by 16, minus one.
	/// </summary>
	private int[] _clanUpgradePrice = new int[7] {400, 1100, 2200, 3700, 5800, 8700, 12400};
	
	/// <summary>
	/// Opens the upgrade dialog; the buttons are off at maximum capacity.
	/// </summary>
	public void OnClanUpgradeClick()
	{
		CloseAllPanel();
		panelClanUpgrade.SetActive(true);
		btnUpgradeClan.isEnabled = ClanManager.clan.capacity < Clan.MAX_CAPACITY;
		btnShowUpgradeClan.isEnabled = ClanManager.clan.capacity < Clan.MAX_CAPACITY;
		// Integer division picks the price: capacity 16 gives index 0 (400), capacity 32 gives
		// index 1 (1100); results below 0 or above 6 are clamped to the ends of the table.
		lblUpgradeClanPrice.text = 
			_clanUpgradePrice[Mathf.Clamp(Mathf.RoundToInt(ClanManager.clan.capacity / 16 - 1), 0, 6)].ToString();
	}

	/// <summary>
	/// Compares the clan's gold, not the player's, with the price shown in the label; too little
	/// opens the shop.
	/// </summary>
	public void OnClanUpgradeOkClick()
	{
		if (ClanManager.clan.gold < Convert.ToInt16(lblUpgradeClanPrice.text))
		{
			panelClanUpgrade.SetActive(false);
			_Garage.OnShopClick();
			return;
		}
		_Garage.showBlockMessage(Localization.Get("please-wait"));
		ClanManager.Upgrade((result) =>
		{
			// After the upgrade the buttons and price are recalculated from the clan's new
			// capacity.
			btnUpgradeClan.isEnabled = ClanManager.clan.capacity < Clan.MAX_CAPACITY;
			btnShowUpgradeClan.isEnabled = ClanManager.clan.capacity < Clan.MAX_CAPACITY;
			GetComponent<MessageInfo>().CloseBlockMessage();
			ShowOperationResult("OnClanUpgradeOkClick", result);
			lblUpgradeClanPrice.text = 
				_clanUpgradePrice[Mathf.Clamp(Mathf.RoundToInt(ClanManager.clan.capacity / 16 - 1), 0, 6)].ToString();
		});
	}
	
	public void OnCloseUpgradeClick()
	{
		panelClanUpgrade.SetActive(false);
	}
	
	#endregion Upgrade of capacity
	
	#region Investition
	/// <summary>
	/// Opens the invest dialog with gold preselected.
	/// </summary>
	public void OnInvestGoldClick()
	{
		CloseAllPanel();
		panelClanInvest.SetActive(true);		
		listCurrency.value = "gold";
	}
	
	public void OnInvestSilverClick()
	{
		CloseAllPanel();
		panelClanInvest.SetActive(true);
		listCurrency.value = "silver";
	}
	
	/// <summary>
	/// Any value other than "gold" selects silver.
	/// </summary>
	public void OnChangeCurrency()
	{
		if (listCurrency.value == "gold")
		{
			_currencyInvest = Currency.Gold;
			imgCurrency.spriteName = "monets_gold";
		}
		else
		{
			_currencyInvest = Currency.Silver;
			imgCurrency.spriteName = "coins_silver";
		}
	}

	/// <summary>
	/// The player must keep a reserve after investing: 200 gold or 1000 silver. For example, with
	/// 500 gold, investing 350 needs 550 and is refused with a warning.
	/// </summary>
	public void OnInvestOkClick()
	{
		uint amount;
		uint.TryParse(inputInvest.value, out amount);
		
		// An empty or unreadable amount reads as zero, which is stopped here.
		if (amount <= 0)
			return;
		
		if (_currencyInvest == Currency.Gold && AccountManager.loggedInAccount.gold < amount + 200)
		{
			_Garage.showWarningMessage(Localization.Get("invest-clan-error") + " " + 200 + " " + Localization.Get("gold-1"), 4);
			return;
		}
		
		if (_currencyInvest == Currency.Silver && AccountManager.loggedInAccount.silver < amount + 1000)
		{
			_Garage.showWarningMessage(Localization.Get("invest-clan-error") + " " + 1000 + " " + Localization.Get("silver-1"), 4);
			return;
		}
		
		if (_currencyInvest == Currency.Gold && amount > AccountManager.loggedInAccount.gold || _currencyInvest == Currency.Silver && amount > AccountManager.loggedInAccount.silver)
		{
			_Garage.OnShopClick();
			panelClanInvest.SetActive(false);
			return;
		}
		_Garage.showBlockMessage(Localization.Get("please-wait"));
		ClanManager.Invest(_currencyInvest, amount, (result) => 
       	{
			GetComponent<MessageInfo>().CloseBlockMessage();
			ShowOperationResult("OnInvestOkClick", result);
		});
	}
	
	public void OnCloseInvestClick()
	{
		panelClanInvest.SetActive(false);
	}

	#endregion Investition
	
	#region Members/Applicants
	/// <summary>
	/// Adds a member row keyed by the account id string; an account already shown as member or
	/// applicant is left alone.
	/// </summary>
	private void AddMembersListItem(Account account)
	{
		if(dPlayerAccounts.ContainsKey(account.Id.ToString()))	
			return;		
		
		GameObject item = NGUITools.AddChild(MembersListParent, MemberListItem);
		EventDelegate.Add(item.GetComponent<UIEventTrigger>().onClick, OnMembersItemClick);	
		item.GetComponent<UISprite>().width = backgroundMembersList.width - 7;
		item.transform.Find("Label - Nickname").GetComponent<UILabel>().text = account.username;
		item.transform.Find("Key").GetComponent<UILabel>().text = account.Id.ToString();
		item.name = "m " + account.Id;
		
		dPlayerObj.Add(account.Id.ToString(), item);
		dPlayerAccounts.Add(account.Id.ToString(), account);
	}
	
	/// <summary>
	/// Like AddMembersListItem but uses the invitation template with accept and decline buttons;
	/// row names are prefixed "a " here and "m " for members.
	/// </summary>
	public void AddApplicantsListItem(Account account)
	{
		if(dPlayerAccounts.ContainsKey(account.Id.ToString()))	
			return;

		GameObject item = NGUITools.AddChild(MembersListParent, InvitationListItem);
		EventDelegate.Add(item.GetComponent<UIEventTrigger>().onClick, OnMembersItemClick);	
		EventDelegate.Add(item.transform.Find("Button - Accept").GetComponent<UIButton>().onClick, OnAcceptApplicantsClick);
		EventDelegate.Add(item.transform.Find("Button - Decline").GetComponent<UIButton>().onClick, OnDeclineApplicantsClick);
		item.GetComponent<UISprite>().width = backgroundMembersList.width - 7;
		item.transform.Find("Label - Nickname").GetComponent<UILabel>().text = account.username;
		item.transform.Find("Key").GetComponent<UILabel>().text = account.Id.ToString();
		item.name = "a " + account.Id;

		dPlayerObj.Add(account.Id.ToString(), item);
		dPlayerAccounts.Add(account.Id.ToString(), account);
	}
	
	/// <summary>
	/// The clicked object is the Accept button, so the row and its Key label are its parent. The
	/// row and its dictionary entries are removed before the server answers.
	/// </summary>
	public void OnAcceptApplicantsClick()
	{
		Debug.Log("Accept");
		string key = UICamera.selectedObject.transform.parent.Find("Key").GetComponent<UILabel>().text;
		if (!dPlayerAccounts.ContainsKey(key))
		{
			return;
		}
		Account account = dPlayerAccounts[key];
		panelMemberProfile.SetActive(false);
		
		_Garage.showBlockMessage(Localization.Get("please-wait"));
		
		if (_selectedListItem != null)
			_selectedListItem.spriteName = "friendslist_item_background";
		_selectedListItem = null;
		
		Destroy(UICamera.selectedObject.transform.parent.gameObject);
		dPlayerObj.Remove(key);
		dPlayerAccounts.Remove(key);

		ClanManager.Aproove(account.Id, (result) =>
		{
			GetComponent<MessageInfo>().CloseBlockMessage();
			// An applicant who has meanwhile joined another clan gets its own message instead of
			// the generic one.
			if (result == ClanManager.Operation.Result.AlreadyInClan)
				_Garage.showWarningMessage(Localization.Get("ApplicantAlreadyInClan"), 4);
			else
				ShowOperationResult("OnAcceptApplicantsClick", result);
		});
	}
	
	/// <summary>
	/// Mirrors OnAcceptApplicantsClick but sends a denial; the row is likewise removed before the
	/// result arrives.
	/// </summary>
	public void OnDeclineApplicantsClick()
	{
		Debug.Log("Decline");
		string key = UICamera.selectedObject.transform.parent.Find("Key").GetComponent<UILabel>().text;
		if (!dPlayerAccounts.ContainsKey(key))
		{
			return;
		}
		Account account = dPlayerAccounts[key];
		panelMemberProfile.SetActive(false);
		
		_Garage.showBlockMessage(Localization.Get("please-wait"));
		
		if (_selectedListItem != null)
			_selectedListItem.spriteName = "friendslist_item_background";
		_selectedListItem = null;
		
		Destroy(UICamera.selectedObject.transform.parent.gameObject);
		dPlayerObj.Remove(key);
		dPlayerAccounts.Remove(key);
		
		ClanManager.Deny(account.Id, (result) =>
		{
			GetComponent<MessageInfo>().CloseBlockMessage();
			ShowOperationResult("OnDeclineApplicantsClick", result);
		});
	}
	
	/// <summary>
	/// The exclude button appears only for a leader viewing a member, never an applicant. The
	/// profile fields are filled when the account load returns; a failed load closes the panel.
	/// </summary>
	private void ShowMemberProfile(Account account)
	{
		panelMemberProfile.SetActive(true);		
		objBtnExclude.SetActive(clanLeader && ClanManager.clan.members.Contains(account));	
		
		AccountManager.GetAccount(account.Id, (result, profile) =>
		{
			switch(result)
			{
				case AccountManager.Operation.Result.Success:
				{
					lblMembersName.text = profile.username;
					imgMembersRank.spriteName = "rank" + profile.rank;	
					lblMembersScore.text = profile.experience.ToString();	
					lblMembersId.text = profile.Id.ToString();
					lblMembersLastVisit.text = Localization.Get("last-visit") + " " + string.Format("{0:dd.MM.yyyy}", profile.updated);
					
					// At the highest rank the progress bar is full; otherwise it shows progress
					// between this rank's threshold and the next. With thresholds 1000 and 2000
					// and 1500 experience, the bar is 0.5 and the label reads "1500/2000".
					if (profile.rank >= Player.ranks.Length - 1)
						slrMembersScore.value = 1;
					else
					{
						slrMembersScore.value = (float)(profile.experience - Player.ranks[profile.rank]) / 
							(float)(Player.ranks[profile.rank + 1] - Player.ranks[profile.rank]);	
						lblMembersScore.text += "/" + Player.ranks[profile.rank + 1];
					}
					break;
				}
				default:
				{
					panelMemberProfile.SetActive(false);
					break;
				}
			}
		});
	}
	
	public void OnCloseMemberProfileClick()
	{
		panelMemberProfile.SetActive(false);
	}
	
	/// <summary>
	/// The account to kick is found through the id label filled by ShowMemberProfile; if it is no
	/// longer listed the profile just closes.
	/// </summary>
	public void OnExludeMemberClick()
	{
		if(!dPlayerAccounts.ContainsKey(lblMembersId.text)) 
		{
			panelMemberProfile.SetActive(false);
			return;
		}
		Account account = dPlayerAccounts[lblMembersId.text];
		panelMemberProfile.SetActive(false);		
		_Garage.showBlockMessage(Localization.Get("please-wait"));
		
		if (_selectedListItem != null)
			_selectedListItem.spriteName = "friendslist_item_background";
		_selectedListItem = null;

		// The member's row is removed locally before the kick request is sent.
		Destroy(dPlayerObj[account.Id.ToString()]);
		dPlayerObj.Remove(account.Id.ToString());
		dPlayerAccounts.Remove(account.Id.ToString());
		ClanManager.Kick(account.Id, (result) =>
		{
			GetComponent<MessageInfo>().CloseBlockMessage();	
			ShowOperationResult("OnExludeMemberClick", result);
		});	
	}
	#endregion ApplicantsMembers
	
	#region RemoveLeaveClan
	public void OnRemoveClanClick()
	{
		CloseAllPanel();
		panelRemoveClan.SetActive(true);
		
	}
	
	/// <summary>
	/// Asks the server to dismiss the clan; the switch back to the clan list comes through
	/// OnClanSync.
	/// </summary>
	public void OnRemoveClanYesClick()
	{
		panelRemoveClan.SetActive(false);
		_Garage.showBlockMessage(Localization.Get("please-wait"));
		ClanManager.Dismiss((result) =>
		{
			ShowOperationResult("OnRemoveClanYesClick", result);
			GetComponent<MessageInfo>().CloseBlockMessage();
		});
	}
	
	public void OnRemoveClanNoClick()
	{
		panelRemoveClan.SetActive(false);
	}
	
	public void OnLeaveClanClick()
	{
		panelLeaveClan.SetActive(true);
		panelMemberProfile.SetActive(false);
	}
	
	/// <summary>
	/// Asks the server to remove the player from the clan; the view change also arrives through
	/// OnClanSync.
	/// </summary>
	public void OnLeaveClanYesClick()
	{
		panelLeaveClan.SetActive(false);
		_Garage.showBlockMessage(Localization.Get("please-wait"));
		ClanManager.Leave((result) =>
		{
			ShowOperationResult("OnLeaveClanYesClick", result);
			GetComponent<MessageInfo>().CloseBlockMessage();
		});
	}
	
	public void OnLeaveClanNoClick()
	{
		panelLeaveClan.SetActive(false);
	}
	#endregion
	
	#region ClansRating
	/// <summary>
	/// Opens the rating panel on the daily tab.
	/// </summary>
	public void OnShowClansRatingClick()
	{
		CloseAllPanel();
		panelClansRating.SetActive(true);
		OnDailyClick();
	}
	
	/// <summary>
	/// Destroys all rating rows; the cached lists are kept, so reopening rebuilds rows without a
	/// new load.
	/// </summary>
	public void OnCloseClansRatingClick()
	{
		panelClansRating.SetActive(false);
		ClearClanRatingPanel();
	}
	
	/// <summary>
	/// Shows the player's own clan's daily rating, loads the top 50 by daily rating only if none
	/// are cached yet, then fills the rows.
	/// </summary>
	public void OnDailyClick()
	{
		imgRatingDay.enabled = true;
		imgRatingWeek.enabled = false;
		imgRatingMonth.enabled = false;
		
		if (ClanManager.clan != null)
			lblYourRating.text = "[" + ClanManager.clan.code + "] " + ClanManager.clan.name + ": [98E5FF]" + ClanManager.clan.dailyrating + "[-]";
		else
			lblYourRating.text = string.Empty;
		
		if (_DayliClansRatingList.Count == 0)
		{
			_Garage.showBlockMessage(Localization.Get("please-wait"));		
			ClanManager.Load(0, 50, Sort.DailyRating, (result, list) => {
				GetComponent<MessageInfo>().CloseBlockMessage();
				ShowOperationResult("OnDailyClick", result);		
				if (result != ClanManager.Operation.Result.Success)
					return;
				
				_DayliClansRatingList = list;
				UpdateClansRaitingList(_DayliClansRatingList, Sort.DailyRating);
			});			
		}
		else
			UpdateClansRaitingList(_DayliClansRatingList, Sort.DailyRating);
	}

	/// <summary>
	/// Weekly counterpart of OnDailyClick, with its own cache.
	/// </summary>
	public void OnWeekClick()
	{
		imgRatingDay.enabled = false;
		imgRatingWeek.enabled = true;
		imgRatingMonth.enabled = false;
		
		if (ClanManager.clan != null)
			lblYourRating.text = "[" + ClanManager.clan.code + "] " + ClanManager.clan.name + ": [98E5FF]" + ClanManager.clan.weeklyrating + "[-]";
		else
			lblYourRating.text = string.Empty;
		
		if (_WeekClansRatingList.Count == 0)
		{
			 _Garage.showBlockMessage(Localization.Get("please-wait"));
			ClanManager.Load(0, 50, Sort.WeekRating, (result, list) => {
				GetComponent<MessageInfo>().CloseBlockMessage();
				ShowOperationResult("OnWeekClick", result);
				if (result != ClanManager.Operation.Result.Success)
					return;
				
				_WeekClansRatingList = list;
				UpdateClansRaitingList(_WeekClansRatingList, Sort.WeekRating);
			});		
		}
		else
			UpdateClansRaitingList(_WeekClansRatingList, Sort.WeekRating);
	}
	
	/// <summary>
	/// Monthly counterpart of OnDailyClick, with its own cache.
	/// </summary>
	public void OnMonthClick()
	{
		imgRatingDay.enabled = false;
		imgRatingWeek.enabled = false;
		imgRatingMonth.enabled = true;
 		
		if (ClanManager.clan != null)
			lblYourRating.text = "[" + ClanManager.clan.code + "] " + ClanManager.clan.name + ": [98E5FF]" + ClanManager.clan.monthlyrating + "[-]";
		else
			lblYourRating.text = string.Empty;	
		
		if (_MonthClansRatingList.Count == 0)
		{			
			_Garage.showBlockMessage(Localization.Get("please-wait"));
			ClanManager.Load(0, 50, Sort.MonthRating, (result, list) => {
				GetComponent<MessageInfo>().CloseBlockMessage();
				ShowOperationResult("OnMonthClick", result);
				if (result != ClanManager.Operation.Result.Success)
					return;
				
				_MonthClansRatingList = list;
				UpdateClansRaitingList(_MonthClansRatingList, Sort.MonthRating);
			});	
		}
		else
			UpdateClansRaitingList(_MonthClansRatingList, Sort.MonthRating);		
	}
	
	/// <summary>
	/// Resizes the row pool to the list length, then rewrites every row. With 3 rows and 5 clans
	/// rows 3 and 4 are added; with 5 rows and 2 clans rows 4, 3 and 2 are removed from the end.
	/// </summary>
	private void UpdateClansRaitingList(List<Clan> list, Sort sort)
	{
		if (_ListObj.Count < list.Count)
			for (int i = _ListObj.Count; i < list.Count; ++i)
				AddClanRatingItem(i);
		
		if (_ListObj.Count > list.Count)
			for (int i = _ListObj.Count; i > list.Count; --i)
				RemoveClanRatingItem(i - 1);	
		
		for (int i = 0; i < list.Count; ++i)
			UpdateClanRatingItem(list[i], sort, i);
		
		clippedPanelClansRating.ResetPosition();
	}
	
	/// <summary>
	/// Rows are placed 81 units apart by index.
	/// </summary>
	private void AddClanRatingItem(int i)
	{
		Transform item = NGUITools.AddChild(parrentClansRating, clanRatingItem).transform;
		item.localPosition = new Vector3(0, -i * 81, 0);
		item.name = "Item " + i;
		item.GetComponent<UISprite>().width = backgroundClanRating.width;
		_ListObj.Add(item);
	}
	
	private void RemoveClanRatingItem(int i)
	{
		Destroy(_ListObj[i].gameObject);
		_ListObj.RemoveAt(i);
	}
	
	// update
	private void UpdateClanRatingItem(Clan clan, Sort sort, int i)
	{		
		// The player's own clan is wrapped in a green colour tag; rank numbers start at 1.
		if (ClanManager.clan == null || ClanManager.clan.code != clan.code)
			_ListObj[i].Find("Label - Name").GetComponent<UILabel>().text = "[" + clan.code + "] " + clan.name;
		else
			_ListObj[i].Find("Label - Name").GetComponent<UILabel>().text = "[00FF00][" + clan.code + "] " + clan.name + "[-]";
		_ListObj[i].Find("Label - Number").GetComponent<UILabel>().text = "[FDB813]" + (i + 1) + ".[-]";
		_ListObj[i].Find("Label - Capacity").GetComponent<UILabel>().text = clan.members.Count + "/" + clan.capacity;
			
		if (sort == Sort.DailyRating)
			_ListObj[i].Find("Label - Amount").GetComponent<UILabel>().text = clan.dailyrating.ToString();
		else if (sort == Sort.WeekRating)
			_ListObj[i].Find("Label - Amount").GetComponent<UILabel>().text = clan.weeklyrating.ToString();
		else
			_ListObj[i].Find("Label - Amount").GetComponent<UILabel>().text = clan.monthlyrating.ToString();
	}
	
	/// <summary>
	/// Destroys every child of the rating parent and empties the pool so the next fill starts from
	/// zero.
	/// </summary>
	private void ClearClanRatingPanel()
	{
		foreach (Transform child in parrentClansRating.transform) {
			GameObject.Destroy(child.gameObject);
		}
		_ListObj.Clear();
	}
	#endregion ClansRating
	
	/// <summary>
	/// Closes any open dialog; the rating panel is closed through OnCloseClansRatingClick so its
	/// rows are destroyed too.
	/// </summary>
	private void CloseAllPanel()
	{
		if (panelClanInvest.activeSelf)
			panelClanInvest.SetActive(false);
		if (panelClanUpgrade.activeSelf)
			panelClanUpgrade.SetActive(false);
		if (panelRemoveClan.activeSelf)
			panelRemoveClan.SetActive(false);
		if (panelClansRating.activeSelf)
			OnCloseClansRatingClick();
		if (panelClanCreation.activeSelf)
			panelClanCreation.SetActive(false);
		if (panelClanJoining.activeSelf)
			panelClanJoining.SetActive(false);
		if (panelMemberProfile.activeSelf)
			panelMemberProfile.SetActive(false);
	}
	
	/// <summary>
	/// Handles each clan state change from ClanManager. The chat's clan tab is updated on every
	/// sync, but the screens are rebuilt only while the clans menu is showing.
	/// </summary>
	private void OnClanSync(Clan clan)
	{
		Debug.LogWarning("OnClanSync");
		
		if (ClanManager.clan == null)
			Chat.Instance.RemoveClanTab();
		else
			Chat.Instance.AddClanTab();
		
		if(_Garage.nowShowing != Garage.MenuItem.Clans)
			return;

		// Joining swaps the list for the control panel; leaving clears the member rows and shows
		// the list again shortly afterwards.
		if(ClanManager.clan != null)
		{
			if (panelListOfClans.activeSelf)
			{
				ClearListOfClans();
				panelListOfClans.SetActive(false);
			}
			ShowClanControl();
		}
		else
		{
			ClearListOfMembers();
			CloseAllPanel();
			panelClanControl.SetActive(false);
			Invoke("ShowAllClans", 0.01f);
		}
	}

	/// <summary>
	/// Logs every result with the calling method's name; success shows nothing, each known failure
	/// shows its localized warning, and anything else a generic error.
	/// </summary>
	private void ShowOperationResult(string func, ClanManager.Operation.Result result)
	{
		Debug.LogWarning(func + " " + result);
		switch(result)
		{
			case ClanManager.Operation.Result.Success: 
				break;
			case ClanManager.Operation.Result.Timeout:
				_Garage.showWarningMessage(Localization.Get("Timeout"), 4);
				break;
			case ClanManager.Operation.Result.AlreadyRunning: 
				_Garage.showWarningMessage(Localization.Get("AlreadyRunning"), 4);
				break;
			case ClanManager.Operation.Result.AlreadyInClan:  
				_Garage.showWarningMessage(Localization.Get("AlreadyInClan"), 4);
				break;
			case ClanManager.Operation.Result.ClanAlreadyExists: 
				_Garage.showWarningMessage(Localization.Get("AlreadyExists"), 4);
				break;
			case ClanManager.Operation.Result.NotEnoughRank: 
				_Garage.showWarningMessage(Localization.Get("NotEnoughRank"), 4);
				break;
			case ClanManager.Operation.Result.NotEnoughCoins:  
				_Garage.showWarningMessage(Localization.Get("NotEnoughCoins"), 4);
				break;
			case ClanManager.Operation.Result.NotInClan: 
				_Garage.showWarningMessage(Localization.Get("NotInClan"), 4);
				break;
			case ClanManager.Operation.Result.ClanDoesntExist: 
				_Garage.showWarningMessage(Localization.Get("ClanDoesntExist"), 4);
				break;
			case ClanManager.Operation.Result.NotLeader:
				_Garage.showWarningMessage(Localization.Get("NotLeader"), 4);
				break;
			case ClanManager.Operation.Result.NotApplicant: 
				_Garage.showWarningMessage(Localization.Get("NotApplicant"), 4);
				break;
			case ClanManager.Operation.Result.ClanIsFull:
				_Garage.showWarningMessage(Localization.Get("ClanIsFull"), 4);
				break;
			case ClanManager.Operation.Result.AlreadyAppiled: 
				_Garage.showWarningMessage(Localization.Get("AlreadyApplied"), 4);
				break;
			default: 
				_Garage.showWarningMessage(Localization.Get("UnknownError"), 4);
				break;
		}	
	}
}
