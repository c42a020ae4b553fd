using System.Drawing;
using System.Windows.Forms;

namespace PeldeRen
{
    /// <summary>
    /// Puts a picture of the screen, or of one control, on the clipboard, to paste into a message
    /// to support.
    /// </summary>
    public class Screenshot
    {
        public void TakeScreenShot(Control control)
        {
            var bounds = control == null ? Screen.PrimaryScreen.Bounds : control.RectangleToScreen(control.ClientRectangle);
            // Not disposed: under Mono the clipboard keeps the image itself.
            var bitmap = new Bitmap(bounds.Width, bounds.Height);
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size);
            }

            Clipboard.SetImage(bitmap);
        }
    }
}
