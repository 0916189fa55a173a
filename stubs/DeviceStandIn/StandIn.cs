// DeviceStandIn: a stand-in for serial-to-Ethernet device servers, not a device. It plays one or more devices on
// loopback addresses 127.0.0.2 and up, for the program's runs and tests: discovery and setup records on UDP 30718,
// Gordian discovery and assignment on UDP 43282, TFTP on UDP 69 (also a Gordian upgrade loader's read), FTP on
// TCP 21, HTTP on TCP 80 and telnet on TCP 9999 of each device's address. Broadcasts arrive through sockets bound
// to 127.255.255.255; every reply goes unicast to the request's source, from the device's own address. Nothing
// leaves this machine.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace DeviceStandIn
{
	/// <summary>
	/// Holds the devices and runs their UDP traffic on one thread; each TCP session gets a thread of its own.
	/// Add the devices, then Start; Stop closes every socket.
	/// </summary>
	public class StandIn
	{
		public static readonly IPAddress BroadcastAddress = IPAddress.Parse("127.255.255.255");
		public const int CobosPort = 30718;
		public const int GordianPort = 43282;
		public const int GordianReplyPort = 43283;

		public readonly List<StandInDevice> Devices = new List<StandInDevice>();

		private Socket m_broadcastCobos;
		private Socket m_broadcastGordian;
		private Thread m_thread;
		private volatile bool m_running;

		/// <summary>
		/// Adds a device (before Start). mac "XX-XX-XX-XX-XX-XX", version "M.NN"; null takes the default.
		/// </summary>
		public StandInDevice Add(string address, string id, string mac = null, string version = null, string name = null, bool gordian = false)
		{
			StandInDevice device = new StandInDevice(IPAddress.Parse(address), id, mac, version, name, gordian);
			Devices.Add(device);
			return device;
		}

		public void Start()
		{
			m_broadcastCobos = StandInDevice.Udp(BroadcastAddress, CobosPort, true);
			m_broadcastGordian = StandInDevice.Udp(BroadcastAddress, GordianPort, true);
			foreach (StandInDevice device in Devices)
				device.Open();
			m_running = true;
			m_thread = new Thread(Run);
			m_thread.IsBackground = true;
			m_thread.Name = "DeviceStandIn";
			m_thread.Start();
		}

		public void Stop()
		{
			m_running = false;
			if (m_thread != null)
				m_thread.Join();
			m_thread = null;
			if (m_broadcastCobos != null)
				m_broadcastCobos.Close();
			if (m_broadcastGordian != null)
				m_broadcastGordian.Close();
			foreach (StandInDevice device in Devices)
				device.Close();
		}

		private void Run()
		{
			byte[] buffer = new byte[2048];
			while (m_running)
			{
				List<Socket> read = new List<Socket>();
				read.Add(m_broadcastCobos);
				read.Add(m_broadcastGordian);
				foreach (StandInDevice device in Devices)
					read.AddRange(device.Sockets);
				Socket.Select(read, null, null, 200000);
				foreach (Socket socket in read)
				{
					try
					{
						if (socket == m_broadcastCobos || socket == m_broadcastGordian)
						{
							EndPoint from = new IPEndPoint(IPAddress.Any, 0);
							int n = socket.ReceiveFrom(buffer, ref from);
							byte[] request = new byte[n];
							Array.Copy(buffer, request, n);
							foreach (StandInDevice device in Devices)
							{
								if (socket == m_broadcastCobos)
									device.HandleCobos(request, (IPEndPoint)from);
								else
									device.HandleGordian(request, (IPEndPoint)from);
							}
						}
						else
						{
							foreach (StandInDevice device in Devices)
							{
								if (device.Sockets.Contains(socket))
								{
									device.Handle(socket, buffer);
									break;
								}
							}
						}
					}
					catch (Exception e)
					{
						if (m_running)
							Console.WriteLine("DeviceStandIn: " + e.Message);
					}
				}
			}
		}
	}
}
