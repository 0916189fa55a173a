using System.Net;
using System.Runtime.InteropServices;

namespace Lormerio.Net
{
	/// <summary>
	/// Defines the properties that all network devices support.
	/// </summary>
	[ComVisible(false)]
	public interface INetworkSettings
	{
		/// <summary>
		/// Gets the IP address of the device unit.
		/// </summary>
		IPAddress Address
		{
			// The address is read-only here; only the subnet mask can be changed through this
			// interface.
			get;
		}

		/// <summary>
		/// Gets and sets the subnet mask of the device unit.
		/// </summary>
		IPAddress Subnet
		{
			get;
			set;
		}
		/// <summary>
		/// Gets the hardware address of the device unit.
		/// </summary>
		string HardwareAddress
		{
			get;
		}
	}
}
