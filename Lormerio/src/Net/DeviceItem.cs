/*
 * Lists three device items, numbered from zero: hardware address, IP address, name.
 */
using System.Runtime.InteropServices;

namespace Lormerio.Net
{
	[ComVisible(false)]
	public enum DeviceItem
	{
		HardwareAddress,
		IpAddress,
		Name
	}
}
