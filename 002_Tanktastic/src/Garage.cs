/*
 * Runs the garage menu scene. Awake caches sibling components and briefly switches panels on so
 * they can lay themselves out. Start subscribes to lobby, account and inventory events, and 1.2 s
 * later hides those panels and then walks a chain of start dialogs. Menu buttons move between
 * sections through nowShowing, and DisablePanel closes the old section before the new one opens.
 * Room creation, random, friend and list joins all reach JoinRoom, which connects through uLink
 * with selectedServerInstance and curPassword. On success the map scene loads. On failure the
 * loading panel reopens with an error. RemoveHandlers drops every event subscription before a
 * scene load or destroy.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MongoDB.Bson;

public class Garage : MonoBehaviour
{
    /// <summary>
    /// Stored in nowShowing. Settings and Tutorial block the Escape and select shortcuts in Update.
    /// DisablePanel has no case for MainMenu or Tutorial, so leaving those closes nothing.
    /// </summary>
    public enum MenuItem : byte
    {
        MainMenu = 0,
        Workshop = 1,
        OnlineGame = 2,
        Settings = 3,
        Research = 4,
        Chat = 5,
        Friends = 6,
        Clans = 7,
        UserProfile = 8,
        Tutorial = 9
    }

    public UILabel lblUserScore, lblUserGoldCoins, lblUserSilverCoins, lblNewRank, lblNewRankName;
    public UISprite imgRank, imgNewRank, imgCoins, imgPremium;
    public UISlider slrUserScore;
    public UISprite imgSliderPremium;
    public LoadingPanel loadingPanel;
    public GameObject panelExit, panelCoins, panelTutorial, panelRanks, panelPremiumAccount, panelPremiumConfirmation, panelShop, panelProfile, panelDayliBonus;
    /// <summary>
    /// Turns the game-type list's text into the byte sent to RoomsManager.StartServer. A list value
    /// missing from this map makes the lookup in the room creation callback throw
    /// KeyNotFoundException.
    /// </summary>
    public Dictionary<string, byte> dTypeGame = new Dictionary<string, byte>
    {
        {"deathmatch", 0},
        {"team deathmatch", 1},
        {"capture the flag", 2}
    };

    /// <summary>
    /// The section now open. Every section click compares against it, so clicking the open section
    /// again does nothing. DisablePanel reads it to close that section, but never updates it, so
    /// callers assign the new value afterwards.
    /// </summary>
    public MenuItem nowShowing;
    public GameObject objCurrentUnit;
    /// <summary>
    /// Set in the room creation callback. OnServerAdded auto-joins the first server whose room name
    /// equals it. Null means there is no pending creation, or it has already been joined or timed
    /// out.
    /// </summary>
    private string expectedRoomName;
    public UISprite btnLobby, btnWorkshop, btnResearch;
    public GameObject panelPassword, panelGooglePlayRate, panelNewRank;
    public UIInput inputPassword;
    /// <summary>
    /// Price label text of the chosen premium button. PremiumAccountSendRequest maps this text to a
    /// product id.
    /// </summary>
    private string selectedPremium = string.Empty;
    public GameObject panelChat;
    /// <summary>
    /// Password handed to JoinRoom. It is set from room creation or the password dialog, and reset
    /// to empty before joins that need no password.
    /// </summary>
    private string curPassword = string.Empty;
    public GameObject panelFriends;
    /// <summary>
    /// Rounded byte from UpgradesInfo.GetCEIl for the current unit. Joins and CheckTankConformity
    /// require it to lie within a room's minlevel..maxlevel, inclusive. It is also sent with
    /// StartServer and Connect.
    /// </summary>
    public byte tankCEI;
    /// <summary>
    /// True when the current unit's camera modes include Plunging. Such a unit is kept out of rooms
    /// whose game mode is deathmatch.
    /// </summary>
    public bool tankPlunging;
    public Currency currentPurchaseCurrency;
    public int currentPurchaseValue;

    private OnlineGame _OnlineGame;
    private ListOfRooms _ListOfRooms;
    private Workshop _Workshop;
    private Research _Research;
    public System.DateTime timeRandomRoom;

    /// <summary>
    /// Instance is assigned first. The panels switched on here stay active until
    /// InitializeSizeElements turns them off 1.2 s after Start. The Tutorial size setup is called
    /// with true here and with false there. The Tapjoy user id reads loggedInAccount, so an account
    /// must already be logged in when the scene loads.
    /// </summary>
    void Awake()
    {
        Instance = this;
        OnlineClient.activeScene = OnlineClient.ActiveScene.Garage;
        _OnlineGame = GetComponent<OnlineGame>();
        _ListOfRooms = GetComponent<ListOfRooms>();
        _Workshop = GetComponent<Workshop>();
        _Research = GetComponent<Research>();
        TapjoyPlugin.SetUserID(Tanktastic.AccountManager.loggedInAccount.Id.ToString());
        panelShop.SetActive(true);
        panelExit.SetActive(true);
        panelGooglePlayRate.SetActive(true);
        panelTutorial.GetComponent<Tutorial>().InitializeSizeElements(true);
        panelNewRank.SetActive(true);
        panelChat.SetActive(true);
        panelFriends.SetActive(true);
        panelPremiumConfirmation.SetActive(true);
        panelProfile.SetActive(true);
        timeRandomRoom = System.DateTime.Now;
    }

    /// <summary>
    /// After subscribing, both update handlers are called once with the current data. Labels and
    /// the tank preview therefore show state that existed before the subscription. The delayed
    /// Invoke gives the panels switched on in Awake 1.2 s before they are hidden.
    /// </summary>
    void Start()
    {
        uLobby.Lobby.AddListener(this);
        uLobby.ServerRegistry.OnServerAdded += OnServerAdded;
        uLobby.ServerRegistry.OnServerRemoved += OnServerRemoved;
        uLobby.ServerRegistry.OnServerDataUpdated += OnServerDataUpdated;
        // Message dispatch is turned on here. It is turned off when a room connection succeeds and
        // toggled by OnApplicationPause.
        uLink.Network.isMessageQueueRunning = true;

        Tanktastic.AccountManager.OnAccountSync += UpdateAccountManager;
        InventoryManager.OnInventorySync += UpdateInventoryManager;

        UpdateAccountManager(Tanktastic.AccountManager.loggedInAccount);
        UpdateInventoryManager(InventoryManager.units, InventoryManager.currentUnit);

        if (GameObject.Find("LoginMusic") != null)
        {
            // Music and sound volumes come from player prefs, with 1 (full volume) when no setting
            // is stored.
            GameObject.Find("LoginMusic").GetComponent<AudioSource>().volume = PlayerPrefs.GetFloat("settings.music.volume", 1);
        }
        AudioListener.volume = PlayerPrefs.GetFloat("settings.sound.volume", 1);
        NGUITools.soundVolume = PlayerPrefs.GetFloat("settings.sound.volume", 1);
        Invoke("InitializeSizeElements", 1.2f);
    }

    void Update()
    {
        // Escape or the mapped menu key opens the exit confirmation, except while Settings or the
        // tutorial is shown. The Preferences value is cast to a KeyCode before InputManager checks
        // it.
        if (Input.GetKeyDown(KeyCode.Escape) || InputManager.GetKeyDown((KeyCode)Preferences.menu))
        {
            if (nowShowing != Garage.MenuItem.Settings && nowShowing != Garage.MenuItem.Tutorial)
            {
                panelExit.SetActive(true);
            }
        }

        // The mapped select key starts a random join. OnJoinRandomClick itself refuses when no
        // tank is owned.
        if (InputManager.GetKeyDown((KeyCode)Preferences.select))
        {
            if (nowShowing != Garage.MenuItem.Settings && nowShowing != Garage.MenuItem.Tutorial)
            {
                OnJoinRandomClick();
            }
        }
    }

    /// <summary>
    /// Holds uLink message dispatch while the app is paused and restarts it on resume.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        uLink.Network.isMessageQueueRunning = !pause;
    }

    void OnDestroy()
    {
        RemoveHandlers();
    }

    // Takes off the handlers that the garage added to the lobby's and the managers' static events.
    void RemoveHandlers()
    {
        // Called from OnDestroy and from LoadScene. Removing a C# event handler that was never
        // added is a no-op, so the notification handlers may be removed even if
        // ShowStartInformation never subscribed them.
        uLobby.Lobby.RemoveListener(this);
        uLobby.ServerRegistry.OnServerAdded -= OnServerAdded;
        uLobby.ServerRegistry.OnServerRemoved -= OnServerRemoved;
        uLobby.ServerRegistry.OnServerDataUpdated -= OnServerDataUpdated;
        Tanktastic.AccountManager.OnAccountSync -= UpdateAccountManager;
        InventoryManager.OnInventorySync -= UpdateInventoryManager;
        Tanktastic.NotificationManager.OnDailyRewardNotification -= ShowDayliBonus;
        Tanktastic.NotificationManager.OnNotification -= OnNotification;
        Tanktastic.NotificationManager.OnNewRankNotification -= OnNewRankNotification;
    }

    /// <summary>
    /// Runs once, through the Invoke in Start. It hides what Awake opened, then opens the loading
    /// panel. That panel's completion callback starts LoadingPanelDisable by name.
    /// </summary>
    void InitializeSizeElements()
    {
        panelGooglePlayRate.SetActive(false);
        panelShop.SetActive(false);
        panelExit.SetActive(false);
        panelTutorial.GetComponent<Tutorial>().InitializeSizeElements(false);
        panelNewRank.SetActive(false);
        panelPremiumConfirmation.SetActive(false);
        panelProfile.SetActive(false);
        loadingPanel.Open(delegate
        {
            StartCoroutine("LoadingPanelDisable");
        });
    }

    IEnumerator LoadingPanelDisable()
    {
        // Waits one frame before the loading panel object is deactivated and the start dialog
        // chain begins.
        yield return null;
        loadingPanel.gameObject.SetActive(false);
        ShowStartInformation();
    }

    /// <summary>
    /// Shows at most one dialog per call. The new-rank OK, daily bonus close and rating buttons
    /// each call it again, so the chain moves to the next step. Only the newest rank or daily
    /// notification is shown, and each list is cleared afterwards. Example, with the tutorial done,
    /// one rank and two daily notifications: the first call shows the rank. OK then shows the
    /// second daily entry. Closing that falls through to the rating counter branch.
    /// </summary>
    public void ShowStartInformation()
    {
        // Until "tutorial.garage" is stored as 1 or more, only the tutorial opens. nowShowing
        // becomes Tutorial, which also blocks the keyboard shortcuts.
        if (!PlayerPrefs.HasKey("tutorial.garage") || PlayerPrefs.GetInt("tutorial.garage") < 1)
        {
            panelTutorial.SetActive(true);
            panelTutorial.GetComponent<Tutorial>().randomMatch.SetActive(true);
            panelTutorial.GetComponent<Tutorial>().btnRandomMatch.SetActive(true);
            nowShowing = Garage.MenuItem.Tutorial;
        }
        else if (Tanktastic.NotificationManager.ranknotifications.Count > 0)
        {
            OnNewRankNotification(Tanktastic.NotificationManager.ranknotifications[Tanktastic.NotificationManager.ranknotifications.Count - 1]);
            Tanktastic.NotificationManager.ranknotifications.Clear();
        }
        else if (Tanktastic.NotificationManager.dailynotifications.Count > 0)
        {
            ShowDayliBonus(Tanktastic.NotificationManager.dailynotifications[Tanktastic.NotificationManager.dailynotifications.Count - 1]);
            Tanktastic.NotificationManager.dailynotifications.Clear();
        }
        else
        {
            // The rating counter starts at 0 and rises once per pass through this branch. At 5 the
            // prompt shows instead. Passes with values 0 to 4 raise it to 5, so the sixth pass
            // shows the prompt. "Later" stores 1, so the prompt returns on the fifth following
            // pass. Yes or No store -1, which is never incremented and never reaches 5.
            int googleRate = PlayerPrefs.GetInt("googleplay.rate", 0);
            if (googleRate >= 5)
            {
                panelGooglePlayRate.SetActive(true);
            }
            else
            {
                if (googleRate >= 0)
                {
                    PlayerPrefs.SetInt("googleplay.rate", googleRate + 1);
                }

                // Replays notifications that were queued before the garage was listening.
                foreach (Tanktastic.Notification notification in Tanktastic.NotificationManager.notifications)
                {
                    OnNotification(notification);
                }
                // Removing each handler before adding it keeps repeated calls from subscribing the
                // same handler twice.
                Tanktastic.NotificationManager.OnDailyRewardNotification -= ShowDayliBonus;
                Tanktastic.NotificationManager.OnNotification -= OnNotification;
                Tanktastic.NotificationManager.OnNewRankNotification -= OnNewRankNotification;
                Tanktastic.NotificationManager.OnDailyRewardNotification += ShowDayliBonus;
                Tanktastic.NotificationManager.OnNotification += OnNotification;
                Tanktastic.NotificationManager.OnNewRankNotification += OnNewRankNotification;
            }
        }
    }

    /// <summary>
    /// Returns quietly when the panel, image or amount label reference is missing.
    /// notification.index picks the rank sprite, the localized rank name and the gold award entry.
    /// An index beyond Player.goldAwards throws.
    /// </summary>
    void OnNewRankNotification(Tanktastic.NewRankNotification notification)
    {
        if (panelNewRank == null || imgNewRank == null || lblNewRank == null)
            return;
        panelNewRank.SetActive(true);
        imgNewRank.spriteName = "rank" + notification.index;
        lblNewRankName.text = Localization.Get("rank" + notification.index);
        lblNewRank.text = "+" + Player.goldAwards[notification.index];
    }

    /// <summary>
    /// Closing the rank dialog resumes the start dialog chain.
    /// </summary>
    public void OnNewRankOkClick()
    {
        panelNewRank.SetActive(false);
        ShowStartInformation();
    }

    public void OnExitYesClick()
    {
        loadingPanel.gameObject.SetActive(true);
        // Logout and quit run only after the loading panel has finished closing.
        loadingPanel.Close(delegate
                {
                    Tanktastic.AccountManager.LogOut();
    				Application.Quit();
                });
    }

    /// <summary>
    /// Stores -1 so the rating prompt never returns, records the answer, opens the app's store page
    /// and resumes the chain.
    /// </summary>
    public void OnGoogleRateYes()
    {
        PlayerPrefs.SetInt("googleplay.rate", -1);
        panelGooglePlayRate.SetActive(false);
        Tanktastic.NotificationManager.OnDailyRewardNotification += ShowDayliBonus;
        Analytics.RateUs("yes");
        Application.OpenURL("market://details?id=galletix.games.tanktastic");
        ShowStartInformation();
    }

    public void OnGoogleRateNo()
    {
        // Stores -1 like the Yes answer, but opens no store page.
        PlayerPrefs.SetInt("googleplay.rate", -1);
        panelGooglePlayRate.SetActive(false);
        Tanktastic.NotificationManager.OnDailyRewardNotification += ShowDayliBonus;
        Analytics.RateUs("no");
        ShowStartInformation();
    }

    public void OnGoogleRateLater()
    {
        // Stores 1 rather than 0, so the rating counter restarts a step ahead.
        PlayerPrefs.SetInt("googleplay.rate", 1);
        panelGooglePlayRate.SetActive(false);
        Tanktastic.NotificationManager.OnDailyRewardNotification += ShowDayliBonus;
        Analytics.RateUs("later");
        ShowStartInformation();
    }

    public void OnExitNoClick()
    {
        panelExit.SetActive(false);
    }

    /// <summary>
    /// Coroutine that swaps the preview model. A null unit or the Default species leaves the
    /// current preview untouched. Both asset loads start before either is awaited, so they run side
    /// by side.
    /// </summary>
    public IEnumerator AddTankToPreview(Tanktastic.Unit unit)
    {
        if (unit == null || unit.species == GameData.Vehicles.Species.Default)
        {
            yield break;
        }

        ResourceRequest load = Resources.LoadAsync<GameObject>("Units/Proxy/" + unit.species.ToString() + "@Proxy");
        ResourceRequest loadCamo = Resources.LoadAsync<Texture>("Camouflages/camouflage_" + unit.camouflage.ToString());
        yield return load;
        yield return loadCamo;
        GameObject objUnit = load.asset as GameObject;
        // If the proxy prefab is missing, a warning shows and the previous preview is kept.
        if (objUnit == null)
        {
            showWarningMessage("Tanki, blayt, zabil sobrat!", 10);
            yield break;
        }
        Destroy(objCurrentUnit);
        // The LOD group is enabled and forced to level 0, the most detailed level, on the loaded
        // asset before Instantiate.
        objUnit.GetComponent<LODGroup>().enabled = true;
        objUnit.GetComponent<LODGroup>().ForceLOD(0);
        objCurrentUnit = Instantiate(objUnit) as GameObject;
        objCurrentUnit.name = "Unit " + unit.species;
        Bounds bounds = objCurrentUnit.GetComponent<SkinnedMeshRenderer>().bounds;
        // The renderer bounds give the placement: y is the negated lowest point plus 0.05, and z
        // is the negated centre of the z range. Example: bounds with z from -2 to 3 give z = -(3 +
        // -2) / 2 = -0.5. The x position is fixed at 4.98.
        objCurrentUnit.transform.position = new Vector3(4.98f, -bounds.min.y + 0.05f, -(bounds.max.z + bounds.min.z) / 2);
        // The camouflage goes into the material's _CamoTex slot. A failed camouflage load passes
        // null.
        objCurrentUnit.renderer.material.SetTexture("_CamoTex", loadCamo.asset as Texture);
    }

    /// <summary>
    /// Opens the room list only when a tank is owned. The list is built from a snapshot of every
    /// registered server, turned into ServerInstance objects and passed through the OnlineGame
    /// filter.
    /// </summary>
    public void OnLobbyClick()
    {
        if (nowShowing != MenuItem.OnlineGame)
        {
            if (InventoryManager.currentUnit != null)
            {
                DisablePanel();
                btnLobby.spriteName = "button_menu_pressed";
                nowShowing = MenuItem.OnlineGame;
                _OnlineGame.EnableOnlineGame();
                List<ServerInstance> sis = new List<ServerInstance>();
                foreach (var server in uLobby.ServerRegistry.GetServers())
                {
                    sis.Add(new ServerInstance(server.data, server.host, server.port));
                }
                _ListOfRooms.CreateListOfRooms(_OnlineGame.FilterListOfRooms(sis));
            }
            else
            {
                showWarningMessage(Localization.Get("please-buy-tank"), 3);
            }
        }
    }

    /// <summary>
    /// Rebuilds the list the same way as opening the lobby, but without switching sections.
    /// </summary>
    public void OnFilterOkClick()
    {
        List<ServerInstance> sis = new List<ServerInstance>();
        foreach (var server in uLobby.ServerRegistry.GetServers())
        {
            sis.Add(new ServerInstance(server.data, server.host, server.port));
        }
        _ListOfRooms.CreateListOfRooms(_OnlineGame.FilterListOfRooms(sis));
    }

    /// <summary>
    /// Holds the requested password between ChangePassword and its reply. The stored password
    /// changes only when the reply reports success.
    /// </summary>
    private string _newpass = string.Empty;
    [RPC]
    public void AM_OnChangePassword(bool result, uLobby.LobbyMessageInfo info)
    {
        if (result == true)
        {

            Preferences.SavePassword(_newpass);
            showWarningMessage(Localization.Get("password-changed-success"), 5);
            Debug.Log("Password Successfully Changed");
        }
        else
        {
            showWarningMessage(Localization.Get("password-changed-error"), 5);
            Debug.Log("Error on changed password");
        }
    }

    public void changeUserPassword(string password)
    {
        // Stored before the request is sent, so the reply handler has the value to save.
        _newpass = password;
        Tanktastic.AccountManager.ChangePassword(password);
    }


    /// <summary>
    /// Same pattern as the other section clicks: close the current section, mark the menu button
    /// pressed, record the new section and enable it.
    /// </summary>
    public void OnWorkshopClick()
    {
        if (nowShowing != MenuItem.Workshop)
        {
            DisablePanel();
            btnWorkshop.spriteName = "button_menu_pressed";
            nowShowing = MenuItem.Workshop;
            GetComponent<Workshop>().EnableWorkshop();
        }
    }

    public void OnResearchClick()
    {
        if (nowShowing != MenuItem.Research)
        {
            DisablePanel();
            btnResearch.spriteName = "button_menu_pressed";
            nowShowing = MenuItem.Research;
            GetComponent<Research>().EnableResearch();
        }
    }

    /// <summary>
    /// Fills five slots named "Day 1" to "Day 5". Slots before the notification's index get the
    /// done mark. The slot equal to the index gets the selected mark and the amount. Every slot
    /// gets a localized title. Example, index 3: days 1 and 2 are done, day 3 is selected with the
    /// amount, and days 4 and 5 only get titles.
    /// </summary>
    public void ShowDayliBonus(Tanktastic.DailyRewardNotification notification)
    {
        panelDayliBonus.SetActive(true);
        for (byte i = 1; i <= 5; i++)
        {
            Transform transDay = panelDayliBonus.transform.Find("Day " + i);
            if (i < notification.index)
            {
                transDay.Find("Image - Done").GetComponent<UISprite>().enabled = true;
            }
            else if (i == notification.index)
            {
                transDay.Find("Image - Selected").GetComponent<UISprite>().enabled = true;
                transDay.Find("Label - Amount").GetComponent<UILabel>().text = notification.amount.ToString();
            }
            transDay.Find("Label - Title").GetComponent<UILabel>().text = i + " " + Localization.Get("day");
        }
    }

    public void OnCloseDayliBonusCick()
    {
        // Closing the bonus dialog resumes the start dialog chain.
        panelDayliBonus.SetActive(false);
        ShowStartInformation();
    }

    void OnNotification(Tanktastic.Notification notification)
    {
        // Passes each notification to NotificationMessages.Instance.
        NotificationMessages.Instance.Add(notification);
    }

    /// <summary>
    /// Switches the shop to the premium tab. imgCoins and imgPremium mark which tab is active.
    /// </summary>
    public void OnPremiumAccountClick()
    {
        panelPremiumAccount.SetActive(true);
        panelCoins.SetActive(false);
        imgCoins.enabled = false;
        imgPremium.enabled = true;
    }

    public void OnBuyPremiumAccountClick()
    {
        // Reads the price label under the button UICamera last selected, so the button needs a
        // child named "Label - Price".
        selectedPremium = UICamera.selectedObject.transform.Find("Label - Price").GetComponent<UILabel>().text;
        Debug.Log("Premium :" + selectedPremium);
        PremiumAccountSendRequest();
    }

    void PremiumAccountSendRequest()
    {
        // Only the three exact price strings start a purchase. Any other text, including empty,
        // does nothing.
        switch (selectedPremium)
        {
            case "2.99$":
                CommerceManager.Purchase("premium.one");
                break;
            case "8.99$":
                CommerceManager.Purchase("premium.two");
                break;
            case "17.99$":
                CommerceManager.Purchase("premium.three");
                break;
        }
    }

    /// <summary>
    /// Resends the request for the stored price, then hides the confirmation.
    /// </summary>
    public void OnAcceptPremiumConfirmationClick()
    {
        Debug.Log("Accept iOS");
        PremiumAccountSendRequest();
        panelPremiumConfirmation.SetActive(false);
    }

    public void OnDeclinePremiumConfirmationClick()
    {
        Debug.Log("Decline iOS");
        // Clearing the price means a later accept starts no purchase.
        selectedPremium = string.Empty;
        panelPremiumConfirmation.SetActive(false);
    }

    /// <summary>
    /// Opens the shop on the coins tab.
    /// </summary>
    public void OnShopClick()
    {
        panelShop.SetActive(true);
        OnCoinsClick();
    }

    public void OnCoinsClick()
    {
        panelShop.SetActive(true);
        imgPremium.enabled = false;
        imgCoins.enabled = true;
        panelPremiumAccount.SetActive(false);
        panelCoins.SetActive(true);
    }

    public void OnBackShopClick()
    {
        panelShop.SetActive(false);
    }

    public void OnBuyCoinsClick()
    {
        // The exact label text picks the action: "Free" opens the Tapjoy offers, the two share
        // labels open social sharing, and each price buys one coin pack. Labels not listed here do
        // nothing.
        switch (UICamera.selectedObject.transform.Find("Label - Price").GetComponent<UILabel>().text)
        {
            case "Free":
                Debug.Log("Free");
                TapjoyPlugin.ShowOffers();
                break;
            case "Share on twitter":
                Debug.Log("Share on twitter");
                OnShareTwitter();
                break;
            case "Share on facebook":
                Debug.Log("Share on facebook");
                OnShareFacebook();
                break;
            case "0.99$":
                Debug.Log("coinpack.one");
                CommerceManager.Purchase("coinpack.one");
                break;
            case "2.99$":
                Debug.Log("coinpack.two");
                CommerceManager.Purchase("coinpack.two");
                break;
            case "6.99$":
                Debug.Log("coinpack.three");
                CommerceManager.Purchase("coinpack.three");
                break;
            case "11.99$":
                Debug.Log("coinpack.four");
                CommerceManager.Purchase("coinpack.four");
                break;
            case "19.99$":
                Debug.Log("coinpack.five");
                CommerceManager.Purchase("coinpack.five");
                break;
            case "34.99$":
                Debug.Log("coinpack.six");
                CommerceManager.Purchase("coinpack.six");
                break;
            case "59.99$":
                Debug.Log("coinpack.seven");
                CommerceManager.Purchase("coinpack.seven");
                break;
            case "99.99$":
                Debug.Log("coinpack.eight");
                CommerceManager.Purchase("coinpack.eight");
                break;
            default:
                break;
        }
    }

    public void OnShareTwitter()
    {
        // The free-coin request and the analytics event are sent before the tweet page opens. Each
        // query value is URL-escaped.
        CommerceManager.FreeCoins(CommerceManager.SocialNetwork.Twitter);
        Analytics.FreeCoins("twitter");
        Application.OpenURL("http://twitter.com/intent/tweet?text=" + WWW.EscapeURL("Tanktastic - 3D Tanks Online on your mobile") + "&url=" + WWW.EscapeURL("https://play.google.com/store/apps/details?id=galletix.games.tanktastic") + "&related=" + WWW.EscapeURL("tanktastic3d") + "&lang=" + WWW.EscapeURL("en"));
    }

    public void OnShareFacebook()
    {
        // Same order as the Twitter share: reward request, analytics event, then the feed dialog
        // opens with escaped parameters.
        CommerceManager.FreeCoins(CommerceManager.SocialNetwork.Facebook);
        Analytics.FreeCoins("facebook");

        Application.OpenURL("http://www.facebook.com/dialog/feed?app_id=YOUR_FACEBOOK_APP_ID&link=" + WWW.EscapeURL("https://play.google.com/store/apps/details?id=galletix.games.tanktastic") + "&picture=" + WWW.EscapeURL("http://s9.postimg.org/7fhjkcda3/150.png") + "&name=" + WWW.EscapeURL("Tanktastic") + "&caption=" + WWW.EscapeURL("3D Tanks Online on your mobile") + "&redirect_uri=" + WWW.EscapeURL("http://m.facebook.com"));
    }

    public void OnPlayerProfileClick()
    {
        if (nowShowing != Garage.MenuItem.UserProfile)
        {
            DisablePanel();
            nowShowing = Garage.MenuItem.UserProfile;
            panelProfile.GetComponent<PlayerProfile>().EnableProfile();
        }
    }

    public void OnShowLeaderboardsClick()
    {
    }

    public void OnShowAchievementsClick()
    {
    }

    public void OnSettingsClick()
    {
        if (nowShowing != Garage.MenuItem.Settings)
        {
            DisablePanel();
            nowShowing = Garage.MenuItem.Settings;
            GetComponent<Settings>().EnableSettings();
        }
    }

    public void OnChatClick()
    {
        if (nowShowing != Garage.MenuItem.Chat)
        {
            DisablePanel();
            nowShowing = Garage.MenuItem.Chat;
            // Garage camera rotation stays off while chat is open. DisablePanel turns it back on.
            GameObject.Find("Main Camera").GetComponent<GarageRotateCamera>().enabled = false;
            panelChat.GetComponent<Chat>().EnableChat();
        }
    }

    public void OnFriendsClick()
    {
        if (nowShowing != Garage.MenuItem.Friends)
        {
            DisablePanel();
            nowShowing = Garage.MenuItem.Friends;
            panelFriends.GetComponent<FriendsPanel>().EnableFriends();
        }
    }

    public void OnClansClick()
    {
        if (nowShowing != Garage.MenuItem.Clans)
        {
            DisablePanel();
            nowShowing = Garage.MenuItem.Clans;
            GetComponent<Clans>().EnableClans();
        }
    }

    /// <summary>
    /// Closes whichever section nowShowing names and restores its button sprite. The lobby and
    /// Friends cases also hide the password dialog, since joins from either can open it.
    /// </summary>
    void DisablePanel()
    {
        switch (nowShowing)
        {
            case MenuItem.Workshop:
                GetComponent<Workshop>().DisableWorkshop();
                btnWorkshop.spriteName = "button_menu";
                break;
            case MenuItem.OnlineGame:
                _OnlineGame.DisableOnlineGame();
                panelPassword.SetActive(false);
                btnLobby.spriteName = "button_menu";
                break;
            case MenuItem.Settings:
                GetComponent<Settings>().DisableSettings();
                break;
            case MenuItem.Research:
                GetComponent<Research>().DisableResearch();
                btnResearch.spriteName = "button_menu";
                break;
            case MenuItem.Chat:
                panelChat.GetComponent<Chat>().DisableChat();
                GameObject.Find("Main Camera").GetComponent<GarageRotateCamera>().enabled = true;
                break;
            case MenuItem.Friends:
                panelFriends.GetComponent<FriendsPanel>().DisableFriends();
                panelPassword.SetActive(false);
                break;
            case MenuItem.Clans:
                GetComponent<Clans>().DisableClans();
                break;
            case MenuItem.UserProfile:
                panelProfile.GetComponent<PlayerProfile>().DisableProfile();
                break;
        }
    }

    /// <summary>
    /// Room names must pass the username check. A name that matches any registered room without
    /// regard to case is rejected before anything is sent.
    /// </summary>
    public void OnCreateRoomClick()
    {
        if (!Utils.isUsernameValid(_OnlineGame.lblRoomName.text))
        {
            showWarningMessage(Localization.Get("invalid-room-name"), 4);
            return;
        }
        string roomName = _OnlineGame.lblRoomName.text;
        foreach (uLobby.ServerInfo server in uLobby.ServerRegistry.GetServers())
        {
            ServerInstance si = new ServerInstance(server.data, server.host, server.port);
            if (si.roomName.ToLower().Equals(roomName.ToLower()))
            {
                showWarningMessage(Localization.Get("room-already-exists"), 4);
                return;
            }
        }

        loadingPanel.gameObject.SetActive(true);
        // The form is read only after the loading panel has closed.
        loadingPanel.Close(delegate
        {
            // Lets OnServerAdded recognise the new server and join it. The 20 s Invoke below
            // reopens the menu if the server never appears.
            expectedRoomName = roomName;
            byte MaxPlayersInRoom = System.Convert.ToByte(_OnlineGame.lblCountPlayers.text);
            byte gameMapValue = GameData.ConformityMaps[_OnlineGame.lstMaps.value];
            byte timeMode = _OnlineGame.dTimeOfDay[_OnlineGame.lstTimeOfDay.value];
            // Deathmatch always sends team balance and aviation as false, whatever the checkboxes
            // say.
            bool gameBalance = _OnlineGame.lstTypes.value == "deathmatch" ? false : _OnlineGame.chkAutoTeamBalance.value;
            bool gameAviation = _OnlineGame.lstTypes.value == "deathmatch" ? false : _OnlineGame.chkAviation.value;
            // Round time is entered in minutes and sent in seconds. Example: "10" becomes 600.
            ushort TimeLimit = (ushort)(System.Convert.ToInt16(_OnlineGame.lblRoundTime.text) * 60);
            curPassword = _OnlineGame.chkPassword.value ? _OnlineGame.inputPassword.value : string.Empty;
            ushort TargetScore = (ushort)System.Convert.ToInt16(_OnlineGame.lblRoundGoal.text);
            RoomsManager.StartServer(roomName, dTypeGame[_OnlineGame.lstTypes.value], MaxPlayersInRoom, gameMapValue, gameBalance, curPassword, TimeLimit, TargetScore, tankCEI, timeMode, gameAviation, Tanktastic.AccountManager.loggedInAccount.Id.ToString(), delegate(RoomsManager.Operation.Result result) { Debug.Log("Server Start Result: " + result); });
            Invoke("OnRoomCreationTimeout", 20);
        });
    }

    /// <summary>
    /// A null expectedRoomName means the room was already joined, so the timeout does nothing.
    /// Otherwise clearing it stops a late server from triggering an automatic join.
    /// </summary>
    void OnRoomCreationTimeout()
    {
        if (expectedRoomName == null) return;
        expectedRoomName = null;
        loadingPanel.Open(delegate
        {
            StartCoroutine("LoadingPanelDisable");
            showErrorMessage(Localization.Get("failed-to-connect"), 5);
        });
    }

    /// <summary>
    /// A random join first needs an owned tank. Servers are then kept only if they are not full,
    /// have no password and accept the tank's level.
    /// </summary>
    public void OnJoinRandomClick()
    {
        if (InventoryManager.currentUnit == null)
        {
            showWarningMessage(Localization.Get("please-buy-tank"), 3);
            return;
        }
        timeRandomRoom = System.DateTime.Now;
        curPassword = string.Empty;
        loadingPanel.gameObject.SetActive(true);
        loadingPanel.Close(delegate
        {
            _ListOfRooms.selectedServerInstance = null;
            List<ServerInstance> lstServersForJoining = new List<ServerInstance>();
            foreach (uLobby.ServerInfo server in uLobby.ServerRegistry.GetServers())
            {
                ServerInstance si = new ServerInstance(server.data, server.host, server.port);
                if (si.maxPlayers != si.numPlayers && !si.password && tankCEI >= si.minlevel && tankCEI <= si.maxlevel)
                {
                    // Equivalent to !tankPlunging || si.gameModeIsNotDM: plunging tanks only go to
                    // modes that are not deathmatch.
                    if (!tankPlunging || tankPlunging && si.gameModeIsNotDM)
                        lstServersForJoining.Add(si);
                }
            }
            // Random.Range with ints excludes the upper bound. With 4 candidates it yields 0 to 3,
            // and the loop selects that position. With no candidates it yields 0, nothing is
            // selected and the join fails.
            int randomValue = UnityEngine.Random.Range(0, lstServersForJoining.Count);
            int counter = 0;
            foreach (ServerInstance si in lstServersForJoining)
            {
                if (counter++ == randomValue)
                {
                    _ListOfRooms.SelectRandomRoom(si);
                    break;
                }
            }

            if (_ListOfRooms.selectedServerInstance != null)
            {
                Debug.Log(_ListOfRooms.selectedServerInstance.instanceId);
                JoinRoom();
            }
            else
            {
                OnRandomJoinFailed();
            }
        });
    }

    /// <summary>
    /// Looks up the friend's room by roomId in the registry. It then checks the level range, then
    /// plunging versus deathmatch. A room without a password is joined at once; otherwise the
    /// password dialog opens. An unknown room id only shows a warning.
    /// </summary>
    public void JoinFriendRoom(ObjectId roomId)
    {
        curPassword = string.Empty;
        if (InventoryManager.currentUnit == null)
        {
            showWarningMessage(Localization.Get("please-buy-tank"), 3);
            return;
        }
        _ListOfRooms.selectedServerInstance = null;
        foreach (uLobby.ServerInfo server in uLobby.ServerRegistry.GetServers())
        {
            ServerInstance si = new ServerInstance(server.data, server.host, server.port);
            if (si.roomId == roomId)
            {
                _ListOfRooms.SelectRandomRoom(si);
                break;
            }
        }

        if (_ListOfRooms.selectedServerInstance != null)
        {
            if (tankCEI < _ListOfRooms.selectedServerInstance.minlevel || tankCEI > _ListOfRooms.selectedServerInstance.maxlevel)
            {
                showWarningMessage(Localization.Get("tank-level-dont-match"), 3);
            }
            else if (_ListOfRooms.selectedServerInstance.gameModeIsDM && tankPlunging)
            {
                showWarningMessage(Localization.Get("tank-type-dont-match"), 3);
            }
            else
            {
                if (!_ListOfRooms.selectedServerInstance.password)
                {
                    loadingPanel.gameObject.SetActive(true);
                    loadingPanel.Close(JoinRoom);
                }
                else
                {
                    panelPassword.SetActive(true);
                    inputPassword.value = string.Empty;
                }
            }
        }
        else
        {
            showWarningMessage(Localization.Get("room-join-failed"), 3);
        }
    }

    /// <summary>
    /// Joins the room selected in the list. A password room opens the dialog, and OnOkPasswordClick
    /// finishes the join.
    /// </summary>
    public void OnJoinRoomClick()
    {
        if (_ListOfRooms.selectedServerInstance == null)
        {
            showWarningMessage("Please select the game room", 3);
            return;
        }
        curPassword = string.Empty;
        if (!_ListOfRooms.selectedServerInstance.password)
        {
            loadingPanel.gameObject.SetActive(true);
            loadingPanel.Close(JoinRoom);
        }
        else
        {
            panelPassword.SetActive(true);
            inputPassword.value = string.Empty;
        }
    }

    public void OnOkPasswordClick()
    {
        if (_ListOfRooms.selectedServerInstance == null)
        {          
            return;
        }
        // The typed password is kept in curPassword, which JoinRoom then sends.
        curPassword = inputPassword.value;
        loadingPanel.gameObject.SetActive(true);
        loadingPanel.Close(JoinRoom);
    }

    public void OnCancelPasswordClick()
    {
        curPassword = string.Empty;
        inputPassword.value = string.Empty;
        panelPassword.SetActive(false);
    }

    public void JoinRoom()
    {
        // Resets the local player's network identity before connecting. The connect call carries
        // tankCEI, the account id, the username and the device as extra values.
        Player.GetLocal().online.networkPlayer = new uLink.NetworkPlayer(0);
        try
        {
            uLink.Network.Connect(_ListOfRooms.selectedServerInstance.host, _ListOfRooms.selectedServerInstance.port, string.Empty, curPassword + "q", tankCEI, Tanktastic.AccountManager.loggedInAccount.Id.ToString(), Tanktastic.AccountManager.loggedInAccount.username, Player.GetLocal().online.device);
        }
        catch (System.Exception)
        {
            // An exception thrown by Connect itself is routed to the failure handler, so the
            // loading panel reopens with an error.
            uLink_OnFailedToConnect(uLink.NetworkConnectionError.EmptyConnectTarget);
        }
    }

    /// <summary>
    /// Registry additions are ignored unless the lobby section is open. A server matching
    /// expectedRoomName is joined. It can still be added to the visible list when it passes the
    /// filter.
    /// </summary>
    public void OnServerAdded(uLobby.ServerInfo server)
    {
        if (nowShowing != MenuItem.OnlineGame) return;
        ServerInstance si = new ServerInstance(server.data, server.host, server.port);
        if (expectedRoomName != null && expectedRoomName == si.roomName)
        {
            expectedRoomName = null;
            _ListOfRooms.selectedServerInstance = si;
            JoinRoom();
        }
        if (_OnlineGame.CheckConformityRoom(si))
        {
            _ListOfRooms.CreateRoom(si);
        }

    }

    public void OnServerRemoved(uLobby.ServerInfo server)
    {
        if (nowShowing == MenuItem.OnlineGame)
        {
            // The room key is host and port joined as text. Example: host "h" and port 7100 give
            // "h7100".
            _ListOfRooms.DeleteRoom(server.host + server.port);
        }
    }

    /// <summary>
    /// A changed server stays listed only while it still passes the lobby filter. Otherwise it is
    /// removed from the list.
    /// </summary>
    public void OnServerDataUpdated(uLobby.ServerInfo server)
    {
        if (nowShowing != MenuItem.OnlineGame) return;
        ServerInstance si = new ServerInstance(server.data, server.host, server.port);
        if (OnlineClient.activeScene == OnlineClient.ActiveScene.Garage)
        {
            if (_OnlineGame.CheckConformityRoom(si))
            {
                _ListOfRooms.UpdateRoom(si);
            }
            else
            {
                _ListOfRooms.DeleteRoom(server.host + server.port);
            }
        }
    }

    public void uLink_OnConnectedToServer(System.Net.IPEndPoint server)
    {
        // Approval data is read in a fixed order: map byte, game mode byte, time mode byte, then a
        // float time shift. The server must write the fields in the same order.
        GameData.GameMap map = (GameData.GameMap)uLink.Network.approvalData.ReadByte();
        OnlineClient.gameMode = (GameData.GameMode)uLink.Network.approvalData.ReadByte();
        OnlineClient.timeMode = (GameData.TimeMode)uLink.Network.approvalData.ReadByte();
        OnlineClient.timeShift = uLink.Network.approvalData.ReadSingle();
        Debug.Log("Map: " + map + "Game: " + OnlineClient.gameMode + "Time: " + OnlineClient.timeMode + " Shift: " + OnlineClient.timeShift);
        // Dispatch stops before the map scene loads. The selected server is stored in
        // OnlineClient, and the map enum's name is the scene name.
        uLink.Network.isMessageQueueRunning = false;
        OnlineClient.serverInstance = _ListOfRooms.selectedServerInstance;
        StartCoroutine(LoadScene(map.ToString()));
    }

    /// <summary>
    /// Reopens the loading panel, hides it a frame later and shows a localized error for 5 s.
    /// </summary>
    public void uLink_OnFailedToConnect(uLink.NetworkConnectionError error)
    {
        loadingPanel.Open(delegate
        {
            StartCoroutine("LoadingPanelDisable");
            showErrorMessage(Localization.Get("room-join-failed"), 5);
        });
    }

    /// <summary>
    /// Same recovery as a failed connection, used when a random join finds no room.
    /// </summary>
    public void OnRandomJoinFailed()
    {
        loadingPanel.Open(delegate
        {
            StartCoroutine("LoadingPanelDisable");
            showErrorMessage(Localization.Get("room-join-failed"), 5);
        });
    }

    /// <summary>
    /// A lobby disconnect closes the loading panel and returns to the Login scene.
    /// </summary>
    public void DisconnectedFromLobby()
    {
        loadingPanel.gameObject.SetActive(true);
        loadingPanel.Close(delegate
        {
            StartCoroutine(LoadScene("Login"));
        });
    }

    IEnumerator LoadScene(string sceneName)
    {
        // Handlers are removed before the load starts, so the static events stop reaching this
        // garage while the scene changes.
        RemoveHandlers();
        yield return Application.LoadLevelAsync(sceneName);
    }

    public void showErrorMessage(string text, int delaySec)
    {
        // Passes the message to the MessageInfo component on the same object. delaySec is the
        // display time in seconds.
        GetComponent<MessageInfo>().showErrorMessage(text, delaySec);
    }

    public void showWarningMessage(string text, int delaySec)
    {
        GetComponent<MessageInfo>().showWarningMessage(text, delaySec);
    }

    public void showBlockMessage(string text)
    {
        GetComponent<MessageInfo>().ShowBlockMessage(text);
    }

    void UpdateAccountManager(Tanktastic.Profile profile)
    {
        Debug.LogWarning("UpdateAccountManager");
        lblUserScore.text = (profile.experience == 0) ? "0" : profile.experience.ToString();
        lblUserGoldCoins.text = profile.gold.ToString();
        lblUserSilverCoins.text = profile.silver.ToString();
        // Premium counts as active while its expiry is after OnlineClient.ServerTime. Active
        // premium gives the experience bar the gold fill.
        if (profile.premium > OnlineClient.ServerTime)
        {
            imgSliderPremium.spriteName = "progressbar_foreground_gold";
        }
        else
        {
            imgSliderPremium.spriteName = "progressbar_foreground_4";
        }

        imgRank.spriteName = "rank" + profile.rank;
        // At the last rank the bar is full. Otherwise it shows progress between the current and
        // next rank thresholds. Example: thresholds 1000 and 2500 with 1600 experience give 600 /
        // 1500 = 0.4.
        if (profile.rank >= Player.ranks.Length - 1)
        {
            slrUserScore.value = 1f;
        }
        else
        {
            slrUserScore.value = (profile.experience - Player.ranks[profile.rank]) / (float)(Player.ranks[profile.rank + 1] - Player.ranks[profile.rank]);
        }

        Debug.LogWarning(": " + Tanktastic.AccountManager.loggedInAccount.Id);

    }

    /// <summary>
    /// An empty unit list or a null current unit changes nothing, so the previous preview, tankCEI
    /// and tankPlunging remain. Otherwise the preview reloads, both values are recomputed and the
    /// join button is rechecked.
    /// </summary>
    void UpdateInventoryManager(List<Tanktastic.Unit> listUnits, Tanktastic.Unit unit)
    {
        Debug.LogWarning("UpdateInventoryManager");
        if (listUnits.Count <= 0 || unit == null)
            return;

        StartCoroutine(AddTankToPreview(unit));

        var upgradesEffectInfos = UpgradesInfo.GetEffectsSummary(unit.species, unit.installedModifications);
        tankCEI = (byte)Mathf.RoundToInt(UpgradesInfo.GetCEIl(unit.species, unit.installedModifications, upgradesEffectInfos));

        tankPlunging = ListUnitDatabase.GetUnitDatabase(unit.species).cameraModes.Contains(GameData.Vehicles.CameraViewType.Plunging);
        CheckTankConformity();
    }

    /// <summary>
    /// Acts only while room details are open for a selected room. It checks the level range first,
    /// then plunging versus deathmatch. The first failing check disables Join and sets the matching
    /// message; passing both enables Join and clears the message.
    /// </summary>
    public void CheckTankConformity()
    {
        if (_OnlineGame.panelRoomInfo.activeSelf && _ListOfRooms.selectedServerInstance != null)
        {
            if (_ListOfRooms.selectedServerInstance.minlevel > tankCEI || _ListOfRooms.selectedServerInstance.maxlevel < tankCEI)
            {
                _OnlineGame.btnJoinRoom.isEnabled = false;
                _OnlineGame.lblTankLevelDontMatch.text = Localization.Get("tank-level-dont-match");
            }
            else if (tankPlunging && _ListOfRooms.selectedServerInstance.gameModeIsDM)
            {
                _OnlineGame.btnJoinRoom.isEnabled = false;
                _OnlineGame.lblTankLevelDontMatch.text = Localization.Get("tank-type-dont-match");
            }
            else
            {
                _OnlineGame.btnJoinRoom.isEnabled = true;
                _OnlineGame.lblTankLevelDontMatch.text = string.Empty;
            }
        }
    }

    /// <summary>
    /// Assigned in Awake to the garage that woke most recently.
    /// </summary>
    public static Garage Instance { get; private set;}

}
