using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using uLink;
using MongoDB.Bson;
using uLobby;

/**
 * Class with a lot of interactions with our backend and and main game logic behind login and registration process.
 */ 
public class Login : uLink.MonoBehaviour
{
	//Login window input.
	public UIInput LoginEmailInput;
	public UIInput LoginPasswordInput;
	//Registration window input.
	public UIInput RegistrationEmailInput;
	public UIInput RegistrationPasswordInput;
	public UIInput RegistrationPasswordConfirmationInput;
	public UIInput RegistrationUsernameInput;
	//ResetPassword window input.
	public UIInput ResetPasswordEmailInput;

	public GameObject LoginButton;
	public UILabel LabelVersion;
	//Panels's links. To manage them when some panel must appear or disappear.
	public GameObject panelExit;
	public GameObject panelLogin;
	public GameObject panelRegistration;
	public GameObject panelResetPassword;
	//News's links.
	public UISprite backgroundNews;
	public Transform panelNews;
	public LoadingPanel loadingPanel;
	//Container for news.
	public GameObject NewsParent;
	//News item object. It will be cloned to show news.
	public GameObject NewsItem;
	//Uricamera for news.
	public UICamera NGUICamera;
	//Number of news.
	int iNews;

	bool updateAvailable;

	//Dictionary to validate nickname when user makes a registration.
	static Dictionary<string, int> nicknames;

	/**
	 * Called when this scene is loaded. Initialize everything.
	 */ 
	protected void Awake()
	{
		Application.targetFrameRate = Preferences.targetFrameRate;
		//Initialize all needed things. To conventient work with TankTastic's servers.
		Tanktastic.Schemes.Initialize();
		TanktasticAssembly.DefineClient();
		//Set active scene
		OnlineClient.activeScene = OnlineClient.ActiveScene.Login;
		//Is need to keep device awake while player is in login scene.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		//Set up preferences.
		AudioListener.volume = PlayerPrefs.GetFloat("settings.sound.volume", 1f);
		// Volume defaults to 1 and the texture limit to 0, which is full-resolution textures.
		NGUITools.soundVolume = PlayerPrefs.GetFloat("settings.sound.volume", 1f);
		QualitySettings.masterTextureLimit = PlayerPrefs.GetInt("settings.graphics.textures", 0);
		GA.SettingsGA.SetCustomUserID("generic");
	}

	/**
	 * Called after Awake. Prepare some params and try to login if user did use auto login.
	 */ 
	protected IEnumerator Start()
	{
		//Add listener for Lobby to receive callbacks.
		Lobby.AddListener(this);
		// Every handler subscribed here is removed again in OnAccountLoggedIn. A handler added
		// here needs a matching removal there.
		Lobby.OnDisconnected += OnDisconnected;
		Lobby.OnConnected += OnConnected;
		Tanktastic.NotificationManager.Initialize(LobbyPeerType.OutgoingConnection);
		ChatManager.Initialize(LobbyPeerType.OutgoingConnection);
		RoomsManager.Initialize(LobbyPeerType.OutgoingConnection);
		Tanktastic.ClanManager.Initialize(LobbyPeerType.OutgoingConnection);
		Tanktastic.AccountManager.Initialize(LobbyPeerType.OutgoingConnection);
		InventoryManager.Initialize(LobbyPeerType.OutgoingConnection);
		CommerceManager.Initialize(LobbyPeerType.OutgoingConnection);		
		Tanktastic.FriendManager.Initialize(LobbyPeerType.OutgoingConnection);
		WorldManager.Initialize(LobbyPeerType.OutgoingConnection);		

		//Some callbacks from Account Manager. Login, registration.
		Tanktastic.AccountManager.OnLogInFailed += OnLoginFailed;
		Tanktastic.AccountManager.OnAccountLoggedIn += OnAccountLoggedIn;
		Tanktastic.AccountManager.OnAccountRegistered += OnAccountRegistered;
		Tanktastic.AccountManager.OnRegisterFailed += OnRegistrationFailed;

		//Determine language, based on system's setting of player.
		switch (Application.systemLanguage.ToString())
		{
			// Listed languages are passed on by their SystemLanguage name, so each needs a
			// matching Localization language. Belarusian falls back to Russian and anything else
			// to English.
			case "Russian":
			case "German":
			case "French":
			case "Korean":
			case "Spanish":
			case "Japanese":
			case "Chinese":
			case "Ukrainian":
			case "Italian":
			case "Polish":
			case "Portuguese":
			case "Turkish":
			case "Vietnamese":
				Localization.language = Application.systemLanguage.ToString();
				break;
			case "Belarusian":
				Localization.language = "Russian";
				break;
			default:
				Localization.language = "English";
				break;
		}

		LabelVersion.text = Localization.Get("game-version") + " 1.21";
		// Objects that start inactive run no Awake or Start. Activating these panels for 0.2 s
		// lets their contents initialise before they are hidden again.
		panelRegistration.SetActive(true);
		panelResetPassword.SetActive(true);

		yield return new WaitForSeconds(0.2f);

		//Set up position of news background.
		NewsParent.transform.localPosition = new Vector3(-backgroundNews.width / 2, 132, 0);
		panelRegistration.SetActive(false);
		panelResetPassword.SetActive(false);
		// OnDisconnected reopens this panel on any later connection drop.
		loadingPanel.Open(null);
		//Make UA analisys.
		Analytics.Init();
	}


	/**
	 * Watching for hardware back button hit. While something in this scene 
	 * haven't finish is not necessary back button work.
	 */ 
	protected void Update()
	{
		//Watch for escape button hit. 
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			//User may exit game.
			panelExit.SetActive(true);
		}

		//Watching for status of lobby connection. 
		UILabel label = LoginButton.transform.GetChild(0).GetComponent<UILabel>();
		// The label is the first child of LoginButton. Both lookups repeat every frame.
		UIButton button = LoginButton.transform.GetComponent<UIButton>();
		switch (Lobby.connectionStatus)
		{
			//In case of breaking up the lobby connection throws on client changes of connection state.
			//After that we do trying to connect.
			case LobbyConnectionStatus.Disconnected:
				//Disable entrance buton when no connection is persist.
				button.isEnabled = false;
				label.text = Localization.Get("connecting-to-lobby");
				label.color = Color.yellow;
				// Called every frame while the status stays Disconnected. Once the client reports
				// Connecting, the calls stop until the connection drops again.
				Lobby.ConnectAsClient("eu-lobby.gamehost.example", 43042);
				break;

			case LobbyConnectionStatus.Connecting:
				//Disable entrance buton when no connection is persist.
				button.isEnabled = false;
				label.text = Localization.Get("connecting-to-lobby");
				label.color = Color.yellow;
				break;
			//All is good, and client is online!
			case LobbyConnectionStatus.Connected:
				{
					//Check of need to make update of application.
					if (OnlineClient.Instance.lobbyVersion == 0) //Version not checked yet.
					{
						//Disable entrance buton when no connection is persist.
						button.isEnabled = false;
						label.text = Localization.Get("update-check");
						label.color = Color.yellow;
					}
					else
					{
						//Enable entrance button.
						if (button.isEnabled == false)
							button.isEnabled = true;

							// Any checked version other than 35 sets updateAvailable. That turns
							// the login button into a store link and makes the social login
							// handlers return at once.
							if (OnlineClient.Instance.lobbyVersion == 35)
							{
								updateAvailable = false;
								label.text = Localization.Get("enter");
								label.color = Color.white;
							}
							else	
							{
								//Highlight update available.
								updateAvailable = true;
								label.color = Color.yellow;
								label.text = Localization.Get("update-game");
							}
					}
				}
				break;
		}
	}
	
	/**
	 * Triggers after login button did be pressed. Check the login data and try to login.
	 */
	public void OnLoginClick()
	{
		//In case update is available hit this button will guide user to store.
		if (updateAvailable)
		{
			// While an update is flagged, the click opens the store page and skips login.
			// Otherwise a missing connection or an empty field goes to OnLoginFailed as Unknown,
			// which shows the network-error text.
			Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.game");
			return;
		}
		//Is need to hide loading panel at first.
		loadingPanel.Close(() =>
			{
				//Check if client is online and the login data is not blank.
				if (Lobby.isConnected && LoginEmailInput.value != string.Empty && LoginPasswordInput.value != string.Empty)
				{
					//Lets login. Then it will be success or fail.
					Tanktastic.AccountManager.LogIn(LoginEmailInput.value.ToLower().Trim(), LoginPasswordInput.value, Tanktastic.Profile.Authenticator.Kind.Password);
				}
				else
				{
					//Throw the error event in case login button is pressed but no connection persist.
					OnLoginFailed(LoginEmailInput.value, GALLETIX.AccountError.Unknown, DateTime.Now);
				}
			}
		);
	}

	/**
	 * If user wants to login with Twitter account.
	 */ 
	public void OnTwitterLoginClick()
	{
		//Break in case update is available.
		if (!Lobby.isConnected || updateAvailable)
			return;
	}

	/**
	 * If user wants to login with Facebook account.
	 */  
	public void OnFacebookLoginClick()
	{
		//Break in case update is available.
		if (!Lobby.isConnected || updateAvailable)
			return;
	}

	/**
	 * After hit Registration button user must provide theri account information.
	 * After user wrote all information system will check it and reply about successful registration.
	 */ 
	public void OnRegistrationClick()
	{
		//Hide loading panel at first.
		loadingPanel.Close(() =>
			{
				//Check the client is online.
				if (Lobby.isConnected)
				{
					//Check password for equality.
					if (!RegistrationPasswordInput.value.Equals(RegistrationPasswordConfirmationInput.value))
					{
						// Checks run in this order and the first failure wins. A confirmation
						// mismatch is reported as InvalidPassword, shown as reg-error-8.
						OnRegistrationFailed(RegistrationUsernameInput.value, GALLETIX.AccountError.InvalidPassword);
						return;
					}
					//Prohibit simple password.
					if (RegistrationPasswordInput.value.Equals(Localization.Get("password")))
					{
						// A password equal to the localized "password" text is rejected.
						OnRegistrationFailed(RegistrationUsernameInput.value, GALLETIX.AccountError.InvalidPassword);
						return;
					}
					//Full check of entered email. Validity.
					if (!Utils.isEmailValid(RegistrationEmailInput.value))
					{
						// An invalid email is reported as Unknown, which OnRegistrationFailed
						// shows with the network-error text.
						OnRegistrationFailed(RegistrationUsernameInput.value, GALLETIX.AccountError.Unknown);
						return;
					}
					//Full check of entered username. Validity.
					if (!Utils.isUsernameValid(RegistrationUsernameInput.value))
					{
						OnRegistrationFailed(RegistrationUsernameInput.value, GALLETIX.AccountError.InvalidAccount);
						return;
					}
					//Full check of entered password. Validity.
					if (!Utils.isPasswordValid(RegistrationPasswordInput.value))
					{
						OnRegistrationFailed(RegistrationUsernameInput.value, GALLETIX.AccountError.InvalidPassword);
						return;
					}
					//Lets register an account.
					Tanktastic.AccountManager.Register(RegistrationUsernameInput.value.ToLower().Trim(), RegistrationPasswordInput.value, RegistrationEmailInput.value.ToLower().Trim());
				}
				else
				{
					//Throw the error event in case registration button is pressed but no connection persist.
					OnRegistrationFailed(RegistrationUsernameInput.value, GALLETIX.AccountError.Unknown);
				}
			}
		);
	}

	/**
	 * Expected to be pressed by user for reset password.
	 * Check the email address.
	 */ 
	public void OnResetPasswordClick()
	{
		// The result comes back through the AM_OnRecoverPassword RPC.
		Tanktastic.AccountManager.RecoverPassword(ResetPasswordEmailInput.value);
	}

	/**
	 * Open URI to facebook.
	 */
	public void OnFacebookClick()
	{
		Application.OpenURL("https://m.facebook.com/examplegame3d");
	}

	/**
	 * Open URI to twitter.
	 */
	public void OnTwitterClick()
	{
		Application.OpenURL("https://twitter.com/examplegame3d");
	}

	/**
	 * Open URI to vkontakte.
	 */
	public void OnVkontakteClick()
	{
		Application.OpenURL("https://m.vk.com/examplegame3d");
	}

	/**
	 * Open URI to forum. Which forum need to open is decided by prefer language.
	 * Currently we have two localisations forums. EN and RU.
	 */
	public void OnForumClick()
	{
		//If prefered localization is Russian it is Russian forum.
		//Else - it is all the others. English.
		Application.OpenURL(Localization.language == "Russian"? "http://forum-ru.gamehost.example" : "http://forum.gamehost.example");
	}

	/**
	 * Delegate for exit button. Close exit panel and exit the game.
	 */ 
	public void OnExitYesClick()
	{
		// The panel is activated before Close, and Application.Quit runs as its callback once
		// closing finishes.
		loadingPanel.gameObject.SetActive(true);
		loadingPanel.Close(Application.Quit);
	}

	/**
	 * Delegate of cancel button at the exit panel. Returns to the login.
	 */ 
	public void OnExitNoClick()
	{
		panelExit.SetActive(false);
	}

	/**
	 * Open up registration panel for player can create an account for him.
	 */ 
	public void OnShowRegistrationPanelClick()
	{
		//Disable login panel and activate registration one.
		panelRegistration.SetActive(true);
		panelLogin.SetActive(false);
		//Set up empty inputs in registration panel.
		RegistrationEmailInput.value = string.Empty;
		RegistrationPasswordInput.value = string.Empty;
		RegistrationPasswordConfirmationInput.value = string.Empty;
		RegistrationUsernameInput.value = string.Empty;
	}

	/**
	 * Show up panel for user to reset his password.
	 */ 
	public void OnShowResetPasswordPanelClick()
	{
		//Disable login panel and activate ResetPassword one.
		panelResetPassword.SetActive(true);
		panelLogin.SetActive(false);
		//Set up empty input.
		ResetPasswordEmailInput.value = string.Empty;
	}

	/**
	 * Hide registration panel. Show up login panel.
	 */ 
	public void OnHideRegistrationPanelClick()
	{
		//Disable registration panel and activate login one.
		panelLogin.SetActive(true);
		panelRegistration.SetActive(false);
	}

	/**
	 * Callback from lobby client that there is succesful lobby connection now.
	 * Make news loading to show to the player and keep his interest.
	 */ 
	private void OnConnected()
	{
		//Call news loading.
		ShowNews();
	}

	/**
	 * Callback from lobby client that there is problem with connection and now client is disconnected.
	 * Show to player loading panel, so he can see that trying of reconnecting are 
	 * making but there is no sucess.
	 */ 
	private void OnDisconnected()
	{
		//ondisconnection make then loading panel.
		loadingPanel.Open(null);
	}


	/**
	 * Prepare data and then call LoadGarage to change a scene/
	 */ 
	private void OnAccountLoggedIn(Tanktastic.Profile account)
	{
		//Save data about logged in user.
		PlayerPrefs.SetString("username", LoginEmailInput.value);
		// The login field is stored as typed, not in the lowercased, trimmed form sent to LogIn.
		Preferences.SavePassword(LoginPasswordInput.value);

		//Remove all the callbacks and links before call a garage scene. Scene change will remove all the rest.
		Lobby.RemoveListener(this);
		// Lobby and AccountManager are reached through their types, so these events outlive the
		// scene. Removing the handlers keeps them from calling into this component after it is
		// destroyed.
		Lobby.OnConnected -= OnConnected;
		Lobby.OnDisconnected -= OnDisconnected;
		Tanktastic.AccountManager.OnAccountLoggedIn -= OnAccountLoggedIn;
		Tanktastic.AccountManager.OnLogInFailed -= OnLoginFailed;
		Tanktastic.AccountManager.OnAccountRegistered -= OnAccountRegistered;
		Tanktastic.AccountManager.OnRegisterFailed -= OnRegistrationFailed;

		// Pauses uLink message processing while the garage loads. Nothing here turns it back on.
		uLink.Network.isMessageQueueRunning = false;

		//Log this user loged in.
		Analytics.Login(account.username);
		// Level 1 is the garage. PlayMusic switches to the garage music when it loads.
		StartCoroutine(LoadGarage());
	}

	/**
	 * Callback about failed login. Provide player a reason of login failure.
	 */ 
	private void OnLoginFailed(string accountName, GALLETIX.AccountError error, DateTime time)
	{
		loadingPanel.Open(() =>
			{
				switch (error)
				{
					// A wrong password and an unregistered name show the same text.
					case GALLETIX.AccountError.InvalidPassword:
					case GALLETIX.AccountError.NameNotRegistered:
						ShowErrorMessage(Localization.Get("login-error-3"), 4);
						break;
					case GALLETIX.AccountError.Blocked:
						// The block end time is appended with DateTime's default formatting, not
						// through Localization.
						ShowErrorMessage("You account is blocked till \n" + time, 4);
						break;
					default:
						ShowErrorMessage(Localization.Get("network-error"), 4);
						break;
				}
			}
		);
	}

	/**
	 * Succesful registration callback. Login with data from registration data.
	 * Provide message about account, then hide registration panel and show login one instead.
	 */ 
	protected void OnAccountRegistered(Tanktastic.Profile profile)
	{
		//Save username and password to do auto login.
		LoginEmailInput.value = RegistrationUsernameInput.value;
		// The username, not the registration email, goes into the login email field. The raw
		// password is copied with it.
		LoginPasswordInput.value = RegistrationPasswordInput.value;
		//Show message that registration is success.
		loadingPanel.Open(() => StartCoroutine(WaitEndOfFrame()));
	}

	/**
	 * Fail registration callback. Provide player a reason of registration fail.
	 */ 
	protected void OnRegistrationFailed(string username, GALLETIX.AccountError error)
	{
		//Close loading panel at first.
		loadingPanel.Open(() =>
			{
				//Show specific error message for this failure.
				switch (error)
				{
					case GALLETIX.AccountError.NameAlreadyRegistered:
						ShowErrorMessage(Localization.Get("reg-error-6"), 4);
						break;
					case GALLETIX.AccountError.InvalidAccount:
						ShowErrorMessage(Localization.Get("reg-error-7"), 4);
						break;
					case GALLETIX.AccountError.InvalidPassword:
						ShowErrorMessage(Localization.Get("reg-error-8"), 4);
						break;
					default:
						ShowErrorMessage(Localization.Get("network-error"), 4);
						break;
				}
			}
		);
	}

	/**
	 * Callback on recover password result. Need to show a result to the player.
	 * Works cross network. RPC is return path for network calls.
	 */ 
	[UnityEngine.RPC]
	protected void AM_OnRecoverPassword(bool success)
	{
		if (success)
		{
			ShowErrorMessage(Localization.Get("check-email"), 5);
			// Only success shows a message; false shows nothing. The time is stored as a DateTime
			// ticks string.
			PlayerPrefs.SetString("reset-password-date", DateTime.Now.Ticks.ToString());
		}
	}

	/**
	 * News displaying.
	 */
	public void ShowNews()
	{
		//Check if OnlineClient have set up a news or not.
		//news - is list of Tnktasic.News, which have title, content and date.
		if (OnlineClient.Instance.news == null)
		{
			//Need to load news from server because news is null.
			OnlineClient.Instance.news = new List<Tanktastic.News>();
			// The list is created before the request. Later calls then take the else branch and
			// render whatever the list holds by then, instead of requesting again.
			Lobby.RPC("LM_LoadNews", Lobby.lobby, Localization.language);
		}
		else
		{
			//We have news already and need to show them to player.
			//Need to destroy shown news. Just to make new ones.
			foreach (Transform child in NewsParent.transform)
			{
				// Destroy is deferred to the end of the frame, so removing children here does not
				// disturb the loop.
				Destroy(child.gameObject);
			}

			//Reset news counter.
			iNews = 0;
			// Null entries are skipped without advancing iNews, so items stay evenly spaced: the
			// i-th shown item sits at y = -24 - 50*i, e.g. -24, -74, -124.
			foreach (Tanktastic.News news in OnlineClient.Instance.news)
			{
				//if news is null - do continue for news loop.
				if (news == null)
					continue;

				//We have to clone default news object. Tricky way.
				//NewsParent is parent of news. So we clone news object to his parent.
				GameObject newsObject = NGUITools.AddChild(NewsParent, NewsItem);
				newsObject.SetActive(true);
				//Adjust its positions coordinates.
				newsObject.transform.localPosition = new Vector3(0, -24 - 50 * iNews, 0);
			
				//Assign size.
				newsObject.transform.Find("Background").GetComponent<UISprite>().width = backgroundNews.width - 10;
				// Widths follow backgroundNews: the background is 10 px narrower and the
				// description 20 px narrower, e.g. 390 and 380 for a 400 px background.
				newsObject.transform.Find("Background").GetComponent<UISprite>().height = 30;
			
				//Put some news.
				newsObject.transform.Find("Background/Label - Title").GetComponent<UILabel>().text = news.title;
				newsObject.transform.Find("Tween/Label - Description").GetComponent<UILabel>().text = news.content;
				newsObject.transform.Find("Tween/Label - Description").GetComponent<UILabel>().width = Mathf.RoundToInt(backgroundNews.width - 20);
				//Give a name for this object.
				newsObject.name = "News" + iNews;

				iNews++;
			}
		}
	
	}

	/**
	 * Delegate for reset password panel button.
	 * For hiding the reset password panel and show up login panel.
	 */ 
	public void OnHideResetPasswordPanel()
	{
		panelLogin.SetActive(true);
		panelResetPassword.SetActive(false);
	}

	/**
	 * Just show up a message box with a text and some duration.
	 */ 	
	private void ShowErrorMessage(string text, int duration)
	{
		//Get component and show message.
		GetComponent<MessageInfo>().showMessage(text, duration);
	}

	/**
	 * Wait one frame before switching panels.
	 * Used at registration procedure.
	 */ 
	private IEnumerator WaitEndOfFrame()
	{
		//Just waiting.
		yield return null;
		//Switch panels. Hide registration one, after successful registration.
		OnHideRegistrationPanelClick();
	}

	/**
	 * Asynchronously Load Garage (User's main scene).
	 * 
	 * Yield to the result is used for nonblocking.
	 */ 
	private IEnumerator LoadGarage()
	{
		//Waiting for scene download.
		yield return Application.LoadLevelAsync(1);
	}
}
