/*
 * Writes a byte array to a device's flash over UDP, one 264-byte page per datagram with an 8-byte
 * header, sent to the device's configuration port. It moves to the next page only when an 8-byte
 * reply from the same endpoint echoes that page number. Progress is raised after each acknowledged
 * page, and a 4-byte message follows the last page.
 */
using System;
using System.Net.Sockets;
using System.Net;
using Lormerio.Platforms;

namespace Lormerio.Installer.NetworkDeployment
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public class TaskWriteRawFlash : Task
	{
		/// <summary>
		/// Page n occupies bytes n*264 through n*264+263, so this array must hold at least
		/// (m_sectorLast+1)*264 bytes.
		/// </summary>
		byte[] m_data;
		/// <summary>
		/// First and last page numbers, both inclusive.
		/// </summary>
		int m_sectorFirst;
		int m_sectorLast;

		public override event ProgressEventHandler OnProgress;

		public TaskWriteRawFlash(Lormerio.Platforms.XNet.Device device, byte[] data, int sectorFirst, int sectorLast) : base()
		{
			this.m_device = device;
			this.m_data = data;
			this.m_sectorFirst = sectorFirst;
			this.m_sectorLast = sectorLast;
		}

		public override string ToString()
		{
			return "Upgrade";
		}

		public override int IconIndex 
		{ 
			get 
			{ 
				return 5; // firmware icon
			} 
		}


		public override void Run()
		{
			int cPort = Platforms.CobOS.Device.ConfigPort;
			Socket sock = m_device.m_finder.CreateSocket(cPort);
			IPEndPoint remoteEP = new IPEndPoint(m_device.Address, cPort);

			byte[] recvBytes = new byte[1024];
			byte[] sendBytes = new byte[(8 + 264)];  // 8 bytes of header + 264 bytes of page data

			sendBytes[0] = 144;
			sendBytes[1] = 2;   // message type
			sendBytes[2] = 1;   // data type
			sendBytes[3] = 0;  // version
			sendBytes[6] = 0;  // length
			sendBytes[7] = 0;  // length

			int nSector = this.m_sectorFirst;
			while (nSector <= this.m_sectorLast)
			{
				// Page number is split low byte first; page 300 gives 44 then 1.
				sendBytes[4] = (byte)(nSector % 256);  // page number
				sendBytes[5] = (byte)(nSector / 256);  // page number

				// copy the page at the page address into the message to be sent
				Array.Copy(this.m_data, nSector * 264, sendBytes, 8, 264);

				sock.SendTo(sendBytes, remoteEP);

				bool bReady = false;
				while (!bReady)
				{
					// Poll waits up to 10 ms and keeps polling while nothing arrives. A reply that
					// doesn't match leaves nSector unchanged, so the outer loop sends the same
					// page again.
					bReady = sock.Poll(10000, SelectMode.SelectRead);

					if (bReady)
					{
						EndPoint replyEP = remoteEP;
						int nResponse = sock.ReceiveFrom(recvBytes, ref replyEP);
						if ((replyEP.Equals(remoteEP)) && (nResponse == 8) && (recvBytes[1] == 2) && 
							(recvBytes[4] == sendBytes[4]) && (recvBytes[5] == sendBytes[5]))
						{
							nSector++;
							// With pages 10 to 19, acknowledging page 10 reports 1 of 10.
							if (OnProgress != null)
								OnProgress(this, new ProgressEventArgs(nSector - this.m_sectorFirst, this.m_sectorLast - this.m_sectorFirst + 1));
						}
					}
				}
			}

			byte[] bytes = new byte[4];
			bytes[0] = 0;
			bytes[1] = 0;
			bytes[2] = 0;  // version
			bytes[3] = 3;  
			sock.SendTo(bytes, remoteEP);
		}
	}
}
