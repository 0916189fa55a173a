/*
 * Models one host-and-port entry of a device's host list, plus a read-only collection of such
 * entries. Setting Host or Port marks the owning device's collection as modified, and also sets
 * m_modified3 when the device is a CobOS device. Host also calls SetModified(3, "Host").
 */
using System;
using System.Xml.Serialization;
using System.Collections;
using System.ComponentModel;
using System.Net.Sockets;
using System.Net;
using Lormerio.Platforms;

namespace Lormerio.Net
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public class HostListEntry : GlobalizedObject 
	{
		public Lormerio.Platforms.Device m_device;
		internal string m_host;
		internal int m_port;
		internal bool m_iponly;
		
		internal HostListEntry(Device device, bool ipOnly) 
		{ 
			m_device = device; 
			m_iponly = ipOnly;
		}

		public override string ToString() 
		{
			// A null or empty host is shown as "(unused)".
			if ((m_host != null) && (m_host.Length > 0))
				return m_host; 
			else
				return "(unused)";
		}
		
		[Category("Host Entry")]
		public string Host 
		{
			get 
			{
				return m_host;
			}
			set 
			{
				// With m_iponly set, IPAddress.Parse throws on a null or non-IP value before
				// anything changes; the parsed result is discarded.
				if (m_iponly)
				{
					IPAddress.Parse(value);
				}
				m_host = value; 
				if (m_device is Platforms.CobOS.Device)
					((Platforms.CobOS.Device)m_device).m_modified3 = true;
				m_device.m_collectionModified = true;
				m_device.SetModified(3, "Host");
			}
		}

		[Category("Host Entry")]
		public ushort Port 
		{
			get 
			{
				return (ushort)m_port;
			}

			set 
			{
				m_port = value; 
				if (m_device is Platforms.CobOS.Device)
					((Platforms.CobOS.Device)m_device).m_modified3 = true;
				m_device.m_collectionModified = true;
			}
		}
	}

	[Serializable]
	[System.Runtime.InteropServices.ComVisible(false)]
	public class HostCollection : System.Collections.ReadOnlyCollectionBase
	{
		public HostListEntry this[int index]
		{
			get
			{
				return ((HostListEntry)InnerList[index]);
			}
		}

		/// <summary>
		/// Add is the only way to fill the collection; it accepts null and duplicate entries
		/// without checking.
		/// </summary>
		public void Add(HostListEntry entry)
		{
			InnerList.Add(entry);
		}
	}
}
