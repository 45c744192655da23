// The scene table: each scene's root objects with their components, as the engine's scenes held them.
using System;
using UnityEngine;

public static class Scenes
{
	public static void Register() {
		SceneTable.Register(0, "Login", Login);
		SceneTable.Register(1, "Garage", Garage);
		foreach (GameData.GameMap map in Enum.GetValues(typeof(GameData.GameMap)))
			SceneTable.Register(2 + (int)map, map.ToString(), Map);
	}

	static void Login() {
		SceneTable.Create("Scripts", typeof(Login), typeof(MessageInfo));
		SceneTable.Create("OnlineClient", typeof(OnlineClient));
		SceneTable.Create("InputManager", typeof(InputManager));
		Music();
	}

	static void Garage() {
		SceneTable.Create("Scripts", typeof(Garage), typeof(OnlineGame), typeof(ListOfRooms), typeof(Workshop), typeof(Research),
			typeof(TankParameters), typeof(Clans), typeof(MessageInfo));
		SceneTable.Create("Main Camera", typeof(Camera), typeof(GarageRotateCamera)).tag = "MainCamera";
		Music();
	}

	static void Map() {
		SceneTable.Create("Scripts", typeof(Game), typeof(SceneObjects), typeof(MessageInfo));
		SceneTable.Create("Main Camera", typeof(Camera), typeof(TOD_Camera)).tag = "MainCamera";
	}

	static void Music() {
		GameObject music = SceneTable.Create("LoginMusic", typeof(AudioSource), typeof(PlayMusic));
		music.GetComponent<PlayMusic>().music = music.GetComponent<AudioSource>();
	}
}
