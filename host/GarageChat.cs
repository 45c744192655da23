// The garage's chat and friends panels: the objects of Chat and FriendsPanel that a job reaches by name or shares.
using UnityEngine;

public static partial class Scenes
{
	static partial void GarageChat() {
		Garage garage = GameObject.Find("Scripts").GetComponent<Garage>();
		garage.panelChat = SceneTable.Create("UI Root/Chat", typeof(Chat));
		garage.panelFriends = SceneTable.Create("UI Root/Friends", typeof(FriendsPanel));
		Chat chat = garage.panelChat.GetComponent<Chat>();

		chat.TabItem = ChatTabItem();

		// The panel that a click on a message opens, with the staff's command panels that Chat shows by level.
		chat.panelInfo = SceneTable.Create("UI Root/Chat/Info");
		chat.lblUserID = Widget<UILabel>("UI Root/Chat/Info/Label - User");
		ChatButton("UI Root/Chat/Info/Button - Invite", chat.OnSendFriendInvitationClick);
		ChatButton("UI Root/Chat/Info/Button - Close", chat.OnClosePanelInfoClick);
		chat.panelCommandSubmoderator = SceneTable.Create("UI Root/Chat/Info/Submoderator");
		chat.lblMute = Widget<UILabel>("UI Root/Chat/Info/Submoderator/Label - Mute");
		chat.lblMute.text = "0";
		chat.slrMute = Widget<UISlider>("UI Root/Chat/Info/Submoderator/Slider - Mute");
		ChatButton("UI Root/Chat/Info/Submoderator/Button - Mute", chat.OnCommandMuteClick);
		ChatButton("UI Root/Chat/Info/Submoderator/Button - Unmute", chat.OnCommandUnmuteClick);
		chat.panelCommandModerator = SceneTable.Create("UI Root/Chat/Info/Moderator");
		ChatButton("UI Root/Chat/Info/Moderator/Button - Kick", chat.OnCommandKickClick);
		ChatButton("UI Root/Chat/Info/Moderator/Button - Ban", chat.OnCommandBanClick);
		chat.panelCommandAdministrator = SceneTable.Create("UI Root/Chat/Info/Administrator");
		ChatButton("UI Root/Chat/Info/Administrator/Button - Block Device", chat.OnCommandBlockDeviceClick);
		chat.panelCommandSubmoderator.SetActive(false);
		chat.panelCommandModerator.SetActive(false);
		chat.panelCommandAdministrator.SetActive(false);
		chat.panelInfo.SetActive(false);
	}

	// A chat tab, in the garage's chat and the battle's: its name, its blink for new messages, and a close button
	// whose clicked part, two levels under the tab, plays the tab's scale tween.
	static GameObject ChatTabItem() {
		GameObject tab = PrefabTable.Create(null, "TabItem", typeof(UISprite), typeof(UIEventTrigger), typeof(TweenColor), typeof(TweenScale));
		tab.GetComponent<TweenColor>().enabled = false;
		TweenScale close = tab.GetComponent<TweenScale>();
		close.to = Vector3.zero;
		close.duration = 0.2f;
		close.enabled = false;
		PrefabTable.Create(tab, "Label - Tabname", typeof(UILabel));
		PrefabTable.Create(tab, "Button - Close", typeof(UISprite));
		PrefabTable.Create(tab, "Button - Close/Background", typeof(UIPlayTween)).GetComponent<UIPlayTween>().tweenTarget = tab;
		return tab;
	}

	static void ChatButton(string path, EventDelegate.Callback onClick) {
		EventDelegate.Add(SceneTable.Create(path, typeof(UIButton)).GetComponent<UIButton>().onClick, onClick);
	}
}
