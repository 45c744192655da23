// Stand-in for the game's lobby server (accounts, inventory sync, news): the real server is not rebuilt; this plain in-process one only lets the client run.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using GALLETIX;
using MongoDB.Bson;
using Tanktastic;
using uLink;
using uLobby;
using UnityEngine;
using static GameData.Vehicles;

namespace Servers
{
	// Partial: the other request families (chat, friends, rooms, clans, commerce, world) live in files of their own.
	public partial class LobbyServer : ILobbyServer
	{
		public static LobbyServer Instance { get; private set; }

		// What OnRequestVersion announces on connect; the client expects 35.
		public ushort version = 35;
		// The country a new account gets (the real server took it from the client's address).
		public string country = "--";
		public string newsFile = Path.Combine(AppContext.BaseDirectory, "news.json");

		public readonly List<Profile> accounts = new List<Profile>();
		public readonly Dictionary<ObjectId, Unit> units = new Dictionary<ObjectId, Unit>();
		// From the stand-in's data file: the daily reward of each day of the series, and the gold of a share.
		public int[] dailyRewards = new int[0];
		public int shareBonus;
		public readonly List<Administrator> admins = new List<Administrator>();
		// The account each connected peer is logged in to.
		public readonly Dictionary<LobbyPeer, Profile> sessions = new Dictionary<LobbyPeer, Profile>();

		// A fresh stand-in with empty state, set as the lobby's far end.
		public static LobbyServer Install()
		{
			Schemes.Initialize();
			Instance = new LobbyServer();
			Instance.LoadData();
			Instance.LoadClans();
			Lobby.server = Instance;
			return Instance;
		}

		// The server's clock; a test may set it to another day.
		public DateTime? clock;
		public DateTime Now {
			get { return clock ?? DateTime.UtcNow; }
		}

		public void OnConnected(LobbyPeer client)
		{
			Lobby.SendToClient("OnRequestVersion", version, (ushort)0, 0u, 0u, 0u);
			Lobby.SendToClient("SetServerTime", Now);
		}

		public void OnRPC(LobbyPeer sender, string name, BitStream args)
		{
			if (!Dispatch.Invoke(this, name, args, sender))
				Debug.Log("Lobby stand-in: no answer for " + name);
		}

		// Each request family's part: the stand-in's data file, and what a login or a logout starts.
		partial void LoadData();
		partial void NotificationsLogIn(LobbyPeer peer, Profile profile);
		partial void FriendsLogIn(LobbyPeer peer, Profile profile);
		partial void FriendsLogOut(LobbyPeer peer, Profile profile);
		partial void ClansLogIn(LobbyPeer peer, Profile profile);

		// By username or e-mail, as the login screen sends either.
		public Profile Find(string uid)
		{
			uid = uid.Trim();
			return accounts.Find(p => string.Equals(p.username, uid, StringComparison.OrdinalIgnoreCase) || string.Equals(p.email, uid, StringComparison.OrdinalIgnoreCase));
		}

		public Profile Session(LobbyPeer peer)
		{
			Profile profile;
			sessions.TryGetValue(peer, out profile);
			return profile;
		}

		void LM_LoadNews(string language)
		{
			List<News> news = new List<News>();
			using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(newsFile))) {
				JsonElement list;
				if (document.RootElement.TryGetProperty(language, out list) || document.RootElement.TryGetProperty("English", out list))
					foreach (JsonElement item in list.EnumerateArray())
						news.Add(new News(item.GetProperty("title").GetString(), item.GetProperty("content").GetString(), item.GetProperty("date").GetDateTime()));
			}
			Lobby.SendToClient("LoadNews", news.ToArray(), false);
		}

		void AM_Register(string username, string password, string email, string deviceId)
		{
			if (Find(username) != null || Find(email) != null) {
				Lobby.SendToClient("AM_RegisterFailed", username, AccountError.NameAlreadyRegistered);
				return;
			}
			Profile profile = new Profile(username, email);
			profile.Id = ObjectId.GenerateNewId();
			profile.Authenticators.Add(new Profile.Authenticator(Profile.Authenticator.Kind.Password, username, password));
			profile.country = country;
			profile.devices.Add(deviceId);
			AddUnit(profile, GameRegion.GetFreeUnit(country));
			accounts.Add(profile);
			Lobby.SendToClient("AM_RegisterSucceded", profile);
		}

		void AM_LogIn(string uid, string key, Profile.Authenticator.Kind kind, string deviceId, LobbyPeer sender)
		{
			Profile profile = Find(uid);
			Profile.Authenticator auth = profile == null ? null : profile.Authenticators.Find(a => a.kind == kind);
			if (auth == null)
				Lobby.SendToClient("AM_LogInFailed", uid, AccountError.NameNotRegistered, Now);
			else if (auth.key != key)
				Lobby.SendToClient("AM_LogInFailed", uid, AccountError.InvalidPassword, Now);
			else if (profile.Banned(Now))
				Lobby.SendToClient("AM_LogInFailed", uid, AccountError.Blocked, profile.banned);
			else if (blacklist.Contains(deviceId))
				Lobby.SendToClient("AM_LogInFailed", uid, AccountError.Blocked, DateTime.MaxValue);
			else {
				if (!profile.devices.Contains(deviceId))
					profile.devices.Add(deviceId);
				profile.updated = Now;
				sessions[sender] = profile;
				Lobby.SendTo(sender, "AM_LogInSucceded", profile);
				Lobby.SendTo(sender, "CM_SetAdmins", admins.ToArray(), false);
				NotificationsLogIn(sender, profile);
				FriendsLogIn(sender, profile);
				ClansLogIn(sender, profile);
			}
		}

		void AM_LogOut(LobbyPeer sender)
		{
			Profile profile = Session(sender);
			if (profile == null)
				return;
			sessions.Remove(sender);
			Lobby.SendTo(sender, "AM_LoggedOut", profile);
			FriendsLogOut(sender, profile);
		}

		void AM_RecoverPassword(string uid)
		{
			Lobby.SendToClient("AM_OnRecoverPassword", Find(uid) != null);
		}

		void AM_ChangePassword(string password, LobbyPeer sender)
		{
			Profile profile = Session(sender);
			Profile.Authenticator auth = profile == null ? null : profile.Authenticators.Find(a => a.kind == Profile.Authenticator.Kind.Password);
			bool ok = auth != null && Utils.isPasswordValid(password);
			if (ok)
				auth.key = password;
			Lobby.SendToClient("AM_OnChangePassword", ok);
		}

		void AM_GetAccount(ObjectId id, Guid guid)
		{
			Profile profile = accounts.Find(p => p.Id == id);
			if (profile != null)
				Lobby.SendToClient("AM_ResultOne", guid, AccountManager.Operation.Result.Success, profile);
			else
				Lobby.SendToClient("AM_ResultOne", guid, AccountManager.Operation.Result.Unknown, new Profile(string.Empty, string.Empty));
		}

		void AM_GetAccounts(ObjectId[] ids, Guid guid)
		{
			Profile[] found = ids.Select(id => accounts.Find(p => p.Id == id)).Where(p => p != null).ToArray();
			Lobby.SendToClient("AM_ResultMany", guid, AccountManager.Operation.Result.Success, found);
		}

		void AM_GetAccoutsSorted(ushort offset, byte count, Sort sort, Guid guid)
		{
			Func<Profile, long> key;
			switch (sort) {
				case Sort.DailyRating: key = p => p.dailyrating; break;
				case Sort.WeekRating: key = p => p.weeklyrating; break;
				case Sort.MonthRating: key = p => p.monthlyrating; break;
				default: key = p => p.created.Ticks; break;
			}
			Profile[] page = accounts.OrderByDescending(key).Skip(offset).Take(count).ToArray();
			Lobby.SendToClient("AM_ResultMany", guid, AccountManager.Operation.Result.Success, page);
		}

		void IVM_TrySync(LobbyPeer sender)
		{
			Profile profile = Session(sender);
			Unit[] owned = profile == null ? new Unit[0] : profile.units.Where(units.ContainsKey).Select(id => units[id]).ToArray();
			if (owned.Length == 0)
				Lobby.SendToClient("IVM_SyncEmpty");
			else
				Lobby.SendToClient("IVM_SyncMany", owned, false);
		}
	}
}
