// Stand-in for the game's lobby server, chat part: channels, public messages and the staff commands sent as message text.
using System;
using System.Collections.Generic;
using System.Linq;
using MongoDB.Bson;
using Tanktastic;
using uLobby;

namespace Servers
{
	public partial class LobbyServer
	{
		// The channels each peer subscribed to.
		public readonly Dictionary<LobbyPeer, HashSet<string>> channels = new Dictionary<LobbyPeer, HashSet<string>>();
		// Device ids that `//blacklist` blocked; AM_LogIn refuses them.
		public readonly HashSet<string> blacklist = new HashSet<string>();

		void CM_Subscribe(string channel, LobbyPeer sender)
		{
			if (!channels.ContainsKey(sender))
				channels[sender] = new HashSet<string>();
			channels[sender].Add(channel);
		}

		void CM_Unsubscribe(string channel, LobbyPeer sender)
		{
			if (channels.ContainsKey(sender))
				channels[sender].Remove(channel);
		}

		// A text starting with "//" is a command and is not passed on; the lobby answers the sender alone,
		// as a message with no sender (Chat shows it as the lobby's).
		void CM_Message(Message message, LobbyPeer sender)
		{
			Profile profile = Session(sender);
			if (profile == null)
				return;
			if (message.text.StartsWith("//"))
				Reply(sender, message.channel, Command(profile, message.text.Substring(2).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)));
			else if (profile.Muted(Now))
				Reply(sender, message.channel, "muted until " + profile.muted.ToString("yyyy-MM-dd HH:mm") + " UTC");
			else {
				message.sender = profile.Id;
				message.username = profile.username;
				message.time = Now;
				foreach (KeyValuePair<LobbyPeer, HashSet<string>> peer in channels.ToArray())
					if (peer.Value.Contains(message.channel) && Session(peer.Key) != null)
						Lobby.SendTo(peer.Key, "CM_PublicMessage", message);
			}
		}

		void Reply(LobbyPeer peer, string channel, string text)
		{
			Lobby.SendTo(peer, "CM_PublicMessage", new Message(channel, text) { time = Now });
		}

		// The staff level of an account: SubModerator mutes and unmutes (up to its slider's 10000 minutes),
		// Moderator also kicks and bans, Administrator and Developer also block devices. Times are minutes.
		public Administrator.Type StaffType(ObjectId id)
		{
			Administrator admin = admins.Find(a => a.Id == id);
			return admin == null ? Administrator.Type.None : admin.type;
		}

		string Command(Profile profile, string[] words)
		{
			uint minutes = 0;
			if (words.Length == 0 || (words.Length > 2 && !uint.TryParse(words[2], out minutes)))
				return "unknown command";
			if (words[0] == "mutemyself") {
				if (words.Length < 2 || !uint.TryParse(words[1], out minutes))
					return "unknown command";
				profile.muted = Now.AddMinutes(minutes);
				return profile.username + " muted until " + profile.muted.ToString("yyyy-MM-dd HH:mm") + " UTC";
			}
			Administrator.Type level;
			switch (words[0]) {
				case "mute": case "unmute": level = Administrator.Type.SubModerator; break;
				case "kick": case "ban": level = Administrator.Type.Moderator; break;
				case "blacklist": level = Administrator.Type.Administrator; break;
				default: return "unknown command";
			}
			Administrator.Type type = StaffType(profile.Id);
			if (type < level || (words[0] == "mute" && type == Administrator.Type.SubModerator && minutes > 10000))
				return "not allowed: " + words[0];
			ObjectId id;
			Profile target = words.Length > 1 && ObjectId.TryParse(words[1], out id) ? AccountOf(id) : null;
			if (target == null)
				return "unknown account";
			switch (words[0]) {
				case "mute":
					target.muted = Now.AddMinutes(minutes);
					return target.username + " muted until " + target.muted.ToString("yyyy-MM-dd HH:mm") + " UTC";
				case "unmute":
					target.muted = DateTime.MinValue;
					return target.username + " unmuted";
				case "kick":
					Kick(target);
					return target.username + " kicked";
				case "ban":
					target.banned = Now.AddMinutes(minutes);
					Kick(target);
					return target.username + " banned until " + target.banned.ToString("yyyy-MM-dd HH:mm") + " UTC";
				default:
					blacklist.UnionWith(target.devices);
					Kick(target);
					return target.username + " devices blocked";
			}
		}

		// Ends the account's sessions; this client is dropped by the lobby.
		void Kick(Profile target)
		{
			foreach (LobbyPeer peer in Peers(target.Id)) {
				sessions.Remove(peer);
				channels.Remove(peer);
				FriendsLogOut(peer, target);
				if (peer == Lobby.client)
					Lobby.DropClient();
			}
		}
	}
}
