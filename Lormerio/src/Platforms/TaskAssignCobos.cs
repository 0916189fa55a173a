/*
 * Assigns an IP address to a device by broadcasting one 20-byte UDP datagram to the config port,
 * then waits in cancellable steps while reporting progress and status. The datagram carries the
 * last two bytes of the hardware address and the four address bytes, and no reply is read. After
 * the wait, the device's ARP entry and route are deleted. OnComplete fires only if nothing
 * cancelled the task.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Lormerio.Common;
using Lormerio.Net;
using Lormerio.Windows.Forms;

namespace Lormerio.Platforms
{
	[ComVisible(false)]
	public class TaskAssignCobos : TaskAssign
	{
		#region Events

		public override event ProgressEventHandler OnProgress;
		public override event StatusEventHandler OnStatus;
		public override event CompleteEventHandler OnComplete;

		#endregion

		public TaskAssignCobos(Device device, DeviceFinder finder, String hardwareAddress, IPAddress ipAddress)
		{
			m_device = device;
			m_finder = finder;
			m_hardwareAddress = hardwareAddress;
			m_ipAddress = ipAddress;
		}

		public override int IconIndex
		{
			get { return 2; }
		}

		public override void Run()
		{
			try
			{
				// Three progress steps: packet built, packet sending, send done, shown as 1/3, 2/3
				// and 3/3.
				int iBar = 3;

				XToolResource.WriteToLogFile("TaskAssignCobos", true);

				if (OnProgress != null)
					OnProgress(this, new ProgressEventArgs(1, iBar));

				Socket		socket = m_finder.CreateSocket(CobOS.Device.ConfigPort);

				byte[]		toSend = new byte[20];
				toSend[0] = 0;
				toSend[1] = 0;
				toSend[2] = 0;
				// Bytes 0 to 13 form a fixed header: three zero bytes, 0xFC, the characters
				// IP-SETUP, then two zeros.
				toSend[3] = 0xFC;
				toSend[4] = (byte)'I';
				toSend[5] = (byte)'P';
				toSend[6] = (byte)'-';
				toSend[7] = (byte)'S';
				toSend[8] = (byte)'E';
				toSend[9] = (byte)'T';
				toSend[10] = (byte)'U';
				toSend[11] = (byte)'P';
				toSend[12] = 0;
				toSend[13] = 0;
				// Takes the hex pairs at string positions 12 and 15 of the hardware address; for
				// AA-BB-CC-DD-EE-FF these are EE and FF. A shorter string throws and the task
				// fails.
				toSend[14] = Byte.Parse(m_hardwareAddress.Substring(12, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
				toSend[15] = Byte.Parse(m_hardwareAddress.Substring(15, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
				// An IPv4 address yields four bytes, which fill bytes 16 to 19.
				byte[]		address = m_ipAddress.GetAddressBytes();
				toSend[16] = address[0];
				toSend[17] = address[1];
				toSend[18] = address[2];
				toSend[19] = address[3];

				if (OnProgress != null)
					OnProgress(this, new ProgressEventArgs(2, iBar));

				EndPoint	ep = new IPEndPoint(XToolResource.BroadcastAddress, CobOS.Device.ConfigPort);
				socket.SendTo(toSend, ep);

				if (OnStatus != null)
					OnStatus(this, new StatusEventArgs(EvletixResource.GetString("Task", "SetConfigComplete"), IconIndex, true, ProgressBarStyle.Continuous));

				if (OnProgress != null)
					OnProgress(this, new ProgressEventArgs(iBar, iBar));

				// Waits two and a half seconds in 500 ms steps, checking for cancel before each
				// step.
				for (int i = 0; i < 5; i++)
				{
					if (m_cancel == true)
						return;
					Thread.Sleep(500);
				}

				// A device whose current address still starts with 0 gets another eight seconds,
				// shown as its own 0-to-80 progress run.
				if (m_device.IPAddress.GetAddressBytes()[0] == 0)
				{
					// assume by this point it's ready to do bass ackwards test
					for (int i = 0; m_cancel == false && i < 80; i++)
					{
						if (OnProgress != null)
							OnProgress(this, new ProgressEventArgs(i, 80));
						Thread.Sleep(100);
					}
				}
				// A cancel during the extra wait is caught here, before the device's ARP entry and
				// route are removed.
				if (m_cancel == true)
					return;
				// Remove ARP entry if there is one
				IpRoute.DeleteArpEntry(m_device);

				// Remove route to new IP
				IpRoute.DeleteIpRoute(m_device);

				if (OnStatus != null)
					OnStatus(this, new StatusEventArgs(EvletixResource.GetString("Task", "WaitForDevice"), 9, true, ProgressBarStyle.Continuous));

				// Waits a further two seconds, cancellable, before reporting the address as
				// assigned.
				for (int i = 0; i < 4; i++)
				{
					if (m_cancel == true)
						return;
					Thread.Sleep(500);
				}

				if (OnStatus != null)
					OnStatus(this, new StatusEventArgs(EvletixResource.GetString("Status", "IPAssigned"), IconIndex, false, ProgressBarStyle.Continuous));
				// Every cancel path returns before this point, so completion is raised only for an
				// uncancelled run.
				if (OnComplete != null)
					OnComplete(this, new StatusEventArgs(String.Empty, 2, true, ProgressBarStyle.Continuous));
			}
			finally
			{
				// A failure goes on to the task manager, which keeps it as the task's exception for
				// the caller to show; the socket is closed however the task ends.
				m_finder.ReleaseSockets();
			}
		}
	}
}
