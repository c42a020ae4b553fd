namespace PeldeRen {
    partial class FormMain {
        private System.ComponentModel.IContainer components;

        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMain));
            this.NotifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.debugToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.crashToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.instellingenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.systeeminstellingenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.optiesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.zoomUitschakelenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.proxyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.supportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.maakScreenshotToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.remoteSupportOpstartenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.afsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.controlWebbrowser = new Browser();
            this.contextMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // NotifyIcon
            // 
            this.NotifyIcon.ContextMenuStrip = this.contextMenuStrip;
            this.NotifyIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.NotifyIcon.Text = "PeldeRen";
            this.NotifyIcon.Visible = true;
            this.NotifyIcon.Click += new System.EventHandler(this.NotifyIcon_Click);
            // 
            // contextMenuStrip
            // 
            this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.debugToolStripMenuItem,
            this.instellingenToolStripMenuItem,
            this.supportToolStripMenuItem,
            this.toolStripSeparator1,
            this.afsToolStripMenuItem});
            this.contextMenuStrip.Name = "contextMenuStrip";
            this.contextMenuStrip.Size = new System.Drawing.Size(191, 120);
            this.contextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.ContextMenuStrip_Opening);
            // 
            // debugToolStripMenuItem
            // 
            this.debugToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.crashToolStripMenuItem});
            this.debugToolStripMenuItem.Name = "debugToolStripMenuItem";
            this.debugToolStripMenuItem.Size = new System.Drawing.Size(190, 22);
            this.debugToolStripMenuItem.Text = "Debug";
            this.debugToolStripMenuItem.Visible = false;
            // 
            // crashToolStripMenuItem
            // 
            this.crashToolStripMenuItem.Name = "crashToolStripMenuItem";
            this.crashToolStripMenuItem.Size = new System.Drawing.Size(104, 22);
            this.crashToolStripMenuItem.Text = "Crash";
            this.crashToolStripMenuItem.Click += new System.EventHandler(this.CrashToolStripMenuItem_Click);
            // 
            // instellingenToolStripMenuItem
            // 
            this.instellingenToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.systeeminstellingenToolStripMenuItem,
            this.optiesToolStripMenuItem});
            this.instellingenToolStripMenuItem.Name = "instellingenToolStripMenuItem";
            this.instellingenToolStripMenuItem.Size = new System.Drawing.Size(190, 22);
            this.instellingenToolStripMenuItem.Text = "Instellingen";
            // 
            // systeeminstellingenToolStripMenuItem
            // 
            this.systeeminstellingenToolStripMenuItem.Name = "systeeminstellingenToolStripMenuItem";
            this.systeeminstellingenToolStripMenuItem.Size = new System.Drawing.Size(179, 22);
            this.systeeminstellingenToolStripMenuItem.Text = "Systeeminstellingen";
            this.systeeminstellingenToolStripMenuItem.Click += new System.EventHandler(this.SysteeminstellingenToolStripMenuItem_Click);
            // 
            // optiesToolStripMenuItem
            // 
            this.optiesToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.zoomUitschakelenToolStripMenuItem,
            this.proxyToolStripMenuItem});
            this.optiesToolStripMenuItem.Name = "optiesToolStripMenuItem";
            this.optiesToolStripMenuItem.Size = new System.Drawing.Size(179, 22);
            this.optiesToolStripMenuItem.Text = "Opties";
            // 
            // zoomUitschakelenToolStripMenuItem
            // 
            this.zoomUitschakelenToolStripMenuItem.Name = "zoomUitschakelenToolStripMenuItem";
            this.zoomUitschakelenToolStripMenuItem.Size = new System.Drawing.Size(175, 22);
            this.zoomUitschakelenToolStripMenuItem.Text = "Zoom uitschakelen";
            this.zoomUitschakelenToolStripMenuItem.Click += new System.EventHandler(this.ZoomUitschakelenToolStripMenuItem_Click);
            // 
            // proxyToolStripMenuItem
            // 
            this.proxyToolStripMenuItem.Name = "proxyToolStripMenuItem";
            this.proxyToolStripMenuItem.Size = new System.Drawing.Size(175, 22);
            this.proxyToolStripMenuItem.Text = "Proxy gebruiken";
            this.proxyToolStripMenuItem.Click += new System.EventHandler(this.proxyToolStripMenuItem_Click);
            // 
            // supportToolStripMenuItem
            // 
            this.supportToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.maakScreenshotToolStripMenuItem,
            this.remoteSupportOpstartenToolStripMenuItem});
            this.supportToolStripMenuItem.Name = "supportToolStripMenuItem";
            this.supportToolStripMenuItem.Size = new System.Drawing.Size(190, 22);
            this.supportToolStripMenuItem.Text = "Support";
            // 
            // maakScreenshotToolStripMenuItem
            // 
            this.maakScreenshotToolStripMenuItem.Name = "maakScreenshotToolStripMenuItem";
            this.maakScreenshotToolStripMenuItem.Size = new System.Drawing.Size(212, 22);
            this.maakScreenshotToolStripMenuItem.Text = "Maak screenshot";
            this.maakScreenshotToolStripMenuItem.Click += new System.EventHandler(this.TakeScreenshot);
            // 
            // remoteSupportOpstartenToolStripMenuItem
            // 
            this.remoteSupportOpstartenToolStripMenuItem.Name = "remoteSupportOpstartenToolStripMenuItem";
            this.remoteSupportOpstartenToolStripMenuItem.Size = new System.Drawing.Size(212, 22);
            this.remoteSupportOpstartenToolStripMenuItem.Text = "Remote support opstarten";
            this.remoteSupportOpstartenToolStripMenuItem.Click += new System.EventHandler(this.RemoteSupport);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(187, 6);
            // 
            // afsToolStripMenuItem
            // 
            this.afsToolStripMenuItem.Name = "afsToolStripMenuItem";
            this.afsToolStripMenuItem.ShortcutKeyDisplayString = "Ctrl-Shift-Q";
            this.afsToolStripMenuItem.Size = new System.Drawing.Size(190, 22);
            this.afsToolStripMenuItem.Text = "Afsluiten";
            this.afsToolStripMenuItem.Click += new System.EventHandler(this.afsToolStripMenuItem_Click);
            // 
            // controlWebbrowser
            // 
            this.controlWebbrowser.AllowDrop = true;
            this.controlWebbrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.controlWebbrowser.Location = new System.Drawing.Point(0, 0);
            this.controlWebbrowser.Name = "controlWebbrowser";
            this.controlWebbrowser.ObjectForScripting = null;
            this.controlWebbrowser.Size = new System.Drawing.Size(695, 590);
            this.controlWebbrowser.TabIndex = 0;
            this.controlWebbrowser.Url = new System.Uri("about:blank", System.UriKind.Absolute);
            this.controlWebbrowser.Load += new System.EventHandler(this.controlWebbrowser_Load);
            this.controlWebbrowser.DragDrop += new System.Windows.Forms.DragEventHandler(this.controlWebbrowser_DragDrop);
            this.controlWebbrowser.DragEnter += new System.Windows.Forms.DragEventHandler(this.controlWebbrowser_DragEnter);
            // 
            // FormMain
            // 
            this.AllowDrop = true;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(695, 590);
            this.Controls.Add(this.controlWebbrowser);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Name = "FormMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "PeldeRen";
            this.Activated += new System.EventHandler(this.FormMain_Activated);
            this.Deactivate += new System.EventHandler(this.FormMain_Deactivate);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormMain_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormMain_FormClosed);
            this.Shown += new System.EventHandler(this.FormMain_Shown);
            this.SizeChanged += new System.EventHandler(this.FormMain_SizeChanged);
            this.DragDrop += new System.Windows.Forms.DragEventHandler(this.FormMain_DragDrop);
            this.DragEnter += new System.Windows.Forms.DragEventHandler(this.FormMain_DragEnter);
            this.contextMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        public Browser controlWebbrowser;
        public System.Windows.Forms.NotifyIcon NotifyIcon;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem afsToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem debugToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem crashToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem instellingenToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem systeeminstellingenToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem optiesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem zoomUitschakelenToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem supportToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem maakScreenshotToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem remoteSupportOpstartenToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem proxyToolStripMenuItem;
    }
}
