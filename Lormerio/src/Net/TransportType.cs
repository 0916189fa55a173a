/*
 * Lists two transports, where UDP is zero and TCP is one.
 */
using System.Runtime.InteropServices;

namespace Lormerio.Net
{
	[ComVisible(false)]
	public enum TransportType
	{
		UDP,
		TCP
	}
}
