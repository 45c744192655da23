using System;
using static GameData;
using static GameData.Vehicles;
using System.Collections.Generic;
using Tanktastic;
using System.Linq;
using GALLETIX;
using uLink;
using uLobby;
using UnityEngine;

// class that supports the communications between the various scenes of the game
// all game scenes carry this script in order to communicate with the network
// as a responsible of various decisions
public class OnlineClient: uLink.MonoBehaviour {
    /// <summary>
    /// Stored base plus Time.time seconds; a base of 12:00:00 read at Time.time 30 gives 12:00:30.
    /// </summary>
    public static DateTime ServerTime {
        get {
            return _serverTime.AddSeconds(Time.time);
        }
        set {
            _serverTime = value;
        }
    }
    public static OnlineClient Instance { get; private set; }
    // Mantiene referencia con la escena de juego activa
    public static ActiveScene activeScene = ActiveScene.Default;
    private static DateTime _serverTime = DateTime.Now;
    // Instancia del server
    public static ServerInstance serverInstance = null;
    public static GameMode gameMode = GameMode.DM;
    public static TimeMode timeMode = TimeMode.DayTime;
    public static float timeShift = 0f;
    public static bool serverInstanceNull {
        get {
            return serverInstance == null;
        }
    }
    public static bool serverInstanceNotNull {
        get {
            return serverInstance != null;
        }
    }


    
    /// <summary>
    /// Versión del juego informada por el lobby
    /// </summary>
    public ushort lobbyVersion;
    public List<News> news;
    




    protected void Awake() {
        // Only the first instance survives; later copies destroy their whole GameObject.
        if (Instance != null) {
            Destroy(gameObject);
            return;
        }
        // Crea la instancia
        Instance = this;
        // Mantiene la instancia entre las diferentes escenas
        DontDestroyOnLoad(this);
        Lobby.AddListener(this);
    }

    protected void Start() {
        AccountManager.OnAccountLoggedIn += OnAccountLoggedIn;
        AccountManager.OnAccountLoggedOut += OnAccountLoggedOut;
    }

    /// <summary>
    /// Setting 1, the default, allows shader LOD up to 1000; any other value caps it at 900,
    /// dropping subshaders above that.
    /// </summary>
    protected void OnLevelWasLoaded(int level) {
        // hacer que las unidades se mantengan iluminadas en el garaje y menús
        // al asignar el impacto de la luz en los shaders y su calidad
        Shader.Find("Tanktastic/Unit with Camouflage Advanced").maximumLOD = (PlayerPrefs.GetInt("settings.graphics.units", 1) == 1) ? 1000 : 900;
    }

    #region Account Events
    private void OnAccountLoggedIn(Profile profile) {
        // Clearing first leaves the new profile as the only player, marked local.
        Player.Clear();
        Player.Add(new Player() {
            profile = profile,
            local = true,
            online = {
                device = Preferences.Devices.Android
            }
        });
    }

    private void OnAccountLoggedOut(Profile account) {
        // Tweak this if we need to support more screens
        switch (activeScene) {
            case ActiveScene.Login: break;
            case ActiveScene.Garage: {
                    Garage.Instance.DisconnectedFromLobby();
                }
                break;
            case ActiveScene.Battle: {
                    Game.Instance.DisconnectedFromLobby();
                }
                break;
        }
    }
    #endregion
    #region Client Events

    public void PlayerConnected(Player player) {
        Game.Instance.PlayerConnected(player);
    }

    public void PlayerDisconnected(Player player) {
        // Game is told only in battle, and before removal so it can still find the player.
        if(activeScene == ActiveScene.Battle)
            Game.Instance.PlayerDisconnected(player);
        Player.Remove(player); // Remove the player from the database
        Debug.Log("PlayerDisconnected");
    }
    #endregion
    #region Server Events
    [RPC]
    public void LoadNews(News[] array, bool dummy, LobbyMessageInfo info) {
        news = array.ToList();
        // News is shown only when the list is non-empty and on the login scene, which must have a
        // "Scripts" object holding Login.
        if(news.Count > 0 && activeScene == ActiveScene.Login) {
            GameObject.Find("Scripts").GetComponent<Login>().ShowNews();
        }
    }
    [RPC]
    public void OnRequestVersion(ushort gameVersionCode, ushort assetsVersionCode, uint standaloneCrc, uint androidCrc, uint iosCrc, LobbyMessageInfo info) {
        lobbyVersion = gameVersionCode;
        Preferences.assetsVersion = assetsVersionCode;
        // The assets CRC kept is the Android one.
        Preferences.assetsCrc = androidCrc;
    }

    [RPC]
    public void SetServerTime(DateTime time)
    {
        ServerTime = time;
    }
    /*
		 * Acciones relacionadas con la compra de cualquier cosa en el hangar virtual o armería
		 */
    [RPC]
    public void OnPurchaseUnit(Species species, bool success) {
        // The receiver gets a single object[] argument holding the species, then the success flag.
        GameObject.Find("Scripts").SendMessage("OnInventoryPurchaseComplete", new object[] { species, success });
    }
    #endregion
    #region Game Events
    public void uLink_OnDisconnectedFromServer(uLink.NetworkDisconnection mode) {
        // Cleared before Game is notified, so serverInstanceNull is already true during its
        // callback.
        Player.Clear();
        serverInstance = null;
        Game.Instance.DisconnectedFromServer();
    }
    /*
		 * Actualiza la unidad en el hangar virtual o en la armería
		 * @param  byte index
		 */
    [RPC]
    public void OnSelectUnit(byte index) {

    }
    /*
		 * Gestiona la unidad histórica seleccionada en armería o en hangar virtual
		 * @param  byte index
		 */
    public void SelectUnit(byte index) {
        // informa del cambio a los observadores
        Lobby.RPC("SelectUnit", Lobby.lobby, index);
    }
    #endregion
    public void uLobby_OnDisconnected() {
        // Set the version to zero
        // We let the game manager perform the version checks
        lobbyVersion = 0;

        // Same per-scene dispatch as on account logout.
        switch (activeScene) {
            case ActiveScene.Login: break;
            case ActiveScene.Garage: {
                    Garage.Instance.DisconnectedFromLobby();
                }
                break;
            case ActiveScene.Battle: {
                    Game.Instance.DisconnectedFromLobby();
                }
                break;
        }
    }
    /// <summary>
    /// Default is the value before any scene sets it, and the disconnect handlers ignore it.
    /// </summary>
    public enum ActiveScene: byte {
        Default,
        Login,
        Garage,
        Battle,
    }
}
