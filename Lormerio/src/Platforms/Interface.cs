/*
 * Models a network interface whose address settings are either stored on the instance or forwarded
 * to an owning Device. Built with a device, the Address, IPAddress, Subnet, Gateway, DynamicIP,
 * Dhcp, Bootp and HardwareAddress properties read the device. All of them except DynamicIP and
 * HardwareAddress also write to it. Built without one, m_device is null and they use this class's
 * own fields. Name and Enabled always stay local. Both constructors start DeviceConfiguration and
 * DeviceStatus as empty lists.
 */
namespace Lormerio.Platforms
{
	using System ;
	using System.Runtime.InteropServices;
	using System.Net ;
	using System.Collections.Generic;

	[ComVisible(false)]
	[Serializable]
	public class Interface
	{
		#region Fields ...
		protected string m_name ;
		protected Device m_device;
		protected IPAddress m_address;
		protected IPAddress m_ipAddress;
		protected IPAddress m_subnet;
		protected IPAddress m_gateway;
		protected bool m_dynamicIP;
		protected string m_hardwareAddress;
		protected bool m_dhcp;
		protected bool m_bootp;
		protected bool m_enabled;
		#endregion

		public Interface()
		{
			m_device = null;
			DeviceConfiguration = new List<System.Collections.Generic.KeyValuePair<string, string>>();
			DeviceStatus = new List<System.Collections.Generic.KeyValuePair<string, string>>();
		}

		/// <summary>
		/// Chaining to this() creates the two key/value lists before the device is attached, so
		/// they are never null after construction.
		/// </summary>
		public Interface( Device device )
			:
		this()
		{
			m_device = device;
		}

		public Device Device
		{
			get
			{
				return m_device;
			}
		}

		public List<System.Collections.Generic.KeyValuePair<string, string>> DeviceConfiguration
		{
			get;
			set;
		}

		public List<System.Collections.Generic.KeyValuePair<string, string>> DeviceStatus
		{
			get;
			set;
		}

		/// <summary>
		/// Returns null if Name was never set.
		/// </summary>
		public override string ToString()
		{
			return m_name;
		}

		public bool Enabled
		{
			get
			{
				return m_enabled;
			}
			set
			{
				m_enabled = value;
			}
		}

		public string Name
		{
			get
			{
				return m_name;
			}

			set
			{
				m_name = value;
			}
		}

		public IPAddress Address
		{
			get
			{
				if ( m_device != null )
					return m_device.Address;
				else
					return m_address;
			}

			set
			{
				if ( m_device != null )
					m_device.Address = value;
				else
					m_address = value;
			}
		}

		public IPAddress IPAddress
		{
			get
			{
				if ( m_device != null )
					return m_device.IPAddress;
				else
					return m_ipAddress;
			}

			set
			{
				if ( m_device != null )
					m_device.IPAddress = value;
				else
					m_ipAddress = value;
			}
		}

		public IPAddress Subnet
		{
			get
			{
				if ( m_device != null )
					return m_device.Subnet;
				else
					return m_subnet;
			}

			set
			{
				if ( m_device != null )
					m_device.Subnet = value;
				else
					m_subnet = value;
			}
		}

		public IPAddress Gateway
		{
			get
			{
				if ( m_device != null )
					return m_device.Gateway;
				else
					return m_gateway;
			}

			set
			{
				if ( m_device != null )
					m_device.Gateway = value;
				else
					m_gateway = value;
			}
		}

		public bool DynamicIP
		{
			get
			{
				if ( m_device != null )
					return m_device.DynamicIP;
				else
					return m_dynamicIP;
			}

			// With a device attached the assigned value is dropped, and the getter keeps reporting
			// the device's DynamicIP.
			set
			{
				if ( m_device == null )
					m_dynamicIP = value;
			}
		}

		public bool Dhcp
		{
			get
			{
				// Reads and writes the device's m_DHCP field directly, not a Device property.
				if ( m_device != null )
					return m_device.m_DHCP;
				else
					return m_dhcp;
			}

			set
			{
				if ( m_device != null )
					m_device.m_DHCP = value;
				else
					m_dhcp = value;
			}
		}

		public bool Bootp
		{
			get
			{
				if ( m_device != null )
					return m_device.m_Bootp;
				else
					return m_bootp;
			}

			set
			{
				if ( m_device != null )
					m_device.m_Bootp = value;
				else
					m_bootp = value;
			}
		}

		public string HardwareAddress
		{
			get
			{
				if ( m_device != null )
					return m_device.HardwareAddress;
				else
					return m_hardwareAddress;
			}

			// Like DynamicIP, assignment is ignored while a device is attached, so the device's
			// hardware address cannot be changed here.
			set
			{
				if ( m_device == null )
					m_hardwareAddress = value;
			}
		}
	}
}
