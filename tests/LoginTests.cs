/*
 * Drives the Login scene against the in-process lobby: the button's connection states, a version
 * mismatch, news, registration and login with their error messages, password reset, exit,
 * community links and language choice. Connected loads the scene and runs one second so that
 * connecting and the update check finish. Message clears the shared message label, runs a click
 * and one second, and returns what the label shows, so an empty result means no message appeared.
 * Register and LogIn fill the panel inputs and go through Message. Urls captures console output
 * while clicks run, because opened links are printed as OpenURL lines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Servers;
using UnityEngine;
using Xunit;

public class LoginTests
{
	static Login Connected() {
		Start.Scene0();
		Engine.Run(1);
		return UnityEngine.Object.FindObjectOfType<Login>();
	}

	static UILabel Button(Login login) {
		// The button's text is the label on its first child.
		return login.LoginButton.transform.GetChild(0).GetComponent<UILabel>();
	}

	static string Message(Action click) {
		// Cleared first so that text left by an earlier call can't pass for this click's message.
		MessageInfo.Instance.lblMessage.text = "";
		click();
		Engine.Run(1);
		return MessageInfo.Instance.lblMessage.text;
	}

	static string Register(Login login, string email, string name, string password, string confirm) {
		login.OnShowRegistrationPanelClick();
		login.RegistrationEmailInput.value = email;
		login.RegistrationUsernameInput.value = name;
		login.RegistrationPasswordInput.value = password;
		login.RegistrationPasswordConfirmationInput.value = confirm;
		return Message(login.OnRegistrationClick);
	}

	static string LogIn(Login login, string name, string password) {
		login.LoginEmailInput.value = name;
		login.LoginPasswordInput.value = password;
		return Message(login.OnLoginClick);
	}

	static string Urls(Action clicks) {
		TextWriter console = Console.Out;
		StringWriter output = new StringWriter();
		Console.SetOut(output);
		// The console is restored even if a click throws.
		try { clicks(); } finally { Console.SetOut(console); }
		return output.ToString();
	}

	[Fact]
	public void ButtonGoesFromConnectingThroughUpdateCheckToEnter() {
		Start.Scene0();
		Login login = UnityEngine.Object.FindObjectOfType<Login>();
		List<string> seen = new List<string> { Button(login).text };
		Assert.False(login.LoginButton.GetComponent<UIButton>().isEnabled);
		// Only changes of the label are recorded, so the list shows the order of states, not how
		// many frames each lasted.
		for (int i = 0; i < 30; i++) {
			Engine.Step();
			if (seen[seen.Count - 1] != Button(login).text)
				seen.Add(Button(login).text);
		}
		Assert.Equal(new[] { "connecting-to-lobby", "update-check", "enter" }, seen);
		Assert.True(login.LoginButton.GetComponent<UIButton>().isEnabled);
		Assert.Equal("game-version 1.21", login.LabelVersion.text);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void OtherLobbyVersionTurnsLoginIntoStoreLink() {
		Start.Scene0();
		// A lobby version that differs from the client's turns the login button into an update
		// link.
		LobbyServer.Instance.version = 36;
		Engine.Run(1);
		Login login = UnityEngine.Object.FindObjectOfType<Login>();
		Assert.Equal("update-game", Button(login).text);
		login.LoginEmailInput.value = "tanker";
		login.LoginPasswordInput.value = "secret1";
		Assert.Contains("OpenURL: https://play.google.com/store/apps/details?id=com.example.game", Urls(() => { login.OnLoginClick(); Engine.Run(1); }));
		// The click only opens the store link: the scene stays on Login and no message is shown.
		Assert.Equal("Login", Application.loadedLevelName);
		Assert.Equal("", MessageInfo.Instance.lblMessage.text);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void NewsAreListedAfterConnect() {
		Login login = Connected();
		Transform news = login.NewsParent.transform;
		// Two news items, each built under its own path.
		Assert.Equal(2, news.childCount);
		Assert.Equal("Servers open", news.Find("News0/Background/Label - Title").GetComponent<UILabel>().text);
		Assert.Equal("Capture-the-flag rooms can now be opened from the garage.", news.Find("News1/Tween/Label - Description").GetComponent<UILabel>().text);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void RegistrationFillsLoginFieldsAndReturnsToLoginPanel() {
		Login login = Connected();
		Register(login, "Tanker@Example.org", "Tanker", "secret1", "secret1");
		Assert.Equal("Tanker", login.LoginEmailInput.value);
		Assert.Equal("secret1", login.LoginPasswordInput.value);
		Assert.True(login.panelLogin.activeSelf);
		Assert.False(login.panelRegistration.activeSelf);
		// The server stores the email in lower case and finds the account under its lowercased
		// name.
		Assert.Equal("tanker@example.org", LobbyServer.Instance.Find("tanker").email);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void LoginWithRightPasswordLoadsGarageAndKeepsCredentials() {
		Login login = Connected();
		Register(login, "t@example.org", "Tanker", "secret1", "secret1");
		// The email typed in other case and with a trailing space still logs in.
		LogIn(login, "T@Example.org ", "secret1");
		Assert.Equal("Garage", Application.loadedLevelName);
		// The typed value is saved as is, while the saved password differs from what was typed and
		// is not empty.
		Assert.Equal("T@Example.org ", PlayerPrefs.GetString("username"));
		Assert.NotEqual("secret1", PlayerPrefs.GetString("password"));
		Assert.NotEmpty(PlayerPrefs.GetString("password"));
		// The username is stored in lower case.
		Assert.Equal("tanker", Tanktastic.AccountManager.loggedInAccount.username);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void ResetPasswordShowsCheckEmailOnlyForKnownAccount() {
		Login login = Connected();
		Register(login, "t@example.org", "Tanker", "secret1", "secret1");
		login.OnShowResetPasswordPanelClick();
		login.ResetPasswordEmailInput.value = "nobody@example.org";
		// An unknown email shows no message and sets no reset date.
		Assert.Equal("", Message(login.OnResetPasswordClick));
		Assert.False(PlayerPrefs.HasKey("reset-password-date"));
		login.ResetPasswordEmailInput.value = "t@example.org";
		Assert.Equal("check-email", Message(login.OnResetPasswordClick));
		Assert.True(MessageInfo.Instance.panelMessage.activeSelf);
		Assert.True(PlayerPrefs.HasKey("reset-password-date"));
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void EscapeOpensExitPanelNoClosesItYesQuits() {
		Login login = Connected();
		// No on a hidden panel leaves it hidden.
		login.OnExitNoClick();
		Assert.False(login.panelExit.activeSelf);
		Input.Press(KeyCode.Escape);
		Engine.Step();
		Assert.True(login.panelExit.activeSelf);
		login.OnExitYesClick();
		Engine.Step();
		// Quitting comes after a delay: not in the next frame, but within 0.3 seconds.
		Assert.False(Application.quitRequested);
		Engine.Run(0.3f);
		Assert.True(Application.quitRequested);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void CommunityLinksOpenTheirPages() {
		Login login = Connected();
		Localization.language = "English";
		// Four clicks print four lines in click order; stripping the prefix and splitting on
		// newlines leaves the bare addresses.
		string english = Urls(() => { login.OnFacebookClick(); login.OnTwitterClick(); login.OnVkontakteClick(); login.OnForumClick(); });
		Localization.language = "Russian";
		// In Russian the forum link goes to a separate address.
		string russian = Urls(login.OnForumClick);
		Assert.Equal(new[] { "https://m.facebook.com/examplegame3d", "https://twitter.com/examplegame3d", "https://m.vk.com/examplegame3d", "http://forum.gamehost.example" },
			english.Replace("OpenURL: ", "").Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
		Assert.Equal("OpenURL: http://forum-ru.gamehost.example", russian.Trim());
	}

	[Fact]
	public void LanguageFollowsSystemLanguage() {
		Start.Scene0();
		// Each pass reloads level 0 so Login reads the system language again: German keeps German,
		// Belarusian maps to Russian, and Dutch falls back to English.
		foreach (var (system, expected) in new[] { (SystemLanguage.German, "German"), (SystemLanguage.Belarusian, "Russian"), (SystemLanguage.Dutch, "English") }) {
			Application.systemLanguage = system;
			Application.LoadLevel(0);
			Engine.Step();
			Assert.Equal(expected, Localization.language);
		}
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void RegistrationErrorsShowTheirMessage() {
		Login login = Connected();
		int seeded = LobbyServer.Instance.accounts.Count;
		// A mismatched confirmation, the word password, and a five-digit password all give
		// reg-error-8; an email without @ gives network-error; a one-letter name gives
		// reg-error-7.
		Assert.Equal("reg-error-8", Register(login, "t@example.org", "Tanker", "secret1", "secret2"));
		Assert.Equal("reg-error-8", Register(login, "t@example.org", "Tanker", "password", "password"));
		Assert.Equal("network-error", Register(login, "t.example.org", "Tanker", "secret1", "secret1"));
		Assert.Equal("reg-error-7", Register(login, "t@example.org", "T", "secret1", "secret1"));
		Assert.Equal("reg-error-8", Register(login, "t@example.org", "Tanker", "12345", "12345"));
		// None of the rejected registrations adds an account.
		Assert.Equal(seeded, LobbyServer.Instance.accounts.Count);
		Register(login, "t@example.org", "Tanker", "secret1", "secret1");
		// Once the account exists, reusing its email or its name in other case gives reg-error-6.
		Assert.Equal("reg-error-6", Register(login, "t@example.org", "Other", "secret1", "secret1"));
		Assert.Equal("reg-error-6", Register(login, "o@example.org", "TANKER", "secret1", "secret1"));
		Assert.Equal(seeded + 1, LobbyServer.Instance.accounts.Count);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void LoginErrorsShowTheirMessage() {
		Login login = Connected();
		Register(login, "t@example.org", "Tanker", "secret1", "secret1");
		// A wrong password and an unknown name give the same message.
		Assert.Equal("login-error-3", LogIn(login, "tanker", "wrong1"));
		Assert.Equal("login-error-3", LogIn(login, "nobody", "secret1"));
		Assert.Equal("network-error", LogIn(login, "tanker", ""));
		DateTime until = new DateTime(2099, 5, 6, 7, 8, 9);
		LobbyServer.Instance.Find("tanker").banned = until;
		// A banned account is told when its ban ends, and the login goes no further.
		Assert.Equal("You account is blocked till \n" + until, LogIn(login, "tanker", "secret1"));
		Assert.Equal("Login", Application.loadedLevelName);
		// A failed login saves no username.
		Assert.False(PlayerPrefs.HasKey("username"));
		Assert.Empty(Engine.errors);
	}
}
