/*
 * Checks the wire formats of the lobby's data types and the path an account request takes.
 * RoundTrip writes a value into a uLink.BitStream, copies its bytes into a new stream and reads
 * the value back, as a peer would receive it. The serialization tests call Schemes.Initialize
 * first so the types' readers and writers exist. AccountLobby replaces the lobby server and either
 * answers AM_GetAccount or stays silent, so the last two tests can show that an answer reaches the
 * callback once and that a missing answer times out after ten seconds.
 */
using System;
using System.Collections.Generic;
using MongoDB.Bson;
using Tanktastic;
using uLink;
using uLobby;
using UnityEngine;
using Xunit;
using static GameData.Vehicles;
using Result = Tanktastic.AccountManager.Operation.Result;

public class NetworkTests
{
	// A lobby that answers AM_GetAccount with a profile of that id, or stays silent.
	class AccountLobby : ILobbyServer
	{
		/// <summary>
		/// When false, requests are counted but never answered.
		/// </summary>
		public bool answer;
		public int requests;

		public void OnConnected(LobbyPeer client) { }

		/// <summary>
		/// Arguments are read in the order GetAccount writes them: the id, then the request's Guid.
		/// The reply echoes the Guid so the client can match it to its callback.
		/// </summary>
		public void OnRPC(LobbyPeer sender, string name, uLink.BitStream args) {
			if (name != "AM_GetAccount")
				return;
			requests++;
			ObjectId id = args.Read<ObjectId>();
			Guid guid = args.Read<Guid>();
			if (answer)
				Lobby.SendToClient("AM_ResultOne", guid, Result.Success, new Profile("tanker", "t@example.org") { Id = id });
		}
	}

	static T RoundTrip<T>(T value) {
		uLink.BitStream stream = new uLink.BitStream();
		stream.Write(value);
		// Building a new stream from the bytes makes reading start at the beginning, not at the
		// write position.
		return new uLink.BitStream(stream.ToArray()).Read<T>();
	}

	[Fact]
	public void ProfileSurvivesBitStreamWithoutAuthenticatorKeys() {
		Schemes.Initialize();
		DateTime premium = new DateTime(2030, 1, 2, 3, 4, 5, DateTimeKind.Utc);
		Profile sent = new Profile("tanker", "t@example.org") {
			Id = ObjectId.GenerateNewId(), clan = ObjectId.GenerateNewId(), country = "DE", currentUnit = ObjectId.GenerateNewId(),
			premium = premium, experience = 70000, rank = 7, silver = 123456, gold = 789, weeklyrating = 42, usedFacebookSharing = true, LastDailyBonus = 3
		};
		sent.Authenticators.Add(new Profile.Authenticator(Profile.Authenticator.Kind.Password, "t@example.org", "secret"));
		sent.devices.Add("device-1");
		sent.friends.Add(new Account(ObjectId.GenerateNewId(), "buddy") { online = true });
		sent.friends.Add(new Account(ObjectId.GenerateNewId(), "other"));
		sent.units.Add(ObjectId.GenerateNewId());
		sent.units.Add(sent.currentUnit);

		// An array round trip carries its length and both profiles.
		Profile[] got = RoundTrip(new[] { sent, new Profile("second", "s@example.org") });
		Profile p = got[0];
		Assert.Equal(2, got.Length);
		Assert.Equal("second", got[1].username);
		Assert.Equal(sent.Id, p.Id);
		Assert.Equal("tanker", p.username);
		Assert.Equal("t@example.org", p.email);
		Assert.Equal(sent.clan, p.clan);
		Assert.Equal("DE", p.country);
		Assert.Equal(Profile.Authenticator.Kind.Password, p.Authenticators[0].kind);
		Assert.Equal("t@example.org", p.Authenticators[0].uid);
		// The authenticator's kind and uid survive, but its key arrives as an empty string.
		Assert.Equal(string.Empty, p.Authenticators[0].key);
		Assert.Equal(new List<string> { "device-1" }, p.devices);
		Assert.Equal(2, p.friends.Count);
		Assert.Equal(sent.friends[0].Id, p.friends[0].Id);
		Assert.Equal("buddy", p.friends[0].username);
		Assert.True(p.friends[0].online);
		// Each friend's online flag is carried on its own.
		Assert.False(p.friends[1].online);
		Assert.Equal(sent.units, p.units);
		Assert.Equal(sent.currentUnit, p.currentUnit);
		Assert.Equal(premium, p.premium);
		// Premium reports true for a time before the stored premium end.
		Assert.True(p.Premium(new DateTime(2029, 1, 1)));
		Assert.Equal(sent.created, p.created);
		Assert.Equal(70000u, p.experience);
		Assert.Equal(7, p.rank);
		Assert.Equal(123456u, p.silver);
		Assert.Equal(789u, p.gold);
		Assert.Equal(42u, p.weeklyrating);
		Assert.True(p.usedFacebookSharing);
		// A flag left unset stays false.
		Assert.False(p.usedTwitterSharing);
		Assert.Equal(3, p.LastDailyBonus);
	}

	[Fact]
	public void OtherSchemesSurviveOneBitStreamInOrder() {
		Start.Scene0();
		Schemes.Initialize();
		DateTime when = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
		Account leader = new Account(ObjectId.GenerateNewId(), "boss") { online = true };
		Account member = new Account(ObjectId.GenerateNewId(), "grunt");
		Unit unit = new Unit(Species.is3) { Id = ObjectId.GenerateNewId(), camouflage = 2 };
		unit.camouflages.Add(2);
		unit.availableModifications.Add(new Unit.Modification(UpgradesInfo.UpgradeType.Defence, 3));
		unit.availableModifications.Add(new Unit.Modification(UpgradesInfo.UpgradeType.Gun, 1));
		unit.installedModifications.Add(new Unit.Modification(UpgradesInfo.UpgradeType.Gun, 1));
		Message message = new Message("lEnglish", "hello") { sender = member.Id, username = "grunt", time = when };
		Clan clan = new Clan { Id = ObjectId.GenerateNewId(), code = "ABC", name = "Alpha", leader = leader, capacity = 32, created = when, gold = 5, silver = 6, monthlyrating = 9 };
		clan.members.Add(leader);
		clan.members.Add(member);
		clan.applicants.Add(new Account(ObjectId.GenerateNewId(), "newbie"));
		FriendInvitation invitation = new FriendInvitation(ObjectId.GenerateNewId(), leader, member, when);
		WorldManager.Region region = new WorldManager.Region { Id = ObjectId.GenerateNewId(), index = 3, owner = clan.Id, color = "red", capital = true, fortification = 2, infrastructure = 4, production = 5, forces = 1000, protection = when };

		// Six values share one stream and must be read back in the order they were written; isEOF
		// at the end proves nothing extra was written.
		uLink.BitStream stream = new uLink.BitStream();
		stream.Write(unit);
		stream.Write(message);
		stream.Write(new[] { new News("Update", "New tanks", when) });
		stream.Write(clan);
		stream.Write(invitation);
		stream.Write(new[] { region });
		stream = new uLink.BitStream(stream.ToArray());

		Unit u = stream.Read<Unit>();
		Assert.Equal(unit.Id, u.Id);
		Assert.Equal(Species.is3, u.species);
		Assert.Equal(2, u.camouflage);
		// The list read back holds 0 ahead of the added 2.
		Assert.Equal(new List<byte> { 0, 2 }, u.camouflages);
		Assert.Equal(2, u.availableModifications.Count);
		Assert.Equal(UpgradesInfo.UpgradeType.Defence, u.availableModifications[0].type);
		Assert.Equal(3, u.availableModifications[0].level);
		Assert.Equal(UpgradesInfo.UpgradeType.Gun, u.installedModifications[0].type);
		Assert.Equal(1, u.installedModifications[0].level);

		Message m = stream.Read<Message>();
		Assert.Equal("lEnglish", m.channel);
		Assert.Equal("hello", m.text);
		Assert.Equal(member.Id, m.sender);
		Assert.Equal("grunt", m.username);
		Assert.Equal(when, m.time);

		News n = stream.Read<News[]>()[0];
		Assert.Equal("Update", n.title);
		Assert.Equal("New tanks", n.content);
		Assert.Equal(when, n.date);

		Clan c = stream.Read<Clan>();
		Assert.Equal(clan.Id, c.Id);
		Assert.Equal("ABC", c.code);
		Assert.Equal("Alpha", c.name);
		Assert.Equal(leader.Id, c.leader.Id);
		Assert.True(c.leader.online);
		Assert.Equal(32, c.capacity);
		Assert.Equal(when, c.created);
		Assert.Equal(5u, c.gold);
		Assert.Equal(6u, c.silver);
		Assert.Equal(9u, c.monthlyrating);
		// Members keep their order.
		Assert.Equal(new[] { "boss", "grunt" }, c.members.ConvertAll(a => a.username));
		Assert.Equal("newbie", c.applicants[0].username);

		FriendInvitation i = stream.Read<FriendInvitation>();
		Assert.Equal(invitation, i);
		Assert.Equal("boss", i.sender.username);
		Assert.Equal(member.Id, i.receiver.Id);
		Assert.Equal(when, i.created);

		WorldManager.Region r = stream.Read<WorldManager.Region[]>()[0];
		Assert.Equal(region.Id, r.Id);
		Assert.Equal(3, r.index);
		// Name and neighbors were never set on the sent region; they come back from its index 3.
		Assert.Equal("United States", r.name);
		Assert.Equal(new[] { 1, 4 }, r.neighbors);
		Assert.Equal(clan.Id, r.owner);
		Assert.Equal("red", r.color);
		Assert.True(r.capital);
		Assert.Equal(2, r.fortification);
		Assert.Equal(4, r.infrastructure);
		Assert.Equal(5, r.production);
		Assert.Equal(1000u, r.forces);
		Assert.Equal(when, r.protection);
		Assert.True(stream.isEOF);
	}

	[Fact]
	public void GetAccountReachesLobbyAndItsAnswerReachesTheCallbackOnce() {
		Start.Scene0();
		AccountLobby server = new AccountLobby { answer = true };
		Lobby.server = server;
		// Half a second lets the client connect to the replaced server.
		Engine.Run(0.5f);
		Assert.True(Lobby.isConnected);

		ObjectId id = ObjectId.GenerateNewId();
		List<Result> results = new List<Result>();
		Profile got = null;
		AccountManager.GetAccount(id, (result, profile) => { results.Add(result); got = profile; });
		Engine.Run(0.2f);
		Assert.Equal(1, server.requests);
		Assert.Equal(new[] { Result.Success }, results);
		Assert.Equal(id, got.Id);
		Assert.Equal("tanker", got.username);
		// Eleven more seconds pass the ten-second timeout, and still only the one result arrives.
		Engine.Run(11);
		Assert.Single(results);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void GetAccountWithoutAnswerTimesOutAfterTenSeconds() {
		Start.Scene0();
		AccountLobby server = new AccountLobby();
		Lobby.server = server;
		Engine.Run(0.5f);

		List<Result> results = new List<Result>();
		// Starts non-null so the assert can show that a timeout passes a null profile.
		Profile got = new Profile();
		AccountManager.GetAccount(ObjectId.GenerateNewId(), (result, profile) => { results.Add(result); got = profile; });
		// At 9.9 seconds the request has been sent but not yet given up.
		Engine.Run(9.9f);
		Assert.Equal(1, server.requests);
		Assert.Empty(results);
		Engine.Run(0.2f);
		// By 10.1 seconds the callback has run once, with Timeout.
		Assert.Equal(new[] { Result.Timeout }, results);
		Assert.Null(got);
		Assert.Empty(Engine.errors);
	}
}
