/*
 * Sends one HTTP GET to a fixed address and port over a fresh TCP connection and returns the whole
 * response, headers included, as ASCII text. HttpGet builds the request and opens the socket
 * through CreateSocket. It then reads until the peer closes and closes the socket in a finally
 * block.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Lormerio.Platforms;

namespace Lormerio.Net.Tcp
{	
	[System.Runtime.InteropServices.ComVisible(false)]
	public class OidClient
	{
		private Socket m_socket;

		private EndPoint m_remoteEP;

		private IPAddress m_ipaddr;

		private int m_port;

		private Byte[] m_buffer;

		public OidClient(IPAddress ipaddr, int port)
		{
			m_buffer = new Byte[1024];

			m_ipaddr = ipaddr;

			m_port = port;
		}

		internal void CreateSocket()
		{
			m_socket = null;
			
			// Two connection attempts are made. If both fail, m_socket stays null, which HttpGet
			// turns into an empty string.
			int retry = 2;

			while (retry > 0)
			{	
				try
				{
					m_socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

					m_remoteEP = new IPEndPoint(m_ipaddr, m_port);

					m_socket.Connect(m_remoteEP);

					// Both timeouts are 10000 ms, so a stalled Receive or Send throws after 10
					// seconds.
					m_socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, 10000);
						
					m_socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, 10000);

					retry = 0;
				}
				catch
				{
					retry--;
					if (m_socket != null)
						m_socket.Close();
					m_socket = null;
				}
			}
		}

		internal void CloseSocket()
		{
			// Expects m_socket to be set; HttpGet calls it only after CreateSocket succeeded.
			m_socket.Shutdown(SocketShutdown.Both);

			m_socket.Close();

			m_socket = null;
		}

		public string  HttpGet(string strUri, string strCookie)
		{
			
			int         msglen;
			string     res = "";
			// Without a cookie the request has no Cookie header at all.
			string    message = "GET " + strUri + " HTTP/1.1\r\n"+
				((strCookie == null) ? "" : "Cookie: " + strCookie + "\r\n") +
				"User-Agent: Java1.3.0_02\r\nHost: " + m_ipaddr + 
				"\r\nAccept: text/html, image/gif, image/jpeg, *; q=.2, */*; q=.2"+
				"\r\nConnection: close\r\n\r\n";
			
			CreateSocket();

			if (m_socket == null)
				return "";

			try
			{
				m_socket.Send(System.Text.Encoding.ASCII.GetBytes(message));
			
				// Reads until Receive returns 0: the request asks the peer to close the connection
				// after its response. A 10 s receive timeout throws out of this method instead.
				for(;;)
				{
					msglen = m_socket.Receive(m_buffer);

					if (msglen <= 0)
						break;
				
					// Each chunk is decoded separately, and ASCII decoding turns any byte above
					// 0x7F into '?'.
					res += Encoding.ASCII.GetString(m_buffer, 0, msglen);
				}
			}
			finally
			{
				CloseSocket();
			}

			return res;
		}
	}
}
