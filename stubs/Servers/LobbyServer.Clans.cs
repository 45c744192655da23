// Stand-in for the game's lobby server, clan requests (ClanManager's CLM_*): the clans, their members, applicants and treasury, kept in memory; its data file clans.json holds the clans at start.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using MongoDB.Bson;
using Tanktastic;
using uLobby;
using Result = Tanktastic.ClanManager.Operation.Result;

namespace Servers
{
	public partial class LobbyServer
	{
		// The ranks and gold that Clans checks before it asks; the upgrade prices of capacity 16, 32, ... 112
		// (Clans._clanUpgradePrice), paid from the clan's gold; what an investor keeps (Clans.OnInvestOkClick).
		public const byte CLAN_CREATE_RANK = 15, CLAN_JOIN_RANK = 9;
		public const uint CLAN_CREATE_GOLD = 200, INVEST_GOLD_RESERVE = 200, INVEST_SILVER_RESERVE = 1000;
		public static readonly uint[] CLAN_UPGRADE_PRICES = { 400, 1100, 2200, 3700, 5800, 8700, 12400 };

		public readonly List<Clan> clans = new List<Clan>();

		// The clans that exist before the first start, from the stand-in's clans.json: their members by username.
		class ClanSeed
		{
			public string code, name, leader;
			public string[] members, applicants;
			public byte capacity;
			public uint gold, silver;
			public DateTime created;
		}

		void LoadClans()
		{
			string json = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "clans.json"));
			JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };
			foreach (ClanSeed seed in JsonSerializer.Deserialize<Dictionary<string, ClanSeed[]>>(json, options)["clans"]) {
				Clan clan = new Clan { Id = ObjectId.GenerateNewId(), code = seed.code, name = seed.name, capacity = seed.capacity,
					gold = seed.gold, silver = seed.silver, created = seed.created };
				foreach (string username in seed.members) {
					Profile profile = Find(username);
					profile.clan = clan.Id;
					clan.members.Add(new Account(profile.Id, profile.username));
				}
				clan.leader = clan.members.Find(a => a.username == seed.leader);
				foreach (string username in seed.applicants)
					clan.applicants.Add(new Account(Find(username).Id, username));
				clans.Add(clan);
			}
		}

		public Clan ClanOf(Profile profile)
		{
			return profile == null || profile.clan == ObjectId.Empty ? null : clans.Find(c => c.Id == profile.clan);
		}

		LobbyPeer PeerOf(Profile profile)
		{
			return Peers(profile.Id).FirstOrDefault();
		}

		Profile AccountOf(ObjectId id)
		{
			return accounts.Find(p => p.Id == id);
		}

		// The account's own values changed (money, clan): it gets them when online.
		void SyncAccount(Profile profile)
		{
			LobbyPeer peer = PeerOf(profile);
			if (peer != null)
				Lobby.SendTo(peer, "AM_Sync", profile);
		}

		// Every member online (but one) gets the clan as it is now; its ratings are the sums of its members'.
		void SyncClan(Clan clan, LobbyPeer except = null)
		{
			Refresh(clan);
			foreach (Account member in clan.members) {
				LobbyPeer peer = Peers(member.Id).FirstOrDefault();
				if (peer != null && peer != except)
					Lobby.SendTo(peer, "CLM_Sync", clan);
			}
		}

		void Refresh(Clan clan)
		{
			List<Profile> members = clan.members.Select(a => AccountOf(a.Id)).Where(p => p != null).ToList();
			clan.dailyrating = (uint)members.Sum(p => (long)p.dailyrating);
			clan.weeklyrating = (uint)members.Sum(p => (long)p.weeklyrating);
			clan.monthlyrating = (uint)members.Sum(p => (long)p.monthlyrating);
			foreach (Account account in clan.members.Concat(clan.applicants))
				account.online = Peers(account.Id).Any();
		}

		// The account is out of its clan: its profile and the clan screen learn it.
		void DropFromClan(Profile profile)
		{
			profile.clan = ObjectId.Empty;
			SyncAccount(profile);
			LobbyPeer peer = PeerOf(profile);
			if (peer != null)
				Lobby.SendTo(peer, "CLM_SyncEmpty");
		}

		void Answer(LobbyPeer peer, Guid guid, Result result)
		{
			Lobby.SendTo(peer, "CLM_Result", guid, result);
		}

		// The sender's clan when the sender leads it; otherwise why not.
		Result Led(LobbyPeer sender, out Profile profile, out Clan clan)
		{
			profile = Session(sender);
			clan = ClanOf(profile);
			if (profile == null)
				return Result.Unknown;
			if (clan == null)
				return Result.NotInClan;
			return clan.leader.Id == profile.Id ? Result.Success : Result.NotLeader;
		}

		partial void ClansLogIn(LobbyPeer peer, Profile profile)
		{
			// The other members online see this one online; this one asks with CLM_TrySync.
			Clan clan = ClanOf(profile);
			if (clan != null)
				SyncClan(clan, peer);
		}

		// The client asks at login: a member gets its clan, anyone else the empty sync.
		void CLM_TrySync(LobbyPeer sender)
		{
			Clan clan = ClanOf(Session(sender));
			if (clan != null) {
				Refresh(clan);
				Lobby.SendTo(sender, "CLM_Sync", clan);
			} else
				Lobby.SendTo(sender, "CLM_SyncEmpty");
		}

		void CLM_Load(ushort offset, byte count, Sort sort, Guid guid, LobbyPeer sender)
		{
			clans.ForEach(Refresh);
			Func<Clan, long> key;
			switch (sort) {
				case Sort.DailyRating: key = c => c.dailyrating; break;
				case Sort.WeekRating: key = c => c.weeklyrating; break;
				case Sort.MonthRating: key = c => c.monthlyrating; break;
				default: key = c => c.created.Ticks; break;
			}
			Clan[] page = clans.OrderByDescending(key).Skip(offset).Take(count).ToArray();
			Lobby.SendTo(sender, "CLM_ResultMany", guid, Result.Success, page);
		}

		void CLM_FindOne(string code, Guid guid, LobbyPeer sender)
		{
			Clan clan = clans.Find(c => c.code == code);
			if (clan == null)
				Lobby.SendTo(sender, "CLM_ResultOne", guid, Result.ClanDoesntExist, new Clan { leader = new Account(ObjectId.Empty, string.Empty) });
			else {
				Refresh(clan);
				Lobby.SendTo(sender, "CLM_ResultOne", guid, Result.Success, clan);
			}
		}

		void CLM_Create(string code, string name, Clan.Perk perk, Guid guid, LobbyPeer sender)
		{
			Profile profile = Session(sender);
			code = code.ToUpperInvariant();
			Result result = profile == null ? Result.Unknown
				: profile.clan != ObjectId.Empty ? Result.AlreadyInClan
				: profile.rank < CLAN_CREATE_RANK ? Result.NotEnoughRank
				: profile.gold < CLAN_CREATE_GOLD ? Result.NotEnoughCoins
				: clans.Exists(c => c.code == code || string.Equals(c.name, name, StringComparison.OrdinalIgnoreCase)) ? Result.ClanAlreadyExists
				: Result.Success;
			if (result == Result.Success) {
				Account leader = new Account(profile.Id, profile.username);
				Clan clan = new Clan { Id = ObjectId.GenerateNewId(), code = code, name = name, leader = leader, perk = perk, created = Now };
				clan.members.Add(leader);
				clans.Add(clan);
				profile.gold -= CLAN_CREATE_GOLD;
				profile.clan = clan.Id;
				SyncAccount(profile);
				SyncClan(clan);
			}
			Answer(sender, guid, result);
		}

		void CLM_Join(ObjectId clanId, Guid guid, LobbyPeer sender)
		{
			Profile profile = Session(sender);
			Clan clan = clans.Find(c => c.Id == clanId);
			Result result = profile == null ? Result.Unknown
				: profile.clan != ObjectId.Empty ? Result.AlreadyInClan
				: clan == null ? Result.ClanDoesntExist
				: profile.rank < CLAN_JOIN_RANK ? Result.NotEnoughRank
				: clan.applicants.Exists(a => a.Id == profile.Id) ? Result.AlreadyAppiled
				: clan.members.Count + clan.applicants.Count >= clan.capacity ? Result.ClanIsFull
				: Result.Success;
			if (result == Result.Success) {
				clan.applicants.Add(new Account(profile.Id, profile.username));
				SyncClan(clan);
			}
			Answer(sender, guid, result);
		}

		void CLM_Aproove(ObjectId accountId, Guid guid, LobbyPeer sender)
		{
			Profile leader;
			Clan clan;
			Result result = Led(sender, out leader, out clan);
			if (result == Result.Success) {
				Account applicant = clan.applicants.Find(a => a.Id == accountId);
				Profile profile = applicant == null ? null : AccountOf(accountId);
				if (profile == null)
					result = Result.NotApplicant;
				else if (profile.clan != ObjectId.Empty) {
					// In a clan by now: the application is dropped.
					clan.applicants.Remove(applicant);
					SyncClan(clan);
					result = Result.AlreadyInClan;
				} else if (clan.members.Count >= clan.capacity)
					result = Result.ClanIsFull;
				else {
					clan.applicants.Remove(applicant);
					clan.members.Add(applicant);
					profile.clan = clan.Id;
					SyncAccount(profile);
					SyncClan(clan);
				}
			}
			Answer(sender, guid, result);
		}

		void CLM_Deny(ObjectId accountId, Guid guid, LobbyPeer sender)
		{
			Profile leader;
			Clan clan;
			Result result = Led(sender, out leader, out clan);
			if (result == Result.Success) {
				if (clan.applicants.RemoveAll(a => a.Id == accountId) == 0)
					result = Result.NotApplicant;
				else
					SyncClan(clan);
			}
			Answer(sender, guid, result);
		}

		void CLM_Kick(ObjectId accountId, Guid guid, LobbyPeer sender)
		{
			Profile leader;
			Clan clan;
			Result result = Led(sender, out leader, out clan);
			if (result == Result.Success) {
				if (accountId == leader.Id || clan.members.RemoveAll(a => a.Id == accountId) == 0)
					result = Result.NotInClan;
				else {
					DropFromClan(AccountOf(accountId));
					SyncClan(clan);
				}
			}
			Answer(sender, guid, result);
		}

		void CLM_Upgrade(Guid guid, LobbyPeer sender)
		{
			Profile leader;
			Clan clan;
			Result result = Led(sender, out leader, out clan);
			if (result == Result.Success) {
				uint price = CLAN_UPGRADE_PRICES[Math.Min(Math.Max(clan.capacity / Clan.MIN_CAPACITY - 1, 0), CLAN_UPGRADE_PRICES.Length - 1)];
				if (clan.capacity >= Clan.MAX_CAPACITY)
					result = Result.Unknown;
				else if (clan.gold < price)
					result = Result.NotEnoughCoins;
				else {
					clan.gold -= price;
					clan.capacity += Clan.MIN_CAPACITY;
					SyncClan(clan);
				}
			}
			Answer(sender, guid, result);
		}

		void CLM_Invest(Currency currency, uint amount, Guid guid, LobbyPeer sender)
		{
			Profile profile = Session(sender);
			Clan clan = ClanOf(profile);
			bool gold = currency == Currency.Gold;
			Result result = profile == null || amount == 0 ? Result.Unknown
				: clan == null ? Result.NotInClan
				: (ulong)(gold ? profile.gold : profile.silver) < (ulong)amount + (gold ? INVEST_GOLD_RESERVE : INVEST_SILVER_RESERVE) ? Result.NotEnoughCoins
				: Result.Success;
			if (result == Result.Success) {
				if (gold) {
					profile.gold -= amount;
					clan.gold += amount;
				} else {
					profile.silver -= amount;
					clan.silver += amount;
				}
				SyncAccount(profile);
				SyncClan(clan);
			}
			Answer(sender, guid, result);
		}

		void CLM_Leave(Guid guid, LobbyPeer sender)
		{
			Profile profile = Session(sender);
			Clan clan = ClanOf(profile);
			// The leader dismisses the clan instead (Clans shows the leader no leave button).
			Result result = profile == null ? Result.Unknown
				: clan == null ? Result.NotInClan
				: clan.leader.Id == profile.Id ? Result.Unknown
				: Result.Success;
			if (result == Result.Success) {
				clan.members.RemoveAll(a => a.Id == profile.Id);
				DropFromClan(profile);
				SyncClan(clan);
			}
			Answer(sender, guid, result);
		}

		void CLM_Dismiss(Guid guid, LobbyPeer sender)
		{
			Profile leader;
			Clan clan;
			Result result = Led(sender, out leader, out clan);
			if (result == Result.Success) {
				clans.Remove(clan);
				foreach (Account member in clan.members)
					DropFromClan(AccountOf(member.Id));
				ReleaseRegions(clan);
			}
			Answer(sender, guid, result);
		}
	}
}
