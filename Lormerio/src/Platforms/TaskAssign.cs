/*
 * Base for tasks that give a network device a new IP address. It keeps the finder, the device's
 * hardware address and the requested address, and names the task after the hardware address.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Lormerio.Common;
using Lormerio.Net;
using Lormerio.Platforms;
using Lormerio.Windows.Forms;

namespace Lormerio.Platforms
{
	[ComVisible(false)]
	public class TaskAssign : Task
	{
		/// <summary>
		/// Subclasses get their sockets and device lookups from this finder.
		/// </summary>
		protected DeviceFinder			m_finder;
		protected String				m_hardwareAddress;
		protected IPAddress				m_ipAddress;

		public override String ToString()
		{
			return String.Format(EvletixResource.GetString("Task", "AssignIPAddress"), m_hardwareAddress);
		}

		public override int IconIndex
		{
			get { return 2; }
		}

		public String HardwareAddress
		{
			get { return m_hardwareAddress; }
		}

		public IPAddress IPAddress
		{
			get { return m_ipAddress; }
		}
	}
}
