/*
 * Names turn-based participant states by explicit codes; NotInvited is the zero default and
 * Unknown is -1.
 */
namespace GooglePlayGames
{
    public enum GPGTurnBasedParticipantStatus
    {
        Declined = 3,
        Finished = 5,
        Invited = 1,
        Joined = 2,
        Left = 4,
        NotInvited = 0,
        Unknown = -1,
        Unresponsive = 6
    }
}
