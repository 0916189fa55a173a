/*
 * Lists two network interfaces; Ethernet is zero and WLAN is one.
 */
using System.Runtime.InteropServices;

namespace Lormerio.Platforms.CobOS.XPort
{
	[ComVisible(false)]
	public enum NetworkInterfaceEnum
	{
		Ethernet, 
		WLAN
	}
}
