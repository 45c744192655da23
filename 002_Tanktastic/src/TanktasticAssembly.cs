/// <summary>
/// Process-wide record of the role this build runs as, set once at startup through the Define
/// methods.
/// </summary>
public class TanktasticAssembly {

	private enum Type : byte {
		Default,
		Client,
		Server,
		Lobby
	}
	/// <summary>
	/// Stays at Default until a Define method is called, and then all three checks return false.
	/// </summary>
	private static Type type;

	public static bool isClient {
		get {
			return type == Type.Client;
		}
	}

	public static bool isServer {
		get {
			return type == Type.Server;
		}
	}

	public static bool isLobby {
		get {
			return type == Type.Lobby;
		}
	}

	public static void DefineClient () {
		type = Type.Client;
	}

	public static void DefineServer () {
		type = Type.Server;
	}

    public static void DefineLobby() {
        type = Type.Lobby;
    }
}
