using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Lormerio.Common;
using Lormerio.Net;
using Lormerio.Platforms;
using Lormerio.Windows.Forms;

namespace Lormerio.Platforms
{
	[ComVisible(false)]
	public class TaskPing : Task
	{
		ToolBar				m_toolBar;
		MenuItem			m_miConfigure, m_miUpgrade, m_miTelnet, m_miManage;
		/// <summary>
		/// True makes both ToString and Run use Address instead of IPAddress.
		/// </summary>
		bool				m_useActualAddress;

		public TaskPing(Device device, ToolBar toolBar, MenuItem miConfigure, MenuItem miUpgrade, MenuItem miTelnet, MenuItem miManage, bool useActualAddress)
		{
			m_device = device;
			m_toolBar = toolBar;
			m_miConfigure = miConfigure;
			m_miUpgrade = miUpgrade;
			m_miTelnet = miTelnet;
			m_miManage = miManage;
			m_useActualAddress = useActualAddress;
		}

		public override int IconIndex
		{
			get { return 5; }
		}

		//------------------------------------------------------------------
		public override string ToString()
		{
			// Uses the same address choice as Run, so the text names the address being pinged;
			// with no address at all the name is empty.
			if (m_useActualAddress || m_device.IPAddress.ToString() == "0.0.0.0")
			{
				if (m_device.Address.ToString() == "0.0.0.0")
					return "";
				else
					return String.Format(EvletixResource.GetString("Status", "Searching"), m_device.Address.ToString());
			}
			else
				return String.Format(EvletixResource.GetString("Status", "Searching"), m_device.IPAddress.ToString());
		}

		//------------------------------------------------------------------
		public override void Run()
		{
			try
			{
				// The count is compared before it is incremented, so starting from 0 at most 100
				// pings are tried, about 100 seconds if none answer.
				while (m_device.m_pingCount++ < 100)
				{
					if ((m_device.IPAddress.ToString() == "0.0.0.0" && m_device.Address.ToString() == "0.0.0.0") || m_cancel == true)
						break;

					bool	bSuccess;
					if (m_useActualAddress || m_device.IPAddress.ToString() == "0.0.0.0")
					{
						if (m_device.Address.ToString() == "0.0.0.0")
							break;
						
						bSuccess = Ping.IsHostReachable(m_device.Address.ToString());
					}
					else
						bSuccess = Ping.IsHostReachable(m_device.IPAddress.ToString());
					if (bSuccess == true)
					{
						m_device.OnlineStatus = OnlineStatus.Online;
						// Each control is optional; a null toolbar or menu item is skipped.
						if (m_toolBar != null)
						{
							m_toolBar.Buttons[(int)MainForm.ToolbarButton.Search].Visible = true;	// Allow searches once online
							// Upgrade follows CanUpgrade; Telnet and Manage need a nonzero port.
							m_toolBar.Buttons[(int)MainForm.ToolbarButton.Upgrade].Visible = m_device.CanUpgrade;
							m_toolBar.Buttons[(int)MainForm.ToolbarButton.Telnet].Visible = (m_device.TelnetPort != 0);
							m_toolBar.Buttons[(int)MainForm.ToolbarButton.Manage].Visible = (m_device.WebPort != 0);
						}
						if (m_miConfigure != null)
							m_miConfigure.Enabled = true;
						if (m_miUpgrade != null)
							m_miUpgrade.Enabled = m_device.CanUpgrade;
						if (m_miTelnet != null)
							m_miTelnet.Enabled = (m_device.TelnetPort != 0);
						if (m_miManage != null)
							m_miManage.Enabled = (m_device.WebPort != 0);
						break;
					}
					else
						Thread.Sleep(1000);
				}
			}
			catch
			{
				// The task manager reports the error and marks the device offline.
				m_device.m_pingCount = 0;
				throw;
			}
			m_device.m_pingCount = 0;
		}
	}
}
