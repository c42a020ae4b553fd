/*
 * Looks up the stored entry for the host when the window is built and fills the fields from it; OK
 * writes the login name back to that same entry, clears the password if asked, and saves all of
 * Settings.Global.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PeldeRen
{
    /// <summary>
    /// The stored settings of one host: its login name, and forgetting its stored password. Saved
    /// on OK.
    /// </summary>
    public class FormEnvironmentSettings : Form
    {
        private readonly Settings.UrlSetting _urlSetting;
        private TextBox textBoxLoginName;
        private CheckBox checkBoxForgetPassword;

        public FormEnvironmentSettings(string host)
        {
            _urlSetting = Settings.Global.GetUrlSettings(new UriBuilder { Host = host }.Uri);
            InitializeComponent();
            Text = $"Instellingen {host}";
            textBoxLoginName.Text = _urlSetting.LoginName ?? "";
            // The forget box can only be used while a password is stored; if it is left unchecked,
            // the password stays as it is.
            checkBoxForgetPassword.Enabled = _urlSetting.Password != null;
        }

        private void buttonOk_Click(object sender, EventArgs e)
        {
            _urlSetting.LoginName = textBoxLoginName.Text;
            if (checkBoxForgetPassword.Checked)
            {
                _urlSetting.Password = null;
            }

            Settings.Global.Save();
            DialogResult = DialogResult.OK;
        }

        private void InitializeComponent()
        {
            Controls.Add(new Label { Text = "Gebruikersnaam", Location = new Point(12, 15), AutoSize = true });
            textBoxLoginName = new TextBox { Name = "textBoxLoginName", Location = new Point(120, 12), Size = new Size(220, 20) };
            checkBoxForgetPassword = new CheckBox { Name = "checkBoxForgetPassword", Text = "Opgeslagen wachtwoord vergeten", Location = new Point(120, 40), AutoSize = true };
            var buttonOk = new Button { Name = "buttonOk", Text = "OK", Location = new Point(184, 72), Size = new Size(75, 23) };
            buttonOk.Click += buttonOk_Click;
            var buttonCancel = new Button { Name = "buttonCancel", Text = "Annuleren", Location = new Point(265, 72), Size = new Size(75, 23), DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] { textBoxLoginName, checkBoxForgetPassword, buttonOk, buttonCancel });

            AcceptButton = buttonOk;
            CancelButton = buttonCancel;
            ClientSize = new Size(352, 107);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
        }
    }
}
