/*
 * Enumerates two message kinds: firing a background event and handling a position.
 */
namespace PeldeRen.Browsers
{
    public enum CrossThreadMessageType
    {
        FireBackgroundEvent,
        HandlePosition
    }
}
