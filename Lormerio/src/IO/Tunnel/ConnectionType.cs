/*
 * Lists connection types with explicit values; UDP is zero, TCP is 4.
 */
using System.Runtime.InteropServices;

namespace Lormerio.IO.Tunnel
{
	[ComVisible(false)]
	public enum ConnectionType
	{
		TCP = 4,
		UDP = 0, 
		DirectedUDP = 2, 
		DynamicUDP = 1, 
		UseHostList = 3, 
	}
}
