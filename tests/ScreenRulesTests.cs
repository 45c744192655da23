/*
 * Checks client-side screen rules without a real login. Connect loads scene 0 and installs
 * TestLobby as the lobby server. TestLobby pushes its profile with AM_Sync on connect and records
 * the name of each RPC it gets. Garage then loads level 1 under that profile. The tests drive clan
 * and room name checks, the room-list filters and the level rules through
 * OnlineGame.CheckConformityRoom, and the spawn pool through Utils.Spawn and Despawn. Warnings are
 * read from MessageInfo, and each test requires Engine.errors to be empty.
 */
using System.Collections.Generic;
using Tanktastic;
using uLobby;
using UnityEngine;
using Xunit;
using static GameData;

public class ScreenRulesTests
{
	/// <summary>
	/// TestLobby never answers an RPC, so the tests can see only what the client sends, such as
	/// CLM_Create.
	/// </summary>
	class TestLobby : ILobbyServer
	{
		public Profile profile;
		public readonly List<string> calls = new List<string>();

		public void OnConnected(LobbyPeer client) {
			// With a null profile, nothing is synced on connect.
			if (profile != null)
				Lobby.SendToClient("AM_Sync", profile);
		}

		public void OnRPC(LobbyPeer sender, string name, uLink.BitStream args) {
			calls.Add(name);
		}
	}

	/// <summary>
	/// Counter counts the OnSpawned and OnDespawned messages that the pool sends to an instance.
	/// </summary>
	class Counter : MonoBehaviour
	{
		public int spawned, despawned;
		void OnSpawned() { spawned++; }
		void OnDespawned() { despawned++; }
	}

	static TestLobby Connect(Profile profile) {
		Start.Scene0();
		TestLobby lobby = new TestLobby { profile = profile };
		Lobby.server = lobby;
		Engine.Run(0.5f);
		return lobby;
	}

	static TestLobby Garage() {
		TestLobby lobby = Connect(new Profile("tanker", "t@example.org") { gold = 500, rank = 20 });
		Application.LoadLevel(1);
		Engine.Run(1);
		return lobby;
	}

	[Fact]
	public void ClanAndRoomNamesAreCheckedBeforeTheyAreSent() {
		TestLobby lobby = Garage();
		Clans clans = Object.FindObjectOfType<Clans>();
		UILabel warning = MessageInfo.Instance.lblWarningMessage;
		System.Func<string, string, string> create = (name, code) => {
			// The warning is cleared first, so an empty result means this attempt raised no
			// warning.
			warning.text = "";
			clans.clanName.value = name;
			clans.clanShortName.value = code;
			clans.OnCreateClanClick();
			Engine.Run(0.2f);
			return warning.text;
		};
		// A "/" in the clan name and a two-letter name both give clan-error-3. A two-letter code
		// gives clan-error-2. A "-" in the code and a five-letter code give clan-error-4.
		Assert.Equal("clan-error-3", create("Iron/Wolves", "IWF"));
		Assert.Equal("clan-error-3", create("Wo", "IWF"));
		Assert.Equal("clan-error-2", create("Iron Wolves", "IW"));
		Assert.Equal("clan-error-4", create("Iron Wolves", "I-W"));
		Assert.Equal("clan-error-4", create("Iron Wolves", "IWFXY"));
		// None of the rejected attempts reached the lobby. The lowercase "iwf" is accepted, and
		// only then is CLM_Create sent.
		Assert.DoesNotContain("CLM_Create", lobby.calls);
		Assert.Equal("", create("Iron Wolves", "iwf"));
		Assert.Contains("CLM_Create", lobby.calls);

		OnlineGame rooms = Object.FindObjectOfType<OnlineGame>();
		rooms.lblRoomName.text = "Room/7";
		// global:: is needed because, inside this class, Garage names the static method rather
		// than the type.
		global::Garage.Instance.OnCreateRoomClick();
		Assert.Equal("invalid-room-name", warning.text);
		warning.text = "";
		rooms.lblRoomName.text = "Room 999";
		global::Garage.Instance.OnCreateRoomClick();
		Assert.Equal("", warning.text);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void RoomFiltersDropNonMatchingRooms() {
		Garage();
		OnlineGame rooms = Object.FindObjectOfType<OnlineGame>();
		rooms.DisableOnlineGame();
		// The available-room filter is off so that the tank level does not matter here. Aviation
		// is on so that the aviation room passes.
		rooms.filterAvailableRoom.value = false;
		rooms.filterAviation.value = true;
		// room is full at 10 of 10 and allows aviation. open has a password and 2 of 8 players.
		ServerInstance room = new ServerInstance { roomName = "Room 12", map = GameMap.City, gameMode = GameMode.TDM, maxPlayers = 10, numPlayers = 10, aviation = true };
		ServerInstance open = new ServerInstance { roomName = "Other", map = GameMap.Forest, gameMode = GameMode.DM, maxPlayers = 8, numPlayers = 2, password = true };
		Assert.True(rooms.CheckConformityRoom(room));
		Assert.True(rooms.CheckConformityRoom(open));

		// "ROOM 1" matches "Room 12" despite the difference in case, and rejects "Other".
		rooms.filterRoomName.value = "ROOM 1";
		Assert.True(rooms.CheckConformityRoom(room));
		Assert.False(rooms.CheckConformityRoom(open));
		rooms.filterRoomName.value = "";
		rooms.lstFilterPlayers.value = "10";
		Assert.True(rooms.CheckConformityRoom(room));
		Assert.False(rooms.CheckConformityRoom(open));
		rooms.lstFilterPlayers.value = "-";
		rooms.lstFilterMap.value = "City";
		Assert.True(rooms.CheckConformityRoom(room));
		Assert.False(rooms.CheckConformityRoom(open));
		rooms.lstFilterMap.value = "-";
		rooms.lstFilterTypeGame.value = "team deathmatch";
		Assert.True(rooms.CheckConformityRoom(room));
		Assert.False(rooms.CheckConformityRoom(open));
		// "deathmatch" rejects the team deathmatch room, so the mode must match as a whole.
		rooms.lstFilterTypeGame.value = "deathmatch";
		Assert.False(rooms.CheckConformityRoom(room));
		Assert.True(rooms.CheckConformityRoom(open));
		rooms.lstFilterTypeGame.value = "-";

		// With the password filter on, the room without a password is rejected and the password
		// room passes.
		rooms.filterPassword.value = true;
		Assert.False(rooms.CheckConformityRoom(room));
		Assert.True(rooms.CheckConformityRoom(open));
		rooms.filterPassword.value = false;
		rooms.filterAviation.value = false;
		Assert.False(rooms.CheckConformityRoom(room));
		rooms.filterAviation.value = true;
		// With the full-room filter off, the full room is rejected.
		rooms.filterFullRoom.value = false;
		Assert.False(rooms.CheckConformityRoom(room));
		Assert.True(rooms.CheckConformityRoom(open));
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void AvailableRoomsFollowTankLevelAndPlunging() {
		Garage();
		OnlineGame rooms = Object.FindObjectOfType<OnlineGame>();
		rooms.DisableOnlineGame();
		global::Garage garage = global::Garage.Instance;
		garage.tankCEI = 5;
		// Each room built here sets only its mode, its size and its level range.
		System.Func<GameMode, byte, byte, bool> fits = (mode, min, max) =>
			rooms.CheckConformityRoom(new ServerInstance { roomName = "Room 1", gameMode = mode, maxPlayers = 10, minlevel = min, maxlevel = max });
		// With tankCEI 5, a room fits only if its level range includes 5.
		Assert.True(fits(GameMode.DM, 5, 5));
		Assert.False(fits(GameMode.DM, 6, 9));
		Assert.False(fits(GameMode.DM, 1, 4));
		// With plunging on, DM is rejected even for the range 1 to 9, while CTF still fits.
		garage.tankPlunging = true;
		Assert.False(fits(GameMode.DM, 1, 9));
		Assert.True(fits(GameMode.CTF, 1, 9));
		// Turning off the available-room filter drops the level check.
		rooms.filterAvailableRoom.value = false;
		Assert.True(fits(GameMode.DM, 6, 9));
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void PoolReusesDespawnedInstancesAndSendsTheirMessages() {
		Start.Scene0();
		GameObject prefab = (GameObject)Resources.Load("Particles/Explosion01");
		// A lifeTime of 1 makes each instance despawn after one second. Counter counts the
		// messages the pool sends.
		prefab.AddComponent<Explosion>().lifeTime = 1;
		prefab.AddComponent<Counter>();
		Vector3 at = new Vector3(1, 2, 3);
		Transform shot = Utils.Spawn("Particles", "Explosion01", at, Quaternion.identity);
		Counter counter = shot.GetComponent<Counter>();
		Assert.Equal(at, shot.position);
		Assert.True(shot.gameObject.activeSelf);
		Assert.Equal(1, counter.spawned);
		// While the first instance is active, a second spawn gives a different instance.
		Transform second = Utils.Spawn("Particles", "Explosion01", Vector3.zero, Quaternion.identity);
		Assert.NotSame(shot, second);
		// At 0.9 seconds the explosion is still active, and by 1.1 seconds it has despawned.
		Engine.Run(0.9f);
		Assert.True(shot.gameObject.activeSelf);
		Engine.Run(0.2f);
		Assert.False(shot.gameObject.activeSelf);
		Assert.Equal(1, counter.despawned);
		// Despawning an instance that is already despawned, or null, sends no further message.
		Utils.Despawn(shot);
		Utils.Despawn(null);
		Assert.Equal(1, counter.despawned);

		Transform again = Utils.Spawn("Particles", "Explosion01", Vector3.zero, Quaternion.identity);
		// The reused instance is one of the two earlier ones, so its Counter, already at 1,
		// reaches 2.
		Assert.True(again == shot || again == second);
		Assert.True(again.gameObject.activeSelf);
		Assert.Equal(2, again.GetComponent<Counter>().spawned);
		Assert.Empty(Engine.errors);
	}
}
