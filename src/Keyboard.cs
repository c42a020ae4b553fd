using System.Windows.Forms;

namespace PeldeRen
{
    public static class Keyboard
    {
        /// <summary>
        /// Answers for the modifier keys Shift and Control, in either form (Keys.Shift or
        /// Keys.ShiftKey); other keys are never reported down.
        /// </summary>
        public static bool IsKeyDown(Keys key)
        {
            switch (key)
            {
                case Keys.Shift:
                case Keys.ShiftKey:
                    return (Control.ModifierKeys & Keys.Shift) != 0;
                case Keys.Control:
                case Keys.ControlKey:
                    return (Control.ModifierKeys & Keys.Control) != 0;
                default:
                    return false;
            }
        }
    }
}
