/*
 * Edits the objects of Settings.Global in place. Load fills the list and the proxy fields. Add,
 * Change and Remove write the text fields into environment objects and rebuild the list.
 * FormClosed copies the proxy fields back and saves. Because the save runs on every close, Cancel
 * does not undo anything that was added, changed or removed. Open or a double-click on the list
 * hands back the selected environment.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PeldeRen
{
    /// <summary>
    /// The system settings: the environments of Settings.Global, of which the user opens one, and
    /// the proxy. Every change goes straight into Settings.Global and is saved when the dialog
    /// closes. Choosing an environment ends the dialog with DialogResult.Yes and Environment set.
    /// </summary>
    public class FormSettings : Form
    {
        /// <summary>
        /// The order of these values must match the order of the tab pages, because Load casts
        /// ShowTab straight to tabControl.SelectedIndex.
        /// </summary>
        public enum Tab
        {
            Environments,
            Proxy,
        }

        public Tab ShowTab { get; set; }

        public Settings.Environment Environment { get; private set; }

        private TabControl tabControl;
        private ListBox listEnvironments;
        private TextBox textBoxUrl;
        private TextBox textBoxDisplayName;
        private CheckBox checkBoxEnvironmentProxy;
        private CheckBox checkBoxUseProxy;
        private CheckBox checkBoxUseSystemProxy;
        private TextBox textBoxProxyHost;
        private NumericUpDown numericProxyPort;

        public FormSettings()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Null when nothing is selected; every handler except Add checks for that before using it.
        /// </summary>
        private Settings.Environment SelectedEnvironment => listEnvironments.SelectedItem as Settings.Environment;

        private void FormSettings_Load(object sender, EventArgs e)
        {
            FillEnvironments(null);
            checkBoxUseProxy.Checked = Settings.Global.UseProxy;
            checkBoxUseSystemProxy.Checked = Settings.Global.UseSystemProxy;
            textBoxProxyHost.Text = Settings.Global.ProxyHost ?? "";
            // Clamped because setting a NumericUpDown Value outside 0..65535 throws; for example,
            // a stored 70000 shows as 65535 and is saved as 65535 when the dialog closes.
            numericProxyPort.Value = Math.Max(0, Math.Min(65535, Settings.Global.ProxyPort));
            tabControl.SelectedIndex = (int)ShowTab;
        }

        /// <summary>
        /// Rebuilds the list in the order of Settings.Global.Environments and reselects an item by
        /// reference. With null nothing is selected, and the text fields keep their last values
        /// because SelectedIndexChanged returns early on null.
        /// </summary>
        private void FillEnvironments(Settings.Environment selected)
        {
            listEnvironments.Items.Clear();
            foreach (var environment in Settings.Global.Environments)
            {
                listEnvironments.Items.Add(environment);
            }

            listEnvironments.SelectedItem = selected;
        }

        /// <summary>
        /// For example, DisplayName "Test" with Url "t1" shows as "Test (t1)".
        /// </summary>
        private void listEnvironments_Format(object sender, ListControlConvertEventArgs e)
        {
            var environment = (Settings.Environment)e.ListItem;
            e.Value = $"{environment.DisplayName} ({environment.Url})";
        }

        private void listEnvironments_SelectedIndexChanged(object sender, EventArgs e)
        {
            var environment = SelectedEnvironment;
            if (environment == null)
            {
                return;
            }

            textBoxUrl.Text = environment.Url;
            textBoxDisplayName.Text = environment.DisplayName;
            // FormMain uses the proxy for an environment whose DisableProxy is not 0.
            checkBoxEnvironmentProxy.Checked = environment.DisableProxy != 0;
        }

        /// <summary>
        /// Shared by Add and Change: trims both text fields and stores the checkbox as 1 or 0.
        /// </summary>
        private void CopyFields(Settings.Environment environment)
        {
            environment.Url = textBoxUrl.Text.Trim();
            environment.DisplayName = textBoxDisplayName.Text.Trim();
            environment.DisableProxy = checkBoxEnvironmentProxy.Checked ? 1 : 0;
        }

        private void buttonAdd_Click(object sender, EventArgs e)
        {
            // Without a Url nothing is added, and no message is shown.
            if (textBoxUrl.Text.Trim().Length == 0)
            {
                return;
            }

            var environment = new Settings.Environment();
            CopyFields(environment);
            Settings.Global.Environments.Add(environment);
            FillEnvironments(environment);
        }

        private void buttonChange_Click(object sender, EventArgs e)
        {
            var environment = SelectedEnvironment;
            if (environment == null)
            {
                return;
            }

            // Writes into the selected object itself, so Settings.Global holds the new values at
            // once; the list is refilled so the item shows its new text.
            CopyFields(environment);
            FillEnvironments(environment);
        }

        private void buttonRemove_Click(object sender, EventArgs e)
        {
            var environment = SelectedEnvironment;
            if (environment == null)
            {
                return;
            }

            // Takes effect at once with no confirmation, and is saved when the dialog closes, even
            // through Cancel.
            Settings.Global.Environments.Remove(environment);
            FillEnvironments(null);
        }

        private void buttonOpen_Click(object sender, EventArgs e)
        {
            // Set before the null check, so pressing Open with nothing selected leaves Environment
            // null and keeps the dialog open.
            Environment = SelectedEnvironment;
            if (Environment == null)
            {
                return;
            }

            // Setting DialogResult closes the modal dialog, which runs FormSettings_FormClosed and
            // so saves as well.
            DialogResult = DialogResult.Yes;
        }

        /// <summary>
        /// Runs on every kind of close, so the proxy fields are always written back and saved
        /// together with the environment list.
        /// </summary>
        private void FormSettings_FormClosed(object sender, FormClosedEventArgs e)
        {
            Settings.Global.UseProxy = checkBoxUseProxy.Checked;
            Settings.Global.UseSystemProxy = checkBoxUseSystemProxy.Checked;
            Settings.Global.ProxyHost = textBoxProxyHost.Text.Trim();
            Settings.Global.ProxyPort = (int)numericProxyPort.Value;
            Settings.Global.Save();
        }

        private static Label AddLabel(Control parent, string text, int x, int y)
        {
            // The label is placed 3 pixels below y so it lines up with the text box placed at the
            // same y.
            var label = new Label { Text = text, Location = new Point(x, y + 3), AutoSize = true };
            parent.Controls.Add(label);
            return label;
        }

        private static Button AddButton(Control parent, string name, string text, int x, int y, EventHandler click)
        {
            var button = new Button { Name = name, Text = text, Location = new Point(x, y), Size = new Size(90, 23) };
            button.Click += click;
            parent.Controls.Add(button);
            return button;
        }

        /// <summary>
        /// The tab pages are added in the order of the Tab enum, and a double-click on the list
        /// runs the same handler as Open.
        /// </summary>
        private void InitializeComponent()
        {
            var tabEnvironments = new TabPage("Omgevingen");
            var tabProxy = new TabPage("Proxy");

            listEnvironments = new ListBox { Name = "listEnvironments", Location = new Point(8, 8), Size = new Size(440, 134), FormattingEnabled = true };
            listEnvironments.Format += listEnvironments_Format;
            listEnvironments.SelectedIndexChanged += listEnvironments_SelectedIndexChanged;
            listEnvironments.DoubleClick += buttonOpen_Click;
            tabEnvironments.Controls.Add(listEnvironments);

            AddLabel(tabEnvironments, "Url", 8, 150);
            textBoxUrl = new TextBox { Name = "textBoxUrl", Location = new Point(100, 150), Size = new Size(348, 20) };
            tabEnvironments.Controls.Add(textBoxUrl);
            AddLabel(tabEnvironments, "Naam", 8, 176);
            textBoxDisplayName = new TextBox { Name = "textBoxDisplayName", Location = new Point(100, 176), Size = new Size(348, 20) };
            tabEnvironments.Controls.Add(textBoxDisplayName);
            checkBoxEnvironmentProxy = new CheckBox { Name = "checkBoxEnvironmentProxy", Text = "Proxy gebruiken", Location = new Point(100, 200), AutoSize = true };
            tabEnvironments.Controls.Add(checkBoxEnvironmentProxy);
            AddButton(tabEnvironments, "buttonAdd", "Toevoegen", 162, 226, buttonAdd_Click);
            AddButton(tabEnvironments, "buttonChange", "Wijzigen", 258, 226, buttonChange_Click);
            AddButton(tabEnvironments, "buttonRemove", "Verwijderen", 354, 226, buttonRemove_Click);

            checkBoxUseProxy = new CheckBox { Name = "checkBoxUseProxy", Text = "Proxy gebruiken", Location = new Point(8, 12), AutoSize = true };
            checkBoxUseSystemProxy = new CheckBox { Name = "checkBoxUseSystemProxy", Text = "Proxy van het systeem gebruiken", Location = new Point(8, 38), AutoSize = true };
            tabProxy.Controls.Add(checkBoxUseProxy);
            tabProxy.Controls.Add(checkBoxUseSystemProxy);
            AddLabel(tabProxy, "Server", 8, 68);
            textBoxProxyHost = new TextBox { Name = "textBoxProxyHost", Location = new Point(100, 68), Size = new Size(348, 20) };
            tabProxy.Controls.Add(textBoxProxyHost);
            AddLabel(tabProxy, "Poort", 8, 94);
            numericProxyPort = new NumericUpDown { Name = "numericProxyPort", Location = new Point(100, 94), Size = new Size(80, 20), Maximum = 65535 };
            tabProxy.Controls.Add(numericProxyPort);

            tabControl = new TabControl { Location = new Point(8, 8), Size = new Size(464, 280) };
            tabControl.TabPages.Add(tabEnvironments);
            tabControl.TabPages.Add(tabProxy);
            Controls.Add(tabControl);

            AcceptButton = AddButton(this, "buttonOpen", "Openen", 286, 296, buttonOpen_Click);
            CancelButton = AddButton(this, "buttonCancel", "Annuleren", 382, 296, (sender, e) => Close());

            ClientSize = new Size(480, 328);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Systeeminstellingen";
            Load += FormSettings_Load;
            FormClosed += FormSettings_FormClosed;
        }
    }
}
