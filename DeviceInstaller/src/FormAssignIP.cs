/*
 * Collects the hardware address, IP settings and, for a Gordian device, dynamic options and login,
 * then exposes them as properties once OK passes validation. The constructor stacks rows downward
 * with a running y position, so the dialog's height follows from the rows added. OK_Click checks
 * the boxes in order, and the first bad one keeps the dialog open with focus on it; otherwise it
 * stores the parsed values and sets DialogResult to OK.
 */
using System;
using System.Drawing;
using System.Net;
using System.Windows.Forms;
using Lormerio.Net;
using Lormerio.Platforms;

namespace DeviceInstaller
{
	/// <summary>
	/// Asks the address to assign to a device, or to the hardware address typed when no device is
	/// given; for a Gordian device also dynamic (DHCP/BOOTP/RARP) or static settings and the login.
	/// A mistyped address keeps the dialog open.
	/// </summary>
	public class FormAssignIP : Form
	{
		private TextBox textHardware, textAddress, textSubnet, textGateway, textUser, textPassword;
		private RadioButton radioDynamic;
		private CheckBox checkDHCP, checkBOOTP, checkRARP;
		/// <summary>
		/// Running top of the next row; AddRow moves it down 28 pixels. A plain device ends at 66,
		/// so the buttons sit at 71 and the client height is 106.
		/// </summary>
		private int m_y = 10;

		public FormAssignIP(Device device)
		{
			// False when device is null, so the Gordian-only boxes stay null and the Gordian rows
			// never read from a null device.
			bool gordian = device is Lormerio.Platforms.Gordian.Device;
			Text = "Assign IP Address";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;

			textHardware = AddRow("Hardware address:", device != null ? device.HardwareAddress : "");
			// With no device the hardware address must be typed; with one it is fixed.
			textHardware.ReadOnly = device != null;
			if (gordian)
			{
				radioDynamic = new RadioButton();
				radioDynamic.Text = "Obtain an IP address automatically:";
				radioDynamic.SetBounds(10, m_y, 330, 20);
				checkDHCP = AddCheck("DHCP", 30, true);
				checkBOOTP = AddCheck("BOOTP", 110, false);
				checkRARP = AddCheck("RARP", 190, false);
				RadioButton radioStatic = new RadioButton();
				radioStatic.Text = "Assign a specific IP address:";
				radioStatic.Checked = true;
				radioStatic.SetBounds(10, m_y + 48, 330, 20);
				// Both radio buttons share the form as container, so checking one unchecks the
				// other.
				Controls.AddRange(new Control[] { radioDynamic, radioStatic });
				// Covers the dynamic radio, its check boxes at m_y + 22 and the static radio at
				// m_y + 48.
				m_y += 74;
			}
			textAddress = AddRow("IP address:", device != null && device.Address != null ? device.Address.ToString() : "");
			if (gordian)
			{
				textSubnet = AddRow("Subnet mask:", device.Subnet.ToString());
				textGateway = AddRow("Gateway:", device.Gateway.ToString());
				textUser = AddRow("User name:", "");
				textPassword = AddRow("Password:", "");
				textPassword.UseSystemPasswordChar = true;
			}

			Button ok = new Button();
			ok.Text = "OK";
			ok.SetBounds(180, m_y + 5, 75, 25);
			// OK has no DialogResult of its own, so the dialog closes only when OK_Click sets one.
			ok.Click += new EventHandler(OK_Click);
			Button cancel = new Button();
			cancel.Text = "Cancel";
			cancel.DialogResult = DialogResult.Cancel;
			cancel.SetBounds(265, m_y + 5, 75, 25);
			AcceptButton = ok;
			CancelButton = cancel;
			Controls.AddRange(new Control[] { ok, cancel });
			ClientSize = new Size(350, m_y + 40);
			ActiveControl = device != null ? textAddress : textHardware;
		}

		private TextBox AddRow(string label, string text)
		{
			Label l = new Label();
			l.Text = label;
			l.SetBounds(10, m_y + 3, 120, 20);
			TextBox box = new TextBox();
			box.Text = text;
			box.SetBounds(135, m_y, 205, 20);
			Controls.AddRange(new Control[] { l, box });
			m_y += 28;
			return box;
		}

		private CheckBox AddCheck(string text, int x, bool check)
		{
			CheckBox box = new CheckBox();
			box.Text = text;
			box.Checked = check;
			box.SetBounds(x, m_y + 22, 75, 20);
			Controls.Add(box);
			return box;
		}

		/// <summary>
		/// An IPv4 address in four dotted parts; an optional box may be left empty (null).
		/// </summary>
		private static bool ParseAddress(TextBox box, bool optional, out IPAddress address)
		{
			address = null;
			string text = box.Text.Trim();
			if (optional && text.Length == 0)
				return true;
			// TryParse also accepts short forms such as "10.1" or IPv6 text; requiring four
			// dot-separated parts refuses them.
			return IPAddress.TryParse(text, out address) && text.Split('.').Length == 4;
		}

		private void OK_Click(object sender, EventArgs e)
		{
			TextBox bad = null;
			try
			{
				// Input is trimmed, upper-cased and colons become dashes before parsing, so
				// "00:1a:2b:3c:4d:5e" is handled like "00-1A-2B-3C-4D-5E"; any exception marks the
				// box bad.
				HardwareAddress = Lormerio.Net.HardwareAddress.Parse(textHardware.Text.Trim().ToUpper().Replace(':', '-')).ToString();
			}
			catch (Exception)
			{
				bad = textHardware;
			}
			IPAddress address, subnet = null, gateway = null;
			// The else-if chain stops at the first bad box; the address is required only when the
			// dynamic choice is not checked.
			if (bad == null && !Dynamic && !ParseAddress(textAddress, false, out address))
				bad = textAddress;
			else if (bad == null && textSubnet != null && !ParseAddress(textSubnet, true, out subnet))
				bad = textSubnet;
			else if (bad == null && textGateway != null && !ParseAddress(textGateway, true, out gateway))
				bad = textGateway;
			if (bad != null)
			{
				MessageBox.Show(this, "\"" + bad.Text + "\" is not valid.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				bad.Focus();
				return;
			}
			// Reparsed as optional so a dynamic choice with an empty address box yields null.
			ParseAddress(textAddress, true, out address);
			IPAddress = address;
			Subnet = subnet;
			Gateway = gateway;
			DialogResult = DialogResult.OK;
		}

		public string HardwareAddress { get; private set; }
		public IPAddress IPAddress { get; private set; }
		public IPAddress Subnet { get; private set; }
		public IPAddress Gateway { get; private set; }
		public bool Dynamic { get { return radioDynamic != null && radioDynamic.Checked; } }
		/// <summary>
		/// Only readable for a Gordian device, since these boxes exist only then.
		/// </summary>
		public bool DHCP { get { return checkDHCP.Checked; } }
		public bool BOOTP { get { return checkBOOTP.Checked; } }
		public bool RARP { get { return checkRARP.Checked; } }
		/// <summary>
		/// An empty box yields null rather than an empty string.
		/// </summary>
		public string UserName { get { return textUser.Text.Length > 0 ? textUser.Text : null; } }
		public string Password { get { return textPassword.Text.Length > 0 ? textPassword.Text : null; } }
	}
}
