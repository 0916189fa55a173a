namespace DeviceInstaller
{
	partial class Form1
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.menuStrip1 = new System.Windows.Forms.MenuStrip();
			this.deviceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.searchToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.refreshToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.assignIPToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.resetToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.upgradeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.excludeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.optionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.recoverToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.productInformationBaseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStrip1 = new System.Windows.Forms.ToolStrip();
			this.searchToolStripButton = new System.Windows.Forms.ToolStripButton();
			this.refreshToolStripButton = new System.Windows.Forms.ToolStripButton();
			this.assignIPToolStripButton = new System.Windows.Forms.ToolStripButton();
			this.resetToolStripButton = new System.Windows.Forms.ToolStripButton();
			this.upgradeToolStripButton = new System.Windows.Forms.ToolStripButton();
			this.excludeToolStripButton = new System.Windows.Forms.ToolStripButton();
			this.optionsToolStripButton = new System.Windows.Forms.ToolStripButton();
			this.recoverToolStripButton = new System.Windows.Forms.ToolStripButton();
			this.statusStrip1 = new System.Windows.Forms.StatusStrip();
			this.tsStatusText = new System.Windows.Forms.ToolStripStatusLabel();
			this.tsProgress = new System.Windows.Forms.ToolStripProgressBar();
			this.statusImageList = new System.Windows.Forms.ImageList(this.components);
			this.bgwProgress = new System.ComponentModel.BackgroundWorker();
			this.splitContainer1 = new System.Windows.Forms.SplitContainer();
			this.deviceTreeView = new DeviceInstaller.DeviceTreeView();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tabDetails = new System.Windows.Forms.TabPage();
			this.listViewDetails = new SynapticEffect.Forms.TreeListView();
			this.productImage = new System.Windows.Forms.PictureBox();
			this.tabWebConfig = new System.Windows.Forms.TabPage();
			this.tabTelnetConfig = new System.Windows.Forms.TabPage();
			this.tabSetupRecords = new System.Windows.Forms.TabPage();
			this.tabStatusRecords = new System.Windows.Forms.TabPage();
			this.deviceListView = new System.Windows.Forms.ListView();
			this.deviceDetailsLoadingCirclePanel = new System.Windows.Forms.Panel();
			this.loadingCircle2 = new MRG.Controls.UI.LoadingCircle();
			this.menuStrip1.SuspendLayout();
			this.toolStrip1.SuspendLayout();
			this.statusStrip1.SuspendLayout();
			this.splitContainer1.Panel1.SuspendLayout();
			this.splitContainer1.Panel2.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			this.tabControl1.SuspendLayout();
			this.tabDetails.SuspendLayout();
			this.deviceDetailsLoadingCirclePanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// menuStrip1
			// 
			this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.deviceToolStripMenuItem,
			this.toolsToolStripMenuItem});
			this.menuStrip1.Name = "menuStrip1";
			// 
			// deviceToolStripMenuItem
			// 
			this.deviceToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.searchToolStripMenuItem,
			this.refreshToolStripMenuItem,
			new System.Windows.Forms.ToolStripSeparator(),
			this.assignIPToolStripMenuItem,
			this.resetToolStripMenuItem,
			this.upgradeToolStripMenuItem});
			this.deviceToolStripMenuItem.Text = "&Device";
			// 
			// device commands
			// 
			this.searchToolStripMenuItem.Image = Graphics.search.ToBitmap();
			this.searchToolStripMenuItem.Text = "&Search";
			this.searchToolStripMenuItem.Click += new System.EventHandler(this.Search_Click);
			this.refreshToolStripMenuItem.Image = Graphics.ping.ToBitmap();
			this.refreshToolStripMenuItem.Text = "&Refresh";
			this.refreshToolStripMenuItem.Click += new System.EventHandler(this.deviceTreeView_RefreshDevice);
			this.assignIPToolStripMenuItem.Image = Graphics.assign.ToBitmap();
			this.assignIPToolStripMenuItem.Text = "&Assign IP";
			this.assignIPToolStripMenuItem.Click += new System.EventHandler(this.AssignIP_Click);
			this.resetToolStripMenuItem.Image = Graphics.manage.ToBitmap();
			this.resetToolStripMenuItem.Text = "R&eset";
			this.resetToolStripMenuItem.Click += new System.EventHandler(this.Reset_Click);
			this.upgradeToolStripMenuItem.Image = Graphics.upgrade.ToBitmap();
			this.upgradeToolStripMenuItem.Text = "&Upgrade";
			this.upgradeToolStripMenuItem.Click += new System.EventHandler(this.Upgrade_Click);
			// 
			// toolsToolStripMenuItem
			// 
			this.toolsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.excludeToolStripMenuItem,
			this.optionsToolStripMenuItem,
			this.recoverToolStripMenuItem,
			this.productInformationBaseToolStripMenuItem});
			this.toolsToolStripMenuItem.Text = "&Tools";
			this.excludeToolStripMenuItem.Image = Graphics.exclude.ToBitmap();
			this.excludeToolStripMenuItem.Text = "&Exclude Devices...";
			this.excludeToolStripMenuItem.Click += new System.EventHandler(this.Exclude_Click);
			this.optionsToolStripMenuItem.Image = Graphics.config.ToBitmap();
			this.optionsToolStripMenuItem.Text = "&Options...";
			this.optionsToolStripMenuItem.Click += new System.EventHandler(this.Options_Click);
			this.recoverToolStripMenuItem.Image = Graphics.serial.ToBitmap();
			this.recoverToolStripMenuItem.Text = "&Recover Firmware...";
			this.recoverToolStripMenuItem.Click += new System.EventHandler(this.Recover_Click);
			this.productInformationBaseToolStripMenuItem.Image = Graphics.Info.ToBitmap();
			this.productInformationBaseToolStripMenuItem.Text = "&Product Information...";
			this.productInformationBaseToolStripMenuItem.Click += new System.EventHandler(this.ProductInformation_Click);
			// 
			// toolStrip1
			// 
			this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.searchToolStripButton,
			this.refreshToolStripButton,
			new System.Windows.Forms.ToolStripSeparator(),
			this.assignIPToolStripButton,
			this.resetToolStripButton,
			this.upgradeToolStripButton,
			new System.Windows.Forms.ToolStripSeparator(),
			this.excludeToolStripButton,
			this.optionsToolStripButton,
			this.recoverToolStripButton});
			this.toolStrip1.Name = "toolStrip1";
			this.searchToolStripButton.Image = Graphics.search.ToBitmap();
			this.searchToolStripButton.Text = "Search";
			this.searchToolStripButton.Click += new System.EventHandler(this.Search_Click);
			this.refreshToolStripButton.Image = Graphics.ping.ToBitmap();
			this.refreshToolStripButton.Text = "Refresh";
			this.refreshToolStripButton.Click += new System.EventHandler(this.deviceTreeView_RefreshDevice);
			this.assignIPToolStripButton.Image = Graphics.assign.ToBitmap();
			this.assignIPToolStripButton.Text = "Assign IP";
			this.assignIPToolStripButton.Click += new System.EventHandler(this.AssignIP_Click);
			this.resetToolStripButton.Image = Graphics.manage.ToBitmap();
			this.resetToolStripButton.Text = "Reset";
			this.resetToolStripButton.Click += new System.EventHandler(this.Reset_Click);
			this.upgradeToolStripButton.Image = Graphics.upgrade.ToBitmap();
			this.upgradeToolStripButton.Text = "Upgrade";
			this.upgradeToolStripButton.Click += new System.EventHandler(this.Upgrade_Click);
			this.excludeToolStripButton.Image = Graphics.exclude.ToBitmap();
			this.excludeToolStripButton.Text = "Exclude";
			this.excludeToolStripButton.Click += new System.EventHandler(this.Exclude_Click);
			this.optionsToolStripButton.Image = Graphics.config.ToBitmap();
			this.optionsToolStripButton.Text = "Options";
			this.optionsToolStripButton.Click += new System.EventHandler(this.Options_Click);
			this.recoverToolStripButton.Image = Graphics.serial.ToBitmap();
			this.recoverToolStripButton.Text = "Recover";
			this.recoverToolStripButton.Click += new System.EventHandler(this.Recover_Click);
			foreach (System.Windows.Forms.ToolStripItem item in this.toolStrip1.Items)
			{
				item.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.ImageAndText;
			}
			// 
			// statusStrip1
			// 
			this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.tsStatusText,
			this.tsProgress});
			this.statusStrip1.Name = "statusStrip1";
			this.statusStrip1.Resize += new System.EventHandler(this.statusStrip1_Resize);
			this.tsStatusText.AutoSize = false;
			this.tsStatusText.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.tsStatusText.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.tsStatusText.Width = 600;
			this.tsProgress.Size = new System.Drawing.Size(150, 16);
			this.tsProgress.Visible = false;
			// 
			// statusImageList: the icons of StatusEventArgs.IconIndex (0 search, 3 get config,
			// 4 wait for boot, 9 wait for device, 11 warning, 12 found/ok).
			// 
			this.statusImageList.Images.AddRange(new System.Drawing.Image[] {
			Graphics.search.ToBitmap(), Graphics.online.ToBitmap(), Graphics.offline.ToBitmap(), Graphics.getconf.ToBitmap(),
			Graphics.wait.ToBitmap(), Graphics.config.ToBitmap(), Graphics.upgrade.ToBitmap(), Graphics.assign.ToBitmap(),
			Graphics.device.ToBitmap(), Graphics.ping.ToBitmap(), Graphics.connect.ToBitmap(), Graphics.warning.ToBitmap(),
			Graphics.ok.ToBitmap()});
			// 
			// bgwProgress
			// 
			this.bgwProgress.WorkerReportsProgress = true;
			this.bgwProgress.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwProgress_DoWork);
			this.bgwProgress.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.bgwProgress_ProgressChanged);
			// 
			// splitContainer1
			// 
			this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer1.Name = "splitContainer1";
			this.splitContainer1.Panel1.Controls.Add(this.deviceTreeView);
			this.splitContainer1.Panel2.Controls.Add(this.tabControl1);
			this.splitContainer1.Panel2.Controls.Add(this.deviceListView);
			this.splitContainer1.Panel2.Controls.Add(this.deviceDetailsLoadingCirclePanel);
			this.splitContainer1.Size = new System.Drawing.Size(900, 560);
			this.splitContainer1.SplitterDistance = 280;
			// 
			// deviceTreeView
			// 
			this.deviceTreeView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.deviceTreeView.Name = "deviceTreeView";
			this.deviceTreeView.DeviceTreeAfterSelect += new System.EventHandler(this.deviceTreeView_DeviceTreeAfterSelect);
			this.deviceTreeView.DeviceTreeDoubleClick += new System.EventHandler(this.deviceTreeView_DeviceTreeDoubleClick);
			this.deviceTreeView.RefreshDevice += new System.EventHandler(this.deviceTreeView_RefreshDevice);
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.Add(this.tabDetails);
			this.tabControl1.Controls.Add(this.tabWebConfig);
			this.tabControl1.Controls.Add(this.tabTelnetConfig);
			this.tabControl1.Controls.Add(this.tabSetupRecords);
			this.tabControl1.Controls.Add(this.tabStatusRecords);
			this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.Visible = false;
			this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.tabControl1_SelectedIndexChanged);
			// 
			// tabDetails
			// 
			this.tabDetails.Controls.Add(this.listViewDetails);
			this.tabDetails.Controls.Add(this.productImage);
			this.tabDetails.Text = "Device Details";
			this.listViewDetails.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listViewDetails.Name = "listViewDetails";
			this.listViewDetails.LabelEdit = true;
			this.listViewDetails.BeforeLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.listViewDetails_BeforeLabelEdit);
			this.listViewDetails.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.listViewDetails_AfterLabelEdit);
			this.productImage.Dock = System.Windows.Forms.DockStyle.Right;
			this.productImage.Name = "productImage";
			this.productImage.Size = new System.Drawing.Size(120, 120);
			this.productImage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.tabWebConfig.Text = "Web Configuration";
			this.tabTelnetConfig.Text = "Telnet Configuration";
			this.tabSetupRecords.Text = "Setup Records";
			this.tabStatusRecords.Text = "Status Records";
			// 
			// deviceListView
			// 
			this.deviceListView.Columns.Add("Name", 150);
			this.deviceListView.Columns.Add("Type", 150);
			this.deviceListView.Columns.Add("IP Address", 110);
			this.deviceListView.Columns.Add("Hardware Address", 130);
			this.deviceListView.Columns.Add("Status", 90);
			this.deviceListView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.deviceListView.FullRowSelect = true;
			this.deviceListView.Name = "deviceListView";
			this.deviceListView.View = System.Windows.Forms.View.Details;
			// 
			// deviceDetailsLoadingCirclePanel
			// 
			this.deviceDetailsLoadingCirclePanel.Controls.Add(this.loadingCircle2);
			this.deviceDetailsLoadingCirclePanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.deviceDetailsLoadingCirclePanel.Name = "deviceDetailsLoadingCirclePanel";
			this.loadingCircle2.Active = false;
			this.loadingCircle2.BackColor = System.Drawing.Color.White;
			this.loadingCircle2.Color = System.Drawing.SystemColors.ActiveCaption;
			this.loadingCircle2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.loadingCircle2.LoadingTextFont = new System.Drawing.Font("Arial", 9F);
			this.loadingCircle2.Name = "loadingCircle2";
			this.loadingCircle2.StylePreset = MRG.Controls.UI.LoadingCircle.StylePresets.MacOSX;
			// 
			// Form1
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(900, 640);
			this.Controls.Add(this.splitContainer1);
			this.Controls.Add(this.statusStrip1);
			this.Controls.Add(this.toolStrip1);
			this.Controls.Add(this.menuStrip1);
			this.MainMenuStrip = this.menuStrip1;
			this.Name = "Form1";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Shown += new System.EventHandler(this.Form1_Shown);
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Form1_FormClosed);
			this.menuStrip1.ResumeLayout(false);
			this.menuStrip1.PerformLayout();
			this.toolStrip1.ResumeLayout(false);
			this.toolStrip1.PerformLayout();
			this.statusStrip1.ResumeLayout(false);
			this.statusStrip1.PerformLayout();
			this.splitContainer1.Panel1.ResumeLayout(false);
			this.splitContainer1.Panel2.ResumeLayout(false);
			this.splitContainer1.ResumeLayout(false);
			this.tabControl1.ResumeLayout(false);
			this.tabDetails.ResumeLayout(false);
			this.deviceDetailsLoadingCirclePanel.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private System.Windows.Forms.MenuStrip menuStrip1;
		private System.Windows.Forms.ToolStripMenuItem deviceToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem searchToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem refreshToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem assignIPToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem resetToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem upgradeToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem toolsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem excludeToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem optionsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem recoverToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem productInformationBaseToolStripMenuItem;
		private System.Windows.Forms.ToolStrip toolStrip1;
		private System.Windows.Forms.ToolStripButton searchToolStripButton;
		private System.Windows.Forms.ToolStripButton refreshToolStripButton;
		private System.Windows.Forms.ToolStripButton assignIPToolStripButton;
		private System.Windows.Forms.ToolStripButton resetToolStripButton;
		private System.Windows.Forms.ToolStripButton upgradeToolStripButton;
		private System.Windows.Forms.ToolStripButton excludeToolStripButton;
		private System.Windows.Forms.ToolStripButton optionsToolStripButton;
		private System.Windows.Forms.ToolStripButton recoverToolStripButton;
		private System.Windows.Forms.StatusStrip statusStrip1;
		private System.Windows.Forms.ToolStripStatusLabel tsStatusText;
		private System.Windows.Forms.ToolStripProgressBar tsProgress;
		private System.Windows.Forms.ImageList statusImageList;
		private System.ComponentModel.BackgroundWorker bgwProgress;
		private System.Windows.Forms.SplitContainer splitContainer1;
		private DeviceInstaller.DeviceTreeView deviceTreeView;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage tabDetails;
		private SynapticEffect.Forms.TreeListView listViewDetails;
		private System.Windows.Forms.PictureBox productImage;
		private System.Windows.Forms.TabPage tabWebConfig;
		private System.Windows.Forms.TabPage tabTelnetConfig;
		private System.Windows.Forms.TabPage tabSetupRecords;
		private System.Windows.Forms.TabPage tabStatusRecords;
		private System.Windows.Forms.ListView deviceListView;
		private System.Windows.Forms.Panel deviceDetailsLoadingCirclePanel;
		private MRG.Controls.UI.LoadingCircle loadingCircle2;
	}
}
