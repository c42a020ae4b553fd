/*
 * Copies a decrypted password to the clipboard, using an encryption key that is either stored in
 * the registry or typed by the user. The constructor looks up a stored key under HKCU
 * Software\PeldeRen\Keys by the key GUID. If that key checks out, the constructor decrypts and
 * copies the password, then sets CloseWhenShown so the Shown handler closes the form. Otherwise
 * the user enters a key and the button handler derives, verifies, optionally stores and uses it.
 * Pressing Enter in the text box runs the same handler.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Convert = PeldeRen.Convert;

namespace PeldeRen
{
    public class FormCopyPassword : Form
    {
        private string Salt;
        private string Value;
        private string EncryptionKey;
        private string Target;
        private string Check;
        private Guid? Key;

        /// <summary>
        /// Set when the stored key succeeds, because the form is closed from the Shown handler
        /// rather than from the constructor.
        /// </summary>
        private bool CloseWhenShown;

        private System.ComponentModel.IContainer components;
        private Button button1;
        private Label labelHeader;
        private TextBox textBoxKey;
        private Label labelKey;
        private CheckBox checkBoxStore;

        public FormCopyPassword(string title, string key, string salt, string test, string check, string target)
        {
            InitializeComponent();

            Visible = false;

            // new Guid throws a FormatException if key is not a valid GUID string.
            Key = new Guid(key);
            Salt = salt;
            Check = check;
            Value = test;
            Target = target;

            using (var store = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\PeldeRen\\Keys"))
            {
                if (store != null)
                {
                    var storedKey = store.GetValue(this.Key.Value.ToString("N")) as string;

                    if (!string.IsNullOrEmpty(storedKey))
                    {
                        var salted = Security.encrypt(Value.ToString(), storedKey);
                        var encryptedTest = Convert.toBase64(salted);

                        // A key is accepted only when encrypting the known test value reproduces
                        // Check. A wrong or stale stored key falls through to the manual prompt.
                        if (encryptedTest == Check)
                        {
                            this.EncryptionKey = storedKey;

                            Clipboard.SetText(Security.decrypt(System.Convert.FromBase64String(target), this.EncryptionKey));

                            MessageBox.Show("Wachtwoord is gekopieerd", "Wachtwoord", MessageBoxButtons.OK, MessageBoxIcon.Information);

                            CloseWhenShown = true;

                            // Returning here skips setting the header text, because the form
                            // closes as soon as it is shown.
                            return;
                        }
                    }
                }
            }

            labelHeader.Text = string.Format("Geef het wachtwoord en de encryptiesleutel '{0}' in", title);
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // EncryptionKey is non-null only after a stored or typed key has passed the check.
            if (EncryptionKey == null)
            {
                // The typed text is hashed to uppercase hex, and then Salt + "|" + that hex is
                // hashed again. For example, salt "s" gives the hash of "s|" followed by 64 hex
                // characters.
                string key = Cryptography.SHA256.GetHashString(Salt + "|" + Cryptography.SHA256.GetHashString(textBoxKey.Text));

                var salted = Security.encrypt(Value, key);
                var encryptedTest = Convert.toBase64(salted);

                // On a mismatch the form stays open and EncryptionKey stays null, so the next
                // attempt derives the key again.
                if (encryptedTest != Check)
                {
                    MessageBox.Show("Encryptiewachtwoord is onjuist", "Ongeldig wachtwoord", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                    return;
                }

                EncryptionKey = key;
            }

            if (checkBoxStore.Checked)
            {
                // CreateSubKey opens the key, or creates it if it is absent, before the value is
                // written.
                using (var store = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\PeldeRen\\Keys"))
                {
                    store.SetValue(Key.Value.ToString("N"), EncryptionKey);
                }
            }

            // FromBase64String throws a FormatException if Target is not valid Base64.
            Clipboard.SetText(Security.decrypt(System.Convert.FromBase64String(Target), EncryptionKey));

            MessageBox.Show("Wachtwoord is gekopieerd", "Wachtwoord", MessageBoxButtons.OK, MessageBoxIcon.Information);

            Close();
        }

        private void FormCopyPassword_Shown(object sender, EventArgs e)
        {
            if (CloseWhenShown)
            {
                Close();
            }
        }

        private void FormCopyPassword_Load(object sender, EventArgs e)
        {
            textBoxKey.Focus();
        }

        private void textBoxKey_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                // The handler ignores its sender and args, so passing nulls is fine.
                button1_Click(null, null);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(FormCopyPassword));

            button1 = new Button();
            labelHeader = new Label();
            textBoxKey = new TextBox();
            labelKey = new Label();
            checkBoxStore = new CheckBox();

            SuspendLayout();

            // button1
            button1.Location = new Point(230, 73);
            button1.Name = "button1";
            button1.Size = new Size(75, 23);
            button1.TabIndex = 4;
            button1.Text = "Bevestig";
            button1.UseVisualStyleBackColor = true;
            button1.Click += new EventHandler(button1_Click);

            // labelHeader
            labelHeader.ForeColor = Color.DarkOrange;
            labelHeader.Location = new Point(12, 9);
            labelHeader.Name = "labelHeader";
            labelHeader.Size = new Size(293, 35);
            labelHeader.TabIndex = 5;
            labelHeader.Text = "Geef het wachtwoord in";

            // textBoxKey
            textBoxKey.Location = new Point(122, 47);
            textBoxKey.Name = "textBoxKey";
            textBoxKey.Size = new Size(183, 20);
            textBoxKey.TabIndex = 7;
            textBoxKey.UseSystemPasswordChar = true;
            textBoxKey.KeyUp += new KeyEventHandler(textBoxKey_KeyUp);

            // labelKey
            labelKey.AutoSize = true;
            labelKey.Location = new Point(12, 50);
            labelKey.Name = "labelKey";
            labelKey.Size = new Size(81, 13);
            labelKey.TabIndex = 6;
            labelKey.Text = "Encryptiesleutel";

            // checkBoxStore
            checkBoxStore.AutoSize = true;
            checkBoxStore.Location = new Point(15, 81);
            checkBoxStore.Name = "checkBoxStore";
            checkBoxStore.Size = new Size(171, 17);
            checkBoxStore.TabIndex = 9;
            checkBoxStore.Text = "Encryptie wachtwoord opslaan";
            checkBoxStore.UseVisualStyleBackColor = true;
            checkBoxStore.Visible = false;

            // FormCopyPassword
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(321, 110);
            Controls.Add(textBoxKey);
            Controls.Add(labelKey);
            Controls.Add(labelHeader);
            Controls.Add(checkBoxStore);
            Controls.Add(button1);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Icon = (Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FormCopyPassword";
            SizeGripStyle = SizeGripStyle.Hide;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Wachtwoord";
            Load += new EventHandler(FormCopyPassword_Load);
            Shown += new EventHandler(FormCopyPassword_Shown);

            ResumeLayout(false);
            PerformLayout();
        }
    }
}
