/*
 * Names per-participant match results by explicit codes; Win, not None, is the zero default.
 */
namespace GooglePlayGames
{
    public enum GPGTurnBasedParticipantResultStatus
    {
        Disagreed = 5,
        Disconnect = 4,
        Loss = 1,
        None = 3,
        Tie = 2,
        Win = 0
    }
}
