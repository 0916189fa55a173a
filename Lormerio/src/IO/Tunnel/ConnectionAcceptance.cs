/*
 * Lists three acceptance choices, numbered from zero in declaration order.
 */
using System.Runtime.InteropServices;

namespace Lormerio.IO.Tunnel
{
	[ComVisible(false)]
	public enum ConnectionAcceptance
	{
		Yes, 
		No,
		WithActiveDTR
	}
}
