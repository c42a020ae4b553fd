/*
 * Builds all of its buttons in OnLoad, so customButton and moreColors must be set before the
 * window is shown. Each swatch passes its own BackColor to Choose, which stores it and closes the
 * window. The optional buttons stack below the grid, and the last one's position sets the window
 * height.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PeldeRen.Packages
{
    /// <summary>
    /// A small window of colour swatches at a screen point. A swatch click closes it with color
    /// set; closing it any other way (Escape or its close box) leaves Color.Empty. customButton,
    /// when not empty, is the text of one more button whose choice sets customButtonSelected;
    /// moreColors adds a button that opens the standard colour dialog.
    /// </summary>
    public class ColorPanel : Form
    {
        /// <summary>
        /// Side of a swatch in pixels; each grid cell is 20 pixels, which leaves a 2-pixel gap.
        /// </summary>
        private const int SwatchSize = 18;
        private const int Columns = 8;

        /// <summary>
        /// Forty entries in eight columns make five rows; OnLoad sizes the grid from Length /
        /// Columns, so the count must stay a multiple of Columns.
        /// </summary>
        private static readonly string[] Palette =
        {
            "#000000", "#993300", "#333300", "#003300", "#003366", "#000080", "#333399", "#333333",
            "#800000", "#FF6600", "#808000", "#008000", "#008080", "#0000FF", "#666699", "#808080",
            "#FF0000", "#FF9900", "#99CC00", "#339966", "#33CCCC", "#3366FF", "#800080", "#969696",
            "#FF00FF", "#FFCC00", "#FFFF00", "#00FF00", "#00FFFF", "#00CCFF", "#993366", "#C0C0C0",
            "#FF99CC", "#FFCC99", "#FFFF99", "#CCFFCC", "#CCFFFF", "#99CCFF", "#CC99FF", "#FFFFFF",
        };

        public string customButton = "";
        public bool customButtonSelected;
        public bool moreColors;
        /// <summary>
        /// Stays Color.Empty if the custom button is chosen.
        /// </summary>
        public Color color = Color.Empty;

        public ColorPanel(Point location)
        {
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            Location = location;
            // KeyPreview lets the form see Escape even while a swatch button has the focus.
            KeyPreview = true;
            KeyDown += (sender, e) =>
            {
                if (e.KeyCode == Keys.Escape)
                {
                    Close();
                }
            };
        }

        protected override void OnLoad(EventArgs e)
        {
            for (var i = 0; i < Palette.Length; i++)
            {
                // Laid out row by row with a 4-pixel margin: i = 10 falls in column 2, row 1, at
                // (44, 24).
                var swatch = new Button
                {
                    BackColor = ColorTranslator.FromHtml(Palette[i]),
                    FlatStyle = FlatStyle.Flat,
                    Location = new Point(4 + i % Columns * (SwatchSize + 2), 4 + i / Columns * (SwatchSize + 2)),
                    Size = new Size(SwatchSize, SwatchSize),
                };
                swatch.Click += (sender, args) => Choose(((Button)sender).BackColor);
                Controls.Add(swatch);
            }

            // The first free y below the grid is 8 + 5 × 20 = 108, which leaves a gap under the
            // last row of swatches, ending at 102.
            var top = 8 + Palette.Length / Columns * (SwatchSize + 2);
            // 8 × 20 + 6 = 166 pixels: the grid plus its margins.
            var width = Columns * (SwatchSize + 2) + 6;
            if (!string.IsNullOrEmpty(customButton))
            {
                // Each call returns the y for the next button, 27 pixels lower.
                top = AddButton(customButton, top, width, () =>
                {
                    customButtonSelected = true;
                    Close();
                });
            }

            if (moreColors)
            {
                top = AddButton("Meer kleuren...", top, width, () =>
                {
                    using (var dialog = new ColorDialog { FullOpen = true })
                    {
                        // OK in the dialog sets color and closes the panel; Cancel leaves the
                        // panel open.
                        if (dialog.ShowDialog(this) == DialogResult.OK)
                        {
                            Choose(dialog.Color);
                        }
                    }
                });
            }

            // The height ends 4 pixels below the last button: 108 with no extra buttons, 135 with
            // one, 162 with two.
            ClientSize = new Size(width, top);
            base.OnLoad(e);
        }

        /// <summary>
        /// Places a button across the full width at top and returns the y for the next one.
        /// </summary>
        private int AddButton(string text, int top, int width, Action click)
        {
            var button = new Button { Text = text, Location = new Point(4, top), Size = new Size(width - 8, 23) };
            button.Click += (sender, e) => click();
            Controls.Add(button);
            return top + 27;
        }

        /// <summary>
        /// Shared by the swatches and the colour dialog.
        /// </summary>
        private void Choose(Color chosen)
        {
            color = chosen;
            Close();
        }
    }
}
