/*
 * Names leaderboard time windows by fixed integer codes, with Unknown as -1.
 */
namespace GooglePlayGames
{
    public enum GPGLeaderboardTimeScope
    {
        AllTime = 3,
        ThisWeek = 2,
        Today = 1,
        Unknown = -1
    }
}
