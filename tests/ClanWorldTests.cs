/*
 * Drives the clan screens and the clan and world requests end to end. The host's garage is the
 * client under test, while each Player is an extra account on its own lobby peer that sends
 * requests directly and records every message name and the last result it got. Host resets the
 * server's clans and the "tanker" account and syncs that account to the client. Open, CreateOwn
 * and Click press UI handlers and run one frame so the lobby's reply is applied before the test
 * asserts. Tests either check labels and rows built from syncs, or check the result code a Player
 * gets for each rule.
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
using Result = Tanktastic.ClanManager.Operation.Result;
using WorldResult = WorldManager.Operation.Result;

public class ClanWorldTests
{
	static LobbyServer Server { get { return LobbyServer.Instance; } }

	// Another player: an account of the stand-in logged in on a second peer, keeping what it receives.
	class Player
	{
		public readonly LobbyPeer peer;
		public readonly Profile profile;
		/// <summary>
		/// Names of every message delivered to this peer, in arrival order; tests clear it to watch
		/// only for later syncs.
		/// </summary>
		public readonly List<string> got = new List<string>();
		/// <summary>
		/// Last decoded answer of each kind; Send sets both to 255 first, so a request with no
		/// answer leaves 255 rather than an earlier result.
		/// </summary>
		public Result result;
		public WorldResult world;

		/// <summary>
		/// Adds the profile to the server's accounts and binds the peer to it as a session, so
		/// requests from this peer act for this account.
		/// </summary>
		public Player(int id, string name, byte rank, uint gold = 0) {
			profile = new Profile(name, name + "@example.com") { Id = ObjectId.GenerateNewId(), rank = rank, gold = gold };
			peer = new LobbyPeer(id) { receive = Receive };
			Server.accounts.Add(profile);
			Server.sessions[peer] = profile;
		}

		void Receive(string name, BitStream stream) {
			got.Add(name);
			// Both result messages carry the operation id first; it is read and dropped so that
			// the result enum is next in the stream.
			if (name == "CLM_Result" || name == "WDM_Result")
				stream.Read<Guid>();
			if (name == "CLM_Result")
				result = stream.Read<Result>();
			if (name == "WDM_Result")
				world = stream.Read<WorldResult>();
		}

		// A request as its client sends it (the operation id last), answered on the next frame.
		public Result Send(string name, params object[] args) {
			result = (Result)255;
			world = (WorldResult)255;
			Start.Send(peer, name, args.Concat(new object[] { Guid.NewGuid() }).ToArray());
			return result;
		}

		/// <summary>
		/// Sends like Send but returns the world answer, which Receive fills from WDM_Result.
		/// </summary>
		public WorldResult World(string name, params object[] args) {
			Send(name, args);
			return world;
		}

		/// <summary>
		/// Creates with the ACADEMY perk, then looks the clan up by this profile, so the returned
		/// clan depends on the request passing its rank and gold checks.
		/// </summary>
		public Clan Create(string code, string name) {
			Send("CLM_Create", code, name, Clan.Perk.ACADEMY);
			return Server.ClanOf(profile);
		}
	}

	/// <summary>
	/// Resets the server's clans and sets the host account's rank and purses, then lets one frame
	/// pass so the client applies the sync.
	/// </summary>
	static Garage Host(byte rank, uint gold = 0, uint silver = 0) {
		Garage garage = Start.Garage();
		Server.clans.Clear();
		Profile me = Server.Find("tanker");
		me.rank = rank;
		me.gold = gold;
		me.silver = silver;
		// Pushes the changed account to the client so that its logged-in copy matches the
		// server's.
		Lobby.SendToClient("AM_Sync", me);
		// The chat panel, which takes the clan tab on each clan sync.
		garage.panelChat.GetComponent<Chat>();
		Engine.Run(1);
		return garage;
	}

	static Clans Open(Garage garage) {
		garage.OnClansClick();
		Engine.Run(1);
		return Clans.Instance;
	}

	/// <summary>
	/// Creation goes through the host's own rank and gold, so callers pass rank 15 and at least 200
	/// gold, which creation needs.
	/// </summary>
	static Clans CreateOwn(Garage garage) {
		Clans clans = Open(garage);
		clans.clanName.value = "Iron Wolves";
		clans.clanShortName.value = "iwf";
		clans.OnCreateClanClick();
		Engine.Run(1);
		return clans;
	}

	static string Text(GameObject parent, string path) {
		return parent.transform.Find(path).GetComponent<UILabel>().text;
	}

	// Clicks a widget and lets the lobby answer.
	static void Click(GameObject widget) {
		Start.Click(widget);
		Engine.Run(1);
	}

	/// <summary>
	/// Member rows are named "m &lt;id&gt;" and applicant rows "a &lt;id&gt;", all under the same
	/// parent.
	/// </summary>
	static GameObject Row(Clans clans, string name) {
		return clans.MembersListParent.transform.Find(name).gameObject;
	}

	[Fact]
	public void ClanListShowsClansAndSearchFindsALowerCaseTag() {
		Garage garage = Host(0);
		new Player(2, "wolfking", 15, 200).Create("wlf", "Wolves");
		new Player(3, "bearking", 15, 200).Create("BRS", "Bears");
		Clans clans = Open(garage);
		// Rows are keyed by the upper-cased tag although the clan was created as "wlf"; 1/16 is
		// one member against the starting capacity.
		Assert.Equal("[WLF] Wolves", Text(clans.ClansListParent, "WLF/Label - Clan Name"));
		Assert.Equal("1/16", Text(clans.ClansListParent, "WLF/Label - Count Players"));

		clans.searchClanName.value = "brs";
		clans.OnInputClanNameForSearch();
		Engine.Run(1);
		// Search hides non-matching rows instead of removing them, so only active children are
		// counted.
		List<Transform> shown = clans.ClansListParent.transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).ToList();
		Assert.Equal("[BRS] Bears", Text(shown.Single().gameObject, "Label - Clan Name"));
	}

	[Fact]
	public void CreatingAClanShowsItsControlPanel() {
		Garage garage = Host(15, 300);
		Clans clans = CreateOwn(garage);
		// Creation costs 200 gold: 300 − 200 leaves the 100 checked below.
		Assert.Equal("[IWF] Iron Wolves", clans.lblControlClanName.text);
		Assert.Equal("tanker", clans.lblControlClanLeader.text);
		Assert.Equal("1/16", clans.lblControlClanCapacity.text);
		Assert.Equal(100u, AccountManager.loggedInAccount.gold);
		Assert.Equal(ClanManager.clan.Id, AccountManager.loggedInAccount.clan);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void AJoinRequestReachesTheLeader() {
		// Rank 9 is the lowest that may apply to join.
		Garage garage = Host(9);
		Player leader = new Player(2, "wolfking", 15, 200);
		Clan clan = leader.Create("WLF", "Wolves");
		Clans clans = Open(garage);
		Click(clans.ClansListParent.transform.Find("WLF/Background").gameObject);
		Assert.True(clans.btnJoinClan.isEnabled);
		leader.got.Clear();
		clans.OnSendJoinClanRequestClick();
		Engine.Run(1);
		Assert.Equal("tanker", clan.applicants.Single().username);
		// The leader's peer gets a fresh clan sync listing the applicant, while the host is still
		// outside any clan.
		Assert.Contains("CLM_Sync", leader.got);
		Assert.Null(ClanManager.clan);
	}

	[Fact]
	public void TheLeaderAcceptsDeclinesAndKicks() {
		Clans clans = CreateOwn(Host(15, 200));
		Player first = new Player(2, "first", 9), second = new Player(3, "second", 9);
		first.Send("CLM_Join", ClanManager.clan.Id);
		second.Send("CLM_Join", ClanManager.clan.Id);
		Engine.Run(1);
		// Capacity counts applicants too: the host plus two applicants gives 3/16.
		Assert.Equal("3/16", clans.lblControlClanCapacity.text);

		Click(Row(clans, "a " + first.profile.Id).transform.Find("Button - Accept").gameObject);
		Click(Row(clans, "a " + second.profile.Id).transform.Find("Button - Decline").gameObject);
		// Accepting turns one applicant into a member and declining drops the other, so the count
		// falls to 2/16.
		Assert.Equal("2/16", clans.lblControlClanCapacity.text);
		Assert.Equal(ClanManager.clan.Id, first.profile.clan);
		Assert.Empty(ClanManager.clan.applicants);

		// Selecting a member row fills the id label and shows the exclude button.
		Click(Row(clans, "m " + first.profile.Id));
		Assert.Equal(first.profile.Id.ToString(), clans.lblMembersId.text);
		Assert.True(clans.objBtnExclude.activeSelf);
		clans.OnExludeMemberClick();
		Engine.Run(1);
		Assert.Equal("1/16", clans.lblControlClanCapacity.text);
		Assert.Equal(ObjectId.Empty, first.profile.clan);
		// The kicked player's last clan sync is the empty one.
		Assert.Equal("CLM_SyncEmpty", first.got.Last(n => n.StartsWith("CLM_Sync")));
	}

	[Fact]
	public void UpgradeIsPaidFromTheClansGold() {
		// 800 − 200 for creation leaves 600; investing 400 leaves exactly the 200-gold reserve.
		Clans clans = CreateOwn(Host(15, 800));
		clans.OnInvestGoldClick();
		clans.inputInvest.value = "400";
		clans.OnInvestOkClick();
		Engine.Run(1);
		clans.OnClanUpgradeClick();
		Assert.Equal("400", clans.lblUpgradeClanPrice.text);
		clans.OnClanUpgradeOkClick();
		Engine.Run(1);
		// The upgrade takes the clan's 400 gold and adds 16 places; the next price shown is 1100.
		Assert.Equal("1/32", clans.lblControlClanCapacity.text);
		Assert.Equal("0", clans.lblControlClanGold.text);
		Assert.Equal("1100", clans.lblUpgradeClanPrice.text);
	}

	[Fact]
	public void InvestGoldAndSilverKeepsTheReserve() {
		// 500 − 200 for creation is 300 gold; investing 100 gold and 500 silver leaves 200 gold
		// and 1000 silver, exactly the reserves.
		Clans clans = CreateOwn(Host(15, 500, 1500));
		UILabel warning = MessageInfo.Instance.lblWarningMessage;
		Action<bool, string> invest = (gold, amount) => {
			warning.text = "";
			if (gold) clans.OnInvestGoldClick(); else clans.OnInvestSilverClick();
			clans.inputInvest.value = amount;
			clans.OnInvestOkClick();
			Engine.Run(1);
		};
		invest(true, "100");
		invest(false, "500");
		Assert.Equal("100", clans.lblControlClanGold.text);
		Assert.Equal("500", clans.lblControlClanSilver.text);
		Assert.Equal(200u, AccountManager.loggedInAccount.gold);
		Assert.Equal(1000u, AccountManager.loggedInAccount.silver);
		invest(true, "1");
		// With the player already at the reserve, the client refuses even 1 and the clan's funds
		// stay as they were.
		Assert.Equal("invest-clan-error 200 gold-1", warning.text);
		invest(false, "1");
		Assert.Equal("invest-clan-error 1000 silver-1", warning.text);
		Assert.Equal("100", clans.lblControlClanGold.text);
	}

	[Fact]
	public void LeavingShowsTheClanListAgain() {
		Garage garage = Host(9);
		Player leader = new Player(2, "wolfking", 15, 200);
		Clan clan = leader.Create("WLF", "Wolves");
		Clans clans = Open(garage);
		Click(clans.ClansListParent.transform.Find("WLF/Background").gameObject);
		clans.OnSendJoinClanRequestClick();
		Engine.Run(1);
		// The leader approves the host's application through the lobby, and the host's screen
		// switches to that clan's control panel.
		leader.Send("CLM_Aproove", Server.Find("tanker").Id);
		Engine.Run(1);
		Assert.Equal("wolfking", clans.lblControlClanLeader.text);

		clans.OnLeaveClanClick();
		clans.OnLeaveClanYesClick();
		Engine.Run(1);
		Assert.Null(ClanManager.clan);
		Assert.Equal(ObjectId.Empty, AccountManager.loggedInAccount.clan);
		Assert.True(clans.panelListOfClans.activeSelf);
		Assert.Equal("[WLF] Wolves", Text(clans.ClansListParent, "WLF/Label - Clan Name"));
		// After leaving, only the leader remains in the server's member list.
		Assert.Single(clan.members);
	}

	[Fact]
	public void DismissingDropsEveryMember() {
		Clans clans = CreateOwn(Host(15, 200));
		Player member = new Player(2, "member", 9);
		member.Send("CLM_Join", ClanManager.clan.Id);
		Engine.Run(1);
		Click(Row(clans, "a " + member.profile.Id).transform.Find("Button - Accept").gameObject);

		clans.OnRemoveClanClick();
		clans.OnRemoveClanYesClick();
		Engine.Run(1);
		Assert.Null(ClanManager.clan);
		Assert.Empty(Server.clans);
		Assert.Equal(ObjectId.Empty, member.profile.clan);
		// A dismissed clan's members get the empty clan sync as their last message.
		Assert.Equal("CLM_SyncEmpty", member.got.Last());
		Assert.True(clans.panelListOfClans.activeSelf);
	}

	[Fact]
	public void RatingsListClansByDailyWeeklyAndMonthlyRating() {
		Garage garage = Host(0);
		Player wolf = new Player(2, "wolfking", 15, 200), bear = new Player(3, "bearking", 15, 200);
		wolf.Create("WLF", "Wolves");
		bear.Create("BRS", "Bears");
		// Each clan has one member, so its rating follows that member's profile ratings; every
		// period orders the two clans differently.
		wolf.profile.dailyrating = 10; wolf.profile.weeklyrating = 50; wolf.profile.monthlyrating = 5;
		bear.profile.dailyrating = 20; bear.profile.weeklyrating = 30; bear.profile.monthlyrating = 100;
		Clans clans = Open(garage);
		Func<string> list = () => string.Join(",", Enumerable.Range(0, 2).Select(i =>
			Text(clans.parrentClansRating, "Item " + i + "/Label - Name") + "=" + Text(clans.parrentClansRating, "Item " + i + "/Label - Amount")));
		clans.OnShowClansRatingClick();
		Engine.Run(1);
		Assert.Equal("[BRS] Bears=20,[WLF] Wolves=10", list());
		clans.OnWeekClick();
		Engine.Run(1);
		Assert.Equal("[WLF] Wolves=50,[BRS] Bears=30", list());
		clans.OnMonthClick();
		Engine.Run(1);
		Assert.Equal("[BRS] Bears=100,[WLF] Wolves=5", list());
	}

	[Fact]
	public void WorldRequestsAgainstTheStandIn() {
		Clans clans = CreateOwn(Host(15, 200));
		// Funds are set on the server's copy of the clan, which the requests below spend.
		Server.ClanOf(Server.Find("tanker")).gold = 1500;
		Server.ClanOf(Server.Find("tanker")).silver = 2000;
		List<WorldManager.Region> loaded = null;
		List<WorldManager.Operation.Result> results = new List<WorldManager.Operation.Result>();
		Action<WorldManager.Operation.Result> done = results.Add;
		WorldManager.OnRegionsLoaded += list => loaded = list;
		// Subscribing loads 24 regions, delivered through OnRegionsLoaded.
		WorldManager.Subscribe();
		Engine.Run(1);
		Assert.Equal(24, loaded.Count);
		Assert.Equal("Canada", loaded[1].name);
		WorldManager.PurchaseRegion(1, Currency.Gold, done);
		WorldManager.ProduceForces(1, 10, Currency.Silver, done);
		WorldManager.BuildStructure(1, WorldManager.Region.Structure.Fortification, Currency.Gold, done);
		Engine.Run(1);
		WorldManager.PurchaseRegion(2, Currency.Silver, done);
		WorldManager.MoveForces(1, 2, 4, done);
		WorldManager.AttackRegion(1, 3, 5, done);
		Engine.Run(1);
		// Six operations all succeed: region 1 gets 10 forces, then sends 4 to region 2 and 5 to
		// the attack on region 3, leaving 1.
		Assert.All(results, r => Assert.Equal(WorldManager.Operation.Result.Success, r));
		Assert.Equal(6, results.Count);
		Assert.Equal(ClanManager.clan.Id, loaded[1].owner);
		Assert.True(loaded[1].capital);
		Assert.Equal(1, loaded[1].fortification);
		Assert.Equal(1u, loaded[1].forces);
		Assert.Equal(4u, loaded[2].forces);
		// Gold is 1500 − 1300 for region 1 − 10 for the first fortification level = 190; silver is
		// 2000 − 10×5 for forces − 1200 for region 2 = 750.
		Assert.Equal("190", clans.lblControlClanGold.text);
		Assert.Equal("750", clans.lblControlClanSilver.text);

		// The map: a selected region is red, the one selected before grey again; a second selection clears it.
		Func<int, Color> colour = i => clans.WorldMap.transform.Find("Region" + i).GetComponent<MeshRenderer>().material.color;
		List<ushort> selected = new List<ushort>();
		WorldMap.OnSelectRegion += selected.Add;
		// Selecting 7 after 5 greys 5 and reddens 7; selecting 7 again deselects it, and only the
		// two first selections reach OnSelectRegion.
		WorldMap.SelectRegion(5);
		WorldMap.SelectRegion(7);
		Assert.Equal(Color.grey, colour(5));
		Assert.Equal(Color.red, colour(7));
		WorldMap.SelectRegion(7);
		Assert.Equal(Color.grey, colour(7));
		Assert.Equal(new ushort[] { 5, 7 }, selected);
		WorldMap.SetRegionColor(1, Color.green);
		Assert.Equal(Color.green, colour(1));
	}

	[Fact]
	public void CreateAndJoinRulesWithTheirRefusals() {
		// The host only resets the server here; every request below comes from a Player.
		Host(0);
		Player low = new Player(2, "low", 14, 200), poor = new Player(3, "poor", 15, 199), leader = new Player(4, "leader", 15, 200);
		// Creation needs rank 15 and 200 gold: rank 14 or 199 gold is refused.
		Assert.Equal(Result.NotEnoughRank, low.Send("CLM_Create", "LOW", "Low", Clan.Perk.ACADEMY));
		Assert.Equal(Result.NotEnoughCoins, poor.Send("CLM_Create", "POR", "Poor", Clan.Perk.ACADEMY));
		Clan clan = leader.Create("wlf", "Wolves");
		Assert.Equal("WLF", clan.code);
		Assert.Equal(0u, leader.profile.gold);
		// A creator receives an account sync, a clan sync and then the result, in that order.
		Assert.Equal(new[] { "AM_Sync", "CLM_Sync", "CLM_Result" }, leader.got);
		Assert.Equal(Result.AlreadyInClan, leader.Send("CLM_Create", "NEW", "New", Clan.Perk.ACADEMY));
		poor.profile.gold = 200;
		// Tags are compared without case, and so are names: "Wlf" and "wolves" both clash with the
		// existing clan.
		Assert.Equal(Result.ClanAlreadyExists, poor.Send("CLM_Create", "Wlf", "Others", Clan.Perk.ACADEMY));
		Assert.Equal(Result.ClanAlreadyExists, poor.Send("CLM_Create", "OTH", "wolves", Clan.Perk.ACADEMY));

		Player rookie = new Player(5, "rookie", 8), joiner = new Player(6, "joiner", 9);
		// Joining needs rank 9; rank 8 is refused.
		Assert.Equal(Result.NotEnoughRank, rookie.Send("CLM_Join", clan.Id));
		Assert.Equal(Result.ClanDoesntExist, joiner.Send("CLM_Join", ObjectId.GenerateNewId()));
		Assert.Equal(Result.Success, joiner.Send("CLM_Join", clan.Id));
		Assert.Equal(Result.AlreadyAppiled, joiner.Send("CLM_Join", clan.Id));
		Assert.Equal(Result.AlreadyInClan, leader.Send("CLM_Join", clan.Id));
		rookie.profile.rank = 9;
		// The leader, the joiner and 14 padded applicants fill all 16 places, so the next
		// application is ClanIsFull.
		clan.applicants.AddRange(Enumerable.Range(0, 14).Select(i => new Account(ObjectId.GenerateNewId(), "x" + i)));
		Assert.Equal(Result.ClanIsFull, rookie.Send("CLM_Join", clan.Id));
	}

	[Fact]
	public void LeaderOnlyRequestsAndTheUpgradePrices() {
		Host(0);
		Player leader = new Player(2, "leader", 15, 200), member = new Player(3, "member", 9), applicant = new Player(4, "applicant", 9);
		Player outsider = new Player(5, "outsider", 9), other = new Player(6, "other", 15, 200);
		Clan clan = leader.Create("WLF", "Wolves");
		member.Send("CLM_Join", clan.Id);
		leader.Send("CLM_Aproove", member.profile.Id);
		applicant.Send("CLM_Join", clan.Id);
		foreach (string request in new[] { "CLM_Aproove", "CLM_Deny", "CLM_Kick" })
			Assert.Equal(Result.NotLeader, member.Send(request, applicant.profile.Id));
		Assert.Equal(Result.NotLeader, member.Send("CLM_Upgrade"));
		Assert.Equal(Result.NotLeader, member.Send("CLM_Dismiss"));
		Assert.Equal(Result.NotInClan, outsider.Send("CLM_Upgrade"));
		Assert.Equal(Result.NotInClan, outsider.Send("CLM_Leave"));
		Assert.Equal(Result.NotApplicant, leader.Send("CLM_Aproove", outsider.profile.Id));
		Assert.Equal(Result.NotApplicant, leader.Send("CLM_Deny", outsider.profile.Id));
		Assert.Equal(Result.NotInClan, leader.Send("CLM_Kick", outsider.profile.Id));
		// A leader's own leave request is refused with Unknown.
		Assert.Equal(Result.Unknown, leader.Send("CLM_Leave"));
		// An applicant who has joined another clan meanwhile is dropped.
		applicant.Send("CLM_Join", other.Create("BRS", "Bears").Id);
		other.Send("CLM_Aproove", applicant.profile.Id);
		// Approving someone who is now in another clan fails with AlreadyInClan and removes them
		// from the applicants.
		Assert.Equal(Result.AlreadyInClan, leader.Send("CLM_Aproove", applicant.profile.Id));
		Assert.Empty(clan.applicants);

		// Each price must be met from clan gold, and one short is refused. Seven upgrades take
		// capacity from 16 to 128 in steps of 16, after which no upgrade succeeds.
		foreach (uint price in new uint[] { 400, 1100, 2200, 3700, 5800, 8700, 12400 }) {
			clan.gold = price - 1;
			Assert.Equal(Result.NotEnoughCoins, leader.Send("CLM_Upgrade"));
			clan.gold = price;
			Assert.Equal(Result.Success, leader.Send("CLM_Upgrade"));
			Assert.Equal(0u, clan.gold);
		}
		Assert.Equal(128, clan.capacity);
		clan.gold = 20000;
		Assert.NotEqual(Result.Success, leader.Send("CLM_Upgrade"));
		Assert.Equal(128, clan.capacity);
	}

	[Fact]
	public void InvestKeepsTheReserve() {
		// On the screen: with less than the reserve, nothing is sent (the uint subtraction wrapped before).
		Clans clans = CreateOwn(Host(15, 350, 900));
		clans.OnInvestGoldClick();
		clans.inputInvest.value = "100";
		clans.OnInvestOkClick();
		Assert.Equal("invest-clan-error 200 gold-1", MessageInfo.Instance.lblWarningMessage.text);
		clans.OnInvestSilverClick();
		clans.OnInvestOkClick();
		Assert.Equal("invest-clan-error 1000 silver-1", MessageInfo.Instance.lblWarningMessage.text);

		// At the lobby.
		Player leader = new Player(2, "leader", 15, 450);
		Clan clan = leader.Create("WLF", "Wolves");
		leader.profile.silver = 1500;
		// 450 − 200 = 250 gold: 51 would leave 199 and 50 leaves exactly 200; 1500 silver allows
		// at most 500.
		Assert.Equal(Result.NotEnoughCoins, leader.Send("CLM_Invest", Currency.Gold, 51u));
		Assert.Equal(Result.Success, leader.Send("CLM_Invest", Currency.Gold, 50u));
		Assert.Equal(Result.NotEnoughCoins, leader.Send("CLM_Invest", Currency.Silver, 501u));
		Assert.Equal(Result.Success, leader.Send("CLM_Invest", Currency.Silver, 500u));
		Assert.Equal(50u, clan.gold);
		Assert.Equal(500u, clan.silver);
		Assert.Equal(200u, leader.profile.gold);
		Assert.Equal(Result.NotInClan, new Player(3, "outsider", 9, 1000).Send("CLM_Invest", Currency.Gold, 1u));
	}

	[Fact]
	public void MemberRowsOutliveTheNextSync() {
		Clans clans = CreateOwn(Host(15, 200));
		Player member = new Player(2, "member", 9);
		member.Send("CLM_Join", ClanManager.clan.Id);
		Engine.Run(1);
		Click(Row(clans, "a " + member.profile.Id).transform.Find("Button - Accept").gameObject);
		// The same row object must survive the rebuild caused by another applicant's sync.
		GameObject row = Row(clans, "m " + member.profile.Id);
		new Player(3, "next", 9).Send("CLM_Join", ClanManager.clan.Id);
		Engine.Run(1);
		Assert.Same(row, Row(clans, "m " + member.profile.Id));
	}

	[Fact]
	public void WorldRequestsFollowTheRules() {
		Host(0);
		Player leader = new Player(2, "leader", 15, 200), rival = new Player(3, "rival", 15, 200), outsider = new Player(4, "outsider", 9);
		Clan clan = leader.Create("WLF", "Wolves"), rivals = rival.Create("BRS", "Bears");
		Assert.Equal(WorldResult.Unknown, outsider.World("WDM_PurchaseRegion", (ushort)0, Currency.Gold));
		// Region indices run 0 to 23; 24 is refused the same way as a request from a player with
		// no clan.
		Assert.Equal(WorldResult.Unknown, leader.World("WDM_PurchaseRegion", (ushort)24, Currency.Gold));
		// Regions 0-4 at their base prices, 5 at most; the first is the capital.
		clan.gold = 1200 + 1300 + 1200 + 1200 + 1200;
		for (ushort i = 0; i < 5; i++)
			Assert.Equal(WorldResult.Success, leader.World("WDM_PurchaseRegion", i, Currency.Gold));
		Assert.Equal(0u, clan.gold);
		Assert.True(Server.WorldRegions()[0].capital);
		Assert.False(Server.WorldRegions()[1].capital);
		clan.gold = 10000;
		// A sixth region is refused however much gold the clan has.
		Assert.Equal(WorldResult.Unknown, leader.World("WDM_PurchaseRegion", (ushort)5, Currency.Gold));
		rivals.gold = 10000;
		// A region another clan owns cannot be bought, and 1799 gold is too little for region 8.
		Assert.Equal(WorldResult.Unknown, rival.World("WDM_PurchaseRegion", (ushort)0, Currency.Gold));
		rivals.gold = 1799;
		Assert.Equal(WorldResult.Unknown, rival.World("WDM_PurchaseRegion", (ushort)8, Currency.Gold));

		// Forces: 1 gold or 5 silver each, in own regions; moved and sent only to neighbours, only what a region has.
		clan.gold = 5;
		clan.silver = 25;
		Assert.Equal(WorldResult.Unknown, leader.World("WDM_ProduceForces", (ushort)6, (ushort)5, Currency.Gold));
		Assert.Equal(WorldResult.Success, leader.World("WDM_ProduceForces", (ushort)1, (ushort)5, Currency.Gold));
		Assert.Equal(WorldResult.Success, leader.World("WDM_ProduceForces", (ushort)1, (ushort)5, Currency.Silver));
		Assert.Equal(WorldResult.Unknown, leader.World("WDM_ProduceForces", (ushort)1, (ushort)1, Currency.Gold));
		// Region 4 is not next to region 1, and region 1 holds only 10 forces.
		Assert.Equal(WorldResult.Unknown, leader.World("WDM_MoveForces", (ushort)1, (ushort)4, (ushort)1));
		Assert.Equal(WorldResult.Unknown, leader.World("WDM_MoveForces", (ushort)1, (ushort)3, (ushort)11));
		Assert.Equal(WorldResult.Success, leader.World("WDM_MoveForces", (ushort)1, (ushort)3, (ushort)10));
		// Region 5 is not next to region 3, region 4 is the clan's own, and region 4 has no forces
		// yet.
		Assert.Equal(WorldResult.Unknown, leader.World("WDM_AttackRegion", (ushort)3, (ushort)5, (ushort)1));
		Assert.Equal(WorldResult.Unknown, leader.World("WDM_AttackRegion", (ushort)3, (ushort)4, (ushort)1));
		Assert.Equal(WorldResult.Unknown, leader.World("WDM_AttackRegion", (ushort)4, (ushort)5, (ushort)1));
		leader.World("WDM_MoveForces", (ushort)3, (ushort)4, (ushort)5);
		// An attack is refused while the target's protection lies in the future and allowed once
		// it equals the server's time.
		Server.WorldRegions()[5].protection = Server.Now.AddHours(1);
		Assert.Equal(WorldResult.Unknown, leader.World("WDM_AttackRegion", (ushort)4, (ushort)5, (ushort)5));
		Server.WorldRegions()[5].protection = Server.Now;
		Assert.Equal(WorldResult.Success, leader.World("WDM_AttackRegion", (ushort)4, (ushort)5, (ushort)5));
		Assert.Equal(0u, Server.WorldRegions()[4].forces);
		// The attacking forces leave the source region and are recorded as a single pending
		// attack.
		Assert.Equal(5, Server.attacks.Single().forces);

		// Structures: level n+1 costs 10(n+1) gold or 100(n+1) silver, up to level 9.
		clan.gold = 10 + 20 + 30 + 40 + 50 + 60 + 70 + 80 + 90;
		for (int level = 0; level < 9; level++)
			Assert.Equal(WorldResult.Success, leader.World("WDM_BuildStructure", (ushort)0, WorldManager.Region.Structure.Industry, Currency.Gold));
		Assert.Equal(0u, clan.gold);
		clan.gold = 10000;
		Assert.Equal(WorldResult.Unknown, leader.World("WDM_BuildStructure", (ushort)0, WorldManager.Region.Structure.Industry, Currency.Gold));
		clan.silver = 99;
		Assert.Equal(WorldResult.Unknown, leader.World("WDM_BuildStructure", (ushort)0, WorldManager.Region.Structure.Fortification, Currency.Silver));
		Assert.Equal(9, Server.WorldRegions()[0].production);
	}
}
