/*
 * Wraps a native window handle so callers can raise, show or restore that window and send it
 * app-defined commands, and adds modifier-checking helpers for key events. Most commands go
 * through SendMessage with the app message id, the command as wParam and an argument as lParam.
 * Background events instead store their payload in a shared cross-thread list and send only the id
 * it returns.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using PeldeRen.Message;

namespace PeldeRen.Browsers
{
    public static class KeysExtension
    {
        /// <summary>
        /// True only when Ctrl is held without Shift or Alt. With Keys.None any key counts, so
        /// Ctrl+Shift+S fails Control(Keys.S).
        /// </summary>
        public static bool Control(this PreviewKeyDownEventArgs e, Keys key = Keys.None)
        {
            if (!e.Control || e.Shift || e.Alt) return false;
            if (key == Keys.None) return true;
            return e.KeyCode == key;
        }

        /// <summary>
        /// Same rule, but Ctrl and Shift must both be held, and Alt still rejects.
        /// </summary>
        public static bool ControlShift(this PreviewKeyDownEventArgs e, Keys key = Keys.None)
        {
            if (!e.Control || !e.Shift || e.Alt) return false;
            if (key == Keys.None) return true;
            return e.KeyCode == key;
        }
    }

    public class BrowserInfo
    {

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);


        public IntPtr Handle { get; set; }
        public string Id { get; set; }

        public void BringToFront()
        {
            SetForegroundWindow(Handle);
        }

        public void Focus()
        {
            // 5 is SW_SHOW, which activates the window and shows it at its current size and
            // position.
            ShowWindow(Handle, 5);
        }

        public void RestoreWindow()
        {
            // 9 is SW_RESTORE, which returns a minimized or maximized window to its normal size.
            ShowWindow(Handle, 9);
        }

        public void SendMessage(int eventId, int state = 0)
        {
            // Win32 SendMessage blocks until the target window procedure returns.
            SendMessage(Handle, AppMessage.WmApp, new IntPtr(eventId), new IntPtr(state));
        }

        public void CloseDialog(bool directClose = false)
        {
            SendMessage(AppMessage.DialogClose, directClose ? 1 : 0);
        }

        public void SetWindowState(FormWindowState state)
        {
            SendMessage(AppMessage.SetWindowState, (int)state);
        }

        public void EnableBrowser()
        {
            SendMessage(AppMessage.EnableBrowser);
        }

        public void FireEventBackground(string eventName, dynamic data)
        {
            // The payload cannot fit in a message parameter, so it is stored first and the
            // receiver finds it by the id sent as lParam.
            var id = GlobalBrowserInfo.AddCrossThreadMessage(new CrossThreadMessage()
            {
                Type = CrossThreadMessageType.FireBackgroundEvent,
                Payload = new EventInfo()
                {
                    EventName = eventName,
                    Data = data,
                },
            });

            SendMessage(AppMessage.CrossThreadMessage, id);
        }

        public void Hide()
        {
            SendMessage(AppMessage.Hide);
        }

        public void Show()
        {
            SendMessage(AppMessage.Show);
        }
    }

    public class EventInfo
    {
        public string EventName { get; set; }
        public dynamic Data { get; set; }
    }

    public class CrossThreadMessage
    {
        public CrossThreadMessageType Type { get; set; }
        public dynamic Payload { get; set; }
    }
}
