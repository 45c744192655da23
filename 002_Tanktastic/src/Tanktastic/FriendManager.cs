/*
 * Keeps the client's friend list and pending friend invitations in step with the lobby. Initialize
 * creates one hidden, persistent component and registers it as a lobby listener so the FDM_
 * handlers below receive lobby calls. The static request methods send RPCs to the lobby, and the
 * handlers update the shared static state and raise the matching events. The friend list itself
 * lives on AccountManager.loggedInAccount, so it changes with login.
 */
using UnityEngine;
using MongoDB.Bson;
using uLobby;
using System;
using System.Linq;
using System.Collections.Generic;

namespace Tanktastic {
	public class FriendManager : MonoBehaviour {
		#region Fields
		private static FriendManager _instance;
		public static List<Account> friends {
			get {
				// With no logged-in account, each read returns a fresh empty list, so Add,
				// RemoveAt or Clear through this property then change nothing lasting.
				return AccountManager.loggedInAccount == null ? new List<Account>() : AccountManager.loggedInAccount.friends;
			}
		}
		public static List<FriendInvitation> invitations = new List<FriendInvitation>();
		#endregion
		#region Events
		public static event Action<Account> OnFriendAdded;
		public static event Action<Account> OnFriendRemoved;
		public static event Action<Account> OnFriendLoggedIn;
		public static event Action<Account> OnFriendLoggedOut;
		public static event Action<FriendInvitation> OnInvitationAccepted;
		public static event Action<FriendInvitation> OnInvitationDeclined;
		public static event Action<FriendInvitation> OnInvitationReceived;
		public static event Action<List<FriendInvitation>, List<Account>> OnFriendsSync;
		#endregion
		#region Methods
		public static void Initialize(LobbyPeerType type) {
			// A repeat call creates no second component; it only clears the current friends and
			// invitations through Reset.
			if (_instance != null) { Reset ();
				return;
			}
			// HideAndDontSave together with DontDestroyOnLoad keep the object out of the hierarchy
			// and alive across scene loads.
			var obj = new GameObject("Friend Manager"); obj.hideFlags = HideFlags.HideAndDontSave;
			DontDestroyOnLoad(obj); _instance = obj.AddComponent<FriendManager>();
			Lobby.AddListener(_instance);
		}
		#region Utilities
		public static void AddFriend(string username) {
			// A request is dropped silently unless this peer is a client connected to the lobby;
			// every request method here has the same guard.
			if(!Lobby.isClient || !Lobby.isConnected)
				return;
			Lobby.RPC("FDM_AddFriendByName", Lobby.lobby, username); // Send friend request
		}
		#endregion
		#region Databases
		public static void AddFriend(ObjectId id) {
			if(!Lobby.isClient || !Lobby.isConnected)
				return;
			Lobby.RPC("FDM_AddFriend", Lobby.lobby, id); // Send friend request
		}

		public static void RemoveFriend(ObjectId id) {
			if(!Lobby.isClient || !Lobby.isConnected)
				return;
			Lobby.RPC("FDM_RemoveFriend", Lobby.lobby, id); // Remove friend
		}
		#endregion
		#region Users
		public static void AcceptInvitation(ObjectId id) {
			if(!Lobby.isClient || !Lobby.isConnected)
				return;
			Lobby.RPC("FDM_AcceptInvitation", Lobby.lobby, id);
			// The invitation is removed locally right after the RPC is sent, without waiting for a
			// reply. If the id is not listed, FindIndex gives -1 and RemoveAt throws.
			invitations.RemoveAt(invitations.FindIndex(e => { return e.Id == id; }));
		}

		public static void DeclineInvitation(ObjectId id) {
			if(!Lobby.isClient || !Lobby.isConnected)
				return;
			Lobby.RPC("FDM_DeclineInvitation", Lobby.lobby, id);
			invitations.RemoveAt(invitations.FindIndex(e => { return e.Id == id; }));
		}
		#endregion
		#region RPCs
		[RPC] protected void FDM_OnFriendLoggedIn(ObjectId id, LobbyMessageInfo info) {
			var acc = friends.FirstOrDefault(e => { return e.Id == id; });
			if (acc != null) { 
				acc.online = true;
				if (OnFriendLoggedIn != null) OnFriendLoggedIn(acc);
			}
		}
		[RPC] protected void FDM_OnFriendLoggedOut(ObjectId id, LobbyMessageInfo info) {
			var acc = friends.FirstOrDefault(e => { return e.Id == id; });
			if(acc != null) {
				acc.online = false;
				if (OnFriendLoggedOut != null) OnFriendLoggedOut(acc);
			}
		}
		/// <summary>
		/// Duplicates are skipped by List.Contains, which relies on Account's equality.
		/// </summary>
		[RPC] protected void FDM_OnFriendAdded(Account account) {
			if(friends.Contains(account))
				return;
			friends.Add(account);
			if (OnFriendAdded != null) OnFriendAdded(account);
		}
		[RPC] protected void FDM_OnFriendRemoved(ObjectId id) {
			var n = friends.FindIndex(e => { return e.Id == id; });
			if(n == -1)
				return;
			// The event fires before removal, so handlers still find the account in the list.
			if (OnFriendRemoved != null) OnFriendRemoved(friends[n]);
			friends.RemoveAt(n);
		}
		[RPC] protected void FDM_OnSync(Account[] accountsArray, FriendInvitation[] invitationsArray) {
			// Only the online flag of friends already in the list is updated. Accounts not found
			// are skipped rather than added, while invitations are replaced wholesale.
			foreach (var account in accountsArray) {
				var n = friends.FindIndex(e => { return e.Id == account.Id; });
				if (n == -1) continue;
				friends[n].online = account.online;
			}
			invitations = invitationsArray.ToList();
			if (OnFriendsSync != null) OnFriendsSync(invitations, friends);
		}
		[RPC] protected void FDM_OnInvitationReceived(FriendInvitation invitation) {
			if (invitations.Contains (invitation))
				return;
			invitations.Add(invitation);
			if (OnInvitationReceived != null) OnInvitationReceived(invitation);
		}
		[RPC] protected void FDM_OnInvitationAccepted(FriendInvitation invitation) {
			if(OnInvitationAccepted != null) OnInvitationAccepted(invitation);
		}
		[RPC] protected void FDM_OnInvitationDeclined(FriendInvitation invitation) {
			if(OnInvitationDeclined != null) OnInvitationDeclined(invitation);
		}
		#endregion
		#region Methods
		private static void Reset() {
			// Non-client peers keep their lists untouched.
			if(!Lobby.isClient)
				return;
			friends.Clear();
			invitations.Clear();
		}
		#endregion
		#endregion
	}
}
