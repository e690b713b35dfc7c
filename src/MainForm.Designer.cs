using System;
using System.Drawing;
using System.Windows.Forms;

namespace GaltaTix
{
    partial class MainForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) components.Dispose();
            base.Dispose(disposing);
        }

        private MenuStrip menuStrip;
        private ToolStripMenuItem miTopMost;
        private ToolStripMenuItem miLanguage, miHelp, miHelpUsage, miHelpNotes;
        private ToolStripMenuItem miLangZh, miLangEn;
        private Button btnPrintf;
        private ToolStripMenuItem miCopyrightInfo;

        private CheckBox chkTaskmgrTimestamp;
        private SplitContainer splitMain;

        private Panel pnlTaskmgrHeader;
        private Label lblTaskmgrTitle;
        private MenuStrip toolStripTaskmgrSpeed;
        private ToolStripMenuItem ddbtnTaskmgrSpeed;
        private ToolStripMenuItem miSpeed100, miSpeed200, miSpeed250, miSpeed500, miSpeed1000, miSpeed2000;
        private FlowLayoutPanel flowTaskmgr;
        private ToolStripMenuItem miRestoreTaskmgrFont, miRestoreTaskmgrBg;
        private ContextMenuStrip cmsTaskmgrFont, cmsTaskmgrBg;
        private Button btnTaskmgrBg, btnTaskmgrFont, btnTaskmgrClear;
        private TaskmgrPanel taskmgrPanel;

        private Panel pnlCmdlineHeader;
        private Label lblCmdlineTitle;
        private FlowLayoutPanel flowCmdline;
        private ToolStripMenuItem miRestoreCmdlineFont, miRestoreCmdlineBg;
        private ContextMenuStrip cmsCmdlineFont, cmsCmdlineBg;
        private Button btnCmdlineBg, btnCmdlineFont, btnCmdlineClear;
        private Button btnCmdlineCollapse;
        private CmdlinePanel cmdlinePanel;

        private Panel pnlBottom;
        private Button btnSerialSettings, btnOpenClose;
        private Label lblStatus;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();

            this.menuStrip = new MenuStrip();
            this.miTopMost = new ToolStripMenuItem();
            this.miLanguage = new ToolStripMenuItem();
            this.miHelp = new ToolStripMenuItem();
            this.miHelpUsage = new ToolStripMenuItem();
            this.miHelpNotes = new ToolStripMenuItem();
            this.miLangZh = new ToolStripMenuItem();
            this.miLangEn = new ToolStripMenuItem();
            this.miCopyrightInfo = new ToolStripMenuItem();

            this.btnPrintf = new Button();

            this.chkTaskmgrTimestamp = new CheckBox();

            this.splitMain = new SplitContainer();

            this.pnlTaskmgrHeader = new Panel();
            this.lblTaskmgrTitle = new Label();
            this.toolStripTaskmgrSpeed = new MenuStrip();
            this.ddbtnTaskmgrSpeed = new ToolStripMenuItem();
            this.miSpeed100 = new ToolStripMenuItem();
            this.miSpeed200 = new ToolStripMenuItem();
            this.miSpeed250 = new ToolStripMenuItem();
            this.miSpeed500 = new ToolStripMenuItem();
            this.miSpeed1000 = new ToolStripMenuItem();
            this.miSpeed2000 = new ToolStripMenuItem();
            this.flowTaskmgr = new FlowLayoutPanel();
            this.miRestoreTaskmgrFont = new ToolStripMenuItem();
            this.miRestoreTaskmgrBg = new ToolStripMenuItem();
            this.cmsTaskmgrFont = new ContextMenuStrip(components);
            this.cmsTaskmgrBg = new ContextMenuStrip(components);
            this.btnTaskmgrBg = new Button();
            this.btnTaskmgrFont = new Button();
            this.btnTaskmgrClear = new Button();
            this.taskmgrPanel = new TaskmgrPanel();

            this.pnlCmdlineHeader = new Panel();
            this.lblCmdlineTitle = new Label();
            this.flowCmdline = new FlowLayoutPanel();
            this.miRestoreCmdlineFont = new ToolStripMenuItem();
            this.miRestoreCmdlineBg = new ToolStripMenuItem();
            this.cmsCmdlineFont = new ContextMenuStrip(components);
            this.cmsCmdlineBg = new ContextMenuStrip(components);
            this.btnCmdlineBg = new Button();
            this.btnCmdlineFont = new Button();
            this.btnCmdlineClear = new Button();
            this.btnCmdlineCollapse = new Button();
            this.cmdlinePanel = new CmdlinePanel();

            this.pnlBottom = new Panel();
            this.btnSerialSettings = new Button();
            this.btnOpenClose = new Button();
            this.lblStatus = new Label();

            ((System.ComponentModel.ISupportInitialize)(this.splitMain)).BeginInit();
            this.splitMain.Panel1.SuspendLayout();
            this.splitMain.Panel2.SuspendLayout();
            this.splitMain.SuspendLayout();
            this.pnlTaskmgrHeader.SuspendLayout();
            this.pnlCmdlineHeader.SuspendLayout();
            this.pnlBottom.SuspendLayout();
            this.SuspendLayout();

            this.menuStrip.Items.AddRange(new ToolStripItem[] {
                this.miTopMost,
                this.miLanguage,
                this.miHelp,
                this.miCopyrightInfo
            });
            this.menuStrip.Location = new Point(0, 0);
            this.menuStrip.Name = "menuStrip";
            this.menuStrip.Size = new Size(900, 25);

            this.miTopMost.CheckOnClick = true;
            this.miTopMost.Click += new System.EventHandler(this.miTopMost_Click);

            this.miLanguage.DropDownItems.AddRange(new ToolStripItem[] {
                this.miLangZh,
                this.miLangEn});
            this.miLangZh.Click += new System.EventHandler(this.miLangZh_Click);
            this.miLangEn.Click += new System.EventHandler(this.miLangEn_Click);

            this.miHelp.DropDownItems.AddRange(new ToolStripItem[] {
                this.miHelpUsage,
                this.miHelpNotes});
            this.miHelpUsage.Click += new System.EventHandler(this.miHelpUsage_Click);
            this.miHelpNotes.Click += new System.EventHandler(this.miHelpNotes_Click);

            this.miCopyrightInfo.Text = "Copyright © IxroTro";
            this.miCopyrightInfo.Alignment = ToolStripItemAlignment.Right;
            this.miCopyrightInfo.Enabled = false;
            this.miCopyrightInfo.Margin = new Padding(0, 1, 60, 1);

            this.btnPrintf.Text = "printf ▸";
            this.btnPrintf.Font = new Font("Segoe UI", 8F, FontStyle.Regular);
            this.btnPrintf.Size = new Size(56, 24);
            this.btnPrintf.Location = new Point(500, 0);
            this.btnPrintf.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnPrintf.TextAlign = ContentAlignment.MiddleCenter;
            this.btnPrintf.Click += new System.EventHandler(this.btnPrintf_Click);

            this.btnTaskmgrFont.Text = "字体";
            this.btnTaskmgrFont.Font = new Font("Segoe UI", 8F, FontStyle.Regular);
            this.btnTaskmgrFont.Size = new Size(56, 28);
            this.btnTaskmgrFont.Margin = new Padding(4, 2, 4, 2);
            this.btnTaskmgrFont.Padding = new Padding(0, 2, 0, 0);
            this.btnTaskmgrFont.TextAlign = ContentAlignment.MiddleCenter;
            this.btnTaskmgrFont.ContextMenuStrip = this.cmsTaskmgrFont;
            this.btnTaskmgrFont.Click += new System.EventHandler(this.btnTaskmgrFont_Click);

            this.btnTaskmgrBg.Text = "背景";
            this.btnTaskmgrBg.Font = new Font("Segoe UI", 8F, FontStyle.Regular);
            this.btnTaskmgrBg.Size = new Size(56, 28);
            this.btnTaskmgrBg.Margin = new Padding(4, 2, 4, 2);
            this.btnTaskmgrBg.Padding = new Padding(0, 2, 0, 0);
            this.btnTaskmgrBg.TextAlign = ContentAlignment.MiddleCenter;
            this.btnTaskmgrBg.ContextMenuStrip = this.cmsTaskmgrBg;
            this.btnTaskmgrBg.Click += new System.EventHandler(this.btnTaskmgrBg_Click);

            this.btnCmdlineFont.Text = "字体";
            this.btnCmdlineFont.Font = new Font("Segoe UI", 8F, FontStyle.Regular);
            this.btnCmdlineFont.Size = new Size(56, 28);
            this.btnCmdlineFont.Margin = new Padding(4, 2, 4, 2);
            this.btnCmdlineFont.Padding = new Padding(0, 2, 0, 0);
            this.btnCmdlineFont.TextAlign = ContentAlignment.MiddleCenter;
            this.btnCmdlineFont.ContextMenuStrip = this.cmsCmdlineFont;
            this.btnCmdlineFont.Click += new System.EventHandler(this.btnCmdlineFont_Click);

            this.btnCmdlineBg.Text = "背景";
            this.btnCmdlineBg.Font = new Font("Segoe UI", 8F, FontStyle.Regular);
            this.btnCmdlineBg.Size = new Size(56, 28);
            this.btnCmdlineBg.Margin = new Padding(4, 2, 4, 2);
            this.btnCmdlineBg.Padding = new Padding(0, 2, 0, 0);
            this.btnCmdlineBg.TextAlign = ContentAlignment.MiddleCenter;
            this.btnCmdlineBg.ContextMenuStrip = this.cmsCmdlineBg;
            this.btnCmdlineBg.Click += new System.EventHandler(this.btnCmdlineBg_Click);

            this.chkTaskmgrTimestamp.Text = "显示时间戳";
            this.chkTaskmgrTimestamp.Font = new Font("Segoe UI", 8F, FontStyle.Regular);
            this.chkTaskmgrTimestamp.AutoSize = false;
            this.chkTaskmgrTimestamp.Size = new Size(126, 20);
            this.chkTaskmgrTimestamp.Margin = new Padding(4, 7, 4, 6);
            this.chkTaskmgrTimestamp.CheckAlign = ContentAlignment.MiddleLeft;
            this.chkTaskmgrTimestamp.TextAlign = ContentAlignment.MiddleLeft;
            this.chkTaskmgrTimestamp.FlatStyle = FlatStyle.System;
            this.chkTaskmgrTimestamp.CheckedChanged += new System.EventHandler(this.chkTaskmgrTimestamp_CheckedChanged);

            this.splitMain.Dock = DockStyle.Fill;
            this.splitMain.Orientation = Orientation.Horizontal;
            this.splitMain.Name = "splitMain";
            this.splitMain.Panel1.Controls.Add(this.taskmgrPanel);
            this.splitMain.Panel1.Controls.Add(this.pnlTaskmgrHeader);
            this.splitMain.Panel2.Controls.Add(this.cmdlinePanel);
            this.splitMain.Panel2.Controls.Add(this.pnlCmdlineHeader);
            this.splitMain.Size = new Size(685, 604);
            this.splitMain.SplitterWidth = 4;
            this.splitMain.IsSplitterFixed = false;
            this.splitMain.SplitterDistance = 400;
            this.splitMain.Panel1MinSize = 60;
            this.splitMain.Panel2MinSize = 60;

            this.pnlTaskmgrHeader.Dock = DockStyle.Top;
            this.pnlTaskmgrHeader.BackColor = SystemColors.Control;
            this.pnlTaskmgrHeader.AutoScroll = false;
            this.pnlTaskmgrHeader.AutoSize = false;
            this.pnlTaskmgrHeader.Controls.Add(this.lblTaskmgrTitle);
            this.pnlTaskmgrHeader.Controls.Add(this.flowTaskmgr);
            this.pnlTaskmgrHeader.Height = 32;
            this.pnlTaskmgrHeader.MinimumSize = new Size(0, 32);
            this.pnlTaskmgrHeader.MaximumSize = new Size(0, 32);

            this.toolStripTaskmgrSpeed.AutoSize = false;
            this.toolStripTaskmgrSpeed.Size = new Size(66, 28);
            this.toolStripTaskmgrSpeed.Margin = new Padding(4, 2, 4, 2);
            this.toolStripTaskmgrSpeed.Padding = new Padding(0, 0, 0, 0);
            this.toolStripTaskmgrSpeed.Renderer = new SpeedItemTextOffsetRenderer(1);
            this.toolStripTaskmgrSpeed.BackColor = SystemColors.Control;
            this.toolStripTaskmgrSpeed.Items.Add(this.ddbtnTaskmgrSpeed);
            this.ddbtnTaskmgrSpeed.Text = "更新速度";
            this.ddbtnTaskmgrSpeed.Font = new Font("Segoe UI", 8F, FontStyle.Regular);
            this.ddbtnTaskmgrSpeed.AutoSize = false;
            this.ddbtnTaskmgrSpeed.Size = new Size(64, 28);
            this.ddbtnTaskmgrSpeed.Padding = new Padding(0, 0, 0, 0);
            this.ddbtnTaskmgrSpeed.Margin = new Padding(0, 0, 0, 0);
            this.ddbtnTaskmgrSpeed.DropDownItems.AddRange(new ToolStripItem[] {
                this.miSpeed100, this.miSpeed200, this.miSpeed250, this.miSpeed500, this.miSpeed1000, this.miSpeed2000});
            this.miSpeed100.Text = "100ms";
            this.miSpeed100.Click += new System.EventHandler(this.miSpeed_Click);
            this.miSpeed200.Text = "200ms";
            this.miSpeed200.Click += new System.EventHandler(this.miSpeed_Click);
            this.miSpeed250.Text = "250ms";
            this.miSpeed250.Click += new System.EventHandler(this.miSpeed_Click);
            this.miSpeed500.Text = "500ms";
            this.miSpeed500.Click += new System.EventHandler(this.miSpeed_Click);
            this.miSpeed1000.Text = "1s";
            this.miSpeed1000.Click += new System.EventHandler(this.miSpeed_Click);
            this.miSpeed2000.Text = "2s";
            this.miSpeed2000.Click += new System.EventHandler(this.miSpeed_Click);


            this.flowTaskmgr.Dock = DockStyle.Right;
            this.flowTaskmgr.FlowDirection = FlowDirection.RightToLeft;
            this.flowTaskmgr.WrapContents = false;
            this.flowTaskmgr.AutoSize = true;
            this.flowTaskmgr.Controls.Add(this.btnTaskmgrBg);
            this.flowTaskmgr.Controls.Add(this.btnTaskmgrFont);
            this.flowTaskmgr.Controls.Add(this.btnTaskmgrClear);
            this.flowTaskmgr.Controls.Add(this.toolStripTaskmgrSpeed);
            this.flowTaskmgr.Controls.Add(this.chkTaskmgrTimestamp);

            this.btnTaskmgrClear.Text = "清屏";
            this.btnTaskmgrClear.Font = new Font("Segoe UI", 8F, FontStyle.Regular);
            this.btnTaskmgrClear.Size = new Size(64, 28);
            this.btnTaskmgrClear.Margin = new Padding(4, 2, 4, 2);
            this.btnTaskmgrClear.Padding = new Padding(0, 2, 0, 0);
            this.btnTaskmgrClear.TextAlign = ContentAlignment.MiddleCenter;
            this.btnTaskmgrClear.Click += new System.EventHandler(this.btnTaskmgrClear_Click);

            this.lblTaskmgrTitle.Dock = DockStyle.Left;
            this.lblTaskmgrTitle.AutoSize = false;
            this.lblTaskmgrTitle.Width = 90;
            this.lblTaskmgrTitle.TextAlign = ContentAlignment.MiddleLeft;
            this.lblTaskmgrTitle.Padding = new Padding(6, 0, 0, 0);
            this.lblTaskmgrTitle.Font = new Font("Segoe UI", 9F, FontStyle.Bold);

            this.taskmgrPanel.Dock = DockStyle.Fill;

            this.pnlCmdlineHeader.Dock = DockStyle.Top;
            this.pnlCmdlineHeader.BackColor = SystemColors.Control;
            this.pnlCmdlineHeader.AutoScroll = false;
            this.pnlCmdlineHeader.AutoSize = false;
            this.pnlCmdlineHeader.Controls.Add(this.lblCmdlineTitle);
            this.pnlCmdlineHeader.Controls.Add(this.flowCmdline);
            this.pnlCmdlineHeader.Height = 32;
            this.pnlCmdlineHeader.MinimumSize = new Size(0, 32);
            this.pnlCmdlineHeader.MaximumSize = new Size(0, 32);

            this.btnCmdlineClear.Text = "清屏";
            this.btnCmdlineClear.Font = new Font("Segoe UI", 8F, FontStyle.Regular);
            this.btnCmdlineClear.Size = new Size(64, 28);
            this.btnCmdlineClear.Margin = new Padding(4, 2, 4, 2);
            this.btnCmdlineClear.Padding = new Padding(0, 2, 0, 0);
            this.btnCmdlineClear.TextAlign = ContentAlignment.MiddleCenter;
            this.btnCmdlineClear.Click += new System.EventHandler(this.btnCmdlineClear_Click);

            this.flowCmdline.Dock = DockStyle.Right;
            this.flowCmdline.FlowDirection = FlowDirection.RightToLeft;
            this.flowCmdline.WrapContents = false;
            this.flowCmdline.AutoSize = true;
            this.flowCmdline.Controls.Add(this.btnCmdlineBg);
            this.flowCmdline.Controls.Add(this.btnCmdlineFont);
            this.flowCmdline.Controls.Add(this.btnCmdlineClear);

            this.lblCmdlineTitle.Dock = DockStyle.Left;
            this.lblCmdlineTitle.AutoSize = false;
            this.lblCmdlineTitle.Width = 90;
            this.lblCmdlineTitle.TextAlign = ContentAlignment.MiddleLeft;
            this.lblCmdlineTitle.Padding = new Padding(6, 0, 0, 0);
            this.lblCmdlineTitle.Font = new Font("Segoe UI", 9F, FontStyle.Bold);

            this.cmdlinePanel.Dock = DockStyle.Fill;

            this.pnlBottom.Controls.Add(this.btnSerialSettings);
            this.pnlBottom.Controls.Add(this.btnOpenClose);
            this.pnlBottom.Controls.Add(this.btnCmdlineCollapse);
            this.pnlBottom.Controls.Add(this.lblStatus);
            this.pnlBottom.Dock = DockStyle.Bottom;
            this.pnlBottom.Height = 56;

            this.btnSerialSettings.Location = new Point(12, 14);
            this.btnSerialSettings.Size = new Size(92, 28);
            this.btnSerialSettings.Font = new Font("Segoe UI", 9F, FontStyle.Regular);
            this.btnSerialSettings.Padding = new Padding(0, 2, 0, 0);
            this.btnSerialSettings.Click += new System.EventHandler(this.btnSerialSettings_Click);

            this.btnOpenClose.Location = new Point(112, 14);
            this.btnOpenClose.Size = new Size(92, 28);
            this.btnOpenClose.Font = new Font("Segoe UI", 9F, FontStyle.Regular);
            this.btnOpenClose.Padding = new Padding(0, 2, 0, 0);
            this.btnOpenClose.Click += new System.EventHandler(this.btnOpenClose_Click);

            this.btnCmdlineCollapse.Text = "▾";
            this.btnCmdlineCollapse.Location = new Point(520, 14);
            this.btnCmdlineCollapse.Size = new Size(40, 28);
            this.btnCmdlineCollapse.Font = new Font("Segoe UI", 9F, FontStyle.Regular);
            this.btnCmdlineCollapse.FlatStyle = FlatStyle.Standard;
            this.btnCmdlineCollapse.UseVisualStyleBackColor = true;
            this.btnCmdlineCollapse.Click += new System.EventHandler(this.btnCmdlineCollapse_Click);

            this.lblStatus.Text = "Ready";
            this.lblStatus.AutoSize = false;
            this.lblStatus.TextAlign = ContentAlignment.MiddleRight;
            this.lblStatus.Location = new Point(260, 14);
            this.lblStatus.Size = new Size(427, 28);
            this.lblStatus.BorderStyle = BorderStyle.None;
            this.lblStatus.BackColor = Color.Transparent;
            this.lblStatus.ForeColor = SystemColors.ControlText;
            this.lblStatus.UseCompatibleTextRendering = true;

            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(560, 685);
            this.Controls.Add(this.splitMain);
            this.Controls.Add(this.pnlBottom);
            this.Controls.Add(this.menuStrip);
            this.Controls.Add(this.btnPrintf);
            this.btnPrintf.BringToFront();
            this.MainMenuStrip = this.menuStrip;
            this.MinimumSize = new Size(560, 360);
            this.StartPosition = FormStartPosition.CenterScreen;

            this.miRestoreTaskmgrFont.Click += new System.EventHandler(this.miRestoreTaskmgrFont_Click);
            this.miRestoreTaskmgrBg.Click += new System.EventHandler(this.miRestoreTaskmgrBg_Click);
            this.cmsTaskmgrFont.Items.AddRange(new ToolStripItem[] { this.miRestoreTaskmgrFont });
            this.cmsTaskmgrBg.Items.AddRange(new ToolStripItem[] { this.miRestoreTaskmgrBg });
            this.miRestoreCmdlineFont.Click += new System.EventHandler(this.miRestoreCmdlineFont_Click);
            this.miRestoreCmdlineBg.Click += new System.EventHandler(this.miRestoreCmdlineBg_Click);
            this.cmsCmdlineFont.Items.AddRange(new ToolStripItem[] { this.miRestoreCmdlineFont });
            this.cmsCmdlineBg.Items.AddRange(new ToolStripItem[] { this.miRestoreCmdlineBg });

            this.pnlTaskmgrHeader.ResumeLayout(false);
            this.pnlCmdlineHeader.ResumeLayout(false);
            this.pnlBottom.ResumeLayout(false);
            this.pnlBottom.PerformLayout();
            this.splitMain.Panel1.ResumeLayout(false);
            this.splitMain.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitMain)).EndInit();
            this.splitMain.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
