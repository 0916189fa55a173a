using System;
using System.Drawing;
using System.Threading;
using Task = System.Threading.Tasks.Task;
using System.Windows.Forms;
using Dart.PowerTCP.Telnet;
using Lormerio.Platforms;

namespace DeviceInstaller
{
	/// <summary>
	/// The Telnet Configuration tab: a telnet session to the device's TelnetPort. What the device
	/// sends is shown above; a line typed below is sent on Enter.
	/// </summary>
	public class TelnetConfig : UserControl
	{
		private readonly SynchronizationContext m_ui = SynchronizationContext.Current;
		private TextBox m_output = new TextBox();
		private TextBox m_input = new TextBox();
		private Telnet m_telnet;
		private Device m_device;

		public TelnetConfig()
		{
			m_output.Multiline = true;
			m_output.ReadOnly = true;
			m_output.ScrollBars = ScrollBars.Vertical;
			m_output.Font = new Font(FontFamily.GenericMonospace, 9);
			m_output.Dock = DockStyle.Fill;
			m_input.Dock = DockStyle.Bottom;
			m_input.KeyDown += new KeyEventHandler(Input_KeyDown);
			Controls.Add(m_output);
			Controls.Add(m_input);
		}

		/// <summary>
		/// Setting another device (or the same one after its session closed) reconnects; it may be
		/// set from a worker thread.
		/// </summary>
		public Device Device
		{
			get { return m_device; }
			set
			{
				if (value == m_device && m_telnet != null && m_telnet.Connected)
				{
					return;
				}
				m_device = value;
				m_ui.Post(delegate { Connect(value); }, null);
			}
		}

		private async void Connect(Device device)
		{
			if (m_telnet != null)
			{
				m_telnet.Dispose();
				m_telnet = null;
			}
			m_output.Clear();
			if (device == null || device.TelnetPort == 0)
			{
				return;
			}
			Telnet telnet = new Telnet();
			telnet.Received += new EventHandler<ReceivedEventArgs>(Telnet_Received);
			m_telnet = telnet;
			string host = device.Address.ToString();
			int port = device.TelnetPort;
			try
			{
				await Task.Run(() => telnet.Connect(host, port));
			}
			catch (Exception ex)
			{
				if (telnet == m_telnet)
				{
					m_output.AppendText(ex.Message + "\r\n");
				}
			}
			// A newer device was set while this one connected.
			if (telnet != m_telnet)
			{
				telnet.Dispose();
			}
		}

		// Raised on the telnet reader thread.
		private void Telnet_Received(object sender, ReceivedEventArgs e)
		{
			m_ui.Post(delegate
			{
				if (sender == m_telnet)
				{
					m_output.AppendText(e.Text);
				}
			}, null);
		}

		private void Input_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Enter)
			{
				e.SuppressKeyPress = true;
				if (m_telnet != null && m_telnet.Connected)
				{
					m_telnet.Send(m_input.Text + "\r\n");
				}
				m_input.Clear();
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && m_telnet != null)
			{
				m_telnet.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
