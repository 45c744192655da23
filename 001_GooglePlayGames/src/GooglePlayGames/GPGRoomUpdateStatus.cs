/*
 * STATUS_OK is zero, the default value; the other members carry nonzero codes, and some of them
 * lie far apart.
 */
namespace GooglePlayGames
{
    public enum GPGRoomUpdateStatus
    {
        STATUS_CLIENT_RECONNECT_REQUIRED = 2,
        STATUS_INTERNAL_ERROR = 1,
        STATUS_IOS_DOESNT_HAVE_THIS = 0x29a,
        STATUS_MULTIPLAYER_DISABLED = 0x178b,
        STATUS_OK = 0,
        STATUS_REAL_TIME_CONNECTION_FAILED = 0x1b58
    }
}
