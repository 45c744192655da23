/*
 * Names the user's standing in a turn-based match, with Invited as the zero default.
 */
namespace GooglePlayGames
{
    public enum GPGTurnBasedUserMatchStatus
    {
        AwaitingTurn = 1,
        Invited = 0,
        MatchCompleted = 3,
        YourTurn = 2
    }
}
