/*
 * Names turn-based match states by explicit codes, with AutoMatching as the zero default.
 */
namespace GooglePlayGames
{
    public enum GPGTurnBasedMatchStatus
    {
        Active = 1,
        AutoMatching = 0,
        Canceled = 3,
        Complete = 2,
        Deleted = 5,
        Expired = 4
    }
}
