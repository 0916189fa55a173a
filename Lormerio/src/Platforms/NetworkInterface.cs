/*
 * Holds one adapter's data copied from an AdapterInfo: the hardware address, the adapter name as
 * description, and an IP address and subnet mask parsed to IPAddress. The one-argument constructor
 * uses the adapter's IPAddress and Subnet strings and sets the index to -1. The other constructor
 * reads the pair at the given index and keeps that index. Only Index can change after
 * construction.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;

using Lormerio.Net.AdaptersLib;
using System.Runtime.InteropServices;

namespace Lormerio.Platforms
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public class NetworkInterface : GlobalizedObject
	{
		int m_index = 0;
		string m_description;
		IPAddress m_ipAddress;
		IPAddress m_subnetMask;
		string m_hardwareAddress;

		public NetworkInterface(AdapterInfo info)
		{
			m_hardwareAddress = info.HardwareAddress;
			m_description = info.AdapterName;
			// Parse throws FormatException on an invalid address string, so construction fails
			// instead of storing it.
			m_ipAddress = IPAddress.Parse(info.IPAddress);
			m_subnetMask = IPAddress.Parse(info.Subnet);
			m_index = -1;
		}

		public NetworkInterface(AdapterInfo info, int index)
		{
			m_hardwareAddress = info.HardwareAddress;
			m_description = info.AdapterName;
			m_ipAddress = IPAddress.Parse(info.IPAddressViaIndex(index));
			m_subnetMask = IPAddress.Parse(info.SubnetViaIndex(index));
			m_index = index;
		}

		public override string ToString()
		{
			// Index 2 with description "eth0" gives "#2: eth0".
			return "#" + m_index.ToString() + ": " + m_description;
		}

		public int Index
		{
			get
			{
				return m_index;
			}
			set
			{
				m_index = value;
			}
		}

		public IPAddress Address
		{
			get
			{
				return m_ipAddress;
			}
		}

		public IPAddress Subnet
		{
			get
			{
				return m_subnetMask;
			}
		}

		public string Description
		{
			get
			{
				return m_description;
			}
		}

		public string HardwareAddress
		{
			get
			{
				return m_hardwareAddress;
			}
		}
	}
}
