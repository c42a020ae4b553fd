// Stand-in for the InformationBox library (namespace InfoBox), which no package registry here
// serves: a modal message box with the text, title, icon, the buttons asked or custom buttons,
// the default button and an optional "do not show again" check box. Only the members and enum
// values that the program uses are here; options that the program leaves at their defaults
// (help, layout, styles, fading, callbacks) are accepted and have no effect.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace InfoBox
{
    public enum InformationBoxButtons
    {
        OK,
        OKCancel,
        YesNo,
        YesNoCancel,
        RetryCancel,
        AbortRetryIgnore,
    }

    public enum InformationBoxResult
    {
        None,
        OK,
        Cancel,
        Yes,
        No,
        Retry,
        Abort,
        Ignore,
        User1,
        User2,
        User3,
    }

    public enum InformationBoxIcon
    {
        None,
        Information,
        Question,
        Warning,
        Error,
    }

    public enum InformationBoxDefaultButton
    {
        Button1,
        Button2,
        Button3,
    }

    public enum InformationBoxCheckBox
    {
        None,
        Show,
    }

    public enum InformationBoxInitialization { FromParametersOnly }

    public enum InformationBoxButtonsLayout { GroupMiddle }

    public enum InformationBoxAutoSizeMode { MinimumHeight }

    public enum InformationBoxPosition { CenterOnParent }

    public enum InformationBoxStyle { Standard }

    public enum InformationBoxTitleIconStyle { None }

    public enum InformationBoxBehavior { Modal }

    public enum InformationBoxOpacity { NoFade }

    public enum InformationBoxOrder { Default }

    public static class InformationBox
    {
        /// <summary>
        /// Shows the box modally and returns the button chosen; checkState is the check box's
        /// state (Unchecked when it is not shown). Custom buttons, when given, replace the
        /// standard ones and answer User1, User2 and User3. Closing the box otherwise answers
        /// Cancel.
        /// </summary>
        public static InformationBoxResult Show(string text, out CheckState checkState, string title = "", string helpFile = "", string helpTopic = "",
            InformationBoxInitialization initialization = InformationBoxInitialization.FromParametersOnly,
            InformationBoxButtons buttons = InformationBoxButtons.OK, InformationBoxIcon icon = InformationBoxIcon.None, Icon customIcon = null,
            InformationBoxDefaultButton defaultButton = InformationBoxDefaultButton.Button1, string[] customButtons = null,
            InformationBoxButtonsLayout buttonsLayout = InformationBoxButtonsLayout.GroupMiddle,
            InformationBoxAutoSizeMode autoSizeMode = InformationBoxAutoSizeMode.MinimumHeight,
            InformationBoxPosition position = InformationBoxPosition.CenterOnParent, bool showHelpButton = false,
            HelpNavigator helpNavigator = HelpNavigator.TableOfContents, InformationBoxCheckBox showCheckBox = InformationBoxCheckBox.None,
            InformationBoxStyle style = InformationBoxStyle.Standard, object autoClose = null, object design = null,
            InformationBoxTitleIconStyle titleStyle = InformationBoxTitleIconStyle.None, Icon titleIcon = null, Font font = null,
            object fontParameters = null, object callback = null, InformationBoxBehavior behavior = InformationBoxBehavior.Modal,
            object sender = null, InformationBoxOpacity opacity = InformationBoxOpacity.NoFade, Form parent = null,
            InformationBoxOrder order = InformationBoxOrder.Default)
        {
            using (var form = new InformationBoxForm(text, title, icon, showCheckBox == InformationBoxCheckBox.Show))
            {
                if (customButtons != null && customButtons.Length > 0)
                {
                    for (var i = 0; i < customButtons.Length && i < 3; i++)
                    {
                        form.AddButton(customButtons[i], InformationBoxResult.User1 + i);
                    }
                }
                else
                {
                    foreach (var result in ButtonsOf(buttons))
                    {
                        form.AddButton(ButtonText(result), result);
                    }
                }

                form.SetDefaultButton((int)defaultButton);
                form.StartPosition = parent == null ? FormStartPosition.CenterScreen : FormStartPosition.CenterParent;
                form.ShowDialog(parent);
                checkState = form.CheckState;
                return form.Result;
            }
        }

        private static InformationBoxResult[] ButtonsOf(InformationBoxButtons buttons)
        {
            switch (buttons)
            {
                case InformationBoxButtons.OKCancel:
                    return new[] { InformationBoxResult.OK, InformationBoxResult.Cancel };
                case InformationBoxButtons.YesNo:
                    return new[] { InformationBoxResult.Yes, InformationBoxResult.No };
                case InformationBoxButtons.YesNoCancel:
                    return new[] { InformationBoxResult.Yes, InformationBoxResult.No, InformationBoxResult.Cancel };
                case InformationBoxButtons.RetryCancel:
                    return new[] { InformationBoxResult.Retry, InformationBoxResult.Cancel };
                case InformationBoxButtons.AbortRetryIgnore:
                    return new[] { InformationBoxResult.Abort, InformationBoxResult.Retry, InformationBoxResult.Ignore };
                default:
                    return new[] { InformationBoxResult.OK };
            }
        }

        /// <summary>
        /// The program asks for Dutch texts (it sets the nl-NL culture around each call).
        /// </summary>
        private static string ButtonText(InformationBoxResult result)
        {
            // These button texts, like the check box text, are always Dutch whatever the current
            // culture, whereas InformationBox takes its texts from the UI culture.
            switch (result)
            {
                case InformationBoxResult.Cancel: return "Annuleren";
                case InformationBoxResult.Yes: return "Ja";
                case InformationBoxResult.No: return "Nee";
                case InformationBoxResult.Retry: return "Opnieuw";
                case InformationBoxResult.Abort: return "Afbreken";
                case InformationBoxResult.Ignore: return "Negeren";
                default: return "OK";
            }
        }
    }

    internal class InformationBoxForm : Form
    {
        private readonly FlowLayoutPanel _buttons;
        private readonly CheckBox _checkBox;
        private readonly bool _showCheckBox;

        public InformationBoxResult Result { get; private set; } = InformationBoxResult.Cancel;

        public CheckState CheckState => _showCheckBox ? _checkBox.CheckState : CheckState.Unchecked;

        public InformationBoxForm(string text, string title, InformationBoxIcon icon, bool showCheckBox)
        {
            Text = title;
            _showCheckBox = showCheckBox;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(380, 150);

            var systemIcon = IconOf(icon);
            if (systemIcon != null)
            {
                Controls.Add(new PictureBox { Image = systemIcon.ToBitmap(), Location = new Point(12, 12), Size = new Size(32, 32) });
            }

            Controls.Add(new Label { Text = text, Location = new Point(56, 12), Size = new Size(312, 70) });
            _checkBox = new CheckBox { Text = "Dit bericht niet meer tonen", Location = new Point(56, 86), AutoSize = true, Visible = showCheckBox };
            Controls.Add(_checkBox);
            _buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Location = new Point(12, 114), Size = new Size(356, 30) };
            Controls.Add(_buttons);
        }

        private static Icon IconOf(InformationBoxIcon icon)
        {
            switch (icon)
            {
                case InformationBoxIcon.Information: return SystemIcons.Information;
                case InformationBoxIcon.Question: return SystemIcons.Question;
                case InformationBoxIcon.Warning: return SystemIcons.Warning;
                case InformationBoxIcon.Error: return SystemIcons.Error;
                default: return null;
            }
        }

        public void AddButton(string text, InformationBoxResult result)
        {
            var button = new Button { Text = text, Size = new Size(80, 23) };
            button.Click += (sender, e) =>
            {
                Result = result;
                Close();
            };
            _buttons.Controls.Add(button);
            // Right-to-left flow: the first button added stands at the left end.
            _buttons.Controls.SetChildIndex(button, 0);
        }

        public void SetDefaultButton(int index)
        {
            if (index < _buttons.Controls.Count)
            {
                AcceptButton = (Button)_buttons.Controls[_buttons.Controls.Count - 1 - index];
            }
        }
    }
}
