/*
 * Runs the client side of one battle scene: it wires HUD and menu references from a shared scene
 * lookup, then reacts to network and input events for the length of the match. Awake loads the map
 * data and Start reads account, preferences and game mode to set up scores, flags, the sky clock
 * and the spawn buttons, after which LocalUnitInstantiated opens the game view. Round and respawn
 * countdowns, module repair timers and menu changes run as coroutines started by string name, so
 * they can be stopped by the same names. Leaving, whether by choice, lost connection or server
 * loss, passes through the loading panel and ends in an async scene load.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Jboy;
using MongoDB.Bson;
using Tanktastic;
using RAIN.Core;
using System.IO;

//////////////////////////////////////////////////
// Game
//
///// <summary>
///// Main game class for the client. Initializes network settings, cleans up, destroys objects.
///// </summary>
public class Game : MonoBehaviour {
	/// <summary>
	/// Filled in Start from SceneObjects.Instance; most other references in this class are copied
	/// from it there, so they are unset before Start runs.
	/// </summary>
	private SceneObjects sceneObjects; // Scene Objects

	// in-game HUD items
	public UILabel GameScore;
	public UILabel lblScoreTeamOne; // UITeamOneScore: how many frags there are in team one
	public UILabel lblScoreTeamTwo; // UITeamTwoScore: how many frags there are in team two
	public GameObject objScoreTeamOne; // UIGameTeamOneScore: team one score gameobject
	public GameObject objScoreTeamTwo; // UIGameTeamTwoScore: team two score gameobject
	public UISprite imgTeamTwo; // UIGameTeamScore: team two flag
	public UISprite imgTeamOne; // UIGameTeamScore: team one flag
	public UISprite imgTeamTwoStatistics; // UIStatisticsTeamTwoScore: team two flag
	public UISprite imgTeamOneStatistics; // UIStatisticsTeamOneScore: team one flag

	// components
	public LoadingPanel loadingPanel;
	public PlayersStatistics playersStatistics;
	private MessageItemClient messageItemClient;

	public UILabel lblUserGoldCoins;
	public UILabel lblUserSilverCoins;
	public UILabel lblUserCount;
	private UISprite imgPremium;
	public UISlider slrUserScore;
	public UISprite imgRank;

	// UI elements
	private UILabel UIRoomName; // UIRoomName
	private UIButton btnSpawn;
	private UISprite imgGoal; // imgType
	private UILabel lblGoal; // lblGoalUI
	private UIButton btnSpawnChat; // UISpawnButtonChat

	public UILabel lblTimeLeft; // Time label to the left of the minimap 
	public GameObject objGoal;
	public GameObject fullMapPanel; // Container for Full-Screen Minimap: btnFullscreenMapClose
	public GameObject objBtnStatistics;
	public GameObject objBtnMenu;

	private UICamera NGUICamera;
	private GameObject fullMapCamera; // Full-Screen Minimap Camera gameobject
	
	// Menus 
	public GameObject mainMenu;
	private GameObject gamePanel;
	private GameObject panelExit; // Container for Confirm-Exit 3d
	private bool _gameStarted;

	//////////////////////////////////////////////
	// variables
	//
	public static Game Instance { get; private set; }
	public ShowHudText showHudText;
	public int unitIndex;
	public bool isWaitSeconds;
	private bool bExit;
	private bool canShowPlayerEnterMessage;

	public bool roundRuns;
	public ushort timeLimit;

	/// <summary>
	/// Indexed by team number, so slot 0 is never read by showTeamScore and slots 1 and 2 hold the
	/// two teams.
	/// </summary>
	private ushort[] _teamsFrags=new ushort[3];
	public ushort[] teamsFrags
	{
		get { return _teamsFrags; }
		// Only assigning a whole array refreshes the labels; writing one element in place does not
		// reach this setter, so callers must assign a new array to update the HUD.
		set
		{
			_teamsFrags=value;
			showTeamScore();
		}
	}
	
	private ushort[] _teamsFlags=new ushort[3];
	public ushort[] teamsFlags
	{
		get { return _teamsFlags; }
		set
		{
			_teamsFlags=value;
			showTeamScore();
		}
	}

	/// <summary>
	/// Maps the bonus id to its spawned crate so DestroyBonus can despawn it by id.
	/// </summary>
	public Dictionary<ulong, Transform> bonuses = new Dictionary<ulong, Transform>();

	/// <summary>
	/// Start sets both timestamps to Time.time; CheckActivity compares them to the current time to
	/// decide on disconnecting.
	/// </summary>
	public float lastServerPing;
	public float lastActivity;
	// Fixes problem with selectedObject missing important events on change (for example, missing OnSelect())
	public static GameObject _previousSelectedObject;
	/// <summary>
	/// True for 0.3 seconds after ChangeSelectedObj, while CoroutineChangeSelectedObj runs.
	/// </summary>
	public static bool _changingSelectedObj;
	public static MapDatabase MapData;

	public static bool camera_change = false;

	private void Awake() {
		Instance = this;
		OnlineClient.activeScene = OnlineClient.ActiveScene.Battle;

		// Turned back on here because loadSceneAsync turns it off before loading a scene.
		uLink.Network.isMessageQueueRunning = true;

		// The map database prefab is found by the server's map name under Resources, so a map
		// without a matching asset leaves MapData unusable.
		MapData = (MapDatabase)Instantiate(Resources.Load("Server/Maps/" + OnlineClient.serverInstance.map));

		// Camera drawing distance
		Camera.main.farClipPlane = PlayerPrefs.GetInt("view-distance", 300);
	}

	private void Start() {
		sceneObjects = SceneObjects.Instance;	// UIAnchor: absolute scene objects look-up with IDs

		showHudText = sceneObjects.showHudText;
		GameScore = sceneObjects.GameScore;

		slrUserScore = sceneObjects.slrUserScore;

		GameScore.text = AccountManager.loggedInAccount.experience.ToString();
		// At or past the last rank there is no next threshold, so the bar is set full instead of
		// reading ranks[rank + 1].
		if(AccountManager.loggedInAccount.rank >= Player.ranks.Length-1)
			slrUserScore.value = 1;
		else
			slrUserScore.value = (float)(AccountManager.loggedInAccount.experience - Player.ranks[AccountManager.loggedInAccount.rank]) / (Player.ranks[AccountManager.loggedInAccount.rank + 1] - Player.ranks[AccountManager.loggedInAccount.rank]);

		// Get component references
		loadingPanel = sceneObjects.loadingPanel;

		lblScoreTeamOne = sceneObjects.lblScoreTeamOne;
		lblScoreTeamTwo = sceneObjects.lblScoreTeamTwo;
		objScoreTeamOne = sceneObjects.objScoreTeamOne;
		objScoreTeamTwo = sceneObjects.objScoreTeamTwo;
		imgTeamOne = sceneObjects.imgTeamOne;
		imgTeamTwo = sceneObjects.imgTeamTwo;
		imgTeamOneStatistics = sceneObjects.imgTeamOneStatistics;
		imgTeamTwoStatistics = sceneObjects.imgTeamTwoStatistics;

		messageItemClient=sceneObjects.messageItemClient;

		lblUserGoldCoins = sceneObjects.lblUserGoldCoins;
		lblUserSilverCoins = sceneObjects.lblUserSilverCoins;
		lblUserCount = sceneObjects.lblUserCount;

		imgPremium = sceneObjects.imgPremium;
		imgRank = sceneObjects.imgRank;

		// Get UI element references
		UIRoomName = sceneObjects.UIRoomName;

		// Get Menu references
		mainMenu = sceneObjects.MainMenu;
		gamePanel = sceneObjects.GamePanel;
		panelExit = sceneObjects.PanelExit;

		btnSpawn = sceneObjects.btnSpawn;
		btnSpawnChat = sceneObjects.btnSpawnChat;
		// Disable spawn button until respawn timer ready
		btnSpawn.isEnabled = false;
		btnSpawnChat.isEnabled = false;

		lblTimeLeft = sceneObjects.lblTimeLeft;
		lblGoal = sceneObjects.lblGoal;
		imgGoal = sceneObjects.imgGoal;
		objGoal = sceneObjects.objGoal;
		fullMapPanel = sceneObjects.fullMapPanel;
		objBtnStatistics = sceneObjects.objBtnStatistics;
		objBtnMenu = sceneObjects.objBtnMenu;
		NGUICamera = sceneObjects.NGUICamera;
		fullMapCamera = sceneObjects.fullMapCamera;

		objModulTrack = sceneObjects.objModulTrack;
		objModulEngine = sceneObjects.objModulEngine;
		objModulTurret = sceneObjects.objModulTurret;
		objModulWeapon = sceneObjects.objModulWeapon;
		objModulFire = sceneObjects.objModulFire;

		lblModulTrack = sceneObjects.lblModulTrack;
		lblModulEngine = sceneObjects.lblModulEngine;
		lblModulTurret = sceneObjects.lblModulTurret;
		lblModulWeapon = sceneObjects.lblModulWeapon;
		lblModulFire = sceneObjects.lblModulFire;

		AudioListener.volume = PlayerPrefs.GetFloat("settings.sound.volume", 1f);
		NGUITools.soundVolume = PlayerPrefs.GetFloat("settings.sound.volume", 1f);

		playersStatistics = sceneObjects.playersStatistics;	// UIAnchor: absolute scene object IDs

		// Disable score flags for non-TDM gamemode
		if (OnlineClient.serverInstanceNotNull)
		{
			// Deathmatch has no teams, so both team score widgets are hidden; team deathmatch
			// shows frag scores and every other mode shows flag scores.
			if (OnlineClient.serverInstance.gameModeIsDM)
			{
				objScoreTeamOne.SetActive(false);
				objScoreTeamTwo.SetActive(false);
				imgGoal.spriteName = "frags";
			}
			else if (OnlineClient.serverInstance.gameModeIsTDM)
			{
				imgGoal.spriteName = "frags";
			}
			else
			{
				imgGoal.spriteName = "type_flags";
			}

			// Doing for CTF Flags spawning
			if (OnlineClient.serverInstance.gameModeIsCTF)
			{
				// Capture the flag places flags at both base coordinates from the loaded map data.
				Flag.Create(Game.MapData.firstBaseCoordinates, Game.MapData.secondBaseCoordinates);
			}
		}

		NGUICamera.submitKey1 = (KeyCode)Preferences.select;

		// Game Initialization
		lblUserGoldCoins.text = AccountManager.loggedInAccount.gold.ToString();
		lblUserSilverCoins.text = AccountManager.loggedInAccount.silver.ToString();

		// Premium is active while its stored value is later than the server time.
		if(AccountManager.loggedInAccount.premium > OnlineClient.ServerTime)
			imgPremium.spriteName = "progressbar_foreground_gold";
		else
			imgPremium.spriteName = "progressbar_foreground_4";

		imgRank.spriteName = "rank" + AccountManager.loggedInAccount.rank;

		EnableInterfaceElements();

		lastActivity = Time.time;
		lastServerPing = Time.time;
		Player.Clear();

		// Delays player-enter messages by three seconds, so connections reported right after the
		// scene starts are not announced.
		Invoke("CanShowPlayerEnterMessage", 3f);

		TOD_Sky todSky = (TOD_Sky)UnityEngine.Object.FindObjectOfType(typeof(TOD_Sky));
		TOD_Time todTime = (TOD_Time)UnityEngine.Object.FindObjectOfType(typeof(TOD_Time));
		// The sky clock only advances in dynamic mode; the other modes pin the hour below.
		todTime.enabled = OnlineClient.timeMode == GameData.TimeMode.DynamicTime;

		switch(OnlineClient.timeMode)
		{
			case GameData.TimeMode.DayTime:
				todSky.Cycle.Hour = MapData.dayTime;
				break;
			case GameData.TimeMode.NightTime:
				todSky.Cycle.Hour = MapData.nightTime;
				break;
			case GameData.TimeMode.DynamicTime:
				// Wraps past midnight, for example a day time of 20 with a shift of 6 gives hour
				// 2.
				todSky.Cycle.Hour = (MapData.dayTime+OnlineClient.timeShift) % 24f;
				break;
		}
	}
	
	
	/// <summary>
	/// Forces controller navigation and records the target so Update can restore it if selection is
	/// lost.
	/// </summary>
	public void ChangeSelectedObj(GameObject obj)
	{
		_changingSelectedObj = true;
		if (UICamera.currentScheme != UICamera.ControlScheme.Controller)
		{
			UICamera.currentScheme = UICamera.ControlScheme.Controller;
		}
		UICamera.selectedObject = obj;
		_previousSelectedObject = obj;

		// Started by name, so a call made while an earlier one waits starts a second coroutine
		// rather than restarting the first.
		StartCoroutine("CoroutineChangeSelectedObj");
	}

	private IEnumerator CoroutineChangeSelectedObj()
	{
		yield return new WaitForSeconds(0.3f);
		_changingSelectedObj = false;
	}
	
	
	private void CanShowPlayerEnterMessage()
	{
		canShowPlayerEnterMessage = true;
	}


	private void EnableInterfaceElements(){
		// Display main menu
		mainMenu.SetActive(true);
		panelExit.SetActive(true);
		playersStatistics.gameObject.SetActive(true);
	}

	/// <summary>
	/// Switches from the menu to the in-game HUD and closes the results and statistics panels.
	/// </summary>
	public void InitializeSizeElements()
	{
		// Enable the spawn buttons on the very top
		btnSpawn.isEnabled = true;
		btnSpawnChat.isEnabled = true;

		// Hide menu, show HUD
		mainMenu.SetActive(false);

		panelExit.SetActive(false);

		// In team modes the goal widget stays hidden until SelectTeam shows it.
		if (OnlineClient.serverInstanceNotNull && OnlineClient.serverInstance.gameModeIsNotDM)
		{
			objGoal.SetActive(false);
		}

		RoundResults.Instance.DisableRoundResults();
		playersStatistics.DisablePanelStatistics();
	}

	public void LocalUnitInstantiated()
	{
		if (OnlineClient.serverInstanceNull)
		{
			return;
		}

		lblUserCount.text = Player.GetCount().ToString();

		UIRoomName.text = OnlineClient.serverInstance.roomName;
		// Goal text is the localized word followed by the server's goal value.
		lblGoal.text = Localization.Get("goal") + " " + OnlineClient.serverInstance.goal;

		// The loading panel finishes opening before the callback runs; the statistics panel then
		// opens unless the mode is deathmatch with a round already running.
		loadingPanel.Open(delegate {
			StartCoroutine("LoadingPanelDisable", !(OnlineClient.serverInstance.gameModeIsDM && roundRuns));
		});

		// Until this is set, Update ignores the menu and map keys and the selection fix.
		_gameStarted = true;

		GameMenu.Instance.nowShowing = GameMenu.GameMenuItems.Game;
	}

	private IEnumerator LoadingPanelDisable( bool enablePanel ){
		// Waits one frame before hiding the loading panel and switching interfaces.
		yield return null;
		loadingPanel.gameObject.SetActive(false);
		if( enablePanel ){
			GameMenu.Instance.EnableGameInterface(false);
			playersStatistics.EnablePanelStatistics();
		}
	}

	private void Update() {
		if (_gameStarted)
		{
			if (InputManager.GetKeyDown((KeyCode)Preferences.menu))
			{
				OnMenuClick();
			}
		}

		if (_gameStarted)
		{
			if (InputManager.GetKeyDown((KeyCode)Preferences.map))
			{
				 if (fullMapPanel.activeSelf)
				 {
					 OnDisableFullMapClick();
				 }
				 else
				 {
					 OnEnableFullMapClick();
				 }
			}
		}

		// Fixes problem with selectedObject missing important events on change (for example, missing OnSelect())
		if (_gameStarted)
		{
			// When navigation has lost the remembered object and the stick or pad is pushed beyond
			// 0.4 on either menu axis, selection returns to that object.
			if (UICamera.selectedObject == null || UICamera.selectedObject != _previousSelectedObject)
			{
				if (Mathf.Abs(InputManager.GetAxis(Preferences.menuLeftRight)) > 0.4f || 
					Mathf.Abs(InputManager.GetAxis(Preferences.menuUpDown)) > 0.4f)
				{
					UICamera.currentScheme = UICamera.ControlScheme.Controller;
					if (_previousSelectedObject != null)
					{
						UICamera.selectedObject = _previousSelectedObject;
					}
				}
			}
		}

		CheckActivity();
	}

	private void CheckActivity()
	{
		// Leaves the match if no server ping has been recorded for 10 seconds or no activity for
		// 300 seconds; OnExitYesClick ignores repeats, so calling it each frame after that is
		// harmless.
		if (Time.time - lastServerPing > 10 || Time.time - lastActivity > 300)
		{
			DisconnectLooseConnection();
			return;
		}
	}
	

	public void OnExitClick()
	{
		panelExit.SetActive(true);
	}
	
	public void OnExitYesClick()
	{
		// bExit makes the exit run once, whether it comes from the button, inactivity or lost
		// connection.
		if (bExit)
		{
			return;
		}
		_gameStarted = false;
		bExit = true;
		GameMenu.Instance.disablePanel();
		GameMenu.Instance.EnableGameInterface(true);

		fullMapCamera.SetActive(false);

		loadingPanel.gameObject.SetActive(true);

		// The network teardown waits until the loading panel has closed over the screen.
		loadingPanel.Close(delegate {StartCoroutine(WaitForExit());});
	}

	private IEnumerator WaitForExit()
	{
		// Waits until the current frame has rendered before tearing down the match.
		yield return new WaitForEndOfFrame();

		try{
			//UnsubscribeChannel updates
			ChatManager.UnsubscribeChannel("r" + OnlineClient.serverInstance.roomName);

			panelExit.SetActive(false);

			uLink.Network.Disconnect();

			int frags = Player.GetLocal().fragsSum;
			Player.Clear();

			showHudText.deleteAllHudText();
			StopAllCoroutines();

			lblScoreTeamOne.text = string.Empty;
			lblScoreTeamTwo.text = string.Empty;
			lblTimeLeft.text = string.Empty;
			lblUserCount.text = string.Empty;

		} catch (Exception ex){
			Debug.LogException(ex);
		}
		_previousSelectedObject = null;
		StartCoroutine( loadSceneAsync ("Garage") );
	}

	public void OnExitNoClick()
	{
		panelExit.SetActive(false);
	}
	
	public void OnMenuClick()
	{
		// With no unit, the key only swaps the game panel for the main menu.
		if (Player.GetLocal().online.unitGameLogic == null)
		{
			//Show our tanks in the case of death
			gamePanel.SetActive(false);
			mainMenu.SetActive(true);
			return;
		}

		UnitGameLogic_owner unit = Player.GetLocal().online.unitGameLogic.asOwner;
		// If the menu is hidden, the key opens the statistics view; if it is shown, the key tries
		// to return to the game.
		if (!mainMenu.activeSelf)
		{
			GameMenu.Instance.EnableGameInterface(false);
			playersStatistics.EnablePanelStatistics();
		}
		else
		{
			//Player was able to click on spawn button
			if (OnlineClient.serverInstanceNull || (!playersStatistics.firstShow && OnlineClient.serverInstance.gameModeIsNotDM) 
				|| GameMenu.Instance.nowShowing == GameMenu.GameMenuItems.RoundResults
				|| !btnSpawn.collider2D.enabled)
			{
				return;
			}

			// Returning to the game respawns a unit that is not alive.
			if (unit.state != UnitGameLogic.UnitState.Alive)
			{
				unit.Respawn();
			}

			GameMenu.Instance.EnableGameInterface(true);
			GameMenu.Instance.disablePanel();
			GameMenu.Instance.nowShowing = GameMenu.GameMenuItems.Game;

			if (panelExit.activeSelf)
			{
				panelExit.SetActive(false);
			}
		}
	}



	public void OnTeamOneClick()
	{
		SelectTeam(1);
	}

	public void OnTeamTwoClick()
	{
		SelectTeam(2);
	}

	public void SelectTeam(byte team)
	{
		// Without a local unit the choice is ignored and the team buttons stay on screen.
		if (Player.GetLocal().online.unitGameLogic == null)
		{
			return;
		}

		Player.GetLocal().online.unitGameLogic.asOwner.SelectTeam(team);
		objGoal.SetActive(true);

		// The button swap below happens only on the first team choice.
		if (playersStatistics.firstShow)
		{
			return;
		}
		playersStatistics.firstShow = true;
		playersStatistics.btnSpawn.gameObject.SetActive(true);
		playersStatistics.btnSpawnChat.gameObject.SetActive(true);
		playersStatistics.btnTeamOne.gameObject.SetActive(false);
		playersStatistics.btnTeamTwo.gameObject.SetActive(false);

		// Fixes problem with selectedObject missing important events on change (for example, missing OnSelect())
		_previousSelectedObject = playersStatistics.btnSpawn.gameObject;
	}

	public void SetColorTeamImage(byte team)
	{
		// The chosen team's flags get the friendly color and the other team's get the enemy color,
		// for example team 2 makes both team-two flags friendly.
		imgTeamOneStatistics.color = (team == 1 ? Player.Colors.FriendlyTeamColor : Player.Colors.EnemyTeamColor);
		imgTeamTwoStatistics.color = (team == 2 ? Player.Colors.FriendlyTeamColor : Player.Colors.EnemyTeamColor);
		imgTeamOne.color = (team == 1 ? Player.Colors.FriendlyTeamColor : Player.Colors.EnemyTeamColor);
		imgTeamTwo.color = (team == 2 ? Player.Colors.FriendlyTeamColor : Player.Colors.EnemyTeamColor);
	}	

	public void ShowPlayersStatistics( )
	{
		if( gamePanel.activeSelf ){
			GameMenu.Instance.EnableGameInterface(false);	
			playersStatistics.EnablePanelStatistics();
		}			
		// isWaitSeconds keeps a second respawn countdown from starting while one runs.
		if (!isWaitSeconds)
		{
			StartCoroutine("waiteSecondsForSpawn", 5f);
		}
	}

	public void StartRoundTimer( float time ) {
		StartCoroutine("RoundTimer", time);
	}

	private IEnumerator RoundTimer( float time ){
		float timeNow = time;
		float min = 0f;
		float sec = 0f;
		// Subtracts the real elapsed time rather than one, so any overrun of the one-second wait
		// is absorbed; 125 seconds shows 2:05, and the label reads 00:00 once one second or less
		// remains.
		while ( timeNow > 1) {
			min = Mathf.FloorToInt(timeNow / 60f);
			sec = Mathf.FloorToInt(timeNow % 60f);
			lblTimeLeft.text = min.ToString() + ":" + (sec > 9 ? string.Empty : "0") + sec.ToString();
			float secLast = Time.time;
			yield return new WaitForSeconds(1);
			timeNow -= Time.time - secLast;
		}
		lblTimeLeft.text = "00:00";
	}
	
	public IEnumerator waiteSecondsForSpawn(float sec)
	{
		isWaitSeconds = true;
		float timeNow = sec;
		// With 5 seconds the labels show (4), (3), (2) and (1) one second apart, then clear and
		// the buttons re-enable.
		while ( timeNow > 1)
		{
			timeNow--;
			playersStatistics.labelBtnSpawn.text = " (" + timeNow.ToString() + ")";
			playersStatistics.labelBtnSpawnChat.text = " (" + timeNow.ToString() + ")";
			btnSpawn.isEnabled = false;
			btnSpawnChat.isEnabled = false;
			yield return new WaitForSeconds(1);
		}
		playersStatistics.labelBtnSpawn.text = string.Empty;
		playersStatistics.labelBtnSpawnChat.text = string.Empty;
		btnSpawn.isEnabled = true;
		btnSpawnChat.isEnabled = true;
		isWaitSeconds = false;
	}


	public void ShowRoundResults(uint awardSilverSum, float team1Mult, float team2Mult, List<RoundResults.TopPlayer> topList)
	{
		if (!_gameStarted)
		{
			return;
		}
		if (gamePanel.activeSelf)
		{
			GameMenu.Instance.EnableGameInterface(false);
		}
		GameMenu.Instance.disablePanel();
		GameMenu.Instance.nowShowing = GameMenu.GameMenuItems.RoundResults;
		// The countdown is stopped by name, which works because it was started by name in
		// ShowPlayersStatistics.
		if( isWaitSeconds )
		{
			StopCoroutine("waiteSecondsForSpawn");
			isWaitSeconds = false;
		}
		RoundResults.Instance.EnableRoundResults(awardSilverSum, team1Mult, team2Mult, topList);


		// Adds the award to the number already shown, so the label must hold the plain integer
		// written in Start; 120 plus 30 gives 150.
		lblUserSilverCoins.text = (Convert.ToInt32(lblUserSilverCoins.text) + awardSilverSum).ToString();
	}

	public void StartWaitNewRound(float sec) {
		roundRuns = false;
		StopCoroutine("RoundTimer");
		lblTimeLeft.text = "00:00";
		StartCoroutine("waiteSecondsForStartRound", sec);

		//Reset all players
		foreach (Player player in Player.GetAll().Where(player => player != null))
		{
			player.Reset();
		}
	}

	public void StopWaitNewRound(){
		StopCoroutine("waiteSecondsForStartRound");
		roundRuns=true;		
		playersStatistics.labelBtnSpawn.text = string.Empty;
		playersStatistics.labelBtnSpawnChat.text = string.Empty;
		btnSpawn.isEnabled = true;
		btnSpawnChat.isEnabled = true;
		// New arrays go through the property setters, which set both team scores back to zero on
		// screen.
		teamsFrags = new ushort[3];
		teamsFlags = new ushort[3];
	}

	public IEnumerator waiteSecondsForStartRound(float sec)
	{
		// The fraction is dropped, so 10.7 counts (9) down to (1); the buttons stay disabled after
		// this loop until StopWaitNewRound enables them.
		float timeNow = Mathf.Floor(sec);
		while ( timeNow > 1)
		{
			timeNow--;
			playersStatistics.labelBtnSpawn.text = " (" + timeNow.ToString() + ")";
			playersStatistics.labelBtnSpawnChat.text = " (" + timeNow.ToString() + ")";
			btnSpawn.isEnabled = false;
			btnSpawnChat.isEnabled = false;
			yield return new WaitForSeconds(1);
		}
	}

	public void SetDisabledSpawn()
	{
		btnSpawn.isEnabled = false;
		btnSpawnChat.isEnabled = false;
	}

	///////////////////////////////////////////
	// Damage modules
	//
	private GameObject objModulTrack;
	private GameObject objModulEngine;
	private GameObject objModulTurret;
	private GameObject objModulWeapon;
	private GameObject objModulFire;

	private UILabel lblModulTrack;
	private UILabel lblModulEngine;
	private UILabel lblModulTurret;
	private UILabel lblModulWeapon;
	private UILabel lblModulFire;

	public AudioClip audioRepair;


	public void DamageFire(float time){
		// Stopping first restarts the fire timer when fire damage is received again.
		StopCoroutine("ExpectationRepairModuleFire");
		StartCoroutine("ExpectationRepairModuleFire", time);
	}

	public void DamageModul(UnitIntegrity.ModuleType moduleType, float time){
		// Default marks no module, so nothing is shown.
		if( moduleType == UnitIntegrity.ModuleType.Default )
			return;

		
		// Both tracks share one timer and one indicator.
		if( moduleType == UnitIntegrity.ModuleType.LeftTrack || moduleType == UnitIntegrity.ModuleType.RightTrack){
			StopCoroutine("ExpectationRepairModuleTrack");
			StartCoroutine("ExpectationRepairModuleTrack", time);
		}
		else{
			// The coroutine name is built from the enum name, so Engine runs
			// ExpectationRepairModuleEngine; each other module type needs a coroutine named this
			// way.
			StopCoroutine("ExpectationRepairModule" + moduleType.ToString());
			StartCoroutine("ExpectationRepairModule" + moduleType.ToString(), time);
		}
	}

	private IEnumerator ExpectationRepairModuleTrack(float time){
		float timeBegin = Time.time;
		objModulTrack.SetActive(true);
		// Ends when the time runs out or both tracks are repaired; the label counts down with one
		// decimal, so a 4 second repair started at 10.0 shows 1.5 at 12.5.
		while(timeBegin + time > Time.time && (UnitIntegrity.LeftTrackDamaged || UnitIntegrity.RightTrackDamaged)){
			lblModulTrack.text = ((timeBegin + time) - Time.time).ToString("F1");
			yield return new WaitForEndOfFrame();
		}
		objModulTrack.SetActive(false);

		// The repair sound plays however the loop ended.
		NGUITools.PlaySound( audioRepair );
	}

	private IEnumerator ExpectationRepairModuleEngine(float time){
		float timeBegin = Time.time;
		objModulEngine.SetActive(true);
		while(timeBegin + time > Time.time && UnitIntegrity.EngineDamaged){
			lblModulEngine.text = ((timeBegin + time) - Time.time).ToString("F1");
			yield return new WaitForEndOfFrame();
		}
		objModulEngine.SetActive(false);

		NGUITools.PlaySound( audioRepair );
	}

	private IEnumerator ExpectationRepairModuleTurret(float time){
		float timeBegin = Time.time;
		objModulTurret.SetActive(true);
		while(timeBegin + time > Time.time && UnitIntegrity.TurretDamaged){
			lblModulTurret.text = ((timeBegin + time) - Time.time).ToString("F1");
			yield return new WaitForEndOfFrame();
		}
		objModulTurret.SetActive(false);

		NGUITools.PlaySound( audioRepair );
	}

	private IEnumerator ExpectationRepairModuleWeapon(float time){
		float timeBegin = Time.time;
		objModulWeapon.SetActive(true);
		while(timeBegin + time > Time.time && UnitIntegrity.WeaponDamaged){
			lblModulWeapon.text = ((timeBegin + time) - Time.time).ToString("F1");
			yield return new WaitForEndOfFrame();
		}
		// The weapon reloads once its repair wait ends.
		UnitHUD.Instance._weaponController.Reload();
		objModulWeapon.SetActive(false);

		NGUITools.PlaySound( audioRepair );
	}

	private IEnumerator ExpectationRepairModuleFire(float time){
		float timeBegin = Time.time;
		objModulFire.SetActive(true);
		// The fire indicator ends when its time runs out or the local unit is no longer alive.
		while(timeBegin + time > Time.time && Player.GetLocal().online.unitGameLogic.asOwner.state == UnitGameLogic.UnitState.Alive){
			lblModulFire.text = ((timeBegin + time) - Time.time).ToString("F1");
			yield return new WaitForEndOfFrame();
		}
		objModulFire.SetActive(false);

		NGUITools.PlaySound( audioRepair );
	}

	private IEnumerator loadSceneAsync( string scene ){
		// Network messages are paused so they are not handled during the load; Awake in the battle
		// scene turns them back on.
		uLink.Network.isMessageQueueRunning = false;
		yield return Application.LoadLevelAsync( scene );
	}

	public void showTeamScore()
	{
		if (OnlineClient.serverInstanceNull)
		{
			return;
		}

		// Deathmatch leaves both scores at zero.
		int teamOneFrags = 0, teamTwoFrags = 0;
		if (OnlineClient.serverInstance.gameModeIsTDM)
		{
			teamOneFrags = teamsFrags[1];
			teamTwoFrags = teamsFrags[2];
		}
		else if (OnlineClient.serverInstance.gameModeIsCTF)
		{
			teamOneFrags = teamsFlags[1];
			teamTwoFrags = teamsFlags[2];
		}

		lblScoreTeamOne.text = teamOneFrags.ToString();
		lblScoreTeamTwo.text = teamTwoFrags.ToString();
	}

	public void PlayerConnected(Player player)
	{
		if( canShowPlayerEnterMessage ){
			showMessageOnEnterUser( player );
		}

		lblUserCount.text = Player.GetCount().ToString();
		// The count flashes green and fades to white.
		lblUserCount.GetComponent<TweenColor>().ResetToBeginning();
		lblUserCount.GetComponent<TweenColor>().@from = Color.green;
		lblUserCount.GetComponent<TweenColor>().to = Color.white;
		lblUserCount.GetComponent<TweenColor>().Play();
	}

	public void PlayerDisconnected(Player player)
	{
		// SHOW ON-SCREEN MESSAGE
		showMessageOnLeftUser ( player );

		if (lblUserCount != null)
		{
			// Shows one less than Player.GetCount, unlike PlayerConnected which shows the count as
			// it is; the flash is red.
			lblUserCount.text = (Player.GetCount()-1).ToString();
			lblUserCount.GetComponent<TweenColor>().ResetToBeginning();
			lblUserCount.GetComponent<TweenColor>().@from = Color.red;
			lblUserCount.GetComponent<TweenColor>().to = Color.white;
			lblUserCount.GetComponent<TweenColor>().Play();
		}

		// Destroy hudText above the disconnected user
		showHudText.deleteHudText(player.online.networkPlayer.id);

		// Delete tank tracks
		Destroy(GameObject.Find("skidmark_left_" + player.profile.username));
		Destroy(GameObject.Find("skidmark_right_" + player.profile.username));
	}

	public void DisconnectedFromServer()
	{
		// A chosen exit already drives the scene change, so a server drop reported during it is
		// ignored.
		if (bExit)
		{
			return;
		}
		Debug.LogWarning("DisconnectedFromServer");
		if (fullMapPanel.activeSelf)
		{
			OnDisableFullMapClick();
		}

		fullMapCamera.SetActive(false);

		loadingPanel.gameObject.SetActive(true);
		loadingPanel.Close(delegate {			
			StartCoroutine( loadSceneAsync ("Garage"));
		});
	}

	public void DisconnectedFromLobby()
	{
		// Unlike DisconnectedFromServer this has no bExit check and loads the Login scene.
		fullMapCamera.SetActive(false);

		loadingPanel.gameObject.SetActive(true);
		loadingPanel.Close(delegate {			
			StartCoroutine( loadSceneAsync ("Login"));
		});
	}

	public void DisconnectInactive()
	{
		Debug.LogWarning("DisconnectInactive");
		OnExitYesClick();
	}

	public void DisconnectLooseConnection()
	{
		Debug.LogWarning("DisconnectLooseConnection");
		OnExitYesClick();
	}

	public void CreateBonus(ulong index, Vector3 position, Bonus.Type type)
	{
		Transform t = Utils.Spawn("Crate", type.ToString(), position, Quaternion.identity);
		t.GetComponent<Bonus>().id = index;
		// Dictionary.Add throws on a duplicate id, so each bonus index must arrive once before
		// DestroyBonus.
		bonuses.Add(index, t);

	}

	public void DestroyBonus(ulong index)
	{
		// Unknown ids are ignored, so a repeated destroy does nothing.
		if (!bonuses.ContainsKey(index))
		{
			return;
		}
		Utils.Despawn(bonuses[index], 0);
		bonuses.Remove(index);
	}

	// Update the GUI to match new score
	private void OnUpdateResult(string msg)
	{
		GameScore.text = AccountManager.loggedInAccount.experience.ToString();
		// Fill the UI progress bar
		if(AccountManager.loggedInAccount.rank >= Player.ranks.Length-1)
			slrUserScore.value = 1;
		else 
			slrUserScore.value = (float)(AccountManager.loggedInAccount.experience - Player.ranks[AccountManager.loggedInAccount.rank]) / (Player.ranks[AccountManager.loggedInAccount.rank + 1] - Player.ranks[AccountManager.loggedInAccount.rank]);
	}
	
	public void showchatMessage(string text, int delaySec)
	{
		if (messageItemClient != null)
			messageItemClient.showChatMessage(text, delaySec);
	}

	public void showMessageOnEnterUser(Player player)
	{
		if (OnlineClient.serverInstanceNotNull)
			messageItemClient.showMessageOnEnterUser(player.profile.username, (OnlineClient.serverInstance.gameModeIsDM ? "ff0000" : "ffffff"));
	}

	public void showMessageOnLeftUser(Player player)
	{
		string playerColor;

		// Local player is green; in a team mode a player with no team is white; otherwise
		// teammates are blue and opponents red.
		if (player.local) // First: check if player is local
			playerColor = "00ff00";
		else
		{
			bool noTeamChosen=OnlineClient.serverInstanceNotNull && OnlineClient.serverInstance.gameModeIsNotDM && player.online.currentTeam == Tanktastic.LobbyGames.GameTeam.None;
			if (noTeamChosen)
				playerColor = "ffffff";
			else // Is it teammate ?
				playerColor = (Player.CompareTeams(player) ? "0064ff" : "ff0000");
		}
		
		if (messageItemClient != null)
			messageItemClient.showMessageOnLeftUser(player.profile.username, playerColor);
	}

	public void showMessageOnFrag(Player killer, Player killed)
	{
		// Same color rule for both names: local green, teammate blue, other red.
		string killerColor = (killer.local ? "00ff00" : Player.CompareTeams(killer) ? "0064ff" : "ff0000");
		string killedColor = (killed.local ? "00ff00" : Player.CompareTeams(killed) ? "0064ff" : "ff0000");
		
		if (messageItemClient != null){
			messageItemClient.showMessageOnFrag(killer.profile.username, killerColor, killed.profile.username, killedColor);
		}			
	}

	public void ShowMessageOnFlag(string message, string color){
		if (messageItemClient != null){
			messageItemClient.showMessageOnFlag(message, color);
		}	
	}

	public void showMessagePlayerCheckedTeam(Player player)
	{
		if (messageItemClient != null){
			messageItemClient.showMessagePlayerCheckedTeam(player.profile.username, Player.CompareTeams(player));
		}
	}

	public void ShowDamage(int targetID, float damage, bool npc)
	{
		// Damage is negated before display, so 25 damage appears as -25.
		showHudText.showHudDamage(targetID, -damage, npc);
	}

	public void ShowRicochet(int targetID)
	{
		showHudText.showHudText(targetID, "ricochet");
	}

	public void ShowActiveProtection(int targetID)
	{
		showHudText.showHudText(targetID, "active-protection");
	}

    public void ShowSpacedArmor(int targetID)
    {
        showHudText.showHudText(targetID, "spaced-armor");
    }
    
	public void ShowHUDDamageModul(UnitIntegrity.ModuleType modul, int targetID){
		showHudText.showHudText(targetID, "damage-modul-" + modul.ToString());
	}

	public void ShowHUDText(int targetID, string text)
	{
		showHudText.showHudText(targetID, text);
	}

	public void ShowScore(int targetID, uint exp)
	{
		showHudText.showHudScore(targetID, exp);
	}

	public void ForTesting()
	{
	}

	public void OnEnableFullMapClick(){
		if (!gamePanel.activeSelf)
		{
			return;
		}

		// Vision effects and the night vision block are turned off before the full map opens.
		if(ThermalVision.Instance!=null)
			ThermalVision.Instance.enabled=false;
		
		if(NightVision.Instance!=null)
			NightVision.Instance.enabled=false;
		
		UnitHUD.Instance.imgNightVisionBlock.enabled=false;

		EnableFullMapPanel(true);
	}

	public void OnDisableFullMapClick(){
		EnableFullMapPanel(false);
	}

	private void EnableFullMapPanel(bool enable){
		SetFullMapVisibility(enable);

		// The unit HUD, minimap and info panel are always in the opposite state to the full map.
		UnitHUD.Instance.enabled = !enable;

		sceneObjects.minimapPanel.SetActive( !enable );
		GameMenu.Instance.panelInfo.SetActive( !enable );

	}

	public void SetFullMapVisibility(bool enable)
	{
		// Before hiding the full map the local unit's minimap position is set, and afterwards its
		// mark is removed.
		if (Minimap.Instance != null && !enable )
		{
			Player local = Player.GetLocal ();
			Minimap.Instance.SetUnitPosition (local.online, true);
		}

		sceneObjects.fullMap.SetActive(enable);
		fullMapPanel.gameObject.SetActive(enable);

		if (!enable && Minimap.Instance != null) {
			Minimap.Instance.RemoveMark (Player.GetLocal ().online.networkPlayer.id);
		}
	}
}
