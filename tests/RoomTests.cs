using System.Collections.Generic;
using System.Linq;
using MongoDB.Bson;
using Servers;
using Tanktastic;
using uLink;
using UnityEngine;
using Xunit;
using static GameData.Vehicles;

public class RoomTests
{
	// The garage's rooms screen, after logging in as the host does.
	public static Garage Rooms(string name = "tanker") {
		// Logs in as a new account. The second of engine time after the lobby click lets the room
		// screen settle before the caller reads it.
		Garage garage = Start.Garage(name);
		garage.OnLobbyClick();
		Engine.Run(1);
		return garage;
	}

	// The create-room form filled and sent; the garage joins the new room when it appears.
	public static void Create(Garage garage, string mode, string room, string password = "") {
		OnlineGame form = garage.GetComponent<OnlineGame>();
		form.OnShowCreateRoomClick();
		form.lstTypes.value = mode;
		form.lblRoomName.text = room;
		// An empty password leaves the room open, and any other text turns the password checkbox
		// on.
		form.chkPassword.value = password != "";
		form.inputPassword.value = password;
		garage.OnCreateRoomClick();
		// Six seconds give the new room time to appear and be joined before callers read
		// Game.Instance or the room's players.
		Engine.Run(6);
	}

	// A second account of the lobby stand-in, with a unit, as a second player would have.
	public static Profile Account(string name, Species species = Species.m48) {
		// Fresh ObjectIds keep every account and unit distinct in the lobby's tables, so adding to
		// the units dictionary does not collide across calls.
		Profile profile = new Profile(name, name + "@example.com") { Id = ObjectId.GenerateNewId() };
		Unit unit = new Unit(species) { Id = ObjectId.GenerateNewId() };
		LobbyServer.Instance.units.Add(unit.Id, unit);
		profile.units.Add(unit.Id);
		profile.currentUnit = unit.Id;
		LobbyServer.Instance.accounts.Add(profile);
		return profile;
	}

	// A second player joins the room's game server through its endpoint, as the uLink replacement calls it;
	// what the server sends it is listed as kind, or R:<rpc>.
	public static NetworkConnectionError Join(GameServer server, Profile profile, int id, List<string> got, string password = "") {
		// The callback is registered under the player id. For kind "R" the first byte is the RPC
		// id, cast to UnitGameLogic.RPCs so that tests can look for names such as "Instantiate".
		// Other kinds, such as "Disconnect", are recorded as they are.
		server.remotes[id] = (kind, view, data) => got.Add(kind == "R" ? "R:" + (UnitGameLogic.RPCs)data.ReadByte() : kind);
		// The stream carries, in order: the password with "q" appended, the byte 20, the profile
		// id as text, the username and a zero byte.
		BitStream login = new BitStream();
		login.WriteString(password + "q");
		login.WriteByte(20);
		login.WriteString(profile.Id.ToString());
		login.WriteString(profile.username);
		login.WriteByte(0);
		// Connect's result is returned unchanged, so tests can assert refusals such as
		// InvalidPassword or TooManyConnectedPlayers.
		return server.Connect(new NetworkPlayer(id), "", login, new BitStream());
	}

	/// <summary>
	/// Refused joins show their message key, such as "room-join-failed", on this error label. Level
	/// mismatches use the warning label instead.
	/// </summary>
	static string Error() {
		return MessageInfo.Instance.lblErrorMessage.text;
	}

	[Fact]
	public void CreatingARoomInEachModeJoinsItAndExitReturnsToTheGarage() {
		Garage garage = Rooms();
		foreach (string mode in new[] { "deathmatch", "team deathmatch", "capture the flag" }) {
			// The lengths of the three mode names are 10, 15 and 16, so the rooms are named Arena
			// 10, Arena 15 and Arena 16.
			Create(garage, mode, "Arena " + mode.Length);
			Assert.NotNull(Game.Instance);
			Assert.Equal("Arena " + mode.Length, OnlineClient.serverInstance.roomName);
			// The name length picks the expected mode: 10 gives DM, 15 gives TDM, and anything
			// else (here 16) gives CTF.
			Assert.Equal(mode.Length == 10 ? GameData.GameMode.DM : mode.Length == 15 ? GameData.GameMode.TDM : GameData.GameMode.CTF, OnlineClient.gameMode);
			Assert.Equal("Arena " + mode.Length, SceneObjects.Instance.UIRoomName.text);
			Assert.NotNull(Object.FindObjectOfType<UnitGameLogic_owner>());
			// rooms.Last() is the room just created, and its one player is the local creator.
			Assert.Equal(1, LobbyServer.Instance.rooms.Last().players.Count);
			Game.Instance.OnExitYesClick();
			Engine.Run(3);
			Assert.Equal("Garage", Application.loadedLevelName);
			// Exiting empties the room but keeps it listed. That is why all three servers are
			// still registered at the end.
			Assert.Empty(LobbyServer.Instance.rooms.Last().players);
			// The Garage level was loaded again, so the loop takes the new Garage.Instance before
			// clicking the lobby again.
			garage = Garage.Instance;
			garage.OnLobbyClick();
			Engine.Run(1);
		}
		Assert.Equal(3, uLobby.ServerRegistry.GetServers().Count());
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void ListShowsRoomsAndTheSelectedRoomsInfo() {
		Garage garage = Rooms();
		// Starts a room directly through RoomsManager, not through the form. The list then shows
		// it as the Room0 row.
		RoomsManager.StartServer("Desert", 1, 8, (byte)GameData.GameMap.City, true, "", 600, 50, garage.tankCEI, 1, true, "x", r => { });
		Engine.Run(1);
		GameObject row = GameObject.Find("Room0");
		Assert.Equal("Desert", row.transform.Find("Label - Room Name").GetComponent<UILabel>().text);
		// The count label reads players[max]: 0[8] here, and 1[8] after one player joins.
		Assert.Equal("0[8]", row.transform.Find("Label - Players Count").GetComponent<UILabel>().text);
		Assert.Equal("image_TDM", row.transform.Find("Image - Type").GetComponent<UISprite>().spriteName);
		Start.Click(row);
		OnlineGame screen = garage.GetComponent<OnlineGame>();
		Assert.True(screen.panelRoomInfo.activeSelf);
		Assert.Equal("City", screen.lblInfoMapName.text);
		Assert.Equal("Desert", garage.GetComponent<ListOfRooms>().selectedServerInstance.roomName);
		// A player joins: the row and the selection hold the room's new data.
		Join(LobbyServer.Instance.rooms[0], Account("a"), 100, new List<string>());
		Engine.Run(1);
		Assert.Equal("1[8]", row.transform.Find("Label - Players Count").GetComponent<UILabel>().text);
		Assert.Equal(1, row.GetComponent<RoomItem>().serverInstance.numPlayers);
		Assert.Equal(1, garage.GetComponent<ListOfRooms>().selectedServerInstance.numPlayers);
		// With eleven rooms, scrolling one full row down recycles the top row once, for the eleventh room.
		for (int i = 1; i <= 10; i++) {
			RoomsManager.StartServer("R" + i, 1, 8, (byte)GameData.GameMap.City, true, "", 600, 50, garage.tankCEI, 1, true, "x", r => { });
			Engine.Run(0.2f);
		}
		// Moving the clipped panel scrolls the list.
		garage.GetComponent<ListOfRooms>().clippedPanel.localPosition = new Vector3(0, 207 + 74);
		Engine.Run(0.2f);
		// row still refers to the same GameObject, so its label changing to R10 shows the row was
		// reused rather than a new one made.
		Assert.Equal("R10", row.transform.Find("Label - Room Name").GetComponent<UILabel>().text);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void JoinIsRefusedForAWrongPasswordAFullRoomAndAnotherLevel() {
		Garage garage = Rooms();
		// This room has password "secret" and room for four players, as the later "4[4]" shows.
		RoomsManager.StartServer("Locked", 0, 4, (byte)GameData.GameMap.City, false, "secret", 600, 10, garage.tankCEI, 0, false, "x", r => { });
		Engine.Run(1);
		GameServer server = LobbyServer.Instance.rooms[0];
		Start.Click(GameObject.Find("Room0"));
		// Joining a password room from the list first opens the password panel. A wrong password
		// leaves the player in the Garage with no one added.
		garage.OnJoinRoomClick();
		Assert.True(garage.panelPassword.activeSelf);
		garage.inputPassword.value = "wrong";
		garage.OnOkPasswordClick();
		Engine.Run(2);
		Assert.Equal("Garage", Application.loadedLevelName);
		Assert.Equal("room-join-failed", Error());
		Assert.Empty(server.players);

		garage.OnLobbyClick();
		List<string> got = new List<string>();
		// With no password, Connect refuses with InvalidPassword. The same got list is shared by
		// all the joins below.
		Assert.Equal(NetworkConnectionError.InvalidPassword, Join(server, Account("a"), 100, got));
		// Four joins with the right password fill all four places, so a fifth is refused with
		// TooManyConnectedPlayers.
		for (int i = 0; i < 4; i++)
			Assert.Equal(NetworkConnectionError.NoError, Join(server, Account("p" + i), 101 + i, got, "secret"));
		Assert.Equal(NetworkConnectionError.TooManyConnectedPlayers, Join(server, Account("b"), 110, got, "secret"));
		Engine.Run(1);
		// The count reads 4[4] because the refused joins are not counted.
		Assert.Equal("4[4]", GameObject.Find("Room0").transform.Find("Label - Players Count").GetComponent<UILabel>().text);

		// A tank level one above the room's maxlevel makes JoinFriendRoom refuse with a warning.
		garage.tankCEI = (byte)(server.room.maxlevel + 1);
		garage.JoinFriendRoom(server.room.roomId);
		Assert.Equal("tank-level-dont-match", MessageInfo.Instance.lblWarningMessage.text);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void JoinRandomTakesAFittingRoomOrSaysNoneFits() {
		Garage garage = Rooms();
		RoomsManager.StartServer("Locked", 0, 4, (byte)GameData.GameMap.City, false, "secret", 600, 10, garage.tankCEI, 0, false, "x", r => { });
		Engine.Run(1);
		Start.Click(GameObject.Find("Room0"));
		// The only room needs a password, so a random join fails and the room stays empty.
		garage.OnJoinRandomClick();
		Engine.Run(2);
		Assert.Equal("room-join-failed", Error());
		Assert.Empty(LobbyServer.Instance.rooms[0].players);

		// An open Forest room is added, and the next random join takes it and loads the Forest
		// level.
		RoomsManager.StartServer("Open", 0, 4, (byte)GameData.GameMap.Forest, false, "", 600, 10, garage.tankCEI, 0, false, "x", r => { });
		Engine.Run(1);
		garage.OnJoinRandomClick();
		Engine.Run(4);
		Assert.Equal("Open", OnlineClient.serverInstance.roomName);
		Assert.Equal("Forest", Application.loadedLevelName);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void FriendsRoomIsJoinedAndStaffClosesARoom() {
		Garage garage = Rooms();
		RoomsManager.StartServer("Friends", 0, 4, (byte)GameData.GameMap.City, false, "", 600, 10, garage.tankCEI, 0, false, "x", r => { });
		Engine.Run(1);
		GameServer server = LobbyServer.Instance.rooms[0];
		Profile friend = Account("friend");
		List<string> got = new List<string>();
		// Joining as the friend records the room's id in friend.lastmatch, which the later stop
		// clears.
		Join(server, friend, 100, got);
		Assert.Equal(server.room.roomId, friend.lastmatch);
		Profile me = LobbyServer.Instance.Find("tanker");
		me.friends.Add(new Account(friend.Id, friend.username));
		// The friend is added to the local profile, and AM_Sync pushes the updated profile to the
		// client so the friends panel can list it.
		uLobby.Lobby.SendToClient("AM_Sync", me);
		Engine.Run(1);
		garage.OnFriendsClick();
		// One frame lets the friends panel build its rows. The join button sits under the row
		// named after the friend's username.
		Engine.Step();
		Start.Click(garage.panelFriends.GetComponent<FriendsPanel>().FriendsListParent.transform.Find("friend/Button - Join").gameObject);
		Engine.Run(4);
		Assert.Equal("Friends", OnlineClient.serverInstance.roomName);
		Assert.Contains("Instantiate", got);

		// The first stop is made before the account is an administrator, and the room stays.
		RoomsManager.StopServer(server.room.instanceId);
		Engine.Run(1);
		Assert.Single(LobbyServer.Instance.rooms);
		// As a Moderator, the second stop closes the room. This removes it from the lobby and the
		// registry, sends the friend Disconnect, returns the local player to the Garage and resets
		// friend.lastmatch to ObjectId.Empty.
		LobbyServer.Instance.admins.Add(new Administrator { Id = me.Id, type = Administrator.Type.Moderator });
		RoomsManager.StopServer(server.room.instanceId);
		Engine.Run(3);
		Assert.Empty(LobbyServer.Instance.rooms);
		Assert.Empty(uLobby.ServerRegistry.GetServers());
		Assert.Contains("Disconnect", got);
		Assert.Equal("Garage", Application.loadedLevelName);
		Assert.Equal(ObjectId.Empty, friend.lastmatch);
		Assert.Empty(Engine.errors);
	}
}
