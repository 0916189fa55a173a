/*
 * Task for a device that does nothing when run and has an empty name. It carries only the device
 * and icon 5, the same icon TaskPing uses.
 */
using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Lormerio.Platforms;
using Lormerio.Windows.Forms;

namespace Lormerio.Platforms
{
	[ComVisible(false)]
	public class TaskPrePing : Task
	{
		public TaskPrePing(Device device)
		{
			m_device = device;
		}

		public override int IconIndex
		{
			get { return 5; }
		}

		//------------------------------------------------------------------
		public override string ToString()
		{
			return (String.Empty );
		}

		//------------------------------------------------------------------
		public override void Run()
		{
		}
	}
}
