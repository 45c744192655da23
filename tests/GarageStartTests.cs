/*
 * Checks the garage's first screens against the in-process lobby: the eight-step tutorial, the
 * daily bonus and new-rank panels, lobby notifications, the exit panel and the rate prompt, plus
 * the lobby's reward and rank rules. Each test builds its scene through Start and advances
 * simulated time with Engine.Step or Engine.Run, so the lobby's replies arrive before anything is
 * asserted. The tests close the tutorial's last step before they look at later panels. Server
 * state is read from LobbyServer.Instance profiles, and client state from labels and PlayerPrefs.
 * LogIn opens a separate peer to see the raw messages the lobby sends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Servers;
using Tanktastic;
using uLobby;
using UnityEngine;
using Xunit;

// The garage's start panels with the lobby's notifications.
public class GarageStartTests
{
	// Another player logs in on a peer of its own; gives what the lobby sent it, by name.
	static List<KeyValuePair<string, uLink.BitStream>> LogIn(string name, string password) {
		// Holds every message name and payload in arrival order, so callers can pick one by name
		// and read its stream with the usual readers.
		var got = new List<KeyValuePair<string, uLink.BitStream>>();
		// Nothing is filtered: every message the lobby sends to this peer is added to the list.
		LobbyPeer peer = new LobbyPeer(2) { receive = (n, s) => got.Add(new KeyValuePair<string, uLink.BitStream>(n, s)) };
		// The list is returned without running the engine, so callers depend on the lobby's
		// answers arriving during Send itself.
		Start.Send(peer, "AM_LogIn", name, password, Profile.Authenticator.Kind.Password, "device-2");
		return got;
	}

	[Fact]
	public void TutorialStepsLeadToTheEnd() {
		Garage garage = Start.Garage();
		Tutorial t = garage.panelTutorial.GetComponent<Tutorial>();
		// The two arrays are parallel: closes[i] must be the close handler of steps[i], or the
		// loop would close a step other than the one shown.
		GameObject[] steps = { t.randomMatch, t.lobby, t.workshop, t.research, t.coins, t.friends, t.clans, t.chat };
		Action[] closes = { t.OnRandomMatchCloseClick, t.OnLobbyCloseClick, t.OnWorkshopCloseClick, t.OnResearchCloseClick,
			t.OnCoinsCloseClick, t.OnFriendsCloseClick, t.OnClansCloseClick, t.OnChatCloseClick };
		Assert.Equal(Garage.MenuItem.Tutorial, garage.nowShowing);
		for (int i = 0; i < steps.Length; i++) {
			// Comparing sequences proves that exactly one step is active, namely steps[i], and
			// that no other step shows beside it.
			Assert.Equal(new[] { steps[i] }, steps.Where(s => s.activeInHierarchy));
			// The completion key must stay unset until the final step closes, not appear part-way
			// through.
			Assert.False(PlayerPrefs.HasKey("tutorial.garage"));
			closes[i]();
		}
		Assert.False(garage.panelTutorial.activeSelf);
		Assert.Equal(1, PlayerPrefs.GetInt("tutorial.garage"));
		Assert.Equal(Garage.MenuItem.MainMenu, garage.nowShowing);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void DailyBonusIsShownAfterTheTutorialAndCredited() {
		Garage garage = Start.Garage();
		// The first day of a series pays dailyRewards[0].
		int amount = LobbyServer.Instance.dailyRewards[0];
		// The silver label already holds the credited amount while the tutorial is still open.
		Assert.Equal(amount.ToString(), garage.lblUserSilverCoins.text);
		garage.panelTutorial.GetComponent<Tutorial>().OnChatCloseClick();
		Transform day1 = garage.panelDayliBonus.transform.Find("Day 1");
		Assert.True(garage.panelDayliBonus.activeSelf);
		Assert.True(day1.Find("Image - Selected").GetComponent<UISprite>().enabled);
		Assert.Equal(amount.ToString(), day1.Find("Label - Amount").GetComponent<UILabel>().text);
		// The server profile holds exactly the reward, so this account starts without silver.
		Assert.Equal((uint)amount, LobbyServer.Instance.Find("tanker").silver);
	}

	[Fact]
	public void NewRankIsShownWithItsGoldAward() {
		Garage garage = Start.Garage();
		// Single fails unless the garage's own login is the lobby's only session.
		KeyValuePair<LobbyPeer, Profile> session = LobbyServer.Instance.sessions.Single();
		// Experience set exactly to the rank-1 threshold must be enough to reach rank 1.
		session.Value.experience = (uint)Player.ranks[1];
		LobbyServer.Instance.CheckRank(session.Key, session.Value);
		// One second lets the lobby's new-rank notice reach the garage.
		Engine.Run(1);
		garage.panelTutorial.GetComponent<Tutorial>().OnChatCloseClick();
		Assert.True(garage.panelNewRank.activeSelf);
		Assert.Equal("rank1", garage.imgNewRank.spriteName);
		Assert.Equal("+" + Player.goldAwards[1], garage.lblNewRank.text);
		// The gold label equals the award alone, so the account starts with no gold.
		Assert.Equal(Player.goldAwards[1].ToString(), garage.lblUserGoldCoins.text);
	}

	[Fact]
	public void LobbyNotificationsAreListedAndCloseByTheirButton() {
		Start.Scene0();
		// The key is set before the garage loads, so this login skips the tutorial.
		PlayerPrefs.SetInt("tutorial.garage", 1);
		Engine.Run(1);
		Login login = UnityEngine.Object.FindObjectOfType<Login>();
		login.LoginEmailInput.value = "dragon";
		login.LoginPasswordInput.value = "dragon12";
		login.OnLoginClick();
		// Three seconds cover the login round trip and the garage scene load.
		Engine.Run(3);
		// The daily bonus panel is closed first, before the notification list is read.
		Garage.Instance.OnCloseDayliBonusCick();
		Transform item = NotificationMessages.Instance.parent.transform.Find("Notification 0");
		Assert.Equal("Maintenance", item.Find("Label - Title").GetComponent<UILabel>().text);
		Assert.Equal("The lobby restarts at noon.", item.Find("Label - Content").GetComponent<UILabel>().text);
		Start.Click(item.Find("Button - Close").gameObject);
		// The closed item is only gone from the hierarchy after a frame, so the check waits one
		// Step.
		Engine.Step();
		Assert.Null(NotificationMessages.Instance.parent.transform.Find("Notification 0"));
	}

	[Fact]
	public void ExitPanelNoClosesItYesLogsOutAndQuits() {
		Garage garage = Start.Garage();
		garage.panelTutorial.GetComponent<Tutorial>().OnChatCloseClick();
		Input.Press(KeyCode.Escape);
		// Escape is read in the next frame, so a Step is needed before the panel shows.
		Engine.Step();
		Assert.True(garage.panelExit.activeSelf);
		garage.OnExitNoClick();
		Assert.False(garage.panelExit.activeSelf);
		Input.Press(KeyCode.Escape);
		Engine.Step();
		garage.OnExitYesClick();
		// The quit request comes later than the click, and the session is removed one frame after
		// that, so the two checks are split by a Step.
		Engine.Run(1);
		Assert.True(Application.quitRequested);
		Engine.Step();
		Assert.Empty(LobbyServer.Instance.sessions);
	}

	[Fact]
	public void RatePanelOnTheSixthVisitAndTheNextDaysBonusAfterIt() {
		Garage garage = Start.Garage();
		// Setting the counter to 5 makes this garage visit the sixth, which is the one that opens
		// the rate panel.
		PlayerPrefs.SetInt("googleplay.rate", 5);
		garage.panelTutorial.GetComponent<Tutorial>().OnChatCloseClick();
		// The rate panel waits for both the tutorial and the daily bonus to close.
		garage.OnCloseDayliBonusCick();
		Assert.True(garage.panelGooglePlayRate.activeSelf);
		garage.OnGoogleRateNo();
		Assert.False(garage.panelGooglePlayRate.activeSelf);
		// Declining stores -1 in place of the visit count.
		Assert.Equal(-1, PlayerPrefs.GetInt("googleplay.rate"));
		// The garage takes its handlers along when left: the next day's login shows its daily bonus.
		garage.DisconnectedFromLobby();
		Engine.Run(1);
		// One day past the real time makes the lobby treat the next login as a new day, so the
		// series moves on to day 2.
		LobbyServer.Instance.clock = DateTime.UtcNow.AddDays(1);
		Login login = UnityEngine.Object.FindObjectOfType<Login>();
		login.LoginEmailInput.value = "tanker";
		login.LoginPasswordInput.value = "secret12";
		login.OnLoginClick();
		Engine.Run(3);
		Transform day2 = Garage.Instance.panelDayliBonus.transform.Find("Day 2");
		Assert.True(day2.Find("Image - Selected").GetComponent<UISprite>().enabled);
	}

	[Fact]
	public void DailyRewardSeriesContinuesNextDayRestartsAfterAGapAndGivesNothingTheSameDay() {
		Start.Scene0();
		LobbyServer lobby = LobbyServer.Instance;
		Profile falke = lobby.Find("falke");
		DateTime start = new DateTime(2026, 3, 10, 18, 0, 0, DateTimeKind.Utc);
		// days and series are parallel: the calendar day offset of each login and the series
		// number expected on it. Logins 1 to 5 follow one another, so the series counts 1 to 5;
		// login 6 comes the next day but starts again at 1, so the series wraps after 5; login 7
		// skips a day and restarts at 1; login 8 goes on to 2.
		int[] days = { 0, 0, 1, 2, 3, 4, 5, 7, 8 };
		byte[] series = { 1, 1, 2, 3, 4, 5, 1, 1, 2 };
		uint silver = falke.silver;
		for (int i = 0; i < days.Length; i++) {
			// Even logins fall at 01:00 and odd logins at 23:00 UTC. Login 0 and login 1 are then
			// 22 hours apart on the same date, while login 2 (day 1 at 01:00) follows login 1
			// after only 2 hours on a new date, so the lobby must compare calendar dates, not
			// elapsed hours.
			lobby.clock = start.AddDays(days[i]).AddHours(i % 2 == 0 ? -17 : 5);
			List<KeyValuePair<string, uLink.BitStream>> got = LogIn("falke", "falke123");
			KeyValuePair<string, uLink.BitStream> reward = got.FirstOrDefault(m => m.Key == "NNM_NotifyDailyReward");
			// Only login 1 repeats a date. It gets no reward message, so FirstOrDefault returns
			// the default pair, whose Key is null.
			bool sameDay = i > 0 && days[i] == days[i - 1];
			Assert.Equal(sameDay, reward.Key == null);
			if (sameDay)
				continue;
			silver += (uint)lobby.dailyRewards[series[i] - 1];
			// The reward payload is read in its written order: the series byte, then the currency,
			// then the amount as a ushort.
			Assert.Equal(series[i], reward.Value.ReadByte());
			Assert.Equal(Currency.Silver, reward.Value.Read<Currency>());
			Assert.Equal(lobby.dailyRewards[series[i] - 1], reward.Value.Read<ushort>());
			Assert.Equal(silver, falke.silver);
			// The last AM_Sync carries the credited silver, so the client sees the same balance as
			// the server.
			Assert.Equal(silver, got.Last(m => m.Key == "AM_Sync").Value.Read<Profile>().silver);
		}
	}

	[Fact]
	public void RankRisesAtEachPassedThresholdWithItsGoldAward() {
		Start.Scene0();
		LobbyServer lobby = LobbyServer.Instance;
		Profile falke = lobby.Find("falke");
		LobbyPeer peer = new LobbyPeer(3);
		uint gold = falke.gold;
		// ranks[r] is the threshold for rank r, so one below ranks[rank + 1] must leave the rank
		// unchanged. The asserts show the account stays at rank 3 and gets no gold.
		falke.experience = (uint)Player.ranks[falke.rank + 1] - 1;
		lobby.CheckRank(peer, falke);
		Assert.Equal(3, falke.rank);
		Assert.Equal(gold, falke.gold);
		falke.experience = (uint)Player.ranks[6];
		// Passing three thresholds at once raises the rank to 6 and pays the awards of ranks 4, 5
		// and 6 together.
		lobby.CheckRank(peer, falke);
		Assert.Equal(6, falke.rank);
		Assert.Equal(gold + Player.goldAwards[4] + Player.goldAwards[5] + Player.goldAwards[6], falke.gold);
		falke.experience = uint.MaxValue;
		// The largest experience value stops at the last rank index instead of running past the
		// table.
		lobby.CheckRank(peer, falke);
		Assert.Equal(Player.ranks.Length - 1, falke.rank);

		// At login: an account whose experience passed its rank since is raised and told its new rank.
		Profile ranger = lobby.Find("ranger");
		uint before = ranger.gold;
		KeyValuePair<string, uLink.BitStream> rank = LogIn("ranger", "ranger12").Single(m => m.Key == "NNM_NotifyNewRank");
		Assert.Equal(2, rank.Value.ReadByte());
		// Gold rises by rank 2's award alone.
		Assert.Equal(before + Player.goldAwards[2], ranger.gold);
	}
}
