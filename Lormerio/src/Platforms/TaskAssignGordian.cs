/*
 * Sets a device's network parameters by broadcasting a set-config datagram on UDP port 43282 and
 * waiting for an acknowledgement on 43283. The parameters are either a fixed address, subnet and
 * gateway, or a choice of DHCP, BOOTP and RARP. Run first looks the device up by hardware address
 * and quietly stops if it is missing or of another kind. It then builds the packet with the
 * device's credentials, sends it, reads replies until one reports the result, and waits with a
 * progress bar before raising OnComplete. A rejected set or a missing reply throws; an
 * authentication failure only raises a status and returns.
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
	public class TaskAssignGordian : TaskAssign
	{
		/// <summary>
		/// Set only by the second constructor. Like m_gateway and m_ipAddress, it may be null,
		/// which leaves its four packet bytes zero.
		/// </summary>
		IPAddress		m_subnet;
		IPAddress		m_gateway;
		bool			m_dhcp;
		bool			m_bootp;
		bool			m_rarp;
		/// <summary>
		/// Chooses the packet form: true builds the 49-byte dynamic request, false the 57-byte
		/// fixed-address one.
		/// </summary>
		bool			m_dynamic;
		String			m_username;
		String			m_password;

		#region Events

		public override event ProgressEventHandler OnProgress;
		public override event StatusEventHandler OnStatus;
		public override event CompleteEventHandler OnComplete;

		#endregion

		/// <summary>
		/// Dynamic form: the device gets its address by the flagged methods, and the subnet,
		/// gateway and IP fields stay null.
		/// </summary>
		public TaskAssignGordian(Device device, DeviceFinder finder, String hardwareAddress, bool bDHCP, bool bBOOTP, bool bRARP, String username, String password)
		{
			m_device = device;
			m_finder = finder;
			m_hardwareAddress = hardwareAddress;
			m_dhcp = bDHCP;
			m_bootp = bBOOTP;
			m_rarp = bRARP;
			m_dynamic = true;
			m_username = username;
			m_password = password;
		}

		/// <summary>
		/// Fixed form: the method flags stay false and are never read.
		/// </summary>
		public TaskAssignGordian(Device device, DeviceFinder finder, String hardwareAddress, IPAddress ipAddress, IPAddress subnet, IPAddress gateway, String username, String password)
		{
			m_device = device;
			m_finder = finder;
			m_hardwareAddress = hardwareAddress;
			m_ipAddress = ipAddress;
			m_subnet = subnet;
			m_gateway = gateway;
			m_dynamic = false;
			m_username = username;
			m_password = password;
		}

		public override int IconIndex
		{
			get { return 2; }
		}

		public override void Run()
		{
			#region Set, Initial

			// Length of progress bar
			int			cbBar = 130;
			// Initial progress points amount
			int			cNext = 10;
			// Progress bar current position
			int			progress = cNext;

			XToolResource.WriteToLogFile("TaskAssignGordian", true);

			if (OnProgress != null)
				OnProgress(this, new ProgressEventArgs(progress, cbBar));

			try
			{
				Device		device = m_finder.FindDevice(m_hardwareAddress);
				if (device == null)
					return;
				if (device is Platforms.Gordian.Device == false)
					return;
				Socket					socket = m_finder.CreateSocket(43282);

				if (m_cancel == true)
					return;

				Gordian.Device			deviceGordian = (Gordian.Device)device;

				byte[]			bToSend = null;
				if (m_dynamic == true)
					bToSend = new byte[49];
				else
				{
					// The fixed form moves the 130-point bar in steps of 30 instead of 10: 10, 40,
					// 70, then 30 more for each reply read.
					cNext = 30;
					bToSend = new byte[57];
				}

				bToSend[0] = 1;			// 1=set, 2=get.
				bToSend[1] = 3;			// Assignment options; 1<<0 (1) = device name, 1<<1 (2) = network params.
				bToSend[2] = 0;
				bToSend[3] = 0;
				// Credentials are copied starting at byte 4; the hardware address at byte 20
				// follows them.
				deviceGordian.GetCreds(m_username, m_password).CopyTo(bToSend, 4);
			
	            if (OnProgress != null)
				{
					progress += cNext;
					OnProgress(this, new ProgressEventArgs(progress, cbBar));
				}

				if (m_cancel == true)
					return;

				// Hardware address
				Lormerio.Net.HardwareAddress.Parse(m_hardwareAddress).GetAddressBytes().CopyTo(bToSend, 20);

				// Device name
				bToSend[26] = 0;
				bToSend[27] = 0;

				// Network info
				byte	bMethod;
				// Each network entry is a tag byte, two zero bytes and a length, followed by that
				// many value bytes. Here tag 8 carries the method byte, while tags 2 and 1 each
				// carry four zero bytes.
				if (m_dynamic == true)
				{
					bToSend[26] = 1;
					bToSend[28] = 8;
					bToSend[29] = 0;
					bToSend[30] = 0;
					bToSend[31] = 1;

					// Build up method data
					bMethod = 0;
					// For example, DHCP with RARP gives 0x01 | 0x04 = 0x05.
					if (m_dhcp == true)
						bMethod |= 0x01;
					if (m_bootp == true)
						bMethod |= 0x02;
					if (m_rarp == true)
						bMethod |= 0x04;
					bToSend[32] = bMethod;
					bToSend[33] = 2;		// Delimiter
					bToSend[34] = 0;
					bToSend[35] = 0;
					bToSend[36] = 4;
					bToSend[37] = 0;
					bToSend[38] = 0;
					bToSend[39] = 0;
					bToSend[40] = 0;
					bToSend[41] = 1;		// Delimiter
					bToSend[42] = 0;
					bToSend[43] = 0;
					bToSend[44] = 4;
					bToSend[45] = 0;
					bToSend[46] = 0;
					bToSend[47] = 0;
					bToSend[48] = 0;
				}
				else
				{
					// Tag 3 carries the gateway, 2 the subnet, 1 the address, and 8 a method byte
					// of 0. A null value leaves its bytes zero because a new array starts zeroed.
					bToSend[28] = 3;
					bToSend[29] = 0;
					bToSend[30] = 0;
					bToSend[31] = 4;
					if (m_gateway != null)
						m_gateway.GetAddressBytes().CopyTo(bToSend, 32);
					bToSend[36] = 2;	// Delimiter
					bToSend[37] = 0;
					bToSend[38] = 0;
					bToSend[39] = 4;
					if (m_subnet != null)
						m_subnet.GetAddressBytes().CopyTo(bToSend, 40);
					bToSend[44] = 1;	// Delimiter
					bToSend[45] = 0;
					bToSend[46] = 0;
					bToSend[47] = 4;
					if (m_ipAddress != null)
						m_ipAddress.GetAddressBytes().CopyTo(bToSend, 48);

					bToSend[52] = 8;
					bToSend[53] = 0;
					bToSend[54] = 0;
					bToSend[55] = 1;
					bToSend[56] = 0;
				}

				bool		bFinished = false;
				// The reply socket is bound before the send, so a fast acknowledgement has a
				// socket waiting for it.
				Socket		socketReply = m_finder.CreateSocket(43283);
				EndPoint	ep = new IPEndPoint(XToolResource.BroadcastAddress, 43282);
				socket.SendTo(bToSend, ep);

				if (OnStatus != null)
					OnStatus(this, new StatusEventArgs(EvletixResource.GetString("Task", "SetConfigComplete"), IconIndex, true, ProgressBarStyle.Continuous));

	            // Waits two and a half seconds in 500 ms steps, cancellable, before listening for
	            // replies.
	            int i;
	            for (i = 0; i < 5; i++)
				{
					if (m_cancel == true)
						return;
					Thread.Sleep(500);
				}

				if (OnProgress != null)
				{
					progress += cNext;
					if (progress > cbBar)
						progress = cbBar;
					OnProgress(this, new ProgressEventArgs(progress, cbBar));
				}

				if (m_cancel == true)
					return;

				if (OnStatus != null)
					OnStatus(this, new StatusEventArgs(EvletixResource.GetString("Task", "WaitForDevice"), 9, true, ProgressBarStyle.Continuous));

				// Wait for a response
				while (bFinished == false && socketReply.Poll(5000000, SelectMode.SelectRead) == true)
				{
					if (m_cancel == true)
						return;

					// A datagram is read only after Poll saw one within five seconds (5,000,000
					// microseconds); a silence that long ends the loop.
					byte[]		rcv = new byte[256];
					// ReceiveFrom replaces this endpoint with the sender's, so the value here only
					// gives the call an endpoint to fill.
					ep = new IPEndPoint(IPAddress.Broadcast, 42383);
					socketReply.ReceiveFrom(rcv, ref ep);

					// Byte 1 holds the payload type and byte 4 the result. Replies of other types
					// still advance the bar but are otherwise skipped.
					byte	cPayloadType = rcv[1];
					byte	cResponse = rcv[4];

					if (OnProgress != null)
					{
						progress += cNext;
						OnProgress(this, new ProgressEventArgs(progress, cbBar));
					}
				
					if (m_cancel == true)
						return;

					if (cPayloadType == (byte)Device.PayloadType.SetConfigResponse)
					{
						// Result 0 ends the loop, while 1 and unknown codes throw. Result 2 raises
						// an authentication-failure status and returns without OnComplete.
						if (cResponse == 0)
							bFinished = true;
						else if (cResponse == 1)
							throw new Exception("Couldn't assign parameters.");
						else if (cResponse == 2)
						{
							if (OnStatus != null)
								OnStatus(this, new StatusEventArgs("Authentication Failure.", 0, false, ProgressBarStyle.Continuous));
							return;
						}
						else
							throw new Exception("Unknown response.");
					}
				}

				// Reached when five seconds pass with no set-config response.
				if (bFinished == false)
					throw new Exception("An acknowledgement was not received from the device.");

				if (m_dynamic == true)
				{
					// Because we don't really know how long it takes to acquire an ip address, give the progress bar
					// a speed boost.
					progress = (cbBar - 60) * 10;
					cNext = 1;

					for (int i2 = 0; i2 < 600; i2++)
					{
						if (m_cancel == true)
							return;
						if (OnProgress != null)
						{
							progress += cNext;
							OnProgress(this, new ProgressEventArgs(progress, cbBar * 10));
						}
						Thread.Sleep(100);
					}
				}

				// Back on the 130 scale, the bar shows full before a final eight-second wait in
				// cancellable 2-second steps.
				if (OnProgress != null)
					OnProgress(this, new ProgressEventArgs(cbBar, cbBar));

				for (i = 0; i < 4; i++)
				{
					if (m_cancel == true)
						return;
					Thread.Sleep(2000);
				}

				if (OnStatus != null)
					OnStatus(this, new StatusEventArgs("Configuration has been set", IconIndex, false, ProgressBarStyle.Continuous));
				// Only the success path gets here; cancel, a missing device and authentication
				// failure all return earlier.
				if (OnComplete != null)
					OnComplete(this, new StatusEventArgs(String.Empty, 2, true, ProgressBarStyle.Continuous));
			}
			finally
			{
				// Both sockets, and those of the search for the device, are closed however the task ends.
				m_finder.ReleaseSockets();
			}

			#endregion
		}
	}
}
