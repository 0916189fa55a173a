/*
 * Groups one socket, its local and remote endpoints, a 1024-byte buffer and a device list in
 * public fields; the socket and endpoints stay null until a caller sets them.
 */
using System.Net;
using System.Net.Sockets;
using System.Collections;

namespace Lormerio.Platforms
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public class PortClient
	{
		public System.Net.Sockets.Socket m_socket;
		public IPEndPoint m_localEP;
		public EndPoint m_remoteEP;
		public byte[] m_buffer;
		public ArrayList m_devices;

		public PortClient()
		{
			m_buffer = new byte[1024];
			m_devices = new ArrayList();
		}
	}
}
