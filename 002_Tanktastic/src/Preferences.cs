// Settings class: player settings kept in PlayerPrefs, plus fixed game constants.
using UnityEngine;

public static class Preferences
{
	public enum Devices : byte
	{
		Standalone,
		Android,
		IOS
	}

	/// <summary>
	/// Plain static field with no PlayerPrefs backing, so a change lasts only for the running
	/// session.
	/// </summary>
	public static int targetFrameRate = 30;

	// The account password is kept as its SHA-256 hash, never in plain text.
	public static void SavePassword(string password)
	{
		// The text is encoded as UTF-8 before hashing, and the 32-byte hash is stored
		// Base64-encoded under the "password" key, so the same password always gives the same
		// stored string.
		PlayerPrefs.SetString("password", System.Convert.ToBase64String(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(password))));
	}
	/// <summary>
	/// Like targetFrameRate, this field and the two asset fields below are kept only in memory, not
	/// in PlayerPrefs.
	/// </summary>
	public static float silverModificator = 1f;
	public static ushort assetsVersion;
	public static uint assetsCrc;

	// FloodPeriods[k]: k+2 chat sends within this many seconds count as flooding (Chat.OnSubmit).
	public static byte[] FloodPeriods = { 0, 1, 2, 3, 4, 5, 6, 7, 8 };

	// Price factor per camouflage id (Workshop has 38); id 0 is the stock paint.
	public static float[] camouflagesMult = CamouflagesMult();

	/// <summary>
	/// Every entry from index 1 up is set to 1, and index 0 keeps the array's default of 0, so the
	/// valid ids run from 0 to 37.
	/// </summary>
	static float[] CamouflagesMult()
	{
		float[] mult = new float[38];
		for (int i = 1; i < mult.Length; i++)
			mult[i] = 1f;
		return mult;
	}

	// Layer masks: every layer except the named ones.
	public static int raycastMaskWithoutWater { get { return Without("Ignore Raycast", "Water"); } }
	/// <summary>
	/// Each getter rebuilds its mask on every read by looking up the layer names, so a layer
	/// renamed in the project changes the result without any change here.
	/// </summary>
	public static int raycastMaskWithoutLocalBonusWalls { get { return Without("Ignore Raycast", "LocalUnitLayer", "Bonus", "Walls"); } }
	public static int raycastMaskWithoutLocalBonusWallsIR { get { return Without("Ignore Raycast", "LocalUnitLayer", "Bonus", "Walls", "IR Decoy"); } }
	public static int raycastGuidedMissileOwner { get { return Without("Ignore Raycast", "LocalUnitLayer", "Bonus", "Walls"); } }
	public static int raycastGuidedMissileProxy { get { return Without("Ignore Raycast", "Bonus", "Walls"); } }

	static int Without(params string[] layers)
	{
		// Starts with all 32 bits set, and each named layer that exists clears its own bit:
		// "Water" on the built-in layer 4 clears bit 4, leaving ~(1 << 4).
		int mask = ~0;
		foreach (string name in layers) {
			// NameToLayer returns -1 for a name the project does not define, and the check below
			// skips it, so a missing layer leaves the mask unchanged instead of shifting by a
			// negative count.
			int layer = LayerMask.NameToLayer(name);
			if (layer >= 0)
				mask &= ~(1 << layer);
		}
		return mask;
	}

	// Settings screen (Settings.cs). The inversion keys are the ones Settings.cs reads directly.
	public static int InvertVertical { get { return PlayerPrefs.GetInt("settings.inversion.vertical", 1); } set { PlayerPrefs.SetInt("settings.inversion.vertical", value); } }
	/// <summary>
	/// Defaults to -1 where the vertical inversion defaults to 1; the setter stores whatever int it
	/// is given, with no range check.
	/// </summary>
	public static int InvertRightVertical { get { return PlayerPrefs.GetInt("settings.inversion.right-vertical", -1); } set { PlayerPrefs.SetInt("settings.inversion.right-vertical", value); } }
	/// <summary>
	/// These three default to 0 while nothing has been saved, and each setter stores its value in
	/// PlayerPrefs straight away.
	/// </summary>
	public static int ControlTurret { get { return PlayerPrefs.GetInt("settings.turret", 0); } set { PlayerPrefs.SetInt("settings.turret", value); } }
	public static int DynamicJoystick { get { return PlayerPrefs.GetInt("settings.dynamic-joystick", 0); } set { PlayerPrefs.SetInt("settings.dynamic-joystick", value); } }
	public static int Zoom { get { return PlayerPrefs.GetInt("settings.zoom", 0); } set { PlayerPrefs.SetInt("settings.zoom", value); } }

	// Gamepad bindings (SettingsJoystick.cs): keys as KeyCode values, axes as input axis names.
	public static int primaryWeapon { get { return Key("primaryWeapon", KeyCode.JoystickButton6); } set { SetKey("primaryWeapon", value); } }
	public static int secondaryWeapon { get { return Key("secondaryWeapon", KeyCode.JoystickButton7); } set { SetKey("secondaryWeapon", value); } }
	public static int changeWeapon { get { return Key("changeWeapon", KeyCode.JoystickButton0); } set { SetKey("changeWeapon", value); } }
	public static int nightVision { get { return Key("nightVision", KeyCode.JoystickButton14); } set { SetKey("nightVision", value); } }
	public static int camera { get { return Key("camera", KeyCode.JoystickButton3); } set { SetKey("camera", value); } }
	public static int map { get { return Key("map", KeyCode.JoystickButton4); } set { SetKey("map", value); } }
	public static int select { get { return Key("select", KeyCode.JoystickButton11); } set { SetKey("select", value); } }
	public static int menu { get { return Key("menu", KeyCode.Escape); } set { SetKey("menu", value); } }
	public static int smoke { get { return Key("smoke", KeyCode.JoystickButton1); } set { SetKey("smoke", value); } }
	public static int radio { get { return Key("radio", KeyCode.JoystickButton13); } set { SetKey("radio", value); } }

	public static string verticalAxis { get { return Axis("vertical", "Vertical"); } set { SetAxis("vertical", value); } }
	public static string horizontalAxis { get { return Axis("horizontal", "Horizontal"); } set { SetAxis("horizontal", value); } }
	public static string rightVerticalAxis { get { return Axis("right-vertical", "Right Vertical"); } set { SetAxis("right-vertical", value); } }
	public static string rightHorizontalAxis { get { return Axis("right-horizontal", "Right Horizontal"); } set { SetAxis("right-horizontal", value); } }
	public static string menuUpDown { get { return Axis("menu-up-down", "Joy Vertical"); } set { SetAxis("menu-up-down", value); } }
	public static string menuLeftRight { get { return Axis("menu-left-right", "Joy Horizontal"); } set { SetAxis("menu-left-right", value); } }

	/// <summary>
	/// The PlayerPrefs key is "settings.joystick.key." + name, for example
	/// "settings.joystick.key.menu". With nothing saved, the default KeyCode is returned cast to
	/// int, so menu gives (int)KeyCode.Escape.
	/// </summary>
	static int Key(string name, KeyCode key)
	{
		return PlayerPrefs.GetInt("settings.joystick.key." + name, (int)key);
	}

	/// <summary>
	/// Takes a plain int, so any value can be stored, not only a defined KeyCode.
	/// </summary>
	static void SetKey(string name, int key)
	{
		PlayerPrefs.SetInt("settings.joystick.key." + name, key);
	}

	/// <summary>
	/// Axes use their own "settings.joystick.axis." prefix, so a key and an axis with the same
	/// short name never share a PlayerPrefs entry. The default is the input axis name used while
	/// nothing is saved.
	/// </summary>
	static string Axis(string name, string axis)
	{
		return PlayerPrefs.GetString("settings.joystick.axis." + name, axis);
	}

	static void SetAxis(string name, string axis)
	{
		PlayerPrefs.SetString("settings.joystick.axis." + name, axis);
	}
}
