/*
 * Holds one imported device entry: an IP address, a hardware address and a type, all fixed at
 * construction, plus a Found flag that starts false and is the only value that can change
 * afterwards.
 */
namespace Lormerio.Platforms
{
	using System;
	using System.Runtime.InteropServices;

	[ComVisible(false)]
	public class DeviceImportItem
	{
		#region Fields ...
		protected string m_ipAddr ;
		protected string m_hwAddr ;
		protected string m_type;
		protected bool m_found;
		#endregion

		public DeviceImportItem( string IpAddr, string HwAddr, string type )
		{
			m_ipAddr = IpAddr;
			m_hwAddr = HwAddr;
			m_type = type;
			m_found = false;
		}

		public override string ToString()
		{
			return String.Format( "{0} {1} {2}", m_ipAddr, m_hwAddr, m_type );
		}

		public string IpAddr
		{
			get
			{
				return m_ipAddr;
			}
		}

		public string HwAddr
		{
			get
			{
				return m_hwAddr;
			}
		}

		public string Type
		{
			get
			{
				return m_type;
			}
		}

		public bool Found
		{
			get
			{
				return m_found;
			}

			set
			{
				m_found = value;
			}
		}
	}
}
