/*
 * Lists packing idle times, numbered 1 to 4 from shortest to longest.
 */
using System.Runtime.InteropServices;

namespace Lormerio.IO.Tunnel
{
	[ComVisible(false)]
	public enum PackingIdleTime
	{
		Force_Transmit_12_ms	= 1, 
		Force_Transmit_52_ms	= 2, 
		Force_Transmit_250_ms	= 3, 
		Force_Transmit_5000_ms	= 4
	}
}
