// Team numbers: a player's team is a byte, 0 while in none.
namespace Tanktastic.LobbyGames {
	public static class GameTeam {
		public const byte None = 0;
		public const byte First = 1;
		public const byte Second = 2;
	}
}
