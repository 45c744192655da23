// Friends screen: lists FriendManager's invitations and friends with their online state.
using System.Collections.Generic;
using System.Linq;
using MongoDB.Bson;
using Tanktastic;
using UnityEngine;

public class FriendsPanel : MonoBehaviour
{
	public GameObject FriendsListParent;
	public GameObject FriendItem;
	public GameObject InvitationItem;

	bool _opened;

	void Awake()
	{
		FriendManager.OnFriendAdded += OnFriendChanged;
		FriendManager.OnFriendRemoved += OnFriendRemoved;
		FriendManager.OnFriendLoggedIn += OnFriendChanged;
		FriendManager.OnFriendLoggedOut += OnFriendChanged;
		FriendManager.OnInvitationReceived += OnInvitationChanged;
		FriendManager.OnFriendsSync += OnFriendsSync;
	}

	// The garage and the battle menu switch the panel on so this runs, and it starts hidden unless already opened.
	void Start()
	{
		if (!_opened)
			gameObject.SetActive(false);
	}

	void OnDestroy()
	{
		FriendManager.OnFriendAdded -= OnFriendChanged;
		FriendManager.OnFriendRemoved -= OnFriendRemoved;
		FriendManager.OnFriendLoggedIn -= OnFriendChanged;
		FriendManager.OnFriendLoggedOut -= OnFriendChanged;
		FriendManager.OnInvitationReceived -= OnInvitationChanged;
		FriendManager.OnFriendsSync -= OnFriendsSync;
	}

	public void EnableFriends()
	{
		_opened = true;
		gameObject.SetActive(true);
		FillList();
	}

	public void DisableFriends()
	{
		if (Garage.Instance != null)
			Garage.Instance.nowShowing = Garage.MenuItem.MainMenu;
		ClearList();
		gameObject.SetActive(false);
	}

	void OnFriendChanged(Account account)
	{
		Refresh();
	}

	// FriendManager raises this before it drops the friend, so the list is refreshed once it is gone.
	void OnFriendRemoved(Account account)
	{
		Invoke("Refresh", 0f);
	}

	void OnInvitationChanged(FriendInvitation invitation)
	{
		Refresh();
	}

	void OnFriendsSync(List<FriendInvitation> invitations, List<Account> friends)
	{
		Refresh();
	}

	void Refresh()
	{
		if (!gameObject.activeSelf)
			return;
		ClearList();
		FillList();
	}

	void ClearList()
	{
		foreach (Transform child in FriendsListParent.transform)
			Destroy(child.gameObject);
	}

	// Invitations received first, then friends: online ones first, each group by name. Rows are 60 units apart.
	void FillList()
	{
		int row = 0;
		foreach (FriendInvitation invitation in FriendManager.invitations.Where(e => e.sender.Id != AccountManager.loggedInAccount.Id)) {
			GameObject item = AddItem(InvitationItem, invitation.Id, invitation.sender.username, row++);
			EventDelegate.Add(item.transform.Find("Button - Accept").GetComponent<UIButton>().onClick, OnAcceptInvitationClick);
			EventDelegate.Add(item.transform.Find("Button - Decline").GetComponent<UIButton>().onClick, OnDeclineInvitationClick);
		}
		foreach (Account friend in FriendManager.friends.OrderBy(e => !e.online).ThenBy(e => e.username)) {
			GameObject item = AddItem(FriendItem, friend.Id, friend.username, row++);
			item.transform.Find("Label - Status").GetComponent<UILabel>().text = Localization.Get(friend.online ? "online" : "offline");
			EventDelegate.Add(item.transform.Find("Button - Remove").GetComponent<UIButton>().onClick, OnRemoveFriendClick);
			EventDelegate.Add(item.transform.Find("Button - Join").GetComponent<UIButton>().onClick, OnJoinFriendRoomClick);
		}
	}

	GameObject AddItem(GameObject prefab, ObjectId id, string username, int row)
	{
		GameObject item = NGUITools.AddChild(FriendsListParent, prefab);
		item.transform.Find("Label - Nickname").GetComponent<UILabel>().text = username;
		item.transform.Find("Key").GetComponent<UILabel>().text = id.ToString();
		item.name = username;
		item.transform.localPosition = new Vector3(0, row * -60);
		return item;
	}

	// The row's buttons sit directly under the row, beside its "Key" label.
	ObjectId SelectedKey()
	{
		return ObjectId.Parse(UICamera.selectedObject.transform.parent.Find("Key").GetComponent<UILabel>().text);
	}

	public void OnRemoveFriendClick()
	{
		FriendManager.RemoveFriend(SelectedKey());
	}

	// The friend's room is the last match that the lobby keeps on the friend's profile.
	public void OnJoinFriendRoomClick()
	{
		AccountManager.GetAccount(SelectedKey(), (result, profile) => {
			if (result == AccountManager.Operation.Result.Success)
				Garage.Instance.JoinFriendRoom(profile.lastmatch);
		});
	}

	public void OnAcceptInvitationClick()
	{
		FriendManager.AcceptInvitation(SelectedKey());
		Refresh();
	}

	public void OnDeclineInvitationClick()
	{
		FriendManager.DeclineInvitation(SelectedKey());
		Refresh();
	}
}
