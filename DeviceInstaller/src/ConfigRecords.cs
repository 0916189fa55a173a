/*
 * A WinForms control that fetches a device's configuration or status records and lists them in a
 * property grid. The constructor and the Device setter pick an IPropertyGridData source by device
 * type, and every other method works through whichever source was built last.
 * SetupPropertyGridAsync shows a spinner, fetches on a thread pool thread, fills the grid on the
 * calling thread, renames categories, resets the scroll position and hides the spinner. The
 * toolbar's Reload button runs that sequence again, while its other buttons expand, collapse, or
 * hand the source to ShowData.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using MRG.Controls.UI;
using Lormerio.Windows.Forms;
using Lormerio.Products;

namespace DeviceInstaller
{
	using PropertyGridEx = global::PropertyGridEx.PropertyGridEx;
	using CustomProperty = global::PropertyGridEx.CustomProperty;

	/// <summary>
	/// Lists a device's configuration or status records in a PropertyGridEx, with a LoadingCircle
	/// shown over the grid while data loads.
	/// </summary>
	public class ConfigRecords : UserControl
	{
		public Lormerio.Platforms.Device _device { get; private set; }
		/// <summary>
		/// Only the constructor sets this, so changing Device keeps the same kind of records.
		/// </summary>
		public bool _statusRecords { get; private set; }
		private IPropertyGridData _propertyGridData = null;

		private System.ComponentModel.IContainer components = null;
		private PropertyGridEx propertyGridConfig;
		private System.Windows.Forms.ToolStripButton toolStripButtonRefresh;
		private System.Windows.Forms.ToolStripButton toolStripButtonExpandAll;
		private System.Windows.Forms.ToolStripButton toolStripButtonCollapseAll;
		private System.Windows.Forms.ToolStripButton toolStripButtonViewRawData;
		private MRG.Controls.UI.LoadingCircle loadingCircle;

		public ConfigRecords(Lormerio.Platforms.Device device, bool statusRecords) 
		{
			InitializeComponent();
			_device = device;
			// This must be set before Device is assigned, because the setter passes _statusRecords
			// into the source it builds.
			_statusRecords = statusRecords;
			
			propertyGridConfig.ShowCustomProperties = true;
			
			// The Device setter picks the data source, so _propertyGridData is never null after
			// construction.
			Device = device;
		}
		
		/// <summary>
		/// Setting a new device only swaps the data source and leaves the grid as it is; nothing
		/// shown changes until SetupPropertyGridAsync runs.
		/// </summary>
		public Lormerio.Platforms.Device Device
		{
			get
			{
				return _device;
			}
			set
			{
				_device = value;
				// The data source fetches from the device it was made for, so it is made for each new
				// device, picked by type. Any other device gets the unsupported variant.
				if (_device is Lormerio.Platforms.Evolution.XPort.XPortARDevice)
				{
					// The is-check above means this as-cast never yields null.
					_propertyGridData = new ARDevicePropertyGridData((_device as Lormerio.Platforms.Evolution.XPort.XPortARDevice), _statusRecords);
				}
				else if (_device is Lormerio.Platforms.CobOS.Device)
				{
					_propertyGridData = new CobosPropertyGridData((_device as Lormerio.Platforms.CobOS.Device), _statusRecords);
				}
				else
				{
					_propertyGridData = new UnSupportedPropertyGridData(_device, _statusRecords);
				}
			}
		}
		
		public async Task<bool> SetupPropertyGridAsync()
		{		
			// The spinner text names the device the source was made for, which the Device setter
			// keeps in step with _device.
			var device = (Lormerio.Platforms.Device) _propertyGridData.GetDevice();
			loadingCircle.LoadingText = "Retrieving data from " + device.Name + ": " + device.Address;
			// The spinner is started before the first await, so it is on screen for the whole
			// fetch.
			EvletixStart(loadingCircle);

			bool succeeded = false;
			
			// Any exception is swallowed. Succeeded keeps its last assigned value, so a throw
			// after populating still returns the populate result.
			try
			{
				// The grid is only rebuilt when the fetch succeeds. On failure the old contents
				// stay.
				succeeded = await GetDataFromDeviceAsync();
				if (succeeded)
				{
					succeeded = await PopulatePropertyGridAsync(propertyGridConfig);
					
					// Categories are renamed before Refresh so the grid redraws and sorts with the
					// final names. Expanding comes last so it covers the renamed groups.
					SendDeviceTagToTop();
					AddTitle();
					FixAlphabetical("email: ");
					FixAlphabetical("host: ");
					
					propertyGridConfig.Refresh();
					SendScrollBarToTop();
					propertyGridConfig.ExpandAllGridItems();
				}
			} 
			catch
			{}
			finally
			{
				// Runs on success, failure or exception, so the spinner never stays in front of
				// the grid.
				if (loadingCircle != null)
					EvletixStop(loadingCircle);
			}
						
			// True only when both the fetch and the populate step returned true.
			return succeeded;
		}
		
		public void EvletixStart(LoadingCircle lc)
		{
			// Larger spinner than the designer defaults (inner 5 / outer 11).
			lc.StylePreset = LoadingCircle.StylePresets.MacOSX;
			lc.InnerCircleRadius = 13;
			lc.NumberSpoke = 14;
			lc.OuterCircleRadius = 23; 
			lc.RotationSpeed = 45;			
			lc.SpokeThickness = 5;						
			// Visible plus BringToFront puts the spinner over the grid, which fills the same area.
			lc.Active = true;
			lc.Visible = true;
			lc.BringToFront();
		}
		
		public void EvletixStop(LoadingCircle lc)
		{
			// Both controls are docked Fill, so sending the circle back uncovers the grid.
			lc.SendToBack();
			lc.Visible = false;
			lc.Active = false;
		}
		
		public async Task<bool> GetDataFromDeviceAsync()
		{	
			bool bResult = false;
			
			// The fetch runs on a thread pool thread. The await resumes on the calling context.
			Task<bool> backgroundTask = new Task<bool>(() => GetDataFromDevice());
			backgroundTask.Start();
			bResult = await backgroundTask;
			
			return bResult;
		}
		
		private bool GetDataFromDevice()
		{
			bool bResult = false;
			
			try
			{
				// A throwing fetch is logged and shown, and the method returns false, so
				// SetupPropertyGridAsync skips the rebuild.
				bResult = _propertyGridData.GetDataFromDevice();	
			}
			catch (Exception ex)
			{
				Lormerio.Windows.Forms.XToolResource.WriteToLogFile("An error occurred in GetDataFromDeviceAsync:\n" + ex, false);
				MessageBox.Show(ex.Message);
			}				
			
			return bResult;
		}
		
		/// <summary>
		/// There is no await inside, so the returned task is already complete.
		/// </summary>
		public async Task<bool> PopulatePropertyGridAsync(PropertyGridEx propertyGrid)
		{
			bool bResult = false;
			
			// Runs on the calling (UI) thread, as filling the grid touches the control.
			bResult = PopulatePropertyGrid();
			
			return bResult;
		}
		
		private bool PopulatePropertyGrid()
		{
			bool bResult = false;
			
			try
			{
				// As with the fetch, an exception becomes a log entry, a message box and a false
				// result.
				bResult = _propertyGridData.PopulatePropertyGrid(propertyGridConfig);
			}
			catch (Exception ex)
			{
				Lormerio.Windows.Forms.XToolResource.WriteToLogFile("An error occurred in PopulatePropertyGridAsync:\n" + ex, false);
				MessageBox.Show(ex.Message);
			}				
			
			return bResult;
		}
		
		private void FixAlphabetical(string categoryPrefix)
		{
			// Only the AR source gets padded names. Categories from other sources keep their
			// original text.
			if (_propertyGridData is ARDevicePropertyGridData)
			{
				// Zero-pads numeric category suffixes so they sort in numeric order. For example,
				// "host: 3" becomes "host: 03" and now sorts before "host: 10".
				int prefixLength  = categoryPrefix.Length;
				
				foreach(CustomProperty cp in propertyGridConfig.Item)
				{					
					// Names that are already padded stay the same: "email: 07" parses to 7 and
					// formats back to "email: 07", so repeated reloads leave them unchanged.
					if (cp.Category.StartsWith(categoryPrefix))
					{
						try
						{
							// A non-numeric suffix throws and that category is left unchanged.
							// Numbers of 100 or more keep all their digits.
							int number = Int32.Parse(cp.Category.Substring(prefixLength));
							cp.Category = string.Format("{0}{1:D2}", categoryPrefix, number);
						}
						catch
						{}
					}
				}				
			}
		}
	
		/// <summary>
		/// The leading space makes "device" sort before every category that starts with a letter.
		/// </summary>
		private void SendDeviceTagToTop()
		{
			foreach(CustomProperty cp in propertyGridConfig.Item)
			{
				// The match is exact, so " device" from an earlier run is not padded again on
				// Reload.
				if (cp.Category == "device")
				{
					cp.Category = " " + cp.Category;	//hack to keep device on top
				}
			}			
		}
		
		private void AddTitle()
		{}
		
		/// <summary>
		/// Climbs at most two levels from the selected item, then selects the first child of that
		/// level so the grid scrolls back to the top.
		/// </summary>
		private void SendScrollBarToTop()
		{
			try
			{
				GridItem selected = propertyGridConfig.SelectedGridItem;
				if (selected != null)
				{
					GridItem parent = selected.Parent;
					// Traced: when a property under a category under the root is selected,
					// grandparent is the root and its first child, the first category, gets
					// selected.
					if (parent == null)
					{
						if (selected.GridItems.Count > 0)
						{
							propertyGridConfig.SelectedGridItem = selected.GridItems[0];
						}
					}
					else
					{
						GridItem grandparent = parent.Parent;
						if (grandparent == null)
						{
							if (parent.GridItems.Count > 0)
							{
								propertyGridConfig.SelectedGridItem = parent.GridItems[0];
							}
						}
						else if (grandparent.GridItems.Count > 0)
						{
							propertyGridConfig.SelectedGridItem = grandparent.GridItems[0];
						}
					}
				}
			}
			catch	
			{}
		}

		/// <summary>
		/// The handler is async void, so Reload's result is ignored and any exception the setup
		/// lets through is not observed here.
		/// </summary>
		private async void propertyGridConfig_ToolStrip_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			if (e.ClickedItem == toolStripButtonRefresh)
			{
				await SetupPropertyGridAsync();	
			}
			else if (e.ClickedItem == toolStripButtonExpandAll)
			{
				propertyGridConfig.ExpandAllGridItems();
			}
			else if (e.ClickedItem == toolStripButtonCollapseAll)
			{
				propertyGridConfig.CollapseAllGridItems();
			}
			else if (e.ClickedItem == toolStripButtonViewRawData)
			{
				// ShowData is given this control, and what it displays is up to the source.
				if (_propertyGridData != null)
					_propertyGridData.ShowData(this);
			}
		}

		protected override void Dispose(bool disposing)
		{
			// Only designer-created components are disposed here. The data source is left alone.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Both controls are docked Fill over the same area. EvletixStart and EvletixStop decide
		/// which one is visible by changing the z-order.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigRecords));
			this.loadingCircle = new MRG.Controls.UI.LoadingCircle();
			this.propertyGridConfig = new PropertyGridEx();
			this.toolStripButtonRefresh = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonExpandAll = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonCollapseAll = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonViewRawData = new System.Windows.Forms.ToolStripButton();
			this.SuspendLayout();
			// 
			// loadingCircle
			// 
			this.loadingCircle.Active = false;
			this.loadingCircle.BackColor = System.Drawing.Color.White;
			this.loadingCircle.Color = System.Drawing.SystemColors.ActiveCaption;
			this.loadingCircle.Dock = System.Windows.Forms.DockStyle.Fill;
			this.loadingCircle.InnerCircleRadius = 5;
			this.loadingCircle.LoadingText = "Retrieving data from device...";
			this.loadingCircle.LoadingTextFont = new System.Drawing.Font("Arial", 9F);
			this.loadingCircle.Location = new System.Drawing.Point(0, 0);
			this.loadingCircle.Name = "loadingCircle";
			this.loadingCircle.NumberSpoke = 12;
			this.loadingCircle.OuterCircleRadius = 11;
			this.loadingCircle.RotationSpeed = 45;
			this.loadingCircle.Size = new System.Drawing.Size(900, 677);
			this.loadingCircle.SpokeThickness = 2;
			this.loadingCircle.StylePreset = MRG.Controls.UI.LoadingCircle.StylePresets.MacOSX;
			this.loadingCircle.TabIndex = 1;
			this.loadingCircle.Text = "loadingCircle";
			// 
			// propertyGridConfig
			// 
			this.propertyGridConfig.CategoryForeColor = System.Drawing.SystemColors.InactiveCaptionText;
			// 
			// 
			// 
			this.propertyGridConfig.DocCommentDescription.AutoEllipsis = true;
			this.propertyGridConfig.DocCommentDescription.Cursor = System.Windows.Forms.Cursors.Default;
			this.propertyGridConfig.DocCommentDescription.Location = new System.Drawing.Point(3, 18);
			this.propertyGridConfig.DocCommentDescription.Name = "";
			this.propertyGridConfig.DocCommentDescription.Size = new System.Drawing.Size(894, 37);
			this.propertyGridConfig.DocCommentDescription.TabIndex = 1;
			this.propertyGridConfig.DocCommentImage = null;
			// 
			// 
			// 
			this.propertyGridConfig.DocCommentTitle.Cursor = System.Windows.Forms.Cursors.Default;
			this.propertyGridConfig.DocCommentTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.propertyGridConfig.DocCommentTitle.Location = new System.Drawing.Point(3, 3);
			this.propertyGridConfig.DocCommentTitle.Name = "";
			this.propertyGridConfig.DocCommentTitle.Size = new System.Drawing.Size(894, 15);
			this.propertyGridConfig.DocCommentTitle.TabIndex = 0;
			this.propertyGridConfig.DocCommentTitle.UseMnemonic = false;
			this.propertyGridConfig.Dock = System.Windows.Forms.DockStyle.Fill;
			this.propertyGridConfig.LineColor = System.Drawing.SystemColors.InactiveCaption;
			this.propertyGridConfig.Location = new System.Drawing.Point(0, 0);
			this.propertyGridConfig.Name = "propertyGridConfig";
			this.propertyGridConfig.Size = new System.Drawing.Size(900, 677);
			this.propertyGridConfig.TabIndex = 0;
			// 
			// 
			// 
			this.propertyGridConfig.ToolStrip.AccessibleName = "ToolBar";
			this.propertyGridConfig.ToolStrip.AccessibleRole = System.Windows.Forms.AccessibleRole.ToolBar;
			this.propertyGridConfig.ToolStrip.AllowMerge = false;
			this.propertyGridConfig.ToolStrip.AutoSize = false;
			this.propertyGridConfig.ToolStrip.CanOverflow = false;
			this.propertyGridConfig.ToolStrip.Dock = System.Windows.Forms.DockStyle.None;
			this.propertyGridConfig.ToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.propertyGridConfig.ToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.toolStripButtonRefresh,
			this.toolStripButtonExpandAll,
			this.toolStripButtonCollapseAll,
			this.toolStripButtonViewRawData});
			this.propertyGridConfig.ToolStrip.Location = new System.Drawing.Point(0, 1);
			this.propertyGridConfig.ToolStrip.Name = "";
			this.propertyGridConfig.ToolStrip.Padding = new System.Windows.Forms.Padding(2, 0, 1, 0);
			this.propertyGridConfig.ToolStrip.Size = new System.Drawing.Size(900, 25);
			this.propertyGridConfig.ToolStrip.TabIndex = 1;
			this.propertyGridConfig.ToolStrip.TabStop = true;
			this.propertyGridConfig.ToolStrip.Text = "PropertyGridToolBar";
			this.propertyGridConfig.ToolStrip.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.propertyGridConfig_ToolStrip_ItemClicked);
			// 
			// toolStripButtonRefresh
			// 
			this.toolStripButtonRefresh.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonRefresh.Image")));
			this.toolStripButtonRefresh.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonRefresh.Name = "toolStripButtonRefresh";
			this.toolStripButtonRefresh.Size = new System.Drawing.Size(63, 22);
			this.toolStripButtonRefresh.Text = "Reload";
			// 
			// toolStripButtonExpandAll
			// 
			this.toolStripButtonExpandAll.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonExpandAll.Image")));
			this.toolStripButtonExpandAll.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonExpandAll.Name = "toolStripButtonExpandAll";
			this.toolStripButtonExpandAll.Size = new System.Drawing.Size(82, 22);
			this.toolStripButtonExpandAll.Text = "Expand All";
			// 
			// toolStripButtonCollapseAll
			// 
			this.toolStripButtonCollapseAll.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonCollapseAll.Image")));
			this.toolStripButtonCollapseAll.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonCollapseAll.Name = "toolStripButtonCollapseAll";
			this.toolStripButtonCollapseAll.Size = new System.Drawing.Size(89, 22);
			this.toolStripButtonCollapseAll.Text = "Collapse All";
			// 
			// toolStripButtonViewRawData
			// 
			this.toolStripButtonViewRawData.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonViewRawData.Image")));
			this.toolStripButtonViewRawData.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonViewRawData.Name = "toolStripButtonViewRawData";
			this.toolStripButtonViewRawData.Size = new System.Drawing.Size(104, 22);
			this.toolStripButtonViewRawData.Text = "View Raw Data";
			// 
			// ConfigRecords
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.propertyGridConfig);
			this.Controls.Add(this.loadingCircle);
			this.Name = "ConfigRecords";
			this.Size = new System.Drawing.Size(900, 677);
			this.ResumeLayout(false);
		}
	}
}
