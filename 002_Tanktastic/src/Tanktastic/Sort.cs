// List orders: how the lobby sorts clans and players it returns.
namespace Tanktastic {
	public enum Sort : byte {
		Date,
		DailyRating,
		WeekRating,
		MonthRating
	}
}
