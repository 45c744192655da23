/*
 * Shows the end-of-round screen: the local player's silver award, the two teams' prize multipliers
 * and up to five top players with their prizes and rank icons. Awake caches the five winner rows
 * and picks the deathmatch or team panel. EnableRoundResults then fills the screen from data
 * passed in by the caller and activates it.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class RoundResults : MonoBehaviour {
	public static RoundResults Instance { get; private set; }

	// All items in table (top-players)
	protected struct TableItem {
		public UILabel Nickname;
		public UILabel Prize;
		public UISprite Rank;
	}

	public struct TopPlayer {
		public string username;
		public uint rank;
		public byte team;
		public int award;
	}

	private int countOfWinners = 5;
	private TableItem[] winners;
	public UILabel playerPrize;
	public UILabel FirstTeamPrize;
	public UILabel SecondTeamPrize;
	private string nickname = string.Empty;
	public GameObject panelDM;
	public GameObject panelTDM;
	public UISprite imgTeamOne;
	public UISprite imgTeamTwo;
	public UISprite backgroundTeamOne;
	public UISprite backgroundTeamTwo;
	public GameObject objBtnCloseRound;

	private void Awake() {
		Instance = this;

		winners = new TableItem[countOfWinners];
		for (int i = 0; i < countOfWinners; i++) {
			// Rows are found by the names "Winner 0" to "Winner 4".
			GameObject go = GameObject.Find("Winner " + i);
			winners[i].Nickname = go.transform.Find("Label - Nickname").GetComponent<UILabel>();
			winners[i].Prize = go.transform.Find("Label - Prize").GetComponent<UILabel>();
			winners[i].Rank = go.transform.Find("Image - Rank").GetComponent<UISprite>();
		}

		nickname = Tanktastic.AccountManager.loggedInAccount.username;
		
		if(OnlineClient.serverInstanceNotNull) {
			if(OnlineClient.serverInstance.gameModeIsDM) {
				panelDM.SetActive(true);
				panelTDM.SetActive(false);
			} else {
				panelDM.SetActive(false);
				panelTDM.SetActive(true);
			}
		}
	}

	public void OnCloseRoundResultsClick() {
		GameMenu.Instance.OnPlayersStatisticsClick();
	}

	private void AddWinnerAtTable(TopPlayer item, int i) {
		winners[i].Prize.text = item.award.ToString();
		winners[i].Rank.enabled = true;
		winners[i].Rank.spriteName = "rank" + item.rank.ToString();
		// Name colour as an NGUI colour tag: green for the local player, blue for a teammate, red
		// otherwise. Team 0 never counts as shared, so in deathmatch every other player is red.
		string strTeamColor = nickname.Equals(item.username)
					? "00ff00"
					: Player.GetLocal().online.currentTeam == item.team && item.team != 0
						? "0064ff"
						: "ff0000";

		winners[i].Nickname.text = "[" + strTeamColor + "]" + item.username + "[-]";
	}

	public void EnableRoundResults(uint awardSilverSum, float team1Mult, float team2Mult, List<TopPlayer> topList) {
		if(OnlineClient.serverInstanceNotNull) {
			if(OnlineClient.serverInstance.gameModeIsNotDM) {
				// In team modes the local player's team is drawn in the friendly colour and
				// background and the other team in the enemy ones.
				imgTeamOne.color = Player.GetLocal().online.currentTeam == 1 ? Player.Colors.FriendlyTeamColor : Player.Colors.EnemyTeamColor;
				imgTeamTwo.color = Player.GetLocal().online.currentTeam == 2 ? Player.Colors.FriendlyTeamColor : Player.Colors.EnemyTeamColor;
				backgroundTeamOne.spriteName = Player.GetLocal().online.currentTeam == 1 ? "background_TDM_your" : "background_TDM_enemy";
				backgroundTeamTwo.spriteName = Player.GetLocal().online.currentTeam == 2 ? "background_TDM_your" : "background_TDM_enemy";
			}
		}

		gameObject.SetActive(true);
		FirstTeamPrize.text = "x " + team1Mult;
		SecondTeamPrize.text = "x " + team2Mult;
		playerPrize.text = awardSilverSum.ToString();

		// At most five entries are shown, and any extra entries in topList are ignored.
		for (int i = 0; i < topList.Count && i < countOfWinners; i++) {
			AddWinnerAtTable(topList[i], i);
		}

		// Clears the unused rows when fewer than five players are listed.
		for (int i = topList.Count; i < countOfWinners; i++) {
			winners[i].Prize.text = string.Empty;
			winners[i].Nickname.text = string.Empty;
			winners[i].Rank.enabled = false;
		}

		// Hands the close button to Game._previousSelectedObject.
		Game._previousSelectedObject = objBtnCloseRound;
	}

	public void DisableRoundResults() {
		gameObject.SetActive(false);
	}
}
