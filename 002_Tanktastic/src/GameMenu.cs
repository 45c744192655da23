/*
 * Drives the in-game menu: it restores each on-screen control's saved size and position from
 * PlayerPrefs when the scene starts, and it switches between the chat, player statistics, friends
 * and round-results panels. nowShowing records which panel is open. The chat and friends handlers
 * first call disablePanel to close the panel that nowShowing names, then open their own panel, so
 * only one of these panels is tracked as open at a time. EnableGameInterface swaps the in-game HUD
 * and the main menu, always setting them to opposite active states. Other scripts reach the menu
 * through the static Instance set in Awake.
 */
using UnityEngine;

public class GameMenu : MonoBehaviour
{

    /// <summary>
    /// Byte-backed list of the panels nowShowing can name. Default is the zero value and means none
    /// of the handled panels is open. Game has no case in disablePanel, so closing it does nothing.
    /// </summary>
    public enum GameMenuItems : byte
    {
        Default = 0,
        PlayersStatistics,
        Chat,
        Game,
        Friends,
        RoundResults
    }

    /// <summary>
    /// Panel currently treated as open. disablePanel reads this value to decide what to close but
    /// never resets it, so each opener must assign it.
    /// </summary>
    public GameMenuItems nowShowing = GameMenuItems.Default;
    public Chat _Chat;

    public GameObject               gamePanel;
    public GameObject               mainMenu;
    public GameObject               panelInfo;
    public GameObject               panelFriends;
    public GameObject               panelRoundResults;

    public GameObject objBtnChat;

    /// <summary>
    /// Set by the last GameMenu to run Awake; the assignment has no duplicate check, unlike
    /// Minimap's.
    /// </summary>
    public static GameMenu Instance
    {
        get; private set;
    }

    void Awake()
    {
        Instance = this;
       
        // Forces the chat, round-results and friends objects active at wake-up, whatever their
        // state in the scene. The round-results panel is later hidden only by disablePanel setting
        // it inactive.
        _Chat.gameObject.SetActive(true); 
       
        panelRoundResults.SetActive(true);
        panelFriends.SetActive(true);
    }

    /// <summary>
    /// Applies the player's saved layout to each control, using a size key and X/Y position keys
    /// under settings.control.&lt;name&gt;. A size of 0 is the default when the key is absent and
    /// leaves the scene size unchanged. -2000 is the default for positions, so a control moves only
    /// when both coordinates differ from -2000. For most buttons the sprite becomes size×size and
    /// the parent's BoxCollider gets the same size, so the touch area matches the image.
    /// SceneObjects.Instance and every object it references must exist when this runs.
    /// </summary>
    void InitializeControlPosition()
    {
        float x;
        float y;
        float size;

        // Fire primary
        size = PlayerPrefs.GetFloat("settings.control.fire_primary.size", 0);
        if (size != 0)
        {
            SceneObjects.Instance.imgBtFirePrimary.GetComponent<UISprite>().width = Mathf.RoundToInt(size);
            SceneObjects.Instance.imgBtFirePrimary.GetComponent<UISprite>().height = Mathf.RoundToInt(size);
            SceneObjects.Instance.imgBtFirePrimary.parent.GetComponent<BoxCollider>().size = new Vector3(size, size, 0);
        }
        x = PlayerPrefs.GetFloat("settings.control.fire_primary.positionX", -2000);
        y = PlayerPrefs.GetFloat("settings.control.fire_primary.positionY", -2000);
        if (x != -2000 && y != -2000)
        {
            // Only x and y come from the saved keys; z keeps its current value.
            SceneObjects.Instance.btFirePrimary.transform.localPosition =
                new Vector3(x, y, SceneObjects.Instance.btFirePrimary.transform.localPosition.z);
        }

        // Fire secondary
        size = PlayerPrefs.GetFloat("settings.control.fire_secondary.size", 0);
        if (size != 0)
        {
            SceneObjects.Instance.imgBtFireSecondary.GetComponent<UISprite>().width = Mathf.RoundToInt(size);
            SceneObjects.Instance.imgBtFireSecondary.GetComponent<UISprite>().height = Mathf.RoundToInt(size);
            SceneObjects.Instance.imgBtFireSecondary.parent.GetComponent<BoxCollider>().size = new Vector3(size, size, 0);
        }
        x = PlayerPrefs.GetFloat("settings.control.fire_secondary.positionX", -2000);
        y = PlayerPrefs.GetFloat("settings.control.fire_secondary.positionY", -2000);
        if (x != -2000 && y != -2000)
        {
            SceneObjects.Instance.btFireSecondary.transform.localPosition =
                new Vector3(x, y, SceneObjects.Instance.btFireSecondary.transform.localPosition.z);
        }

        // Camera mode
        size = PlayerPrefs.GetFloat("settings.control.camera_mode.size", 0);
        if (size != 0)
        {
            SceneObjects.Instance.imgChangeCameraMode.GetComponent<UISprite>().width = Mathf.RoundToInt(size);
            SceneObjects.Instance.imgChangeCameraMode.GetComponent<UISprite>().height = Mathf.RoundToInt(size);
            SceneObjects.Instance.imgChangeCameraMode.transform.parent.GetComponent<BoxCollider>().size = new Vector3(size, size, 0);
        }
        x = PlayerPrefs.GetFloat("settings.control.camera_mode.positionX", -2000);
        y = PlayerPrefs.GetFloat("settings.control.camera_mode.positionY", -2000);
        if (x != -2000 && y != -2000)
        {
            SceneObjects.Instance.btChangeCameraMode.transform.localPosition =
                new Vector3(x, y, SceneObjects.Instance.btChangeCameraMode.transform.localPosition.z);
        }

        // Disappear
        size = PlayerPrefs.GetFloat("settings.control.smoke.size", 0);
        if (size != 0)
        {
            SceneObjects.Instance.imgSmoke.GetComponent<UISprite>().width = Mathf.RoundToInt(size);
            SceneObjects.Instance.imgSmoke.GetComponent<UISprite>().height = Mathf.RoundToInt(size);
            SceneObjects.Instance.imgSmoke.transform.parent.GetComponent<BoxCollider>().size = new Vector3(size, size, 0);
        }
        x = PlayerPrefs.GetFloat("settings.control.smoke.positionX", -2000);
        y = PlayerPrefs.GetFloat("settings.control.smoke.positionY", -2000);
        if (x != -2000 && y != -2000)
        {
            SceneObjects.Instance.btShootSmoke.transform.localPosition =
                new Vector3(x, y, SceneObjects.Instance.btShootSmoke.transform.localPosition.z);
        }

        // Minimap
        size = PlayerPrefs.GetFloat("settings.control.minimap.size", 0);
        if (size != 0)
        {
            // The minimap is scaled rather than resized. The size is divided by 250, so a stored
            // 500 gives scale 2 and 125 gives 0.5; the z scale is set to 0.
            SceneObjects.Instance.minimap.transform.localScale =
                new Vector3(size / 250, size / 250, 0);
        }
        x = PlayerPrefs.GetFloat("settings.control.minimap.positionX", -2000);
        y = PlayerPrefs.GetFloat("settings.control.minimap.positionY", -2000);
        if (x != -2000 && y != -2000)
        {
            SceneObjects.Instance.minimap.transform.localPosition =
                new Vector3(x, y, SceneObjects.Instance.minimap.transform.localPosition.z);
        }

        // Left joystick
        size = PlayerPrefs.GetFloat("settings.control.left_joystick.size", 0);
        if (size != 0)
        {
            SceneObjects.Instance.imgLeftJoystick.GetComponent<UISprite>().width = Mathf.RoundToInt(size);
            SceneObjects.Instance.imgLeftJoystick.GetComponent<UISprite>().height = Mathf.RoundToInt(size);
            // The drag limit is half the sprite size: size 200 caps the drag magnitude at 100
            // pixels.
            SceneObjects.Instance.joystick.dragDeltaMagnitudeMaxPixels = size/2;
        }
        x = PlayerPrefs.GetFloat("settings.control.left_joystick.positionX", -2000);
        y = PlayerPrefs.GetFloat("settings.control.left_joystick.positionY", -2000);
        if (x != -2000 && y != -2000)
        {
            SceneObjects.Instance.joystick.transform.localPosition =
                new Vector3(x, y, SceneObjects.Instance.joystick.transform.localPosition.z);
        }

        // Applied whether or not a size or position was stored. With DynamicJoystick at 0, the
        // joystick is placed where the touch lands and hidden while idle. Any other value keeps it
        // fixed and always visible.
        SceneObjects.Instance.joystick.positionAtTouchLocation = Preferences.DynamicJoystick == 0;
        SceneObjects.Instance.joystick.visibleWhenNotActive = !SceneObjects.Instance.joystick.positionAtTouchLocation;

        // Chat
        size = PlayerPrefs.GetFloat("settings.control.chat.size", 0);
        if (size != 0)
        {
            // Only the chat sprite is resized; no collider is touched.
            SceneObjects.Instance.imgChat.GetComponent<UISprite>().width = Mathf.RoundToInt(size);
            SceneObjects.Instance.imgChat.GetComponent<UISprite>().height = Mathf.RoundToInt(size);
        }
        x = PlayerPrefs.GetFloat("settings.control.chat.positionX", -2000);
        y = PlayerPrefs.GetFloat("settings.control.chat.positionY", -2000);
        if (x != -2000 && y != -2000)
        {
            // imgChat itself is moved, not a separate button object as with the other controls.
            SceneObjects.Instance.imgChat.localPosition =
                new Vector3(x, y, SceneObjects.Instance.imgChat.localPosition.z);
        }

        // Chat window
        size = PlayerPrefs.GetFloat("settings.control.chat_window.size", 0);
        if (size != 0)
        {
            // The text area is twice as wide as it is tall: size 300 gives a 300×150 label.
            // lblTemp only gets the width.
            SceneObjects.Instance.messageItemClient.textLabel.width = Mathf.RoundToInt(size);
            SceneObjects.Instance.messageItemClient.textLabel.height = Mathf.RoundToInt(size / 2);
            SceneObjects.Instance.messageItemClient.lblTemp.width = Mathf.RoundToInt(size);
        }
        x = PlayerPrefs.GetFloat("settings.control.chat_window.positionX", -2000);
        y = PlayerPrefs.GetFloat("settings.control.chat_window.positionY", -2000);
        if (x != -2000 && y != -2000)
        {
            // z is forced to 0 here rather than kept.
            SceneObjects.Instance.messageItemClient.TextList.transform.localPosition =
                new Vector3(x, y, 0);
        }

        // Night vision
        size = PlayerPrefs.GetFloat("settings.control.night_vision.size", 0);
        if (size != 0)
        {
            SceneObjects.Instance.imgNightVision.GetComponent<UIWidget>().width = Mathf.RoundToInt(size);
            // Height is size divided by 1.244, while the collider uses the unrounded values. For
            // example, size 124.4 gives a 124×100 widget.
            SceneObjects.Instance.imgNightVision.GetComponent<UIWidget>().height = Mathf.RoundToInt(size / 1.244f);
            SceneObjects.Instance.imgNightVision.transform.parent.GetComponent<BoxCollider>().size = new Vector3(size, size / 1.244f, 0);
        }
        x = PlayerPrefs.GetFloat("settings.control.night_vision.positionX", -2000);
        y = PlayerPrefs.GetFloat("settings.control.night_vision.positionY", -2000);
        if (x != -2000 && y != -2000)
        {
            // As with the chat window, z is forced to 0.
            SceneObjects.Instance.btNightVision.transform.localPosition =
                new Vector3(x, y, 0);
        }

        // Radio
        
        size = PlayerPrefs.GetFloat("settings.control.radio.size", 0);
        if (size != 0)
        {
            SceneObjects.Instance.imgRadio.GetComponent<UISprite>().width = Mathf.RoundToInt(size);
            SceneObjects.Instance.imgRadio.GetComponent<UISprite>().height = Mathf.RoundToInt(size);
            SceneObjects.Instance.imgRadio.transform.parent.GetComponent<BoxCollider>().size = new Vector3(size, size, 0);
        }
        x = PlayerPrefs.GetFloat("settings.control.radio.positionX", -2000);
        y = PlayerPrefs.GetFloat("settings.control.radio.positionY", -2000);
        if (x != -2000 && y != -2000)
        {
            SceneObjects.Instance.btRadio.transform.localPosition =
                new Vector3(x, y, SceneObjects.Instance.btRadio.transform.localPosition.z);
        }
    }

	// Use this for initialization
	void Start () 
    {
        // The layout is applied once, at Start, so changes to the saved keys only show when the
        // scene starts again.
        InitializeControlPosition();
	}

    public void OnChatClick()
    {
        // Repeated clicks while the chat is already open do nothing.
        if (nowShowing != GameMenuItems.Chat)
        {
            // When coming from the game view, the HUD is hidden and the main menu shown first.
            // This step is skipped if the main menu is already up.
            if (!mainMenu.activeSelf)
            {
                EnableGameInterface(false);
            }

            // Closes whatever panel nowShowing names before the field is overwritten with Chat.
            disablePanel();
            nowShowing = GameMenuItems.Chat;
            _Chat.EnableChat();

            // The chat button is recorded only when the chat is actually opened, not on repeated
            // clicks.
            Game._previousSelectedObject = objBtnChat;

            
        }
    }

    /// <summary>
    /// nowShowing is set by EnablePanelStatistics, so a later disablePanel closes the statistics.
    /// </summary>
    public void OnPlayersStatisticsClick()
    {
        if (nowShowing != GameMenuItems.PlayersStatistics)
        {
            // Unlike the chat handler, this one neither hides the game interface nor sets
            // nowShowing itself.
            disablePanel();
            Game.Instance.playersStatistics.EnablePanelStatistics();
        }
    }

    public void OnFriendsClick()
    {
        if (nowShowing != GameMenuItems.Friends)
        {
            // Friends opens over whatever view is showing; the game interface is left as it is.
            disablePanel();
            nowShowing = GameMenuItems.Friends;
            panelFriends.GetComponent<FriendsPanel>().EnableFriends();
        }
    }

    /// <summary>
    /// Closes the panel named by nowShowing and leaves the field unchanged, so afterwards it still
    /// names the closed panel until a caller assigns a new one. Default and Game close nothing.
    /// </summary>
    public void disablePanel()
    {
        switch (nowShowing)
        {
            case GameMenuItems.Chat:
                _Chat.DisableChat();
                break;
            case GameMenuItems.PlayersStatistics:
                 Game.Instance.playersStatistics.DisablePanelStatistics();
                break;
            case GameMenuItems.Friends:
                panelFriends.GetComponent<FriendsPanel>().DisableFriends();
                break;
            // Round results have no disable method of their own here; the panel object is simply
            // deactivated.
            case GameMenuItems.RoundResults:
                panelRoundResults.SetActive(false);
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Passing true shows the HUD, the info panel and the game panel and hides the main menu; false
    /// does the opposite. The full map is closed first in both cases.
    /// </summary>
    public void EnableGameInterface(bool value)
    {
        if (  Game.Instance.fullMapPanel.activeSelf)
        {
            Game.Instance.SetFullMapVisibility(false);
        }

        UnitHUD.Instance.enabled = value; //enable/disable Hp, Exp, and other panels
        panelInfo.SetActive(value);
        gamePanel.SetActive(value);
        mainMenu.SetActive(!value);
    }
}
