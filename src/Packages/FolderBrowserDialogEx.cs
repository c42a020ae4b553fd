/*
 * Fills the tree with the logical drives in OnLoad and reads a folder's subfolders only when its
 * node is first expanded. At start it walks down from the drives to select SelectedPath. Each
 * node's Tag holds its full path, which the edit box and the OK handler both use. OK does nothing
 * while no folder is selected and no path is typed.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace PeldeRen.Packages
{
    /// <summary>
    /// Lets the user choose a folder in a folder tree, starting at SelectedPath, with Description
    /// above it. ShowEditBox adds a box where a path can be typed; it shows the chosen folder's
    /// full path with ShowFullPathInEditBox, else its name. After OK, SelectedPath holds the
    /// choice: the chosen folder, or a typed path (a relative one taken below the chosen
    /// folder).
    /// </summary>
    public class FolderBrowserDialogEx : Form
    {
        public bool ShowEditBox { get; set; }
        public bool ShowFullPathInEditBox { get; set; }
        public string Description { get; set; } = "";
        public string SelectedPath { get; set; } = "";

        private Label labelDescription;
        private TreeView treeFolders;
        private TextBox textBoxPath;

        public FolderBrowserDialogEx()
        {
            InitializeComponent();
        }

        protected override void OnLoad(EventArgs e)
        {
            labelDescription.Text = Description;
            textBoxPath.Visible = ShowEditBox;
            foreach (var drive in Directory.GetLogicalDrives())
            {
                treeFolders.Nodes.Add(CreateNode(drive, drive));
            }

            SelectPath(SelectedPath);
            base.OnLoad(e);
        }

        /// <summary>
        /// The placeholder has a null Tag, which is how BeforeExpand tells it apart from a folder
        /// that has been read.
        /// </summary>
        private static TreeNode CreateNode(string text, string path)
        {
            var node = new TreeNode(text) { Tag = path };
            // A placeholder child makes the node expandable until its folders are read.
            node.Nodes.Add(new TreeNode());
            return node;
        }

        private void treeFolders_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            // Only a node whose single child is the placeholder gets read, so each folder is
            // listed once; a folder with one real subfolder has a non-null Tag and is skipped.
            if (e.Node.Nodes.Count != 1 || e.Node.Nodes[0].Tag != null)
            {
                return;
            }

            // The placeholder is removed first, so a folder that cannot be read or has no
            // subfolders ends up with no children and no expand mark.
            e.Node.Nodes.Clear();
            try
            {
                foreach (var folder in Directory.GetDirectories((string)e.Node.Tag))
                {
                    e.Node.Nodes.Add(CreateNode(Path.GetFileName(folder), folder));
                }
            }
            catch (Exception)
            {
                // A folder that cannot be read shows no subfolders.
            }
        }

        private void SelectPath(string path)
        {
            // An empty or missing path leaves the tree with nothing selected.
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
            {
                return;
            }

            // Both sides end in exactly one separator, so a match covers whole folder names only:
            // C:\Data\ is not a prefix of C:\DataOld\.
            var full = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var nodes = treeFolders.Nodes;
            TreeNode found = null;
            // Each match expands its node, which fills the children through BeforeExpand, and
            // restarts the scan one level down (i = -1 becomes 0). The loop ends when no child of
            // the last match is a prefix, so found is the deepest folder on the path.
            for (var i = 0; i < nodes.Count; i++)
            {
                var nodePath = ((string)nodes[i].Tag).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                if (!full.StartsWith(nodePath, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                found = nodes[i];
                found.Expand();
                nodes = found.Nodes;
                i = -1;
            }

            treeFolders.SelectedNode = found;
        }

        private void treeFolders_AfterSelect(object sender, TreeViewEventArgs e)
        {
            var path = (string)e.Node.Tag;
            // With ShowFullPathInEditBox off, the box holds only the folder name, which
            // buttonOk_Click treats the same as no typing.
            textBoxPath.Text = ShowFullPathInEditBox ? path : e.Node.Text;
        }

        private void buttonOk_Click(object sender, EventArgs e)
        {
            var typed = ShowEditBox ? textBoxPath.Text.Trim() : "";
            var chosen = treeFolders.SelectedNode?.Tag as string;
            // Text equal to the selected folder's path or name counts as no entry; otherwise, with
            // C:\Data selected and Sub typed, the result is C:\Data\Sub. The typed path is not
            // checked for existence.
            if (typed.Length > 0 && typed != chosen && typed != treeFolders.SelectedNode?.Text)
            {
                // Path.Combine keeps a rooted typed path as it is.
                SelectedPath = chosen == null ? typed : Path.Combine(chosen, typed);
            }
            else if (chosen != null)
            {
                SelectedPath = chosen;
            }
            else
            {
                return;
            }

            DialogResult = DialogResult.OK;
        }

        private void InitializeComponent()
        {
            labelDescription = new Label { Name = "labelDescription", Location = new Point(12, 9), Size = new Size(320, 30) };
            treeFolders = new TreeView { Name = "treeFolders", Location = new Point(12, 42), Size = new Size(320, 240), HideSelection = false };
            treeFolders.BeforeExpand += treeFolders_BeforeExpand;
            treeFolders.AfterSelect += treeFolders_AfterSelect;
            textBoxPath = new TextBox { Name = "textBoxPath", Location = new Point(12, 290), Size = new Size(320, 20) };
            var buttonOk = new Button { Name = "buttonOk", Text = "OK", Location = new Point(176, 318), Size = new Size(75, 23) };
            buttonOk.Click += buttonOk_Click;
            var buttonCancel = new Button { Name = "buttonCancel", Text = "Annuleren", Location = new Point(257, 318), Size = new Size(75, 23), DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] { labelDescription, treeFolders, textBoxPath, buttonOk, buttonCancel });

            AcceptButton = buttonOk;
            CancelButton = buttonCancel;
            ClientSize = new Size(344, 353);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Map kiezen";
        }
    }
}
