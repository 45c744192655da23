// The game server's own state, as the code shared with the server reads it (evaluated only on the server side).
public static class Server {
	public static bool gameModeIsDM;
}
