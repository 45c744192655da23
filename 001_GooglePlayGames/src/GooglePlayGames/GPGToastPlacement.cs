/*
 * Names where a toast appears on screen, with Top as the zero default.
 */
namespace GooglePlayGames
{
    public enum GPGToastPlacement
    {
        Bottom = 1,
        Center = 2,
        Top = 0
    }
}
