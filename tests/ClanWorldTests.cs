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
		public readonly List<string> got = new List<string>();
		public Result result;
		public WorldResult world;

		public Player(int id, string name, byte rank, uint gold = 0) {
			profile = new Profile(name, name + "@example.com") { Id = ObjectId.GenerateNewId(), rank = rank, gold = gold };
			peer = new LobbyPeer(id) { receive = Receive };
			Server.accounts.Add(profile);
			Server.sessions[peer] = profile;
		}

		void Receive(string name, BitStream stream) {
			got.Add(name);
			if (name == "CLM_Result" || name == "WDM_Result")
				stream.Read<Guid>();
			if (name == "CLM_Result")
				result = stream.Read<Result>();
			if (name == "WDM_Result")
				world = stream.Read<WorldResult>();
		}

		// A request as its client sends it (the operation id last), answered on the next frame.
		public Result Send(string name, params object[] args) {
			BitStream stream = new BitStream();
			foreach (object arg in args.Concat(new object[] { Guid.NewGuid() }))
				stream.Write(arg);
			result = (Result)255;
			Server.OnRPC(peer, name, stream);
			Engine.Step();
			return result;
		}

		public Clan Create(string code, string name) {
			Send("CLM_Create", code, name, Clan.Perk.ACADEMY);
			return Server.ClanOf(profile);
		}
	}

	// The host's account in the garage, with rank and money set in the stand-in.
	static Garage Host(byte rank, uint gold = 0, uint silver = 0) {
		// Engine.Reset drops the last test's scene without OnDestroy, so its Clans would still hear the syncs.
		typeof(ClanManager).GetField("OnClanSync", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
		Garage garage = Start.Garage();
		Profile me = Server.Find("tanker");
		me.rank = rank;
		me.gold = gold;
		me.silver = silver;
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

	// Clicks a widget as NGUI does: it is the selected object while its onClick list runs.
	static void Click(GameObject widget) {
		UICamera.selectedObject = widget;
		foreach (Component part in widget.GetComponents<Component>())
			if (part is UIButton || part is UIEventTrigger)
				EventDelegate.Execute(part is UIButton ? ((UIButton)part).onClick : ((UIEventTrigger)part).onClick);
		Engine.Run(1);
	}

	static GameObject Row(Clans clans, string name) {
		return clans.MembersListParent.transform.Find(name).gameObject;
	}

	[Fact]
	public void ClanListShowsClansAndSearchFindsALowerCaseTag() {
		Garage garage = Host(0);
		new Player(2, "wolfking", 15, 200).Create("wlf", "Wolves");
		new Player(3, "bearking", 15, 200).Create("BRS", "Bears");
		Clans clans = Open(garage);
		Assert.Equal("[WLF] Wolves", Text(clans.ClansListParent, "WLF/Label - Clan Name"));
		Assert.Equal("1/16", Text(clans.ClansListParent, "WLF/Label - Count Players"));

		clans.searchClanName.value = "brs";
		clans.OnInputClanNameForSearch();
		Engine.Run(1);
		List<Transform> shown = clans.ClansListParent.transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).ToList();
		Assert.Equal("[BRS] Bears", Text(shown.Single().gameObject, "Label - Clan Name"));
	}

	[Fact]
	public void CreatingAClanShowsItsControlPanel() {
		Garage garage = Host(15, 300);
		Clans clans = CreateOwn(garage);
		Assert.Equal("[IWF] Iron Wolves", clans.lblControlClanName.text);
		Assert.Equal("tanker", clans.lblControlClanLeader.text);
		Assert.Equal("1/16", clans.lblControlClanCapacity.text);
		Assert.Equal(100u, AccountManager.loggedInAccount.gold);
		Assert.Equal(ClanManager.clan.Id, AccountManager.loggedInAccount.clan);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void AJoinRequestReachesTheLeader() {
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
		Assert.Equal("3/16", clans.lblControlClanCapacity.text);

		Click(Row(clans, "a " + first.profile.Id).transform.Find("Button - Accept").gameObject);
		Click(Row(clans, "a " + second.profile.Id).transform.Find("Button - Decline").gameObject);
		Assert.Equal("2/16", clans.lblControlClanCapacity.text);
		Assert.Equal(ClanManager.clan.Id, first.profile.clan);
		Assert.Empty(ClanManager.clan.applicants);

		Click(Row(clans, "m " + first.profile.Id));
		Assert.Equal(first.profile.Id.ToString(), clans.lblMembersId.text);
		Assert.True(clans.objBtnExclude.activeSelf);
		clans.OnExludeMemberClick();
		Engine.Run(1);
		Assert.Equal("1/16", clans.lblControlClanCapacity.text);
		Assert.Equal(ObjectId.Empty, first.profile.clan);
		Assert.Equal("CLM_SyncEmpty", first.got.Last(n => n.StartsWith("CLM_Sync")));
	}

	[Fact]
	public void UpgradeIsPaidFromTheClansGold() {
		Clans clans = CreateOwn(Host(15, 800));
		clans.OnInvestGoldClick();
		clans.OnChangeCurrency();
		clans.inputInvest.value = "400";
		clans.OnInvestOkClick();
		Engine.Run(1);
		clans.OnClanUpgradeClick();
		Assert.Equal("400", clans.lblUpgradeClanPrice.text);
		clans.OnClanUpgradeOkClick();
		Engine.Run(1);
		Assert.Equal("1/32", clans.lblControlClanCapacity.text);
		Assert.Equal("0", clans.lblControlClanGold.text);
		Assert.Equal("1100", clans.lblUpgradeClanPrice.text);
	}

	[Fact]
	public void InvestGoldAndSilverKeepsTheReserve() {
		Clans clans = CreateOwn(Host(15, 500, 1500));
		UILabel warning = MessageInfo.Instance.lblWarningMessage;
		Action<bool, string> invest = (gold, amount) => {
			warning.text = "";
			if (gold) clans.OnInvestGoldClick(); else clans.OnInvestSilverClick();
			clans.OnChangeCurrency();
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
		Assert.Equal("CLM_SyncEmpty", member.got.Last());
		Assert.True(clans.panelListOfClans.activeSelf);
	}

	[Fact]
	public void RatingsListClansByDailyWeeklyAndMonthlyRating() {
		Garage garage = Host(0);
		Player wolf = new Player(2, "wolfking", 15, 200), bear = new Player(3, "bearking", 15, 200);
		wolf.Create("WLF", "Wolves");
		bear.Create("BRS", "Bears");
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
		Clans clans = CreateOwn(Host(15, 2000, 2000));
		Server.ClanOf(Server.Find("tanker")).gold = 1500;
		Server.ClanOf(Server.Find("tanker")).silver = 2000;
		List<WorldManager.Region> loaded = null;
		List<WorldManager.Operation.Result> results = new List<WorldManager.Operation.Result>();
		Action<WorldManager.Operation.Result> done = results.Add;
		WorldManager.OnRegionsLoaded += list => loaded = list;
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
		Assert.All(results, r => Assert.Equal(WorldManager.Operation.Result.Success, r));
		Assert.Equal(6, results.Count);
		Assert.Equal(ClanManager.clan.Id, loaded[1].owner);
		Assert.True(loaded[1].capital);
		Assert.Equal(1, loaded[1].fortification);
		Assert.Equal(1u, loaded[1].forces);
		Assert.Equal(4u, loaded[2].forces);
		Assert.Equal("190", clans.lblControlClanGold.text);
		Assert.Equal("750", clans.lblControlClanSilver.text);

		WorldMap.SelectRegion(5);
		MeshRenderer region = clans.WorldMap.transform.Find("Region5").GetComponent<MeshRenderer>();
		Assert.Equal(Color.red, region.material.color);
		WorldMap.SetRegionColor(5, Color.green);
		Assert.Equal(Color.green, region.material.color);
	}
}
