/*
 * Message number and command codes for app messages: WmApp is the window message, and each code
 * travels in WParam for BrowserBase.WndProc to dispatch.
 */
namespace PeldeRen.Message
{
    public class AppMessage
    {
        public const int WmApp = 0x8000;
        public const int DialogClose = 1;
        public const int SetWindowState = 2;
        public const int EnableBrowser = 3;
        public const int CrossThreadMessage = 4;
        public const int RemovePlexiglass = 5;
        public const int Hide = 6;
        public const int Show = 7;
    }
}
