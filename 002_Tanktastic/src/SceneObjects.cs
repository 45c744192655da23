/*
 * Holds references to the scene's HUD widgets, on-screen controls, panels, prefabs and map
 * textures in public fields, which Unity serializes so they can be assigned in the Inspector. It
 * also publishes itself through a static Instance property, so other scripts can reach these
 * references without searching the scene. Awake is its only logic.
 */
using Jboy;
using UnityEngine;

public class SceneObjects : MonoBehaviour {
    public UISlider ProgressBarReload;
    public UILabel reloadingLabel3d;
    public UISlider GameLife;
    public UILabel healthLabel3d;

    public UISlider ProgressBarReloadFPS;
    public UILabel reloadingLabelFPS;
    public UISlider GameLifeFPS;
    public UILabel healthLabelFPS;
    public UISprite imgTeamTwo;
    public UISprite imgTeamOne;
    public UISprite imgTeamTwoStatistics;
    public UISprite imgTeamOneStatistics;

    public UISlider zoomSlider;
    public UILabel zoomLabel;

    public UILabel GameScore;

    public UISlider slrUserScore;
    public UILabel lblScoreTeamOne;
    public UILabel lblScoreTeamTwo;
    public GameObject objScoreTeamOne;
    public GameObject objScoreTeamTwo;

    /// <summary>
    /// Assigned only in Awake, so it stays null until this component has awoken. If several copies
    /// exist, the last one to run Awake overwrites the earlier ones. The private setter keeps other
    /// classes from replacing it.
    /// </summary>
    public static SceneObjects Instance { get; private set; }
    public UILabel lblUserGoldCoins;
    public UILabel lblUserCount;
    public UISprite imgPremium;
    public UILabel lblUserSilverCoins;
    public UISprite imgRank;
    public UILabel UIRoomName;

    public Minimap minimap;
    /// <summary>
    /// Unity runs Awake on every active object in a loading scene before any Start. Code that reads
    /// Instance from Start therefore finds it set, while code that reads it from another Awake may
    /// not.
    /// </summary>
    private void Awake() { Instance = this; }
	public VCAnalogJoystickBase joystick;
	public VCAnalogJoystickBase touchpad;
	public VCButtonBase btFirePrimary;
	public VCButtonBase btFireSecondary;
	public VCButtonBase btChangeCameraMode;
    public VCButtonBase btShootSmoke;
    public VCButtonBase btRadio;
    public VCButtonBase btNightVision;
    public Transform imgBtFirePrimary;
    public Transform imgBtFireSecondary;
    public UISprite imgChangeCameraMode;
    public Transform imgLeftJoystick;
    public Transform imgChat; 
    public Transform imgSmoke;
    public Transform imgNightVision;
    public Transform imgRadio;
    public UIButton btnSpawn;
    public UIButton btnSpawnChat;

    public UILabel lblTimeLeft;
    public UISprite imgGoal;
    public UILabel lblGoal;
    public GameObject objGoal;
	public GameObject objBtnStatistics;
    public GameObject objBtnMenu;
    public UICamera NGUICamera;
	public GameObject fullMapCamera;
    public LoadingPanel loadingPanel;

    public Game game;
    public ShowHudText showHudText;
    public MessageItemClient messageItemClient;
	public PlayersStatistics playersStatistics;

    public GameObject crosshair;
    public GameObject crosshairFps;
    public GameObject crosshair3d;
	public GameObject MainMenu;

	public GameObject GamePanel;
	public GameObject PanelExit;
	public GameObject PanelBorderFPS;
	public GameObject minimapPanel;

	public GameObject panelWeapons;
	public GameObject weaponsItem;

	public GameObject chassisIconGO;
	public GameObject turretIconGO;

    public GameObject Shell;
    public GameObject deathExplosion;
    public GameObject Bonus;
	public UITexture map;
	public Texture[] maps;
    public GameObject[] gameObjectsInactiveDefault;

	public GameObject fullMap;
	public GameObject fullMapPanel;

	/// <summary>
	/// Each array starts with four null slots. A serialized value stored for the component replaces
	/// this initializer, so the length seen at runtime can differ from four.
	/// </summary>
	public UISprite[] brokenGlassSprites = new UISprite[4];
	public UISprite[] bloodSprites  = new UISprite[4];

	/// <summary>
	/// Each module object here shares its name with one label below (Track, Engine, Turret, Weapon,
	/// Fire). Nothing in this class links the two, so each pair has to be assigned separately.
	/// </summary>
	public GameObject objModulTrack;
	public GameObject objModulEngine;
	public GameObject objModulTurret;
	public GameObject objModulWeapon;
	public GameObject objModulFire;


	public UILabel lblModulTrack;
	public UILabel lblModulEngine;
	public UILabel lblModulTurret;
	public UILabel lblModulWeapon;
	public UILabel lblModulFire;
}
