using Type = System.Type;
using System.IO;
using System.Reflection;
using Tanktastic;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the game as the host does: a fresh engine, the scene table, scene 0 and one frame.
public static class Start
{
	public static void Scene0() {
		ForgetStatics();
		Engine.Reset();
		uLink.Network.Reset();
		uLobby.Lobby.Reset();
		Servers.LobbyServer.Install();
		PlayerPrefs.UseFile(Path.Combine(Path.GetTempPath(), "game-tests-prefs.json"));
		PlayerPrefs.DeleteAll();
		Scenes.Register();
		Application.LoadLevel(0);
		Engine.Step();
	}

	// As in a new process: the game's static events hold no handler of an earlier test's screens (Engine.Reset
	// runs no OnDestroy), and the managers' static channels, invitations, notifications, clan and room are empty.
	static void ForgetStatics() {
		foreach (Type type in typeof(Garage).Assembly.GetTypes())
			foreach (EventInfo e in type.GetEvents(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
				type.GetField(e.Name, BindingFlags.Static | BindingFlags.NonPublic)?.SetValue(null, null);
		ChatManager.Channels.Clear();
		FriendManager.invitations.Clear();
		NotificationManager.Reset();
		typeof(ClanManager).GetProperty("clan").SetValue(null, null);
		OnlineClient.serverInstance = null;
	}

	// Registers a new account on the login screen, logs in, and waits until the garage is shown.
	public static Garage Garage(string name = "tanker") {
		Register(name).OnLoginClick();
		Engine.Run(3);
		return global::Garage.Instance;
	}

	// Scene 0 with a new account registered on its login screen, which then holds it in its login fields.
	public static Login Register(string name) {
		Scene0();
		Engine.Run(1);
		Login login = Object.FindObjectOfType<Login>();
		login.OnShowRegistrationPanelClick();
		login.RegistrationEmailInput.value = name + "@example.com";
		login.RegistrationUsernameInput.value = name;
		login.RegistrationPasswordInput.value = "secret12";
		login.RegistrationPasswordConfirmationInput.value = "secret12";
		login.OnRegistrationClick();
		Engine.Run(1);
		return login;
	}

	// Another player's client sends a request from its peer; the lobby stand-in answers on the next frame.
	public static void Send(uLobby.LobbyPeer peer, string request, params object[] args) {
		uLink.BitStream stream = new uLink.BitStream();
		foreach (object arg in args)
			stream.Write(arg);
		Servers.LobbyServer.Instance.OnRPC(peer, request, stream);
		Engine.Step();
	}

	// Clicks a widget as NGUI does: it is the selected object while its onClick list runs.
	public static void Click(GameObject widget) {
		UICamera.selectedObject = widget;
		foreach (Component part in widget.GetComponents<Component>())
			if (part is UIButton || part is UIEventTrigger)
				EventDelegate.Execute(part is UIButton ? ((UIButton)part).onClick : ((UIEventTrigger)part).onClick);
	}
}

public class StartTests
{
	[Fact]
	public void HostLoadsLoginSceneAndRunsFrames() {
		Start.Scene0();
		Engine.Run(1);
		Assert.Equal("Login", Application.loadedLevelName);
		Assert.NotNull(Object.FindObjectOfType<Login>());
		Assert.NotNull(OnlineClient.Instance);
		Assert.NotNull(Object.FindObjectOfType<InputManager>());
		Assert.NotNull(MessageInfo.Instance);
		Assert.Equal("game-version 1.21", GameObject.Find("Scripts").GetComponent<Login>().LabelVersion.text);
		Assert.Empty(Engine.errors);
	}
}
