/*
 * Tests the lobby's chat and friend features in two ways. One way goes through the garage's Chat
 * and FriendsPanel UI for the local account tanker. The other uses extra accounts built by Other,
 * which send lobby messages directly and record every reply. UI tests set inputs, select objects
 * and call click handlers, then read back label texts after Engine.Run lets the lobby answer.
 * Server-side tests check subscriptions, mutes, staff commands with their required levels, and the
 * full invitation cycle, right after each send.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MongoDB.Bson;
using Servers;
using Tanktastic;
using uLink;
using uLobby;
using UnityEngine;
using Xunit;

public class ChatFriendsTests
{
	// A second player: an account of the lobby stand-in logged in from peer 2, keeping what the lobby sends it.
	class Other
	{
		public readonly LobbyPeer peer;
		public readonly Profile profile;
		/// <summary>
		/// Every message the lobby sends this peer, by name with its payload, in arrival order.
		/// </summary>
		public readonly List<KeyValuePair<string, BitStream>> got = new List<KeyValuePair<string, BitStream>>();

		public Other(string name) {
			// The receive callback is set before login, so the login replies are recorded too.
			peer = new LobbyPeer(2) { receive = (n, s) => got.Add(new KeyValuePair<string, BitStream>(n, s)) };
			profile = new Profile(name, name + "@example.com") { Id = ObjectId.GenerateNewId() };
			profile.Authenticators.Add(new Profile.Authenticator(Profile.Authenticator.Kind.Password, name, "secret12"));
			// The account is added to the lobby's list before AM_LogIn, so the login can find it
			// by name and password.
			LobbyServer.Instance.accounts.Add(profile);
			Send("AM_LogIn", name, "secret12", Profile.Authenticator.Kind.Password, "device-" + name);
		}

		/// <summary>
		/// Sends the named message with its arguments from this account's peer.
		/// </summary>
		public void Send(string name, params object[] args) { Start.Send(peer, name, args); }

		public bool Got(string name) { return got.Any(m => m.Key == name); }

		public List<Message> Messages() {
			// Reads each public message from a clone of its stream. This leaves the recorded
			// stream unread, so later calls such as the repeated Messages().Last() still work.
			return got.Where(m => m.Key == "CM_PublicMessage").Select(m => m.Value.Clone().Read<Message>()).ToList();
		}
	}

	static Profile Me() { return LobbyServer.Instance.Find("tanker"); }

	/// <summary>
	/// Returns the label text of each child in order, one per chat line or list row.
	/// </summary>
	static List<string> Lines(GameObject parent) {
		List<string> lines = new List<string>();
		foreach (Transform child in parent.transform) lines.Add(child.GetComponent<UILabel>().text);
		return lines;
	}

	// The garage with the chat open, once Chat takes messages (2.5 s after it wakes).
	static Chat OpenChat() {
		Garage garage = Start.Garage();
		Engine.Run(2);
		garage.OnChatClick();
		Engine.Step();
		return Chat.Instance;
	}

	static void Say(Chat chat, string text) {
		// Sets the input, submits it, and steps one frame so the message goes out.
		chat.messageInput.value = text;
		chat.OnSubmit();
		Engine.Step();
	}

	[Fact]
	public void ChatShowsTabsAndTheSentMessageComesBack() {
		Chat chat = OpenChat();
		// The tab labels read lobby, then localchat.
		Assert.Equal(new[] { "lobby", "localchat" }, chat.TabsParrent.transform.Cast<Transform>().Select(t => t.Find("Label - Tabname").GetComponent<UILabel>().text));
		Say(chat, "hello [all]");
		Engine.Run(0.5f);
		// Exactly one line comes back. The sender's name follows a bracketed prefix in [00ff00],
		// then the text in [ffc600] with the typed [all] shown as {all}.
		string line = Assert.Single(Lines(chat.MessagesParrent));
		Assert.StartsWith("[00ff00][", line);
		Assert.EndsWith("] tanker:[-] [ffc600]hello {all}[-]", line);
		// The lobby tab, selected and closed, hands the selection to the tab left.
		GameObject lobby = chat.TabsParrent.transform.Find("TabItem lobby").gameObject;
		// Clicking selects the tab, then its close button's background gets OnClick.
		Start.Click(lobby);
		UICamera.selectedObject = lobby.transform.Find("Button - Close/Background").gameObject;
		UICamera.selectedObject.SendMessage("OnClick");
		Engine.Run(1);
		Say(chat, "again");
		Engine.Run(0.5f);
		// After the tab closes, a new message still arrives, so the list holds two lines.
		Assert.Equal(2, Lines(chat.MessagesParrent).Count);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void ChatFloodMutesTheSenderWhoIsThenRefused() {
		Chat chat = OpenChat();
		// Three quick messages get tanker muted. The fourth, sent 3 seconds later, is refused.
		Say(chat, "one");
		Say(chat, "two");
		Say(chat, "three");
		Engine.Run(0.5f);
		Assert.True(Me().Muted(LobbyServer.Instance.Now));
		Engine.Run(3);
		Say(chat, "four");
		Engine.Run(0.5f);
		List<string> lines = Lines(chat.MessagesParrent);
		// The list holds the first two lines, then the mute notice, then the refusal reply to the
		// fourth message.
		Assert.Equal(4, lines.Count);
		Assert.Contains("tanker muted until", lines[2]);
		Assert.Contains(":[-] [ffc600]muted until", lines[3]);
	}

	// Start.Garage's way in, with the new account on the stand-in's staff list before it logs in.
	static Chat StaffChat(Administrator.Type type) {
		Login login = Start.Register("tanker");
		LobbyServer.Instance.admins.Add(new Administrator(Me().Id, type));
		login.OnLoginClick();
		Engine.Run(5);
		Garage.Instance.OnChatClick();
		Engine.Step();
		return Chat.Instance;
	}

	[Fact]
	public void StaffButtonFillsTheInputAndTheLobbyMutes() {
		Chat chat = StaffChat(Administrator.Type.SubModerator);
		// _adminType shows the staff level recorded before login.
		Assert.Equal(Administrator.Type.SubModerator, chat._adminType);
		Other bob = new Other("bob");
		// Bob joins the language's lobby channel and posts, so a line appears that can be clicked.
		bob.Send("CM_Subscribe", "lobby_" + Localization.language);
		bob.Send("CM_Message", new Message("lobby_" + Localization.language, "hi"));
		Engine.Run(0.5f);
		// Selecting bob's line and clicking it shows only the sub-moderator command panel.
		UICamera.selectedObject = chat.MessagesParrent.transform.GetChild(0).gameObject;
		chat.OnMessageItemClick();
		Assert.True(chat.panelCommandSubmoderator.activeInHierarchy);
		Assert.False(chat.panelCommandModerator.activeInHierarchy);
		// A slider value of 0.2 becomes 60 minutes in the mute command, which is filled in with
		// bob's id.
		chat.slrMute.value = 0.2f;
		chat.OnMuteTimeChange();
		chat.OnCommandMuteClick();
		Assert.Equal("//mute " + bob.profile.Id + " 60", chat.messageInput.value);
		chat.OnSubmit();
		Engine.Run(0.5f);
		// Bob's mute ends 60 minutes from now, give or take 5 seconds. The last chat line shows
		// that end in UTC to the minute.
		Assert.Equal(LobbyServer.Instance.Now.AddMinutes(60), bob.profile.muted, TimeSpan.FromSeconds(5));
		Assert.EndsWith("[ffc600]bob muted until " + bob.profile.muted.ToString("yyyy-MM-dd HH:mm") + " UTC[-]", Lines(chat.MessagesParrent).Last());
	}

	[Fact]
	public void FriendInvitationShownAcceptedOnlineAndRemoved() {
		Garage garage = Start.Garage();
		FriendsPanel panel = garage.panelFriends.GetComponent<FriendsPanel>();
		garage.OnFriendsClick();
		Other bob = new Other("bob");
		// Bob invites tanker by name, which adds a row named bob with an Accept button.
		bob.Send("FDM_AddFriendByName", "tanker");
		Engine.Run(0.5f);
		Transform row = panel.FriendsListParent.transform.Find("bob");
		// Accepting sends bob both notices and turns the row into a friend shown as online.
		Start.Click(row.Find("Button - Accept").gameObject);
		Engine.Run(0.5f);
		Assert.True(bob.Got("FDM_OnFriendAdded") && bob.Got("FDM_OnInvitationAccepted"));
		row = panel.FriendsListParent.transform.Find("bob");
		Assert.Equal("online", row.Find("Label - Status").GetComponent<UILabel>().text);

		// Bob's logout changes the status to offline. Remove then empties both friend lists and
		// the panel.
		bob.Send("AM_LogOut");
		Engine.Run(0.5f);
		Assert.Equal("offline", panel.FriendsListParent.transform.Find("bob/Label - Status").GetComponent<UILabel>().text);
		Start.Click(panel.FriendsListParent.transform.Find("bob/Button - Remove").gameObject);
		Engine.Run(0.5f);
		Assert.Empty(FriendManager.friends);
		Assert.Empty(bob.profile.friends);
		Assert.Equal(0, panel.FriendsListParent.transform.childCount);
	}

	[Fact]
	public void FriendInvitationFromChatDeclined() {
		Chat chat = OpenChat();
		Other bob = new Other("bob");
		bob.Send("CM_Subscribe", "lobby_" + Localization.language);
		bob.Send("CM_Message", new Message("lobby_" + Localization.language, "hi"));
		Engine.Run(0.5f);
		UICamera.selectedObject = chat.MessagesParrent.transform.GetChild(0).gameObject;
		chat.OnMessageItemClick();
		// The invitation sent from the chat's message menu reaches bob with tanker as sender, and
		// bob declines it by its id.
		chat.OnSendFriendInvitationClick();
		Engine.Run(0.5f);
		FriendInvitation invitation = bob.got.Where(m => m.Key == "FDM_OnInvitationReceived").Select(m => m.Value.Read<FriendInvitation>()).Single();
		Assert.Equal("tanker", invitation.sender.username);
		bob.Send("FDM_DeclineInvitation", invitation.Id);
		Engine.Run(0.5f);
		Assert.Empty(LobbyServer.Instance.invitations);
		Assert.Empty(Me().friends);
	}

	[Fact]
	public void ChatGoesToTheChannelsSubscribersOnlyAndNotFromTheMuted() {
		Start.Scene0();
		Other bob = new Other("bob"), carl = new Other("carl"), dave = new Other("dave");
		// Carl leaves the lobby channel again and dave joins only cTAG. That leaves bob's message
		// to reach bob alone, as the only lobby subscriber.
		bob.Send("CM_Subscribe", "lobby");
		carl.Send("CM_Subscribe", "lobby");
		carl.Send("CM_Unsubscribe", "lobby");
		dave.Send("CM_Subscribe", "cTAG");
		bob.Send("CM_Message", new Message("lobby", "hi"));
		Message got = Assert.Single(bob.Messages());
		Assert.Equal(new[] { "lobby", "hi", "bob" }, new[] { got.channel, got.text, got.username });
		Assert.Equal(bob.profile.Id, got.sender);
		Assert.Empty(carl.Messages());
		Assert.Empty(dave.Messages());

		dave.Send("CM_Subscribe", "lobby");
		// A mute one minute ahead blocks bob's message. Dave, now subscribed, gets nothing, and
		// bob gets a reply starting with muted until that has an empty sender id.
		bob.profile.muted = LobbyServer.Instance.Now.AddMinutes(1);
		bob.Send("CM_Message", new Message("lobby", "again"));
		Assert.Empty(dave.Messages());
		Assert.StartsWith("muted until", bob.Messages().Last().text);
		Assert.Equal(ObjectId.Empty, bob.Messages().Last().sender);
	}

	[Fact]
	public void EachStaffCommandNeedsItsLevel() {
		Start.Scene0();
		Other staff = new Other("staff"), bob = new Other("bob");
		// The staff account starts at level None. admin.type is raised between blocks, and each
		// block's commands are checked at that level.
		Administrator admin = new Administrator(staff.profile.Id, Administrator.Type.None);
		LobbyServer.Instance.admins.Add(admin);
		LobbyServer lobby = LobbyServer.Instance;
		// Puts bob's id in place of ID and sends the command to the lobby. It returns the latest
		// public message staff received, which is the command's reply.
		Func<string, string> command = text => {
			staff.Send("CM_Message", new Message("lobby", text.Replace("ID", bob.profile.Id.ToString())));
			return staff.Messages().Last().text;
		};

		// At None, mute is refused. A sub-moderator may mute for 15 but not 20000, may unmute, and
		// may neither kick nor ban.
		Assert.Equal("not allowed: mute", command("//mute ID 15"));
		admin.type = Administrator.Type.SubModerator;
		Assert.Equal("not allowed: mute", command("//mute ID 20000"));
		Assert.StartsWith("bob muted until", command("//mute ID 15"));
		Assert.True(bob.profile.Muted(lobby.Now));
		Assert.Equal("bob unmuted", command("//unmute ID"));
		Assert.False(bob.profile.Muted(lobby.Now));
		Assert.Equal("not allowed: kick", command("//kick ID"));
		Assert.Equal("not allowed: ban", command("//ban ID 15"));

		admin.type = Administrator.Type.Moderator;
		// A moderator may mute for 20000, kick, which ends bob's session, and ban, but not
		// blacklist.
		Assert.StartsWith("bob muted until", command("//mute ID 20000"));
		Assert.Equal("not allowed: blacklist", command("//blacklist ID"));
		Assert.Equal("bob kicked", command("//kick ID"));
		Assert.Null(lobby.Session(bob.peer));
		Assert.StartsWith("bob banned until", command("//ban ID 15"));
		Assert.True(bob.profile.Banned(lobby.Now));

		admin.type = Administrator.Type.Administrator;
		// The ban is cleared so bob can log in again. Blacklisting ends that session, and the same
		// device's next login gets none.
		bob.profile.banned = DateTime.MinValue;
		bob.Send("AM_LogIn", "bob", "secret12", Profile.Authenticator.Kind.Password, "device-bob");
		Assert.Equal("bob devices blocked", command("//blacklist ID"));
		Assert.Null(lobby.Session(bob.peer));
		bob.Send("AM_LogIn", "bob", "secret12", Profile.Authenticator.Kind.Password, "device-bob");
		Assert.Null(lobby.Session(bob.peer));

		admin.type = Administrator.Type.None;
		// mutemyself works at level None and mutes the staff account itself.
		Assert.StartsWith("staff muted until", command("//mutemyself 15"));
		Assert.True(staff.profile.Muted(lobby.Now));
	}

	[Fact]
	public void FriendInvitationRound() {
		Start.Scene0();
		Other bob = new Other("bob"), carl = new Other("carl");
		LobbyServer lobby = LobbyServer.Instance;
		// Inviting oneself or an unknown name creates nothing. A repeated invite and carl's invite
		// back to bob still leave one invitation and one notice for carl.
		bob.Send("FDM_AddFriendByName", "bob");
		bob.Send("FDM_AddFriendByName", "nobody");
		Assert.Empty(lobby.invitations);
		bob.Send("FDM_AddFriend", carl.profile.Id);
		bob.Send("FDM_AddFriend", carl.profile.Id);
		carl.Send("FDM_AddFriendByName", "bob");
		FriendInvitation invitation = Assert.Single(lobby.invitations);
		Assert.Single(carl.got, m => m.Key == "FDM_OnInvitationReceived");

		// Bob sent the invitation, so his accept changes nothing.
		bob.Send("FDM_AcceptInvitation", invitation.Id);
		Assert.Empty(bob.profile.friends);
		carl.Send("AM_LogOut");
		carl.Send("AM_LogIn", "carl", "secret12", Profile.Authenticator.Kind.Password, "device-carl");
		// The sync payload holds the friend accounts before the invitations, so the accounts are
		// read first to reach them.
		BitStream sync = carl.got.Last(m => m.Key == "FDM_OnSync").Value;
		sync.Read<Account[]>();
		Assert.Equal(invitation.Id, Assert.Single(sync.Read<FriendInvitation[]>()).Id);

		carl.Send("FDM_AcceptInvitation", invitation.Id);
		Assert.Equal("carl", Assert.Single(bob.profile.friends).username);
		Assert.Equal("bob", Assert.Single(carl.profile.friends).username);
		Assert.True(bob.Got("FDM_OnInvitationAccepted"));
		// Inviting someone who is already a friend creates no invitation.
		bob.Send("FDM_AddFriend", carl.profile.Id);
		Assert.Empty(lobby.invitations);

		// Logout and login each notify the friend, and bob's sync afterwards shows carl online.
		bob.Send("AM_LogOut");
		Assert.True(carl.Got("FDM_OnFriendLoggedOut"));
		bob.Send("AM_LogIn", "bob", "secret12", Profile.Authenticator.Kind.Password, "device-bob");
		Assert.True(carl.Got("FDM_OnFriendLoggedIn"));
		Assert.True(bob.got.Last(m => m.Key == "FDM_OnSync").Value.Read<Account[]>().Single().online);

		carl.Send("FDM_AddFriendByName", "bob");
		// After carl removes bob, carl declines bob's new invitation. The decline deletes it,
		// notifies bob and leaves carl with no friends.
		carl.Send("FDM_RemoveFriend", bob.profile.Id);
		Assert.Empty(bob.profile.friends);
		bob.Send("FDM_AddFriend", carl.profile.Id);
		carl.Send("FDM_DeclineInvitation", Assert.Single(lobby.invitations).Id);
		Assert.Empty(lobby.invitations);
		Assert.True(bob.Got("FDM_OnInvitationDeclined"));
		Assert.Empty(carl.profile.friends);
	}
}
