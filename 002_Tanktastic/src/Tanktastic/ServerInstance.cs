// Room record: a game server as the lobby's registry lists it, read from its ServerInfo data.
using MongoDB.Bson;
using uLink;
using static GameData;

public class ServerInstance {
	// host + port, with no separator: Garage deletes rooms by that string.
	public string instanceId;
	public string host;
	public int port;

	public ObjectId roomId = ObjectId.Empty;
	public string roomName = string.Empty;
	public GameMap map;
	public GameMode gameMode;
	public TimeMode timeMode;
	public byte maxPlayers;
	public byte numPlayers;
	// The range of unit ratings (CEI) allowed in.
	public byte minlevel;
	public byte maxlevel;
	// Whether the room asks for a password.
	public bool password;
	public bool aviation;
	// Frags or flags that win the round.
	public ushort goal;

	public bool gameModeIsDM { get { return gameMode == GameMode.DM; } }
	public bool gameModeIsTDM { get { return gameMode == GameMode.TDM; } }
	public bool gameModeIsCTF { get { return gameMode == GameMode.CTF; } }
	public bool gameModeIsNotDM { get { return gameMode != GameMode.DM; } }

	public ServerInstance() { }

	public ServerInstance(BitStream data, string host, int port) {
		this.host = host;
		this.port = port;
		instanceId = host + port;
		roomId = data.Read<ObjectId>();
		roomName = data.ReadString();
		map = (GameMap)data.ReadByte();
		gameMode = (GameMode)data.ReadByte();
		timeMode = (TimeMode)data.ReadByte();
		maxPlayers = data.ReadByte();
		numPlayers = data.ReadByte();
		minlevel = data.ReadByte();
		maxlevel = data.ReadByte();
		password = data.ReadBoolean();
		aviation = data.ReadBoolean();
		goal = data.ReadUInt16();
	}

	// The data a game server registers with the lobby, in the order the constructor reads it.
	public BitStream ToData() {
		BitStream data = new BitStream();
		data.Write(roomId);
		data.WriteString(roomName);
		data.WriteByte((byte)map);
		data.WriteByte((byte)gameMode);
		data.WriteByte((byte)timeMode);
		data.WriteByte(maxPlayers);
		data.WriteByte(numPlayers);
		data.WriteByte(minlevel);
		data.WriteByte(maxlevel);
		data.WriteBoolean(password);
		data.WriteBoolean(aviation);
		data.WriteUInt16(goal);
		return data;
	}
}
