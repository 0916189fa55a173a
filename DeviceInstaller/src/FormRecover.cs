/*
 * Collects serial recovery settings and starts a TaskRecover with them on a background thread. The
 * constructor fills the device-type list with firmware types that have a DeviceType, and fills the
 * port list with the machine's serial ports. Choosing a device type presets the erase type.
 * Recover does nothing until both a type and a port are chosen; it then starts the task and closes
 * with OK. AddRow lays the fields out row by row, and its row counter also places the buttons and
 * sets the window height, so every row must be added before those.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Lormerio.Common;
using Lormerio.IO;
using Lormerio.Platforms;

namespace DeviceInstaller
{
	/// <summary>
	/// The serial recovery dialog. Form1 creates it once and shows it modally each time, so closing
	/// only hides it. Recover starts a TaskRecover on a background thread; the task shows its own log.
	/// </summary>
	public class FormRecover : System.Windows.Forms.Form
	{
		private bool m_persist;
		private ComboBox cbDeviceType;
		private ComboBox cbPort;
		private ComboBox cbEraseType;
		private TextBox tbFirmware;
		private TextBox tbSecondary;
		private TextBox tbLoader;
		private TextBox tbRelease;
		private CheckBox chkDualBank;
		private CheckBox chkTimestamp;
		private Button btnRecover;
		private Button btnCancel;

		/// <summary>
		/// True only when GetPortNames gave at least one port; it is set once, in the constructor.
		/// </summary>
		public bool hasSerialPorts;

		/// <summary>
		/// Lists the types that carry recovery data (a DeviceType) and the machine's serial ports.
		/// </summary>
		public FormRecover(FirmwareTypeList firmwareTypes, bool persist)
		{
			InitializeComponent();
			m_persist = persist;
			foreach (FirmwareType ft in firmwareTypes)
			{
				if (ft.DeviceType != "")
					cbDeviceType.Items.Add(new TypeItem(ft));
			}
			cbPort.Items.AddRange(SerialStream.GetPortNames());
			hasSerialPorts = cbPort.Items.Count > 0;
			foreach (object erase in Enum.GetValues(typeof(EraseType)))
				cbEraseType.Items.Add(erase);
			// Selecting index 0 raises DeviceType_SelectedIndexChanged, which presets the erase
			// type, so the erase values must already be in their list, as they are above.
			if (cbDeviceType.Items.Count > 0)
				cbDeviceType.SelectedIndex = 0;
			if (hasSerialPorts)
				cbPort.SelectedIndex = 0;
		}

		/// <summary>
		/// Runs the task on a background thread with the events it needs wired first; returns the thread.
		/// </summary>
		public Thread Run(TaskRecover task)
		{
			task.OnProgress += delegate { };
			task.RecoveryCancel += delegate { task.Cancel(); };
			Thread thread = new Thread(task.Run);
			// As a background thread it does not keep the process alive once the foreground
			// threads end.
			thread.IsBackground = true;
			thread.Start();
			return thread;
		}

		private void Recover_Click(object sender, EventArgs e)
		{
			if (cbDeviceType.SelectedItem == null || cbPort.SelectedItem == null)
				return;
			FirmwareType ft = ((TypeItem)cbDeviceType.SelectedItem).Type;
			// The thread is started but not joined, so the dialog closes at once while recovery
			// goes on.
			Run(new TaskRecover(EvletixCommon.ComPortStringToInt((string)cbPort.SelectedItem), new int[0], tbSecondary.Text, tbFirmware.Text,
				(EraseType)cbEraseType.SelectedItem, m_persist, ft, Application.ProductVersion, tbLoader.Text, tbRelease.Text,
				chkDualBank.Checked, chkTimestamp.Checked));
			DialogResult = DialogResult.OK;
		}

		private void DeviceType_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The erase combo holds the EraseType enum values, so assigning the type's EraseType
			// selects the matching entry.
			cbEraseType.SelectedItem = ((TypeItem)cbDeviceType.SelectedItem).Type.EraseType;
		}

		private void Browse_Click(object sender, EventArgs e)
		{
			// AddRow stores in the "..." button's Tag the text box it fills; the file dialog
			// starts from that box's current text.
			TextBox tb = (TextBox)((Button)sender).Tag;
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.FileName = tb.Text;
			if (dlg.ShowDialog(this) == DialogResult.OK)
				tb.Text = dlg.FileName;
		}

		private class TypeItem
		{
			public readonly FirmwareType Type;

			public TypeItem(FirmwareType type)
			{
				Type = type;
			}

			public override string ToString()
			{
				return Type.Name + " (" + Type.ID + ")";
			}
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Counts the rows AddRow has placed; InitializeComponent uses it afterwards to place the
		/// buttons and size the window.
		/// </summary>
		private int m_row;

		private T AddRow<T>(string label, T control, bool browse) where T : Control
		{
			// Row 0 sits at y=12 and row 3 at y=96; the label is 3 pixels lower to line up with
			// the control's text.
			int y = 12 + m_row++ * 28;
			Label l = new Label();
			l.Text = label;
			l.Location = new Point(12, y + 3);
			l.Size = new Size(110, 20);
			control.Location = new Point(125, y);
			// With a browse button the control is 35 pixels narrower, which leaves room for the
			// 30-pixel "..." button at x=390.
			control.Size = new Size(browse ? 260 : 295, 21);
			Controls.Add(l);
			Controls.Add(control);
			if (browse)
			{
				Button b = new Button();
				b.Text = "...";
				b.Tag = control;
				b.Location = new Point(390, y - 1);
				b.Size = new Size(30, 23);
				b.Click += new EventHandler(Browse_Click);
				Controls.Add(b);
			}
			return control;
		}

		/// <summary>
		/// Nine rows are added, so m_row ends at 9, the buttons sit at y=20+9*28=272, and the
		/// client height is 56+9*28=308.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			this.cbDeviceType = AddRow("Device type:", new ComboBox(), false);
			this.cbDeviceType.DropDownStyle = ComboBoxStyle.DropDownList;
			this.cbDeviceType.SelectedIndexChanged += new EventHandler(DeviceType_SelectedIndexChanged);
			this.cbPort = AddRow("Serial port:", new ComboBox(), false);
			this.cbPort.DropDownStyle = ComboBoxStyle.DropDownList;
			this.tbFirmware = AddRow("Firmware file:", new TextBox(), true);
			this.cbEraseType = AddRow("Erase type:", new ComboBox(), false);
			this.cbEraseType.DropDownStyle = ComboBoxStyle.DropDownList;
			this.tbSecondary = AddRow("Secondary file:", new TextBox(), true);
			this.tbLoader = AddRow("Loader override:", new TextBox(), true);
			this.tbRelease = AddRow("Release name:", new TextBox(), false);
			this.chkDualBank = AddRow("", new CheckBox(), false);
			this.chkDualBank.Text = "Dual bank";
			this.chkDualBank.Checked = true;
			this.chkTimestamp = AddRow("", new CheckBox(), false);
			this.chkTimestamp.Text = "Timestamps in the log";
			this.chkTimestamp.Checked = true;
			this.btnRecover = new Button();
			this.btnRecover.Text = "Recover";
			this.btnRecover.Location = new Point(264, 20 + m_row * 28);
			this.btnRecover.Click += new EventHandler(Recover_Click);
			this.btnCancel = new Button();
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Location = new Point(345, 20 + m_row * 28);
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.Controls.Add(this.btnRecover);
			this.Controls.Add(this.btnCancel);
			this.AcceptButton = this.btnRecover;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new Size(432, 56 + m_row * 28);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Name = "FormRecover";
			this.Text = "Serial Recovery";
			this.ResumeLayout(false);
		}

		#endregion
	}
}
