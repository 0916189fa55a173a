/*
 * Lists modem emulation modes, numbered from zero in declaration order.
 */
using System.Runtime.InteropServices;

namespace Lormerio.IO.Tunnel
{
	[ComVisible(false)]
	public enum ModemEmulationMode
	{
		None = 0,
		FullVerbose, 
		WithoutEcho,
		CharacterResponse,
	}
}
