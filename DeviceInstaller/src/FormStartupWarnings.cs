/*
 * Shows a label and a "do not show again" check box for each warning that applies, stacking them
 * from the top. The window is sized to what was shown, and the two properties report whether each
 * box was ticked.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DeviceInstaller
{
	/// <summary>
	/// Warnings shown at start: the firewall may block the search, and no serial port was found
	/// for firmware recovery.
	/// </summary>
	public class FormStartupWarnings : Form
	{
		private CheckBox checkFirewall;
		private CheckBox checkSerialPorts;

		public FormStartupWarnings(bool firewall, bool noComPorts)
		{
			Text = "Warning";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			int y = 10;
			// y goes by ref, so each shown warning moves the next one and the OK button 80 pixels
			// down.
			checkFirewall = AddWarning(firewall, "The Windows Firewall may block the replies of devices to a search. Allow this program through the firewall if no devices are found.", ref y);
			checkSerialPorts = AddWarning(noComPorts, "No serial (COM) port was found on this computer, so firmware recovery over a serial port is not available.", ref y);

			Button ok = new Button();
			ok.Text = "OK";
			ok.DialogResult = DialogResult.OK;
			ok.SetBounds(305, y, 75, 25);
			AcceptButton = ok;
			Controls.Add(ok);
			// Only the firewall warning gives y=90 and a height of 125; both give 170 and 205.
			ClientSize = new Size(390, y + 35);
		}

		/// <summary>
		/// When show is false the check box is still made but never added to the form, so it stays
		/// unchecked and its property reads false, never null.
		/// </summary>
		private CheckBox AddWarning(bool show, string text, ref int y)
		{
			CheckBox check = new CheckBox();
			if (show)
			{
				Label label = new Label();
				label.Text = text;
				label.SetBounds(10, y, 370, 45);
				check.Text = "Do not show this warning again";
				check.SetBounds(10, y + 48, 370, 22);
				Controls.Add(label);
				Controls.Add(check);
				y += 80;
			}
			return check;
		}

		public bool DoNotShowFirewallWarning
		{
			get { return checkFirewall.Checked; }
		}

		public bool DoNotShowSerialPortsWarning
		{
			get { return checkSerialPorts.Checked; }
		}
	}
}
