/*
 * Exercises the garage's profile, settings and shop panels against the in-process lobby server,
 * and CommerceManager's purchase and free-coin requests. Each test starts from Start.Garage, then
 * calls panel handlers directly or sends typed host commands through Do. Where the lobby has to
 * answer, a frame runs before labels, PlayerPrefs or server accounts are checked.
 */
using System;
using System.Linq;
using Servers;
using Tanktastic;
using UnityEngine;
using Xunit;

// The garage's profile, settings and shop, tried as the host joins them, with the lobby stand-in's commerce requests.
public class GarageMenuTests
{
	// A typed host command and its frame.
	static void Do(string line) {
		// Steps the engine one frame only when Commands.Run returns false.
		if (!Commands.Run(line)) Engine.Step();
	}

	[Fact]
	public void ProfileShowsLabelsRanksAndRatingsFromTheLobbysAccounts() {
		Garage garage = Start.Garage();
		// An extra account with high daily and monthly ratings, so the tops of the lists are read
		// from the server's accounts rather than assumed.
		Profile ace = new Profile("ace", "ace@example.com") { Id = MongoDB.Bson.ObjectId.GenerateNewId(), dailyrating = 70, monthlyrating = 900 };
		LobbyServer.Instance.accounts.Add(ace);
		garage.OnPlayerProfileClick();
		PlayerProfile profile = garage.panelProfile.GetComponent<PlayerProfile>();
		Assert.Equal("tanker", profile.lblNickname.text);
		// The score label reads current score over the next threshold: 0 against ranks[1].
		Assert.Equal("0/" + Player.ranks[1], profile.lblPlayerScore.text);
		profile.OnShowRanksClick();
		Assert.Equal(Player.ranks.Length, profile.RanksParrent.transform.childCount);

		profile.OnShowRatingClick();
		Engine.Run(1);
		Profile top = LobbyServer.Instance.accounts.OrderByDescending(p => p.dailyrating).First();
		Transform first = profile.RatingParrent.transform.Find("Item 0");
		// The name label only has to end with the username.
		Assert.EndsWith(top.username, first.Find("Label - Name").GetComponent<UILabel>().text);
		Assert.Equal(top.dailyrating.ToString(), first.Find("Label - Amount").GetComponent<UILabel>().text);
		profile.OnMonthClick();
		Engine.Run(1);
		top = LobbyServer.Instance.accounts.OrderByDescending(p => p.monthlyrating).First();
		Assert.Equal(top.monthlyrating.ToString(), first.Find("Label - Amount").GetComponent<UILabel>().text);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void PasswordChangeIsSavedOrRefused() {
		Garage garage = Start.Garage();
		garage.OnPlayerProfileClick();
		PlayerProfile profile = garage.panelProfile.GetComponent<PlayerProfile>();
		string saved = PlayerPrefs.GetString("password");
		profile.OnShowChangePasswordClick();
		profile.password.value = profile.repassword.value = "newpass12";
		profile.OnSaveChangePasswordClick();
		Engine.Run(1);
		Assert.Equal("password-changed-success", MessageInfo.Instance.lblWarningMessage.text);
		// The prefs keep a changed value that is not the plain password, while the server account
		// holds the new password as its key.
		Assert.NotEqual(saved, PlayerPrefs.GetString("password"));
		Assert.NotEqual("newpass12", PlayerPrefs.GetString("password"));
		Assert.Equal("newpass12", LobbyServer.Instance.Find("tanker").Authenticators[0].key);

		// The form refuses a bad password itself; one that reaches the lobby is refused there.
		profile.OnShowChangePasswordClick();
		profile.password.value = profile.repassword.value = "a";
		profile.OnSaveChangePasswordClick();
		// reg-error-8 comes from the form itself, without a frame running.
		Assert.Equal("reg-error-8", MessageInfo.Instance.lblErrorMessage.text);
		// changeUserPassword goes straight to the lobby, which refuses "a" and keeps the old key.
		garage.changeUserPassword("a");
		Engine.Run(1);
		Assert.Equal("password-changed-error", MessageInfo.Instance.lblWarningMessage.text);
		Assert.Equal("newpass12", LobbyServer.Instance.Find("tanker").Authenticators[0].key);
	}

	[Fact]
	public void SettingsApplyWritesThePrefsAndBackRestores() {
		Garage garage = Start.Garage();
		Settings settings = garage.GetComponent<Settings>();
		garage.OnSettingsClick();
		settings.slrVolumeSound.value = 0.5f;
		settings.OnChangeVolumeSound();
		// Slider changes apply at once; Back restores the previous volume.
		Assert.Equal(0.5f, AudioListener.volume);
		settings.OnBackSettingsClick();
		Assert.Equal(1f, AudioListener.volume);
		Assert.Equal(Garage.MenuItem.MainMenu, garage.nowShowing);

		garage.OnSettingsClick();
		settings.OnGraphicsSettingsClick();
		Assert.True(settings.panelGraphics.activeSelf);
		Assert.False(settings.panelControls.activeSelf);
		settings.slrVolumeSound.value = 0.25f;
		settings.lstGraphicsQualityTextures.value = "low";
		settings.chkInversionTank.value = true;
		settings.OnApplySettingsClick();
		Assert.Equal(0.25f, PlayerPrefs.GetFloat("settings.sound.volume"));
		// Low textures map to masterTextureLimit 2, and the tank inversion checkbox maps to
		// InvertVertical −1.
		Assert.Equal(2, QualitySettings.masterTextureLimit);
		Assert.Equal(-1, Preferences.InvertVertical);
		Assert.False(settings.panelSettings.activeSelf);
	}

	[Fact]
	public void ControlPositionIsDraggedResizedSavedAndReadBack() {
		Garage garage = Start.Garage();
		garage.OnSettingsClick();
		Do("click Settings.OnControlsPositionClick");
		Do("click Settings/ControlsPosition/firePrimary");
		// Dragging from (100,100) to (130,110) moves fire_primary by (30,10), from −200,150 to
		// −170,160; slider value 0.5 gives size 150.
		Do("press Settings/ControlsPosition/firePrimary 100 100");
		Do("move 130 110");
		Do("release");
		Do("set SettingsControlsPosition.sliderControlSize 0.5");
		Do("click SettingsControlsPosition.OnSliderChangeSize");
		SettingsControlsPosition position = garage.GetComponent<Settings>()._SettingsControlsPosition;
		Do("click SettingsControlsPosition.OnSaveControlsPositionClick");
		// What the battle's GameMenu reads.
		Assert.Equal(-170f, PlayerPrefs.GetFloat("settings.control.fire_primary.positionX"));
		Assert.Equal(160f, PlayerPrefs.GetFloat("settings.control.fire_primary.positionY"));
		Assert.Equal(150f, PlayerPrefs.GetFloat("settings.control.fire_primary.size"));
		// A control that was not moved keeps its place in the layout.
		Assert.Equal(-90f, PlayerPrefs.GetFloat("settings.control.fire_secondary.positionX"));
		Assert.Equal(135f, PlayerPrefs.GetFloat("settings.control.fire_secondary.size"));

		// Loading defaults moves the widget back without touching the prefs;
		// EnableControlsPosition then reads the saved values again.
		position.OnLoadDefaultControlParametersClick();
		Assert.Equal(new Vector3(-200f, 150f, 0f), position.firePrimary.localPosition);
		position.EnableControlsPosition();
		Assert.Equal(new Vector3(-170f, 160f, 0f), position.firePrimary.localPosition);
		Assert.Equal(150, position.firePrimary.GetComponent<UISprite>().width);
	}

	[Fact]
	public void JoystickButtonIsAssignedByAPressedKeyAndDefaultsReturn() {
		Garage garage = Start.Garage();
		garage.OnSettingsClick();
		Do("click Settings.OnAssignJoystickButtonsClick");
		Do("click Settings/Joystick/primaryWeaponButton");
		SettingsJoystick joystick = garage.GetComponent<Settings>().panelJoystick.GetComponent<SettingsJoystick>();
		Assert.Equal("waiting-for-pressing", joystick.lblPrimaryWeapon.text);
		// The next pressed key becomes the binding, and both the label and Preferences take it.
		Do("key JoystickButton5");
		Assert.Equal("JoystickButton5", joystick.lblPrimaryWeapon.text);
		Assert.Equal((int)KeyCode.JoystickButton5, Preferences.primaryWeapon);
		// The default primary weapon button is JoystickButton6.
		joystick.OnDefaultJoystickClick();
		Assert.Equal((int)KeyCode.JoystickButton6, Preferences.primaryWeapon);
		Assert.Equal("JoystickButton6", joystick.lblPrimaryWeapon.text);
	}

	[Fact]
	public void PremiumFromTheShopIsNotPaid() {
		Garage garage = Start.Garage();
		garage.OnShopClick();
		garage.OnPremiumAccountClick();
		Do("click Shop/Premium/Premium0");
		Engine.Run(1);
		garage.OnAcceptPremiumConfirmationClick();
		Engine.Run(1);
		// Clicking the pack and accepting the confirmation each place a premium.one order, and
		// both stay unpaid.
		Assert.Equal(new[] { "premium.one", "premium.one" }, LobbyServer.Instance.orders.Select(o => o.sku));
		Assert.All(LobbyServer.Instance.orders, o => Assert.Equal(Order.State.Unpaid, o.state));
		Assert.False(AccountManager.loggedInAccount.Premium(LobbyServer.Instance.Now));
	}

	[Fact]
	public void ShareOnTwitterCreditsTheBonusOnce() {
		Garage garage = Start.Garage();
		LobbyServer.Instance.shareBonus = 25;
		uint gold = AccountManager.loggedInAccount.gold;
		garage.OnShopClick();
		Do("click Shop/Coins/Coins1");
		Engine.Run(1);
		// The second share credits nothing, so gold rises by 25 once.
		Do("click Shop/Coins/Coins1");
		Engine.Run(1);
		Assert.Equal((gold + 25).ToString(), garage.lblUserGoldCoins.text);
		Assert.True(LobbyServer.Instance.Find("tanker").usedTwitterSharing);
	}

	// Billing answers unpaid; once a test makes it pay, a coin pack adds gold and premium adds days.
	[Fact]
	public void BillingIsUnpaidUnlessATestPays() {
		Start.Garage();
		// The result starts as Timeout, so a request with no answer leaves Timeout.
		CommerceManager.Operation.Result result = CommerceManager.Operation.Result.Timeout;
		Action<string> buy = sku => { CommerceManager.Purchase(sku, r => result = r); Engine.Run(1); };
		Profile account = LobbyServer.Instance.Find("tanker");
		uint gold = account.gold;
		buy("coinpack.one");
		Assert.Equal(CommerceManager.Operation.Result.NotPaid, result);
		Assert.Equal(gold, account.gold);

		// Billing on the server now reports payment.
		LobbyServer.Instance.billingPays = true;
		buy("coinpack.one");
		Assert.Equal(CommerceManager.Operation.Result.Success, result);
		Assert.Equal(gold + LobbyServer.Instance.coinProducts["coinpack.one"], AccountManager.loggedInAccount.gold);
		buy("premium.two");
		// premium.two extends premium beyond 29 days from now.
		Assert.True(AccountManager.loggedInAccount.premium > LobbyServer.Instance.Now.AddDays(29));
		buy("coinpack.nine");
		// An unknown SKU is answered with Unknown.
		Assert.Equal(CommerceManager.Operation.Result.Unknown, result);
	}

	[Fact]
	public void FreeCoinsAreCreditedOncePerNetwork() {
		Start.Garage();
		LobbyServer.Instance.shareBonus = 25;
		uint gold = AccountManager.loggedInAccount.gold;
		CommerceManager.Operation.Result result = CommerceManager.Operation.Result.Timeout;
		Action<CommerceManager.SocialNetwork> share = n => { CommerceManager.FreeCoins(n, r => result = r); Engine.Run(1); };
		share(CommerceManager.SocialNetwork.Twitter);
		Assert.Equal(CommerceManager.Operation.Result.Success, result);
		share(CommerceManager.SocialNetwork.Twitter);
		Assert.Equal(CommerceManager.Operation.Result.AlreadyUsed, result);
		share(CommerceManager.SocialNetwork.Facebook);
		Assert.Equal(CommerceManager.Operation.Result.Success, result);
		share(CommerceManager.SocialNetwork.Facebook);
		Assert.Equal(CommerceManager.Operation.Result.AlreadyUsed, result);
		// Twitter and Facebook each credit the 25 bonus once: 2 × 25 = 50.
		Assert.Equal(gold + 50, AccountManager.loggedInAccount.gold);
	}
}
