// The game's own list orders (missing from the first commit): how the lobby sorts clans and players it returns.
namespace Tanktastic {
	public enum Sort : byte {
		Date,
		DailyRating,
		WeekRating,
		MonthRating
	}
}
