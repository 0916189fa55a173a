using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Lormerio.Net.AdaptersLib
{
	/// <summary>
	/// One unicast address of a local network adapter. The MAC is given as "XX-XX-XX-XX-XX-XX",
	/// or "" when the adapter has none.
	/// </summary>
	public class AdapterInfo
	{
		private NetworkInterface m_ni;
		private int m_index;

		public AdapterInfo(NetworkInterface ni, int unicastIndex)
		{
			m_ni = ni;
			m_index = unicastIndex;
		}

		public NetworkInterface getNetworkInterface
		{
			get { return m_ni; }
		}

		public string AdapterName
		{
			get { return m_ni.Name; }
		}

		public string HardwareAddress
		{
			get
			{
				byte[] mac = m_ni.GetPhysicalAddress().GetAddressBytes();
				return mac.Length == 0 ? "" : BitConverter.ToString(mac);
			}
		}

		public bool isEthernet
		{
			get { return m_ni.NetworkInterfaceType.ToString().Contains("Ethernet"); }
		}

		public bool Supports(NetworkInterfaceComponent component)
		{
			return m_ni.Supports(component);
		}

		public string IPAddress
		{
			get { return IPAddressViaIndex(m_index); }
		}

		public string Subnet
		{
			get { return SubnetViaIndex(m_index); }
		}

		public string IPAddressViaIndex(int index)
		{
			return m_ni.GetIPProperties().UnicastAddresses[index].Address.ToString();
		}

		/// <summary>
		/// The IPv4 mask of that address; "0.0.0.0" for an IPv6 address or when none is known.
		/// </summary>
		public string SubnetViaIndex(int index)
		{
			UnicastIPAddressInformation info = m_ni.GetIPProperties().UnicastAddresses[index];
			if (info.Address.AddressFamily != AddressFamily.InterNetwork || info.IPv4Mask == null)
			{
				return "0.0.0.0";
			}
			return info.IPv4Mask.ToString();
		}
	}
}
