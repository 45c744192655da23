/*
 * Runs a garage tutorial as a chain of panel and button pairs, where closing one pair shows the
 * next: random match, lobby, workshop, research, coins, friends, clans, chat. Closing chat stores
 * the PlayerPrefs key "tutorial.garage" as 1, returns Garage to the main menu, hides the tutorial
 * and calls ShowStartInformation.
 */
using UnityEngine;

public class Tutorial : MonoBehaviour
{
	public GameObject research;
	public GameObject workshop;
	public GameObject lobby;
	public GameObject randomMatch;
	public GameObject coins;
	public GameObject friends;
	public GameObject chat;
	public GameObject clans;

	public GameObject btnResearch;
	public GameObject btnWorkshop;
	public GameObject btnLobby;
	public GameObject btnRandomMatch;
	public GameObject btnCoins;
	public GameObject btnFriends;
	public GameObject btnChat;
	public GameObject btnClans;

	/// <summary>
	/// Toggles this object and every panel and button except clans and btnClans, which keep their
	/// state.
	/// </summary>
	public void InitializeSizeElements(bool active) 
	{
		gameObject.SetActive(active);

		research.SetActive(active);
		workshop.SetActive(active);
		lobby.SetActive(active);
		randomMatch.SetActive(active);
		coins.SetActive(active);
		friends.SetActive(active);
		chat.SetActive(active);

		btnResearch.SetActive(active);
		btnWorkshop.SetActive(active);
		btnLobby.SetActive(active);
		btnRandomMatch.SetActive(active);
		btnCoins.SetActive(active);
		btnFriends.SetActive(active);
		btnChat.SetActive(active);
	}

	/// <summary>
	/// Each close handler hides only its own pair and activates the next one, which
	/// InitializeSizeElements(true) may already have shown.
	/// </summary>
	public void OnResearchCloseClick() 
	{
		research.SetActive(false);
		btnResearch.SetActive(false);
		coins.SetActive(true);
		btnCoins.SetActive(true);
	}

	public void OnWorkshopCloseClick() 
	{
		workshop.SetActive(false);
		btnWorkshop.SetActive(false);
		research.SetActive(true);
		btnResearch.SetActive(true);
	}

	public void OnLobbyCloseClick() 
	{
		lobby.SetActive(false);
		btnLobby.SetActive(false);
		workshop.SetActive(true);
		btnWorkshop.SetActive(true);
	}

	public void OnRandomMatchCloseClick() 
	{
		randomMatch.SetActive(false);
		btnRandomMatch.SetActive(false);
		lobby.SetActive(true);
		btnLobby.SetActive(true);
	}

	public void OnCoinsCloseClick() 
	{
		coins.SetActive(false);
		btnCoins.SetActive(false);
		friends.SetActive(true);
		btnFriends.SetActive(true);
	}

	public void OnFriendsCloseClick() 
	{
		friends.SetActive(false);
		btnFriends.SetActive(false);
		clans.SetActive(true);
		btnClans.SetActive(true);
	}

	public void OnClansCloseClick() 
	{
		clans.SetActive(false);
		btnClans.SetActive(false);
		chat.SetActive(true);
		btnChat.SetActive(true);
	}

	public void OnChatCloseClick() 
	{
		PlayerPrefs.SetInt("tutorial.garage", 1);
		Garage.Instance.nowShowing = Garage.MenuItem.MainMenu;
		btnChat.SetActive(false);
		chat.SetActive(false);
		gameObject.SetActive(false);
		Garage.Instance.ShowStartInformation();
	}
}
