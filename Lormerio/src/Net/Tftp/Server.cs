using System;
using System.Net;
using System.Net.Sockets;
using System.IO;
using Lormerio.Platforms;

namespace Lormerio.Net.Tftp
{	


	/// <summary>
	/// Serves one TFTP read request. WaitForReadRequest learns the client's port on port 69, then
	/// processReadRequest sends the file in 512-byte blocks from local port 2216.
	/// </summary>
	public class Server
	{
		private Socket m_socket;

		private IPEndPoint m_localEP;

		private IPAddress m_localIpaddr;

		private EndPoint m_remoteEP;

		private IPAddress m_remoteIpaddr;

		private Byte[] m_sendBuffer;

		private Byte[] m_recvBuffer;

		private const int m_TFTP_PORT = 69;

		private int m_recvPort;

		public Server(IPAddress localIpaddr, IPAddress remoteIpaddr)
		{	
			// 516 = 4-byte TFTP data header + 512 data bytes.
			m_sendBuffer = new Byte[516];

			m_recvBuffer = new Byte[1024];

			m_localIpaddr  = localIpaddr;

			m_remoteIpaddr = remoteIpaddr;

			m_recvPort = 0;
		}

		internal void CreateSocket(int localPort, int remotePort, int timeout)
		{
			m_socket = null;

			m_socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

			m_localEP = new IPEndPoint(m_localIpaddr, localPort);

			m_remoteEP = new IPEndPoint(m_remoteIpaddr, remotePort);

			m_socket.Bind(m_localEP);

			m_socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout,   timeout);
		}
	
		internal void CloseSocket()
		{
			// A datagram socket whose last receive timed out counts as not connected, and Shutdown
			// throws for it.
			if (m_socket.Connected)
				m_socket.Shutdown(SocketShutdown.Both);

			m_socket.Close();

			m_socket = null;
		}
	
		/// <summary>
		/// Sends up to 101 times and returns the reply length only for an ACK (0, 4) with the same
		/// block number. A return of 0 means no matching ACK arrived.
		/// </summary>
		private int SendDataRecvAck(Socket s, byte[] message, int numBytes, EndPoint rmtdevice)
		{
			int ResponseBytes = 0;

			int send_cnt = 0;

			int recvBufferSize = 30;

			do
			{
				try
				{
					s.SendTo(message, numBytes, SocketFlags.None, rmtdevice);

					// The buffer is recreated on each try at recvBufferSize bytes, which starts at
					// 30 and grows by 10 after error 10040.
					m_recvBuffer = new Byte[recvBufferSize];

					ResponseBytes = s.ReceiveFrom(m_recvBuffer, ref  m_remoteEP);				
				}
				catch (SocketException se)
				{							
					if (se.ErrorCode == 10054)
					{
						ResponseBytes = 0;
					}
					else if (se.ErrorCode == 10040)
					{						
						//enlarge the receive buffer
						recvBufferSize += 10;

						ResponseBytes = 0;
					}
				}
				if ((ResponseBytes > 0) &&
					(m_recvBuffer[0] == 0x00) &&
					(m_recvBuffer[1] == 0x04) &&
					(m_recvBuffer[2] == message[2]) &&
					(m_recvBuffer[3] == message[3]))
				{
					return(ResponseBytes);
				}

				send_cnt++;

			}while (send_cnt <= 100);
	
			return 0;
		}
		
		public int WaitForReadRequest(int timeout)
		{
			// The timeout is given in seconds and converted to milliseconds for the socket.
			CreateSocket(m_TFTP_PORT, 0, timeout * 1000);

			// A transfer leaves SendDataRecvAck's 30-byte buffer behind; a read request gets 1024 again.
			m_recvBuffer = new Byte[1024];

			int recvLen;

			try
			{
				recvLen = m_socket.ReceiveFrom(m_recvBuffer, ref m_remoteEP);

				m_recvPort = ((IPEndPoint)m_remoteEP).Port;
			}
			finally
			{
				CloseSocket();
			}

			return recvLen;
		}


		public void processReadRequest(Stream filestream, ProgressEventHandler taskProgress, int timeout)
		{
			// A client port already learned skips the wait for a new request.
			if (m_recvPort == 0)
			{
				if (WaitForReadRequest(timeout) <= 0)
				{
					throw new Exception("Timed out waiting for the Device to respond.");
				}
			}

			// Each receive waits at most 100 ms before SendDataRecvAck retries.
			CreateSocket(2216, m_recvPort, 100); 

			m_sendBuffer[0] = 0x00;

			m_sendBuffer[1] = 0x03; //data packet

			int sendPacketNum;
		
			int readbytes = 512;
			
			sendPacketNum = 1; //new source port always starts from 1;

			// Blocks are sent until one carries fewer than 512 bytes, so a file whose length is a
			// multiple of 512 ends with a header-only block. For example, a 1000-byte file goes out
			// as 512 and 488 data bytes in blocks 1 and 2.
			while (readbytes == 512)
			{
				readbytes = filestream.Read(m_sendBuffer, 4, 512);
				
				// The block number is big-endian: block 300 gives bytes 1 and 44. Only the low 16
				// bits are sent.
				m_sendBuffer[2] = (byte)(sendPacketNum >> 8); // sequence number

				m_sendBuffer[3] = (byte)sendPacketNum;
		
				if (SendDataRecvAck(m_socket, m_sendBuffer, readbytes + 4, m_remoteEP) == 0)
				{
					CloseSocket();

					throw new Exception("Error sending file to Device.");
				}
				if (taskProgress != null)
					taskProgress(this, new ProgressEventArgs((int)filestream.Position, (int)filestream.Length));

				sendPacketNum++;
			}

			CloseSocket();
		}
	}
}
