// Stand-in for the game's lobby server, friends part: invitations, friend lists and the friends' online state.
using System.Collections.Generic;
using System.Linq;
using MongoDB.Bson;
using Tanktastic;
using uLobby;

namespace Servers
{
	public partial class LobbyServer
	{
		// Invitations not yet accepted or declined.
		public readonly List<FriendInvitation> invitations = new List<FriendInvitation>();

		IEnumerable<LobbyPeer> Peers(ObjectId id)
		{
			return sessions.Where(s => s.Value.Id == id).Select(s => s.Key).ToArray();
		}

		Account AccountOf(Profile profile)
		{
			return new Account(profile.Id, profile.username) { online = Peers(profile.Id).Any() };
		}

		void SendToAccount(ObjectId id, string name, params object[] args)
		{
			foreach (LobbyPeer peer in Peers(id))
				Lobby.SendTo(peer, name, args);
		}

		void FDM_AddFriendByName(string username, LobbyPeer sender)
		{
			Invite(Session(sender), accounts.Find(p => p.username == username));
		}

		void FDM_AddFriend(ObjectId id, LobbyPeer sender)
		{
			Invite(Session(sender), AccountOf(id));
		}

		// Refused (no answer) for an unknown account, oneself, a friend, or while an invitation between the two waits.
		void Invite(Profile from, Profile to)
		{
			if (from == null || to == null || from == to || from.friends.Any(f => f.Id == to.Id)
				|| invitations.Any(i => (i.sender.Id == from.Id && i.receiver.Id == to.Id) || (i.sender.Id == to.Id && i.receiver.Id == from.Id)))
				return;
			FriendInvitation invitation = new FriendInvitation(ObjectId.GenerateNewId(), AccountOf(from), AccountOf(to), Now);
			invitations.Add(invitation);
			SendToAccount(to.Id, "FDM_OnInvitationReceived", invitation);
		}

		// Only the receiver answers an invitation.
		FriendInvitation Answer(ObjectId id, LobbyPeer sender)
		{
			Profile profile = Session(sender);
			FriendInvitation invitation = invitations.Find(i => i.Id == id && profile != null && i.receiver.Id == profile.Id);
			invitations.Remove(invitation);
			return invitation;
		}

		void FDM_AcceptInvitation(ObjectId id, LobbyPeer sender)
		{
			FriendInvitation invitation = Answer(id, sender);
			Profile from = invitation == null ? null : AccountOf(invitation.sender.Id);
			if (from == null)
				return;
			Profile to = Session(sender);
			from.friends.Add(new Account(to.Id, to.username));
			to.friends.Add(new Account(from.Id, from.username));
			SendToAccount(to.Id, "FDM_OnFriendAdded", AccountOf(from));
			SendToAccount(from.Id, "FDM_OnFriendAdded", AccountOf(to));
			SendToAccount(from.Id, "FDM_OnInvitationAccepted", invitation);
		}

		void FDM_DeclineInvitation(ObjectId id, LobbyPeer sender)
		{
			FriendInvitation invitation = Answer(id, sender);
			if (invitation != null)
				SendToAccount(invitation.sender.Id, "FDM_OnInvitationDeclined", invitation);
		}

		void FDM_RemoveFriend(ObjectId id, LobbyPeer sender)
		{
			Profile profile = Session(sender);
			Profile friend = AccountOf(id);
			if (profile == null || friend == null || profile.friends.RemoveAll(f => f.Id == id) == 0)
				return;
			friend.friends.RemoveAll(f => f.Id == profile.Id);
			SendToAccount(profile.Id, "FDM_OnFriendRemoved", id);
			SendToAccount(id, "FDM_OnFriendRemoved", profile.Id);
		}

		// The friends' online state and the waiting invitations (sent and received) to the one logging in;
		// the news of it to the friends online.
		partial void FriendsLogIn(LobbyPeer peer, Profile profile)
		{
			Account[] states = profile.friends.Select(f => new Account(f.Id, f.username) { online = Peers(f.Id).Any() }).ToArray();
			FriendInvitation[] waiting = invitations.Where(i => i.sender.Id == profile.Id || i.receiver.Id == profile.Id).ToArray();
			Lobby.SendTo(peer, "FDM_OnSync", states, waiting);
			foreach (Account friend in profile.friends)
				SendToAccount(friend.Id, "FDM_OnFriendLoggedIn", profile.Id);
		}

		partial void FriendsLogOut(LobbyPeer peer, Profile profile)
		{
			if (Peers(profile.Id).Any())
				return;
			foreach (Account friend in profile.friends)
				SendToAccount(friend.Id, "FDM_OnFriendLoggedOut", profile.Id);
		}
	}
}
